/*
 * Builds and switches the output profiles that drive photo conversion, and adapts the preview and
 * list panes to their widths. LoadProfiles reads every XML file in the profile folder into
 * comboOutput, storing the display name as Content and the file path as Tag, and maps the first
 * items onto the profile buttons. LoadPhotoProfile then reads the selected file's Tag path and
 * fills the format and size combos and the JPEG quality sliders, both here and on the batch and
 * settings controls. AddSizeToProfile and DelSizeFromProfile edit the resolution list in that same
 * file, so the comboSize order must match the file's child order. The SizeChanged handlers hide,
 * show or fade controls as a grid narrows or widens.
 */
using System;
using System.Drawing;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Color = System.Drawing.Color;
using MessageBox = System.Windows.MessageBox;
using LibPPImageProcessor;
using System.Xml;

namespace PhotoLite
{
    /// <summary>
    /// Interaction logic for ctrlConvertPhoto.xaml
    /// </summary>
    public partial class ctrlConvertPhoto : System.Windows.Controls.UserControl
    {
        /// <summary>
        /// Rebuilds the profile list from disk and then loads the first profile. The six profile
        /// buttons are hidden first, so only buttons that are matched to a file below become
        /// visible again.
        /// </summary>
        public void LoadProfiles()
        {
            btnProfile1.Visibility = Visibility.Hidden;
            btnProfile2.Visibility = Visibility.Hidden;
            btnProfile3.Visibility = Visibility.Hidden;
            btnProfile4.Visibility = Visibility.Hidden;
            btnProfile5.Visibility = Visibility.Hidden;
            btnProfile6.Visibility = Visibility.Hidden;
            try { comboOutput.Items.Clear(); }
            catch { }

            // The file path is built by plain string concatenation, so stdProfilePath must already
            // end with a directory separator.
            string path = stdProfilePath;
            System.IO.DirectoryInfo dir = new System.IO.DirectoryInfo(path);
            if (!dir.Exists)
            {
                MessageBox.Show("ERROR: profile folder not found");
                return;
            }

            // The order GetFiles returns decides the combo order, and so which profile each
            // numbered button selects.
            System.IO.FileInfo[] infoarr = dir.GetFiles("*.xml");
            foreach (System.IO.FileInfo file in infoarr)
            {
                string infopath = path + file.Name;
                XmlDocument infodoc = new XmlDocument();
                infodoc.XmlResolver = null;
                infodoc.Load(infopath);

                XmlElement infoRoot = infodoc.DocumentElement;
                // Each profile's root element must carry an sName attribute. If it is absent,
                // infoTag is null and reading Value throws, which nothing here catches, so the
                // whole load stops.
                XmlNode infoTag = infoRoot.SelectSingleNode("@sName");
                string sProfileName = infoTag.Value;

                // Tries to swap the internal name for a display name kept as an attribute of
                // /PhotoLite/Profiles in PhotoLite.xml beside the executable. Any failure (missing
                // file, missing attribute) is swallowed, and the sName value is kept as the label.
                // PhotoLite.xml is reloaded once per profile file.
                try
                {
                    string PhotoLitepath = AppDomain.CurrentDomain.BaseDirectory;
                    PhotoLitepath += "PhotoLite.xml";
                    XmlDocument PhotoLitedoc = new XmlDocument();
                    PhotoLitedoc.XmlResolver = null;
                    PhotoLitedoc.Load(PhotoLitepath);
                    XmlElement PhotoLiteRoot = PhotoLitedoc.DocumentElement;
                    string searchstr = "/PhotoLite/Profiles/@" + sProfileName;
                    XmlNode PhotoLiteProfileNode = PhotoLiteRoot.SelectSingleNode(searchstr);
                    sProfileName = PhotoLiteProfileNode.Value;
                }
                catch { }

                // Tag holds the full file path, which LoadPhotoProfile, AddSizeToProfile and
                // DelSizeFromProfile all read back to find the file.
                ComboBoxItem xBoxItem = new ComboBoxItem();
                xBoxItem.Content = sProfileName;
                xBoxItem.Tag = infopath;
                comboOutput.Items.Add(xBoxItem);


            }

            comboOutput.SelectedIndex = 0;

            // Maps item i to btnProfile(i+1) and txtProfile(i+1), found by name. The loop stops at
            // the first pair that does not exist, so with eight profiles only the first six get
            // buttons and the rest are reachable only through the combo.
            for (int i = 0; i < comboOutput.Items.Count; i++)
            {
                int iText = i + 1;
                string sButton = "btnProfile" + iText.ToString();
                string sText = "txtProfile" + iText.ToString();
                Button profileButton = this.FindName(sButton) as Button;
                TextBlock profileText = this.FindName(sText) as TextBlock;
                if (profileButton == null || profileText == null) break;

                profileText.Text = (string)((ComboBoxItem)comboOutput.Items[i]).Content;

                profileButton.Visibility = Visibility.Visible;
            }

            // With no profiles, Items[0] throws and the catch skips the initial highlight and tab
            // caption. Only the button glow is set here; the text glow and colour are applied by
            // the click handlers.
            try
            {
                btnProfile1.BitmapEffect = (System.Windows.Media.Effects.BitmapEffect)FindResource("glowButton");
                txtTabOutput.Text = (string)((ComboBoxItem)comboOutput.Items[0]).Content;
            }
            catch { }

            LoadPhotoProfile();
        }

