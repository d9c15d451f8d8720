/*
 * Runs a batch photo conversion one file at a time and updates the progress panel while it runs.
 * The start button checks the list, the output folder and the selection, resets the shared
 * counters, locks parts of the main window and calls ConvertFileList. ConvertFileList finds the
 * next selected item at or after iCurConvertIndex, reads every option from the controls and hands
 * them to a PicConverter. OnConvertStop advances the index and calls ConvertFileList again, so the
 * batch moves forward as a chain of calls instead of a loop in one method. The fields bConverting,
 * bConvertCanceled, iCurConvertIndex, iSelectedAll, iSelectedCur and sCurConvertPath carry the
 * state between these calls, and localized texts are read again from PhotoLite.xml each time they
 * are needed.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media.Animation;
using System.Windows.Threading;
using System.Windows.Controls;
using System.IO;
using System.ComponentModel;
using System.Windows.Input;
using ThumbContainer;
using System.Xml;
using Microsoft.Win32;
using System.Diagnostics;

namespace PhotoLite
{
    /// <summary>
    /// Interaction logic for ctrlConvertPhoto.xaml
    /// </summary>

    public partial class ctrlConvertPhoto : System.Windows.Controls.UserControl
    {
        #region --- CONVERT ----------------------------------

        /// <summary>
        /// Converts only the item selected in the list view to the given filename. It reads options
        /// the same way ConvertFileList does, but always keeps the source filename and passes no
        /// custom string. It returns silently when the list is empty or nothing is selected.
        /// </summary>
        void ConvertCurrentFile(string filename)
        {
            if (listViewPhoto.Items.Count == 0) return;
            if (listViewPhoto.SelectedIndex < 0 || listViewPhoto.SelectedIndex >= listViewPhoto.Items.Count) return;

            int nCurSelected = listViewPhoto.SelectedIndex;

            // The cast assumes ItemsSource is an ObservableCollection of PhotoFileListItem; any
            // other type makes the 'as' yield null and the indexer throw.
            PhotoFileListData.PhotoFileListItem photoItem = (listViewPhoto.ItemsSource as System.Collections.ObjectModel.ObservableCollection<PhotoFileListData.PhotoFileListItem>)[nCurSelected];

            if (photoItem == null) return;

            string sOutputFormat = (String)((ComboBoxItem)comboFormat.Items[comboFormat.SelectedIndex]).Content;
            string sDestinationPath = filename;

            string sSizeSelection = (String)((ComboBoxItem)comboSize.Items[comboSize.SelectedIndex]).Content;

            // The size text is split at " x ": for "1024 x 768", Remove(IndexOf) keeps "1024" and
            // Remove(0, IndexOf + 3) keeps "768". Text without " x " gives IndexOf -1, and the
            // first Remove throws.
            int iTargetX = System.Convert.ToInt32(sSizeSelection.Remove(sSizeSelection.IndexOf(" x ")));
            int iTargetY = System.Convert.ToInt32(sSizeSelection.Remove(0, sSizeSelection.IndexOf(" x ") + 3));

            // pseudo progress
            switch (m_nPseudoProgress)
            {
                // Each call moves m_nPseudoProgress from 0 to 50, from 50 to 100, and from 100 or
                // any other value back to 0; the result is passed to PicConverter.
                case 0:
                    m_nPseudoProgress = 50;
                    break;
                case 50:
                    m_nPseudoProgress = 100;
                    break;
                default:
                    m_nPseudoProgress = 0;
                    break;
            }

            // check option for size
            bool bResize = false;
            // With the display-size box unchecked, the target is the photo's own width and height,
            // so the output keeps its original dimensions.
            if (checkChangeDisplaysize.IsChecked == true)
            {
                bResize = false;
            }
            else
            {
                iTargetX = photoItem.nWidth;
                iTargetY = photoItem.nHeight;
                bResize = true;
            }
            // The branch above still decides the target size, but this line makes bResize true in
            // every case.
            bResize = true;             // force to write supported pictures

            // The three border radios are passed to PicConverter as separate flags rather than as
            // one mode value.
            bool bRadio_StretchBorder = radioStretchBorder.IsChecked.Value;
            bool bRadio_CutBorder = radioCutBorder.IsChecked.Value;
            bool bRadio_BlackBorder = radioBlackBorder.IsChecked.Value;

            // iClipMode is 1-based: the first scaling entry gives 1, and no selection (index -1)
            // gives 0.
            int iClipMode = comboScaling.SelectedIndex + 1;

            // JPEG quality comes from the settings control's slider, truncated toward zero by the
            // cast.
            int iQuality = (int)mainWindow.ucSettings.jpegQualitySlider.Value;

            bool bEnhance = false;
            int iEnhancement = 0;
            bool bUseAutoColor = false;
            // Per-photo settings take priority over the global checkboxes. Auto optimize fixes the
            // strength at 100 with auto color. Otherwise the strength is the slider plus
            // iEnhanceOffset, truncated, with auto color taken from its checkbox.
            if (photoItem.IsSingleSelect)
            {
                bEnhance = true;
                iEnhancement = photoItem.SingleEnhanceValue + iEnhanceOffset;
                bUseAutoColor = photoItem.AutoColorSingle;
            }
            else
            {
                if (checkEnhance.IsChecked == true)
                {
                    if (checkAutoOptimize.IsChecked == true)
                    {
                        bEnhance = true;
                        iEnhancement = 100;
                        bUseAutoColor = true;
                    }
                    else
                    {
                        bEnhance = true;
                        iEnhancement = (int)(qualitySlider.Value + iEnhanceOffset);
                        bUseAutoColor = checkAutoColor.IsChecked.Value;
                    }
                }
            }

            // bEnhance is forced true as well; iEnhancement and bUseAutoColor stay 0 and false
            // when no enhancement was chosen.
            bEnhance = true;                // force to write supported pictures

            // The rotation is taken from the list item's Angle.
            int iRotation = photoItem.Angle;

            bool bUseWhiteBgColor = false;
            if (mainWindow.ucSettings.radioUseWhiteBorder.IsChecked == true)
            {
                bUseWhiteBgColor = true;
            }

            bool bUseSourceFilename = true;

            // Argument order must match PicConverter's constructor. The converter also gets this
            // control, and the custom name string is null here.
            PicConverter pc = new PicConverter(this, photoItem.FileLink, sDestinationPath, bEnhance, iEnhancement, bUseAutoColor, iTargetX, iTargetY, iClipMode, iQuality, sOutputFormat, m_nPseudoProgress, bResize, bRadio_BlackBorder, bRadio_CutBorder, bRadio_StretchBorder, iRotation, false, bUseWhiteBgColor, bUseSourceFilename, null, mainWindow.g_sAppTitle);
            pc.convertFile();
        }

        /// <summary>
        /// Starts a batch run of all selected list items into the folder in TextboxConvertPath.
        /// </summary>
        public void btnStartPhotoConvert_Click(object sender, RoutedEventArgs e)
        {
            // Ignores the click while a batch is running, so a second chain of conversions cannot
            // start.
            if (bConverting) return;

            int nCount = listViewPhoto.Items.Count;

            // load config
            String filename = AppDomain.CurrentDomain.BaseDirectory;
            // The config file sits next to the executable; Load throws if it is missing or
            // malformed, before any part of the window is changed.
            filename += "PhotoLite.xml";
            XmlDocument xmlDoc = new XmlDocument();
            // A null resolver stops the parser from fetching external resources, such as DTDs,
            // that the file refers to.
            xmlDoc.XmlResolver = null;

            xmlDoc.Load(filename);
            XmlElement root = xmlDoc.DocumentElement;

            // The three checks (empty list, missing folder, nothing selected) all run before
            // bConverting is set, so an early return leaves the control ready for another try.
            if (nCount <= 0)
            {
                XmlNode node = root.SelectSingleNode("/PhotoLite/Messages/@TXT_NO_ENTRYS");
                wndMessage msg = new wndMessage(node.Value);
                msg.ShowDialog();

                return;
            }

            // The folder is checked even when the source-folder option is on, although
            // ConvertFileList then replaces the path for each item.
            if (!Directory.Exists(TextboxConvertPath.Text))
            {
                XmlNode node = root.SelectSingleNode("/PhotoLite/Messages/@TXT_INVALID_PATH");
                wndMessage msg = new wndMessage(node.Value);
                msg.ShowDialog();

                return;
            }

            // prepare
            btnConvertDone.Visibility = Visibility.Hidden;
            // Cancel is shown in place of Done for the length of the run; the finish branch of
            // ConvertFileList swaps them back.
            btnCancelConvert.Visibility = Visibility.Visible;

            txtInfoFile.Text = "";
            txtInfoOutput.Text = "";
            txtInfoFormat.Text = "";
            txtInfoResolution.Text = "";
            txtInfoQuality.Text = "";

            progConvertCurrent.Value = 0;
            progConvertAll.Value = 0;

            txtConvertAll.Text = "0%";

            // prepare
            XmlNode node3 = root.SelectSingleNode("/PhotoLite/Convert/Progress/@TXT_INFO_WORKING");
            txtConvertStatus.Text = node3.Value;

            // These counters must be reset before ConvertFileList runs: iSelectedCur counts the
            // selected items started so far, and iCurConvertIndex is the list position being
            // searched or converted.
            iSelectedAll = 0;
            iSelectedCur = 0;
            bConvertCanceled = false;
            sCurConvertPath = null;
            iListFileCount = nCount;
            iCurConvertIndex = 0;
            
            // get count of selected entrys
            for (int ci = 0; ci < listViewPhoto.Items.Count; ci++)
            {
                // iSelectedAll is the number of selected items, the denominator for the "n /
                // total" text and for the overall progress.
                if ((listViewPhoto.ItemsSource as System.Collections.ObjectModel.ObservableCollection<PhotoFileListData.PhotoFileListItem>)[ci].IsSelected)
                {
                    iSelectedAll++;
                }
            }

            if (iSelectedAll <= 0)
            {
                XmlNode node = root.SelectSingleNode("/PhotoLite/Messages/@TXT_NO_ENTRYS_SEL");
                wndMessage msg = new wndMessage(node.Value);
                msg.ShowDialog();

                return;
            }

            // The flag is set only after every check has passed, so a failed start never leaves it
            // stuck at true.
            this.bConverting = true;

            stackProfiles.Visibility = Visibility.Hidden;

            // The progress border is shown, an overlay rectangle blocks input, and three menu
            // items are disabled; the cancel and done handlers undo all of this.
            border_Convert.Visibility = Visibility.Visible;
            // disable gui
            rect_DisableGui.Visibility = Visibility.Visible;
            mainWindow.mainMenu_OpenFile.IsEnabled = false;
            mainWindow.mainMenu_SaveFile.IsEnabled = false;
            mainWindow.mainMenu_BatchProcessing.IsEnabled = false;

            // start convert
            ConvertFileList();
        }

        /// <summary>
        /// Carries out one step of the batch: it either converts the next selected item or, when
        /// none remains or cancel was requested, finishes the run.
        /// </summary>
        void ConvertFileList()
        {
            // get next to selected item

            while (iCurConvertIndex < listViewPhoto.Items.Count)
            {
                // Unselected items are skipped. If nothing selected remains, the index ends equal
                // to Items.Count, which sends control to the finish branch.
                if ((listViewPhoto.ItemsSource as System.Collections.ObjectModel.ObservableCollection<PhotoFileListData.PhotoFileListItem>)[iCurConvertIndex].IsSelected)
                    break;

                iCurConvertIndex++;
            }

            // do convert for selected list item
            if (iCurConvertIndex < listViewPhoto.Items.Count && this.bConvertCanceled == false)
            {
                this.bConvertCanceled = false;

                // iSelectedCur becomes the 1-based position of this item among the selected ones;
                // OnConvertProgress uses it for the "n / total" text and the overall bar.
                iSelectedCur++;

                // get selected entry
                PhotoFileListData.PhotoFileListItem photoItem = (listViewPhoto.ItemsSource as System.Collections.ObjectModel.ObservableCollection<PhotoFileListData.PhotoFileListItem>)[iCurConvertIndex];

                if (mainWindow.ucBatchProcessing.checkBox_UseSourceFolder.IsChecked.Value)
                {
                    // The folder is cut from the source path, up to and including the last
                    // backslash: "C:\Pics\a.jpg" gives "C:\Pics\". It is written into the text
                    // box, so it is still there after the batch ends.
                    TextboxConvertPath.Text = photoItem.FileLink.Remove(photoItem.FileLink.LastIndexOf("\\") + 1);
                }

                // set end of string
                if (!TextboxConvertPath.Text.EndsWith("\\"))
                {
                    // A trailing backslash is needed so that the concatenation below forms a valid
                    // path.
                    TextboxConvertPath.Text += "\\";
                }

                // copy format from settings
                comboFormat.SelectedIndex = mainWindow.ucSettings.comboFormat.SelectedIndex;

                // The destination is folder + FileName + "." + lowercase format. For example,
                // folder "C:\Out\", FileName "holiday" and format "JPG" give "C:\Out\holiday.jpg".
                string sOutputFormat = (String)((ComboBoxItem)comboFormat.Items[comboFormat.SelectedIndex]).Content;
                string tmpFilePath = photoItem.FileLink;
                string sDestinationPath = TextboxConvertPath.Text + photoItem.FileName + "." + sOutputFormat.ToLower();

                // send conversion
                string sSizeSelection = (String)((ComboBoxItem)comboSize.Items[comboSize.SelectedIndex]).Content;

                // Parsed the same way as in ConvertCurrentFile; text without " x " throws here.
                int iTargetX = System.Convert.ToInt32(sSizeSelection.Remove(sSizeSelection.IndexOf(" x ")));
                int iTargetY = System.Convert.ToInt32(sSizeSelection.Remove(0, sSizeSelection.IndexOf(" x ") + 3));

                // pseudo progress
                switch (m_nPseudoProgress)
                {
                    // Each call moves the pseudo-progress value through 0, 50 and 100 before it
                    // wraps.
                    case 0:
                        m_nPseudoProgress = 50;
                        break;
                    case 50:
                        m_nPseudoProgress = 100;
                        break;
                    default:
                        m_nPseudoProgress = 0;
                        break;
                }

                // check option for size
                bool bResize = false;
                // When the display size is not changed, each item keeps its own dimensions.
                if (checkChangeDisplaysize.IsChecked == true)
                {
                    bResize = false;
                }
                else
                {
                    iTargetX = photoItem.nWidth;
                    iTargetY = photoItem.nHeight;
                    bResize = true;
                }
                bResize = true;             // force to write supported pictures

                bool bRadio_StretchBorder = radioStretchBorder.IsChecked.Value;
                bool bRadio_CutBorder = radioCutBorder.IsChecked.Value;
                bool bRadio_BlackBorder = radioBlackBorder.IsChecked.Value;

                int iClipMode = comboScaling.SelectedIndex + 1;

                // Quality, border, clip mode and enhancement are read again for every item, so
                // changes to the settings made during a run take effect on the next file.
                int iQuality = (int)mainWindow.ucSettings.jpegQualitySlider.Value;

                bool bEnhance = false;
                int iEnhancement = 0;
                bool bUseAutoColor = false;
                // Per-photo enhancement takes priority over the global options, as in
                // ConvertCurrentFile.
                if (photoItem.IsSingleSelect)
                {
                    bEnhance = true;
                    iEnhancement = photoItem.SingleEnhanceValue + iEnhanceOffset;
                    bUseAutoColor = photoItem.AutoColorSingle;
                }
                else
                {
                    if (checkEnhance.IsChecked == true)
                    {
                        if (checkAutoOptimize.IsChecked == true)
                        {
                            bEnhance = true;
                            iEnhancement = 100;
                            bUseAutoColor = true;
                        }
                        else
                        {
                            bEnhance = true;
                            iEnhancement = (int)(qualitySlider.Value + iEnhanceOffset);
                            bUseAutoColor = checkAutoColor.IsChecked.Value;
                        }
                    }
                }

                bEnhance = true;                // force to write supported pictures

                int iRotation = photoItem.Angle;

                bool bUseWhiteBgColor = false;
                if (mainWindow.ucSettings.radioUseWhiteBorder.IsChecked == true)
                {
                    bUseWhiteBgColor = true;
                }

                // The naming choice comes from the settings control: keep the source name, and
                // optionally add a custom string.
                bool bUseSourceFilename = false;
                if (mainWindow.ucSettings.radioKeepName.IsChecked == true)
                {
                    bUseSourceFilename = true;
                }

                string sAddCustomString = null;
                if (mainWindow.ucSettings.radioAddCustom.IsChecked == true)
                {
                    // get and remove invalid filename signs
                    sAddCustomString = mainWindow.ucSettings.txtCustomString.Text;

                    // The nine characters Windows forbids in file names are removed, so
                    // "_v1:final?" becomes "_v1final".
                    sAddCustomString = sAddCustomString.Replace("\\", "");
                    sAddCustomString = sAddCustomString.Replace("/", "");
                    sAddCustomString = sAddCustomString.Replace(":", "");
                    sAddCustomString = sAddCustomString.Replace("*", "");
                    sAddCustomString = sAddCustomString.Replace("?", "");
                    sAddCustomString = sAddCustomString.Replace("\"", "");
                    sAddCustomString = sAddCustomString.Replace("<", "");
                    sAddCustomString = sAddCustomString.Replace(">", "");
                    sAddCustomString = sAddCustomString.Replace("|", "");
                }

                // Unlike ConvertCurrentFile, this call passes the settings' keep-name choice and
                // the cleaned custom string.
                PicConverter pc = new PicConverter(this, tmpFilePath, sDestinationPath, bEnhance, iEnhancement, bUseAutoColor, iTargetX, iTargetY, iClipMode, iQuality, sOutputFormat, m_nPseudoProgress, bResize, bRadio_BlackBorder, bRadio_CutBorder, bRadio_StretchBorder, iRotation, false, bUseWhiteBgColor, bUseSourceFilename, sAddCustomString, mainWindow.g_sAppTitle);
                pc.convertFile();
            }
            else
            {
                // write progress finish information
                // reset counters
                iCurConvertIndex = 0;
                // Reached when no selected item remains or cancel was requested. The counters are
                // reset so that the next run starts from zero.
                iSelectedAll = 0;
                iSelectedCur = 0;

                progConvertCurrent.Value = 0;
                progConvertAll.Value = 0;

                // prepare localized convert
                String sIniFilename = AppDomain.CurrentDomain.BaseDirectory;
                // The finish text is localized and read again from the same config file.
                sIniFilename += "PhotoLite.xml";
                XmlDocument xmlDoc2 = new XmlDocument();
                xmlDoc2.XmlResolver = null;

                xmlDoc2.Load(sIniFilename);
                XmlElement xmlRoot = xmlDoc2.DocumentElement;

                XmlNode node = xmlRoot.SelectSingleNode("/PhotoLite/Convert/Progress/@TXT_INFO_DONE");
                txtConvertStatus.Text = node.Value;

                txtInfoFile.Text = "-";
                txtConvertAll.Text = "100%";

                btnConvertDone.Visibility = Visibility.Visible;
                btnCancelConvert.Visibility = Visibility.Hidden;

                // Clearing the flag allows a new start; the panel itself stays up until Done is
                // clicked, unless cancel already hid it.
                this.bConverting = false;

                // After a cancel, the file last reported through OnConvertProgress is deleted. The
                // cancel click only sets the flag, so the file that was in progress may have been
                // written in part.
                if (this.bConvertCanceled == true)
                {
                    this.bConvertCanceled = false;

                    // remove partial written file
                    System.IO.File.Delete(sCurConvertPath);
                }
                else
                {
                    // The beep and the shutdown run only when the batch was not canceled. "-s -f
                    // -t 0" asks Windows shutdown to power off at once, closing applications by
                    // force.
                    if (mainWindow.ucSettings.checkBoxAudioSignal.IsChecked == true) System.Media.SystemSounds.Beep.Play();
                    if (checkBoxShutdown.IsChecked == true) Process.Start("Shutdown", "-s -f -t 0");
                }

                sCurConvertPath = null;

            }
        }

        private void ConvertFile(PhotoFileListData.PhotoFileListItem photoItem)
        {
        }     

        /// <summary>
        /// Records the output path and refreshes the info fields and both progress bars for the
        /// file being converted.
        /// </summary>
        public void OnConvertProgress(int iProgressValue, string outputfile)
        {
            // to be able to delete the document
            sCurConvertPath = outputfile;

            // Update Infos
            // load file name
            string sFilename = outputfile.Remove(0, outputfile.LastIndexOf("\\") + 1);

            // prepare
            String sIniFilename = AppDomain.CurrentDomain.BaseDirectory;
            sIniFilename += "PhotoLite.xml";
            XmlDocument xmlDoc = new XmlDocument();
            xmlDoc.XmlResolver = null;
            xmlDoc.Load(sIniFilename);
            XmlElement xmlRoot = xmlDoc.DocumentElement;

            int nCurCount = iSelectedCur;

            txtInfoFile.Text = nCurCount + " / " + iSelectedAll + ", " + sFilename;
            XmlNode node = xmlRoot.SelectSingleNode("/PhotoLite/Convert/Information/@TXT_RESOLUTION");

            txtInfoFormat.Text = (String)((ComboBoxItem)comboFormat.Items[comboFormat.SelectedIndex]).Content;

            // get displaySize
            if (checkChangeDisplaysize.IsChecked == true)
            {
                txtInfoResolution.Text = (String)((ComboBoxItem)comboSize.Items[comboSize.SelectedIndex]).Content;
            }
            else
            {
                txtInfoResolution.Text = "-";
            }

            txtInfoQuality.Text = txtTabOptimize.Text;

            // set used optimization
            if (bEnhanceAll)
            {
                XmlNode node2 = xmlRoot.SelectSingleNode("/PhotoLite/Convert/Photo/@TXT_ENHANCE_AUTOCOLOR");

                string sAutoColor = node2.Value;
                if (!bAutoColorAll) sAutoColor = "-";

                string sQuality = checked((int)qualitySlider.Value).ToString() + " % " + sAutoColor;
                txtInfoQuality.Text = sQuality;

                if (bAutoOptimize)
                {
                    XmlNode node3 = xmlRoot.SelectSingleNode("/PhotoLite/Convert/Photo/@TXT_ENHANCE_AUTO_OPTIMIZE");
                    txtInfoQuality.Text = node3.Value;
                }
            }
            else
            {
                txtInfoQuality.Text = "-";
            }

            progConvertCurrent.Value = iProgressValue;

            // update progress all
            progConvertAll.Minimum = 0;
            // Each selected item is given 100 units on the overall bar. With 3 items, the second
            // at 40 %, the maximum is 300 and the value is 100 + 40 = 140. checked makes an
            // overflow throw instead of wrapping.
            progConvertAll.Maximum = checked(iSelectedAll * 100);

            progConvertAll.Value = checked((iSelectedCur - 1) * 100 + iProgressValue);

            int ctmp = 100;
            if (iSelectedAll > 0)
            {
                // The percent text is the overall value divided by the item count, truncated: 140
                // / 3 gives 46. With no items the text stays at 100.
                ctmp = checked((int)(progConvertAll.Value / iSelectedAll));
            }

            txtConvertAll.Text = ctmp + " %";
        }

        /// <summary>
        /// Finishes one file: on success it fills the bar and optionally copies the source's
        /// timestamps, then advances the index and runs the next step.
        /// </summary>
        public void OnConvertStop()
        {
            // copy file dates of the source if enabled
            if (!bConvertCanceled)
            {
                progConvertCurrent.Value = 100;

                if (mainWindow.ucSettings.checkBoxKeepDate.IsChecked == true)
                {
                    try
                    {
                        FileInfo newFile = new FileInfo(sCurConvertPath);

                        // iCurConvertIndex still points at the item just converted, because it is
                        // incremented only after this block.
                        PhotoFileListData.PhotoFileListItem srcfile = (listViewPhoto.ItemsSource as System.Collections.ObjectModel.ObservableCollection<PhotoFileListData.PhotoFileListItem>)[iCurConvertIndex];

                        newFile.CreationTime = srcfile.CreateTime;
                        newFile.LastWriteTime = srcfile.WriteTime;
                        newFile.LastAccessTime = srcfile.AccessTime;
                    }
                    catch (Exception)
                    {

                    }
                }
            }
            else
            {
                progConvertCurrent.Value = 0;
            }

            // try next entry
            iCurConvertIndex++;
            // After a cancel, this call reaches the finish branch, which deletes the partial
            // output.
            ConvertFileList();
        }

        #endregion

        #region --- EVENT HANDLING

        /// <summary>
        /// Lets the user pick the output folder. The dialog starts at stdUserFolder, or at the
        /// current path if that folder exists.
        /// </summary>
        public void btnTargetPath_Click(object sender, RoutedEventArgs e)
        {
            System.Windows.Forms.FolderBrowserDialog fb = new System.Windows.Forms.FolderBrowserDialog();
            fb.SelectedPath = stdUserFolder;

            // if defined -> set path to output fb
            if (TextboxConvertPath.Text != null)
            {
                if (Directory.Exists(TextboxConvertPath.Text)) fb.SelectedPath = TextboxConvertPath.Text;
            }

            System.Windows.Forms.DialogResult result = fb.ShowDialog();

            if (result != System.Windows.Forms.DialogResult.OK) return;

            // show path convert textbox
            string sPathShowName = fb.SelectedPath;

            // \ - end set
            string sEndBackslash = sPathShowName.Remove(0, sPathShowName.Length - 1);

            if (sEndBackslash != "\\")
            {
                sPathShowName += "\\";
            }

            TextboxConvertPath.Text = sPathShowName;
            this.btnTargetPath.ToolTip = sPathShowName;

            // sinc converter
            mainWindow.ucBatchProcessing.TextboxConvertPath.Text = sPathShowName;
        }

        /// <summary>
        /// Restores the window at once, while the current file may still be converting; bConverting
        /// stays true until ConvertFileList reaches its finish branch.
        /// </summary>
        private void btnCancelConvert_Click(object sender, RoutedEventArgs e)
        {
            // just remember the click - processing stops in ConvertFileList
            bConvertCanceled = true;

            border_Convert.Visibility = Visibility.Hidden;
            // re-enable Gui
            rect_DisableGui.Visibility = Visibility.Hidden;
            stackProfiles.Visibility = Visibility.Visible;
            mainWindow.mainMenu_OpenFile.IsEnabled = true;
            mainWindow.mainMenu_SaveFile.IsEnabled = true;
            mainWindow.mainMenu_BatchProcessing.IsEnabled = true;

            mainWindow.MakeVisible(this);
        }

        private void btnOpenOutputPath_Click(object sender, RoutedEventArgs e)
        {
            // Starting a folder path hands it to the shell, which under .NET Framework defaults
            // opens it in Explorer.
            System.Diagnostics.Process.Start(TextboxConvertPath.Text);
        }

        /// <summary>
        /// Restores the same window state as the cancel handler, but without setting the cancel
        /// flag.
        /// </summary>
        private void btnConvertDone_Click(object sender, RoutedEventArgs e)
        {
            border_Convert.Visibility = Visibility.Hidden;
            // re-enable Gui
            rect_DisableGui.Visibility = Visibility.Hidden;
            stackProfiles.Visibility = Visibility.Visible;
            mainWindow.mainMenu_OpenFile.IsEnabled = true;
            mainWindow.mainMenu_SaveFile.IsEnabled = true;
            mainWindow.mainMenu_BatchProcessing.IsEnabled = true;

            // show previous view
            mainWindow.MakeVisible(this);
        }

        #endregion

        #region --- THUMBNAILS AND COMPARE ------------------------------

        private void LoadThumbnails()
        {
        }

        private void bgThumbnail_DoWork(object sender, DoWorkEventArgs e)
        {
            // Runs on the worker thread, so only loading happens here; the UI is updated in the
            // completion handler.
            curThumb.LoadThumb();
        }

        private void bgThumbnail_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // RunWorkerCompleted is raised on the thread that started the worker, so SetThumb can
            // touch controls when the worker was started from the UI.
            curThumb.SetThumb();
        }

        private void button_SaveFile_Click(object sender, RoutedEventArgs e)
        {
        }

        /// <summary>
        /// While the left button is held, the right pane shows the original image and its label in
        /// place of the preview, for a side-by-side compare. Nothing changes while the default
        /// image is loaded.
        /// </summary>
        private void grid_PreviewImgContainer_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (!m_bDefaultImageLoaded)
            {
                txt_PreviewRight.Visibility = Visibility.Hidden;
                txt_OriginalRight.Visibility = Visibility.Visible;
                imgDualOriginal_Copy.Visibility = Visibility.Visible;
            }
        }

        private void grid_PreviewImgContainer_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // Releasing the button hides the original copy again and brings back the preview
            // label.
            if (!m_bDefaultImageLoaded)
            {
                txt_OriginalRight.Visibility = Visibility.Hidden;
                txt_PreviewRight.Visibility = Visibility.Visible;
                imgDualOriginal_Copy.Visibility = Visibility.Hidden;
            }
        }
        #endregion


    }

}