        /// <summary>
        /// Applies the selected profile file to the UI. It returns quietly when there are no items
        /// or the Tag is null. iEnhanceOffset must parse as a base-10 integer, or Convert.ToInt32
        /// throws a FormatException.
        /// </summary>
        private void LoadPhotoProfile()
        {
            if (comboOutput.Items.Count <= 0) return;
            string path = (string)(comboOutput.Items[comboOutput.SelectedIndex] as ComboBoxItem).Tag;

            if (path == null) return;

            XmlDocument doc = new XmlDocument();
            doc.XmlResolver = null;
            doc.Load(path);

            XmlElement root = doc.DocumentElement;
            XmlNode tag = root.SelectSingleNode("@iEnhanceOffset");
            string str = tag.Value;
            iEnhanceOffset = Convert.ToInt32(str, 10);

            // Three format combos, on this control and on the batch and settings controls, are
            // kept identical. Each gets its own ComboBoxItem, because one WPF element cannot be an
            // item of two controls at once.
            try
            {
                comboFormat.Items.Clear();
                mainWindow.ucBatchProcessing.comboFormat.Items.Clear();
                mainWindow.ucSettings.comboFormat.Items.Clear();
            }
            catch { }
            // Only attribute values of the format element are used, in document order; attribute
            // names are ignored. For example, format a="JPG" b="PNG" gives JPG then PNG, and the
            // first becomes selected.
            XmlElement tagFormat = (XmlElement)root.SelectSingleNode("format");
            string formatStr = null;
            for (int i = 0; i < tagFormat.Attributes.Count; i++)
            {
                formatStr = tagFormat.Attributes[i].Value;
                ComboBoxItem xBoxItem = new ComboBoxItem();
                xBoxItem.Content = formatStr;
                ComboBoxItem xBoxItem2 = new ComboBoxItem();
                xBoxItem2.Content = formatStr;
                ComboBoxItem xBoxItem3 = new ComboBoxItem();
                xBoxItem3.Content = formatStr;
                if (formatStr != null)
                {
                    comboFormat.Items.Add(xBoxItem);
                    mainWindow.ucBatchProcessing.comboFormat.Items.Add(xBoxItem2);
                    mainWindow.ucSettings.comboFormat.Items.Add(xBoxItem3);
                }
            }
            comboFormat.SelectedIndex = 0;
            mainWindow.ucBatchProcessing.comboFormat.SelectedIndex = 0;
            mainWindow.ucSettings.comboFormat.SelectedIndex = 0;


            // Both JPEG quality sliders share the profile's min and max, but only the settings
            // slider is moved to the maximum. The batch slider's value is left for WPF to keep
            // within the new range.
            XmlNode tagMin = root.SelectSingleNode("@iMinJpegQuality");
            string sMin = tagMin.Value;
            int iMinJpegQuality = Convert.ToInt32(sMin, 10);

            XmlNode tagMax = root.SelectSingleNode("@iMaxJpegQuality");
            string sMax = tagMax.Value;
            int iMaxJpegQuality = Convert.ToInt32(sMax, 10);

            mainWindow.ucSettings.jpegQualitySlider.Minimum = iMinJpegQuality;
            mainWindow.ucBatchProcessing.jpegQualitySlider.Minimum = iMinJpegQuality;
            mainWindow.ucSettings.jpegQualitySlider.Maximum = iMaxJpegQuality;
            mainWindow.ucBatchProcessing.jpegQualitySlider.Maximum = iMaxJpegQuality;
            mainWindow.ucSettings.jpegQualitySlider.Value = iMaxJpegQuality;

            try { comboSize.Items.Clear(); }
            catch { }
            // Every child node of resolution becomes one size entry from its InnerText, in
            // document order. DelSizeFromProfile depends on this one-to-one index match. The last
            // size ends up selected.
            XmlNode tag2 = root.SelectSingleNode("resolution");
            string str2 = null;
            foreach (XmlNode node in tag2)
            {
                str2 = node.InnerText;
                ComboBoxItem xBoxItem = new ComboBoxItem();
                xBoxItem.Content = node.InnerText;
                comboSize.Items.Add(xBoxItem);
            }
            comboSize.SelectedIndex = comboSize.Items.Count - 1;

            // An absent bDefaultResize attribute leaves the checkbox as it was. "1" checks it, and
            // any other value unchecks it and shows "-" as the output size.
            XmlNode dispsize = root.SelectSingleNode("@bDefaultResize");
            if (dispsize != null)
            {
                if (dispsize.Value == "1") checkChangeDisplaysize.IsChecked = true;
                else
                {
                    checkChangeDisplaysize.IsChecked = false;
                    txtTabOutputSize.Text = "-";
                }
            }
        }
 
        /// <summary>
        /// Appends the current iNewWidth and iNewHeight as a new WH_SIZE entry, and does nothing if
        /// either is zero. For example, 1024 and 768 are saved as "1024 x 768", the same text that
        /// LoadPhotoProfile later shows.
        /// </summary>
        private void AddSizeToProfile()
        {
            if (iNewWidth == 0 || iNewHeight == 0) return;
            string path = (string)(comboOutput.Items[comboOutput.SelectedIndex] as ComboBoxItem).Tag;

            if (path == null) return;

            XmlDocument doc = new XmlDocument();
            doc.XmlResolver = null;
            doc.Load(path);

            XmlElement root = doc.DocumentElement;
            XmlNode tag = root.SelectSingleNode("resolution");
            XmlNode child = doc.CreateNode(XmlNodeType.Element, "WH_SIZE", null);
            string strInnerText = iNewWidth + " x " + iNewHeight;
            child.InnerText = strInnerText;
            // The file is saved before the combo is updated, so the new size persists even if
            // later UI steps fail. Appending to both keeps the combo index equal to the child node
            // index.
            tag.AppendChild(child);
            doc.Save(path);

            ComboBoxItem xBoxItem = new ComboBoxItem();
            xBoxItem.Content = strInnerText;
            comboSize.Items.Add(xBoxItem);
            comboSize.SelectedIndex = comboSize.Items.Count - 1;

        }

        /// <summary>
        /// Deletes the selected size from both the profile file and comboSize. It removes the child
        /// node at comboSize.SelectedIndex, which is correct only while the combo mirrors the
        /// resolution children one for one. A selection of -1 has no matching node.
        /// </summary>
        private void DelSizeFromProfile()
        {
            string path = (string)(comboOutput.Items[comboOutput.SelectedIndex] as ComboBoxItem).Tag;
            if (path == null) return;

            XmlDocument doc = new XmlDocument();
            doc.XmlResolver = null;
            doc.Load(path);

            XmlElement root = doc.DocumentElement;
            XmlNode tag = root.SelectSingleNode("resolution");
            tag.RemoveChild(tag.ChildNodes[comboSize.SelectedIndex]);
            doc.Save(path);

            // The combo entry is removed after the file is saved, which keeps the two lists
            // aligned. Selection then moves to the last remaining size, or to -1 if none remain.
            comboSize.Items.RemoveAt(comboSize.SelectedIndex);
            comboSize.SelectedIndex = comboSize.Items.Count - 1;
        }


        /// <summary>
        /// Selects profile 0 and reloads its settings, highlights its label and button, and clears
        /// the highlight from the other five. The count guard keeps a click from indexing past the
        /// loaded profiles. The other five handlers follow the same pattern for their own index.
        /// </summary>
        private void btnProfile1_Click(object sender, RoutedEventArgs e)
        {
            if (comboOutput.Items.Count <= 0) return;
            comboOutput.SelectedIndex = 0;
            LoadPhotoProfile();

            txtProfile1.BitmapEffect = (System.Windows.Media.Effects.BitmapEffect)FindResource("glowFont");
            txtProfile2.BitmapEffect = null;
            txtProfile3.BitmapEffect = null;
            txtProfile4.BitmapEffect = null;
            txtProfile5.BitmapEffect = null;
            txtProfile6.BitmapEffect = null;

            // The selected label gets the highlight colour and every other label is reset to
            // white, so only one label ever looks selected.
            txtProfile1.Foreground = new SolidColorBrush(System.Windows.Media.Color.FromArgb(255, 223, 136, 21));
            txtProfile2.Foreground = new SolidColorBrush(System.Windows.Media.Color.FromArgb(255, 255, 255, 255));
            txtProfile3.Foreground = new SolidColorBrush(System.Windows.Media.Color.FromArgb(255, 255, 255, 255));
            txtProfile4.Foreground = new SolidColorBrush(System.Windows.Media.Color.FromArgb(255, 255, 255, 255));
            txtProfile5.Foreground = new SolidColorBrush(System.Windows.Media.Color.FromArgb(255, 255, 255, 255));
            txtProfile6.Foreground = new SolidColorBrush(System.Windows.Media.Color.FromArgb(255, 255, 255, 255));

            btnProfile1.BitmapEffect = (System.Windows.Media.Effects.BitmapEffect)FindResource("glowButton");
            btnProfile2.BitmapEffect = null;
            btnProfile3.BitmapEffect = null;
            btnProfile4.BitmapEffect = null;
            btnProfile5.BitmapEffect = null;
            btnProfile6.BitmapEffect = null;

            txtTabOutput.Text = (string)((ComboBoxItem)comboOutput.Items[0]).Content;

            // Calls the photo-list selection handler directly, with null arguments, after
            // LoadPhotoProfile, so it runs against the settings just loaded.
            listViewPhoto_SelectionChanged(null, null);
        }

        /// <summary>
        /// Same steps as btnProfile1_Click for index 1; it returns unless at least two profiles
        /// exist.
        /// </summary>
        private void btnProfile2_Click(object sender, RoutedEventArgs e)
        {
            if (comboOutput.Items.Count <= 1) return;
            comboOutput.SelectedIndex = 1;
            LoadPhotoProfile();

            txtProfile2.BitmapEffect = (System.Windows.Media.Effects.BitmapEffect)FindResource("glowFont");
            txtProfile1.BitmapEffect = null;
            txtProfile3.BitmapEffect = null;
            txtProfile4.BitmapEffect = null;
            txtProfile5.BitmapEffect = null;
            txtProfile6.BitmapEffect = null;

            txtProfile2.Foreground = new SolidColorBrush(System.Windows.Media.Color.FromArgb(255, 223, 136, 21));
            txtProfile1.Foreground = new SolidColorBrush(System.Windows.Media.Color.FromArgb(255, 255, 255, 255));
            txtProfile3.Foreground = new SolidColorBrush(System.Windows.Media.Color.FromArgb(255, 255, 255, 255));
            txtProfile4.Foreground = new SolidColorBrush(System.Windows.Media.Color.FromArgb(255, 255, 255, 255));
            txtProfile5.Foreground = new SolidColorBrush(System.Windows.Media.Color.FromArgb(255, 255, 255, 255));
            txtProfile6.Foreground = new SolidColorBrush(System.Windows.Media.Color.FromArgb(255, 255, 255, 255));

            btnProfile2.BitmapEffect = (System.Windows.Media.Effects.BitmapEffect)FindResource("glowButton");
            btnProfile1.BitmapEffect = null;
            btnProfile3.BitmapEffect = null;
            btnProfile4.BitmapEffect = null;
            btnProfile5.BitmapEffect = null;
            btnProfile6.BitmapEffect = null;

            txtTabOutput.Text = (string)((ComboBoxItem)comboOutput.Items[1]).Content;

            listViewPhoto_SelectionChanged(null, null);
        }

        /// <summary>
        /// Same steps for index 2; it needs at least three profiles.
        /// </summary>
        private void btnProfile3_Click(object sender, RoutedEventArgs e)
        {
            if (comboOutput.Items.Count <= 2) return;
            comboOutput.SelectedIndex = 2;
            LoadPhotoProfile();

            txtProfile3.BitmapEffect = (System.Windows.Media.Effects.BitmapEffect)FindResource("glowFont");
            txtProfile2.BitmapEffect = null;
            txtProfile1.BitmapEffect = null;
            txtProfile4.BitmapEffect = null;
            txtProfile5.BitmapEffect = null;
            txtProfile6.BitmapEffect = null;

            txtProfile3.Foreground = new SolidColorBrush(System.Windows.Media.Color.FromArgb(255, 223, 136, 21));
            txtProfile2.Foreground = new SolidColorBrush(System.Windows.Media.Color.FromArgb(255, 255, 255, 255));
            txtProfile1.Foreground = new SolidColorBrush(System.Windows.Media.Color.FromArgb(255, 255, 255, 255));
            txtProfile4.Foreground = new SolidColorBrush(System.Windows.Media.Color.FromArgb(255, 255, 255, 255));
            txtProfile5.Foreground = new SolidColorBrush(System.Windows.Media.Color.FromArgb(255, 255, 255, 255));
            txtProfile6.Foreground = new SolidColorBrush(System.Windows.Media.Color.FromArgb(255, 255, 255, 255));

            btnProfile3.BitmapEffect = (System.Windows.Media.Effects.BitmapEffect)FindResource("glowButton");
            btnProfile2.BitmapEffect = null;
            btnProfile1.BitmapEffect = null;
            btnProfile4.BitmapEffect = null;
            btnProfile5.BitmapEffect = null;
            btnProfile6.BitmapEffect = null;

            txtTabOutput.Text = (string)((ComboBoxItem)comboOutput.Items[2]).Content;

            listViewPhoto_SelectionChanged(null, null);
        }

        /// <summary>
        /// Same steps for index 3; it needs at least four profiles.
        /// </summary>
        private void btnProfile4_Click(object sender, RoutedEventArgs e)
        {
            if (comboOutput.Items.Count <= 3) return;
            comboOutput.SelectedIndex = 3;
            LoadPhotoProfile();

            txtProfile4.BitmapEffect = (System.Windows.Media.Effects.BitmapEffect)FindResource("glowFont");
            txtProfile2.BitmapEffect = null;
            txtProfile3.BitmapEffect = null;
            txtProfile1.BitmapEffect = null;
            txtProfile5.BitmapEffect = null;
            txtProfile6.BitmapEffect = null;

            txtProfile4.Foreground = new SolidColorBrush(System.Windows.Media.Color.FromArgb(255, 223, 136, 21));
            txtProfile2.Foreground = new SolidColorBrush(System.Windows.Media.Color.FromArgb(255, 255, 255, 255));
            txtProfile3.Foreground = new SolidColorBrush(System.Windows.Media.Color.FromArgb(255, 255, 255, 255));
            txtProfile1.Foreground = new SolidColorBrush(System.Windows.Media.Color.FromArgb(255, 255, 255, 255));
            txtProfile5.Foreground = new SolidColorBrush(System.Windows.Media.Color.FromArgb(255, 255, 255, 255));
            txtProfile6.Foreground = new SolidColorBrush(System.Windows.Media.Color.FromArgb(255, 255, 255, 255));

            btnProfile4.BitmapEffect = (System.Windows.Media.Effects.BitmapEffect)FindResource("glowButton");
            btnProfile2.BitmapEffect = null;
            btnProfile3.BitmapEffect = null;
            btnProfile1.BitmapEffect = null;
            btnProfile5.BitmapEffect = null;
            btnProfile6.BitmapEffect = null;

            txtTabOutput.Text = (string)((ComboBoxItem)comboOutput.Items[3]).Content;

            listViewPhoto_SelectionChanged(null, null);
        }

        /// <summary>
        /// Same steps for index 4; it needs at least five profiles.
        /// </summary>
        private void btnProfile5_Click(object sender, RoutedEventArgs e)
        {
            if (comboOutput.Items.Count <= 4) return;
            comboOutput.SelectedIndex = 4;
            LoadPhotoProfile();

            txtProfile5.BitmapEffect = (System.Windows.Media.Effects.BitmapEffect)FindResource("glowFont");
            txtProfile2.BitmapEffect = null;
            txtProfile3.BitmapEffect = null;
            txtProfile4.BitmapEffect = null;
            txtProfile1.BitmapEffect = null;
            txtProfile6.BitmapEffect = null;

            txtProfile5.Foreground = new SolidColorBrush(System.Windows.Media.Color.FromArgb(255, 223, 136, 21));
            txtProfile2.Foreground = new SolidColorBrush(System.Windows.Media.Color.FromArgb(255, 255, 255, 255));
            txtProfile3.Foreground = new SolidColorBrush(System.Windows.Media.Color.FromArgb(255, 255, 255, 255));
            txtProfile4.Foreground = new SolidColorBrush(System.Windows.Media.Color.FromArgb(255, 255, 255, 255));
            txtProfile1.Foreground = new SolidColorBrush(System.Windows.Media.Color.FromArgb(255, 255, 255, 255));
            txtProfile6.Foreground = new SolidColorBrush(System.Windows.Media.Color.FromArgb(255, 255, 255, 255));

            btnProfile5.BitmapEffect = (System.Windows.Media.Effects.BitmapEffect)FindResource("glowButton");
            btnProfile2.BitmapEffect = null;
            btnProfile3.BitmapEffect = null;
            btnProfile4.BitmapEffect = null;
            btnProfile1.BitmapEffect = null;
            btnProfile6.BitmapEffect = null;

            txtTabOutput.Text = (string)((ComboBoxItem)comboOutput.Items[4]).Content;

            listViewPhoto_SelectionChanged(null, null);
        }

        /// <summary>
        /// Same steps for index 5; it needs at least six profiles, which is the most the button
        /// mapping in LoadProfiles fills.
        /// </summary>
        private void btnProfile6_Click(object sender, RoutedEventArgs e)
        {
            if (comboOutput.Items.Count <= 5) return;
            comboOutput.SelectedIndex = 5;
            LoadPhotoProfile();

            txtProfile6.BitmapEffect = (System.Windows.Media.Effects.BitmapEffect)FindResource("glowFont");
            txtProfile2.BitmapEffect = null;
            txtProfile3.BitmapEffect = null;
            txtProfile4.BitmapEffect = null;
            txtProfile5.BitmapEffect = null;
            txtProfile1.BitmapEffect = null;

            txtProfile6.Foreground = new SolidColorBrush(System.Windows.Media.Color.FromArgb(255, 223, 136, 21));
            txtProfile2.Foreground = new SolidColorBrush(System.Windows.Media.Color.FromArgb(255, 255, 255, 255));
            txtProfile3.Foreground = new SolidColorBrush(System.Windows.Media.Color.FromArgb(255, 255, 255, 255));
            txtProfile4.Foreground = new SolidColorBrush(System.Windows.Media.Color.FromArgb(255, 255, 255, 255));
            txtProfile5.Foreground = new SolidColorBrush(System.Windows.Media.Color.FromArgb(255, 255, 255, 255));
            txtProfile1.Foreground = new SolidColorBrush(System.Windows.Media.Color.FromArgb(255, 255, 255, 255));

            btnProfile6.BitmapEffect = (System.Windows.Media.Effects.BitmapEffect)FindResource("glowButton");
            btnProfile2.BitmapEffect = null;
            btnProfile3.BitmapEffect = null;
            btnProfile4.BitmapEffect = null;
            btnProfile5.BitmapEffect = null;
            btnProfile1.BitmapEffect = null;

            txtTabOutput.Text = (string)((ComboBoxItem)comboOutput.Items[5]).Content;

            listViewPhoto_SelectionChanged(null, null);
        }

        /// <summary>
        /// Hides preview controls step by step as the preview narrows. For example, at width 250
        /// the auto-colour checkbox and compare button are hidden, while the zoom stack and zoom
        /// buttons stay visible.
        /// </summary>
        private void gridPreview_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            if (gridPreview.ActualWidth <= 360)
            {
                checkAutoColorSingle.Visibility = Visibility.Hidden;
            }
            else
            {
                checkAutoColorSingle.Visibility = Visibility.Visible;
            }

            // At 310 or less, stackSingleEnhance is hidden too, but above 310 only the compare
            // button is shown again, and only in single view. stackSingleEnhance is not shown
            // again by this handler.
            if (gridPreview.ActualWidth <= 310)
            {
                btnToggleCompare.Visibility = Visibility.Hidden;
                stackSingleEnhance.Visibility = Visibility.Hidden;
            }
            else
            {
                if (eViewType == ViewType.Single)
                    btnToggleCompare.Visibility = Visibility.Visible;
            }

            if (gridPreview.ActualWidth <= 240)
            {
                stackZoom.Visibility = Visibility.Hidden;
            }
            else
            {
                stackZoom.Visibility = Visibility.Visible;
            }

            if (gridPreview.ActualWidth <= 200)
            {
                stackBtnZoom.Visibility = Visibility.Hidden;
                stackEdit.Visibility = Visibility.Hidden;
                // Opacity acts as a latch: the fade-out starts only from fully opaque, and the
                // fade-in only from fully transparent. Repeated SizeChanged events while the width
                // stays on one side of 200 therefore do not restart the storyboard.
                if (gridPreview.Opacity == 1)
                {
                    System.Windows.Media.Animation.Storyboard sb = (System.Windows.Media.Animation.Storyboard)FindResource("TimelineViewOut");
                    sb.Begin(this);
                }
            }
            else
            {
                if (gridPreview.Opacity == 0)
                {
                    System.Windows.Media.Animation.Storyboard sb = (System.Windows.Media.Animation.Storyboard)FindResource("TimelineViewIn");
                    sb.Begin(this);
                }
            }

            // Reapplies the current zoom mode through its button handler, so the image is laid out
            // again for the new grid size.
            if (eViewSize == ViewSize.Full)
            {
                btnViewFullSize_Click(null, null);
            }
            if (eViewSize == ViewSize.Fill)
            {
                btnViewFillSize_Click(null, null);
            }
            if (eViewSize == ViewSize.Fit)
            {
                btnViewFitSize_Click(null, null);
            }

        }

        /// <summary>
        /// Does the same width-based hiding for the list pane. Controls that are already Collapsed
        /// are left alone, so this handler only switches between Hidden and Visible. The checks are
        /// independent: at width 300, the subfolder box and camera button are hidden but the
        /// open-folder button stays visible.
        /// </summary>
        private void gridListview_SizeChanged(object sender, SizeChangedEventArgs e)
        {

            if (gridListview.ActualWidth <= 360)
            {
                if (checkSubFolder.Visibility != Visibility.Collapsed) checkSubFolder.Visibility = Visibility.Hidden;
            }
            else
            {
                if (checkSubFolder.Visibility != Visibility.Collapsed) checkSubFolder.Visibility = Visibility.Visible;
            }


            if (gridListview.ActualWidth <= 290)
            {
                if (btnOpenFolder.Visibility != Visibility.Collapsed) btnOpenFolder.Visibility = Visibility.Hidden;
            }
            else
            {
                if (btnOpenFolder.Visibility != Visibility.Collapsed) btnOpenFolder.Visibility = Visibility.Visible;
            }

            if (gridListview.ActualWidth <= 320)
            {
                if (btnOpenCamera.Visibility != Visibility.Collapsed) btnOpenCamera.Visibility = Visibility.Hidden;
            }
            else
            {
                if (btnOpenCamera.Visibility != Visibility.Collapsed) btnOpenCamera.Visibility = Visibility.Visible;
            }

            // Uses the same opacity latch as the preview pane, so the list fades out once when it
            // drops to 200 or less and fades in once when it grows past 200.
            if (gridListview.ActualWidth <= 200)
            {
                if (gridListview.Opacity == 1)
                {
                    System.Windows.Media.Animation.Storyboard sb = (System.Windows.Media.Animation.Storyboard)FindResource("TimelineListOut");
                    sb.Begin(this);
                }
            }
            else
            {
                if (gridListview.Opacity == 0)
                {
                    System.Windows.Media.Animation.Storyboard sb = (System.Windows.Media.Animation.Storyboard)FindResource("TimelineListIn");
                    sb.Begin(this);
                }
            }
        }
    }
}
