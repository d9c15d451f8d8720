/*
 * Drives the photo viewer's display modes, mouse panning and per-photo edit row for this partial
 * UserControl. The three view buttons and the three size buttons each act as a radio group. A
 * click records the mode in eViewType or eViewSize, moves the glowSelect effect to the chosen
 * button, reconfigures the grids, scroll viewers and images, and sets the tab label from
 * PhotoLite.xml. Panning shares refPoint, hInitOffset and vInitOffset: the left-button-down
 * handler on a pane fills them, and the MouseMove handlers of that pane and its partner read them.
 * Edit actions change the selected PhotoFileListItem (Angle, IsSingleSelect, SingleEnhanceValue)
 * and then redraw through EnhancePreview and OriginalPreview, but only while neither bgPreview nor
 * bgEnhance is busy.
 */
using System;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Input;

using LibPPImageProcessor;
using EMRegSysLib;

using PhotoFileListData;

namespace PhotoLite
{
    /// <summary>
    /// ctrlConvertPhoto.xaml 
    /// </summary>
    public partial class ctrlConvertPhoto : UserControl
    {        
        #region View event handlers
        /// <summary>
        /// Selects the single-pane mode: only this button gets the glowSelect effect and only
        /// gridCompareView is Visible. btnToggleCompare is shown here and hidden by the other two
        /// modes, because its press-and-hold handlers only swap the single-pane images.
        /// </summary>
        public void btnViewCompare_Click(object sender, RoutedEventArgs e)
        {
            eViewType = ViewType.Single;

            btnViewCompare.BitmapEffect = ((System.Windows.Media.Effects.OuterGlowBitmapEffect)(this.FindResource("glowSelect")));
            btnViewDual.BitmapEffect = null;
            btnViewSplit.BitmapEffect = null;

            gridCompareView.Visibility = Visibility.Visible;
            gridDualView.Visibility = Visibility.Hidden;
            gridSplitView.Visibility = Visibility.Hidden;

            btnToggleCompare.Visibility = Visibility.Visible;

            // The label is read from PhotoLite.xml in the application base directory on every
            // click. The attribute under /PhotoLite/Menu must exist, because its Value is read
            // with no null check.
            string sName = System.AppDomain.CurrentDomain.BaseDirectory;
            sName += "PhotoLite.xml";
            System.Xml.XmlDocument xd = new System.Xml.XmlDocument();
            xd.Load(sName);
            System.Xml.XmlElement root = xd.DocumentElement;
            System.Xml.XmlNode nodeOne = root.SelectSingleNode("/PhotoLite/Menu/@MENU_VIEW_SINGLE");
            txtTabView.Text = nodeOne.Value;
        }
        /// <summary>
        /// Same steps as btnViewCompare_Click, for gridDualView and the MENU_VIEW_DUAL label;
        /// btnToggleCompare is hidden.
        /// </summary>
        public void btnViewDual_Click(object sender, RoutedEventArgs e)
        {
            eViewType = ViewType.Dual;

            btnViewCompare.BitmapEffect = null;
            btnViewDual.BitmapEffect = ((System.Windows.Media.Effects.OuterGlowBitmapEffect)(this.FindResource("glowSelect")));
            btnViewSplit.BitmapEffect = null;

            gridCompareView.Visibility = Visibility.Hidden;
            gridDualView.Visibility = Visibility.Visible;
            gridSplitView.Visibility = Visibility.Hidden;

            btnToggleCompare.Visibility = Visibility.Hidden;

            string sName = System.AppDomain.CurrentDomain.BaseDirectory;
            sName += "PhotoLite.xml";
            System.Xml.XmlDocument xd = new System.Xml.XmlDocument();
            xd.Load(sName);
            System.Xml.XmlElement root = xd.DocumentElement;
            System.Xml.XmlNode nodeOne = root.SelectSingleNode("/PhotoLite/Menu/@MENU_VIEW_DUAL");
            txtTabView.Text = nodeOne.Value;
        }
        /// <summary>
        /// Same steps as btnViewCompare_Click, for gridSplitView and the MENU_VIEW_SPLIT label;
        /// btnToggleCompare is hidden.
        /// </summary>
        public void btnViewSplit_Click(object sender, RoutedEventArgs e)
        {
            eViewType = ViewType.Split;

            btnViewCompare.BitmapEffect = null;
            btnViewDual.BitmapEffect = null;
            btnViewSplit.BitmapEffect = ((System.Windows.Media.Effects.OuterGlowBitmapEffect)(this.FindResource("glowSelect")));

            gridCompareView.Visibility = Visibility.Hidden;
            gridDualView.Visibility = Visibility.Hidden;
            gridSplitView.Visibility = Visibility.Visible;

            btnToggleCompare.Visibility = Visibility.Hidden;

            string sName = System.AppDomain.CurrentDomain.BaseDirectory;
            sName += "PhotoLite.xml";
            System.Xml.XmlDocument xd = new System.Xml.XmlDocument();
            xd.Load(sName);
            System.Xml.XmlElement root = xd.DocumentElement;
            System.Xml.XmlNode nodeOne = root.SelectSingleNode("/PhotoLite/Menu/@MENU_VIEW_SPLIT");
            txtTabView.Text = nodeOne.Value;
        }

        /// <summary>
        /// Full-size mode applies to all six images at once, whichever view grid is visible, so
        /// switching views later keeps the size mode.
        /// </summary>
        public void btnViewFullSize_Click(object sender, RoutedEventArgs e)
        {
            eViewSize = ViewSize.Full;
            
            btnViewFullSize.BitmapEffect = ((System.Windows.Media.Effects.OuterGlowBitmapEffect)(this.FindResource("glowSelect")));
            btnViewFillSize.BitmapEffect = null;
            btnViewFitSize.BitmapEffect = null;

            string sName = System.AppDomain.CurrentDomain.BaseDirectory;
            sName += "PhotoLite.xml";
            System.Xml.XmlDocument xd = new System.Xml.XmlDocument();
            xd.Load(sName);
            System.Xml.XmlElement root = xd.DocumentElement;
            System.Xml.XmlNode nodeOne = root.SelectSingleNode("/PhotoLite/Menu/@MENU_VIEW_FULLSIZE");
            txtTabViewSize.Text = nodeOne.Value;
                               
            // With ScrollBarVisibility.Hidden a ScrollViewer still measures its content without a
            // limit in that direction and can be scrolled in code. This is what lets the drag
            // handlers below pan an image larger than the pane, with no visible bars.
            scrollSinglePreview.HorizontalScrollBarVisibility = ScrollBarVisibility.Hidden;
            scrollSinglePreview.VerticalScrollBarVisibility = ScrollBarVisibility.Hidden;
            scrollSingleOriginal.HorizontalScrollBarVisibility = ScrollBarVisibility.Hidden;
            scrollSingleOriginal.VerticalScrollBarVisibility = ScrollBarVisibility.Hidden;

            scrollDualPreview.HorizontalScrollBarVisibility = ScrollBarVisibility.Hidden;
            scrollDualPreview.VerticalScrollBarVisibility = ScrollBarVisibility.Hidden;
            scrollDualOriginal.HorizontalScrollBarVisibility = ScrollBarVisibility.Hidden;
            scrollDualOriginal.VerticalScrollBarVisibility = ScrollBarVisibility.Hidden;

            scrollSplitPreview.HorizontalScrollBarVisibility = ScrollBarVisibility.Hidden;
            scrollSplitPreview.VerticalScrollBarVisibility = ScrollBarVisibility.Hidden;
            scrollSplitOriginal.HorizontalScrollBarVisibility = ScrollBarVisibility.Hidden;
            scrollSplitOriginal.VerticalScrollBarVisibility = ScrollBarVisibility.Hidden;

            // The content is unconstrained, so the images keep their natural pixel size. The
            // Stretch values here matter only if a size is imposed on them.
            imgSingleOriginal.Stretch = Stretch.Fill;
            imgSinglePreview.Stretch = Stretch.None;
            imgDualOriginal.Stretch = Stretch.Fill;
            imgDualPreview.Stretch = Stretch.None;
            imgSplitOriginal.Stretch = Stretch.Fill;
            imgSplitPreview.Stretch = Stretch.None;

            // NaN means Auto in WPF. It clears any explicit Width or Height, so layout and Stretch
            // alone decide the size; the Fill and Fit handlers reset it the same way.
            imgSingleOriginal.Width = double.NaN;
            imgSingleOriginal.Height = double.NaN;
            imgSinglePreview.Width = double.NaN;
            imgSinglePreview.Height = double.NaN;
            imgDualOriginal.Width = double.NaN;
            imgDualOriginal.Height = double.NaN;
            imgDualPreview.Width = double.NaN;
            imgDualPreview.Height = double.NaN;
            imgSplitOriginal.Width = double.NaN;
            imgSplitOriginal.Height = double.NaN;
            imgSplitPreview.Width = double.NaN;
            imgSplitPreview.Height = double.NaN;
        }
        /// <summary>
        /// Fill mode crops instead of scrolling: the image covers the whole pane with its aspect
        /// ratio kept.
        /// </summary>
        public void btnViewFillSize_Click(object sender, RoutedEventArgs e)
        {
            eViewSize = ViewSize.Fill;
            
            btnViewFullSize.BitmapEffect = null;
            btnViewFillSize.BitmapEffect = ((System.Windows.Media.Effects.OuterGlowBitmapEffect)(this.FindResource("glowSelect")));
            btnViewFitSize.BitmapEffect = null;

            string sName = System.AppDomain.CurrentDomain.BaseDirectory;
            sName += "PhotoLite.xml";
            System.Xml.XmlDocument xd = new System.Xml.XmlDocument();
            xd.Load(sName);
            System.Xml.XmlElement root = xd.DocumentElement;
            System.Xml.XmlNode nodeOne = root.SelectSingleNode("/PhotoLite/Menu/@MENU_VIEW_FILLSIZE");
            txtTabViewSize.Text = nodeOne.Value;

            // Disabled, unlike Hidden, limits the content to the viewport size. The images must
            // then fit the pane, and panning has nothing left to scroll.
            scrollSinglePreview.HorizontalScrollBarVisibility = ScrollBarVisibility.Disabled;
            scrollSinglePreview.VerticalScrollBarVisibility = ScrollBarVisibility.Disabled;
            scrollSingleOriginal.HorizontalScrollBarVisibility = ScrollBarVisibility.Disabled;
            scrollSingleOriginal.VerticalScrollBarVisibility = ScrollBarVisibility.Disabled;

            scrollDualPreview.HorizontalScrollBarVisibility = ScrollBarVisibility.Disabled;
            scrollDualPreview.VerticalScrollBarVisibility = ScrollBarVisibility.Disabled;
            scrollDualOriginal.HorizontalScrollBarVisibility = ScrollBarVisibility.Disabled;
            scrollDualOriginal.VerticalScrollBarVisibility = ScrollBarVisibility.Disabled;

            scrollSplitPreview.HorizontalScrollBarVisibility = ScrollBarVisibility.Disabled;
            scrollSplitPreview.VerticalScrollBarVisibility = ScrollBarVisibility.Disabled;
            scrollSplitOriginal.HorizontalScrollBarVisibility = ScrollBarVisibility.Disabled;
            scrollSplitOriginal.VerticalScrollBarVisibility = ScrollBarVisibility.Disabled;

            // UniformToFill scales until both dimensions cover the pane and clips the overflow.
            // For example, a 400x300 image in a 200x200 pane is scaled to about 267x200, and the
            // sides are cut.
            imgSingleOriginal.Stretch = Stretch.UniformToFill;
            imgSinglePreview.Stretch = Stretch.UniformToFill;
            imgDualOriginal.Stretch = Stretch.UniformToFill;
            imgDualPreview.Stretch = Stretch.UniformToFill;
            imgSplitOriginal.Stretch = Stretch.UniformToFill;
            imgSplitPreview.Stretch = Stretch.UniformToFill;

            imgSingleOriginal.Width = double.NaN;
            imgSingleOriginal.Height = double.NaN;
            imgSinglePreview.Width = double.NaN;
            imgSinglePreview.Height = double.NaN;
            imgDualOriginal.Width = double.NaN;
            imgDualOriginal.Height = double.NaN;
            imgDualPreview.Width = double.NaN;
            imgDualPreview.Height = double.NaN;
            imgSplitOriginal.Width = double.NaN;
            imgSplitOriginal.Height = double.NaN;
            imgSplitPreview.Width = double.NaN;
            imgSplitPreview.Height = double.NaN;
        }
        /// <summary>
        /// Fit mode shows the whole image inside the pane, with its aspect ratio kept.
        /// </summary>
        public void btnViewFitSize_Click(object sender, RoutedEventArgs e)
        {
            eViewSize = ViewSize.Fit;
            
            btnViewFullSize.BitmapEffect = null;
            btnViewFillSize.BitmapEffect = null;
            btnViewFitSize.BitmapEffect = ((System.Windows.Media.Effects.OuterGlowBitmapEffect)(this.FindResource("glowSelect")));
            
            string sName = System.AppDomain.CurrentDomain.BaseDirectory;
            sName += "PhotoLite.xml";
            System.Xml.XmlDocument xd = new System.Xml.XmlDocument();
            xd.Load(sName);
            System.Xml.XmlElement root = xd.DocumentElement;
            System.Xml.XmlNode nodeOne = root.SelectSingleNode("/PhotoLite/Menu/@MENU_VIEW_FITSIZE");
            txtTabViewSize.Text = nodeOne.Value;

            scrollSinglePreview.HorizontalScrollBarVisibility = ScrollBarVisibility.Disabled;
            scrollSinglePreview.VerticalScrollBarVisibility = ScrollBarVisibility.Disabled;
            scrollSingleOriginal.HorizontalScrollBarVisibility = ScrollBarVisibility.Disabled;
            scrollSingleOriginal.VerticalScrollBarVisibility = ScrollBarVisibility.Disabled;

            scrollDualPreview.HorizontalScrollBarVisibility = ScrollBarVisibility.Disabled;
            scrollDualPreview.VerticalScrollBarVisibility = ScrollBarVisibility.Disabled;
            scrollDualOriginal.HorizontalScrollBarVisibility = ScrollBarVisibility.Disabled;
            scrollDualOriginal.VerticalScrollBarVisibility = ScrollBarVisibility.Disabled;

            scrollSplitPreview.HorizontalScrollBarVisibility = ScrollBarVisibility.Disabled;
            scrollSplitPreview.VerticalScrollBarVisibility = ScrollBarVisibility.Disabled;
            scrollSplitOriginal.HorizontalScrollBarVisibility = ScrollBarVisibility.Disabled;
            scrollSplitOriginal.VerticalScrollBarVisibility = ScrollBarVisibility.Disabled;
            
            // Uniform scales until the larger side fits. For example, a 400x300 image in a 200x200
            // pane becomes 200x150, leaving empty bands above and below.
            imgSingleOriginal.Stretch = Stretch.Uniform;
            imgSinglePreview.Stretch = Stretch.Uniform;
            imgDualOriginal.Stretch = Stretch.Uniform;
            imgDualPreview.Stretch = Stretch.Uniform;
            imgSplitOriginal.Stretch = Stretch.Uniform;
            imgSplitPreview.Stretch = Stretch.Uniform;

            imgSingleOriginal.Width = double.NaN;
            imgSingleOriginal.Height = double.NaN;
            imgSinglePreview.Width = double.NaN;
            imgSinglePreview.Height = double.NaN;
            imgDualOriginal.Width = double.NaN;
            imgDualOriginal.Height = double.NaN;
            imgDualPreview.Width = double.NaN;
            imgDualPreview.Height = double.NaN;
            imgSplitOriginal.Width = double.NaN;
            imgSplitOriginal.Height = double.NaN;
            imgSplitPreview.Width = double.NaN;
            imgSplitPreview.Height = double.NaN;
        }

        /// <summary>
        /// Press-and-hold compare: while the left button is down on the compare button, the single
        /// pane shows the original and its caption. The Preview (tunnelling) event runs before the
        /// button itself handles the press.
        /// </summary>
        private void btnViewCompare_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            //show original
            imgSingleOriginal.Visibility = Visibility.Visible;
            imgSinglePreview.Visibility = Visibility.Hidden;
            txtCompareEnhanced.Visibility = Visibility.Hidden;
            txtCompareOriginal.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// Releasing the button restores the enhanced preview. This handler and the one above are
        /// the only ones here that switch which single-pane image is visible.
        /// </summary>
        private void btnViewCompare_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            //show preview
            imgSinglePreview.Visibility = Visibility.Visible;
            imgSingleOriginal.Visibility = Visibility.Hidden;
            txtCompareEnhanced.Visibility = Visibility.Visible;
            txtCompareOriginal.Visibility = Visibility.Hidden;
        }

        /// <summary>
        /// Starts a drag on the single preview pane. The cursor position and the pane's current
        /// scroll offsets go into the shared fields that every MouseMove handler in this region
        /// reads.
        /// </summary>
        private void imgSinglePreview_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // GetPosition(null) measures from the root element rather than the image. The
            // reference point then stays fixed while the image moves under the cursor.
            refPoint = Mouse.GetPosition(null);

            hInitOffset = scrollSinglePreview.HorizontalOffset;
            vInitOffset = scrollSinglePreview.VerticalOffset;

            // Marking the event handled stops it from routing further up the tree to elements that
            // might act on the same click.
            e.Handled = true;
        }

        private void imgSinglePreview_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {

        }

        private void imgSinglePreview_MouseMove(object sender, MouseEventArgs e)
        {
            if (Mouse.LeftButton == MouseButtonState.Pressed)
            {
                // Keeps the original pane panned in step with the preview.
                // imgSingleOriginal_MouseMove never calls back, so no guard is needed. It reuses
                // refPoint and the offsets captured from scrollSinglePreview, so both panes land on
                // the same offset.
                imgSingleOriginal_MouseMove(sender,e);

                Point point_end = Mouse.GetPosition(null);

                // New offset = start offset + (press point − current point), so the content
                // follows the cursor. Example: pressed at X=100 with hInitOffset=40, now at X=130,
                // gives 100−130+40 = 10; the view scrolls left by 30.
                double horizontal_offset = refPoint.X - point_end.X + hInitOffset;
                double vertical_offset = refPoint.Y - point_end.Y + vInitOffset;

                // Negative results are skipped, not clamped. With hInitOffset=20, pressing at
                // X=100 and moving to X=150 gives −30, and the view stays at its last applied
                // offset instead of snapping to 0.
                if (horizontal_offset >= 0)
                    scrollSinglePreview.ScrollToHorizontalOffset(horizontal_offset);
                if (vertical_offset >= 0)
                    scrollSinglePreview.ScrollToVerticalOffset(vertical_offset);
            }
        }

        /// <summary>
        /// Same as the preview down handler, but the start offsets come from scrollSingleOriginal.
        /// </summary>
        private void imgSingleOriginal_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            refPoint = Mouse.GetPosition(null);

            hInitOffset = scrollSingleOriginal.HorizontalOffset;
            vInitOffset = scrollSingleOriginal.VerticalOffset;

            e.Handled = true;
        }

        private void imgSingleOriginal_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {

        }

        /// <summary>
        /// Does not forward to the preview handler, so dragging the original pane moves only that
        /// pane. The original pane is also moved when the preview pane forwards its drag here.
        /// </summary>
        private void imgSingleOriginal_MouseMove(object sender, MouseEventArgs e)
        {
            if (Mouse.LeftButton == MouseButtonState.Pressed)
            {
                Point point_end = Mouse.GetPosition(null);

                double horizontal_offset = refPoint.X - point_end.X + hInitOffset;
                double vertical_offset = refPoint.Y - point_end.Y + vInitOffset;

                if (horizontal_offset >= 0)
                    scrollSingleOriginal.ScrollToHorizontalOffset(horizontal_offset);
                if (vertical_offset >= 0)
                    scrollSingleOriginal.ScrollToVerticalOffset(vertical_offset);
            }
        }

        /// <summary>
        /// Starts a drag on the dual view's original pane. Its offsets become the start offsets for
        /// both dual panes, so any difference between them is lost on the first move.
        /// </summary>
        private void imgDualOriginal_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            refPoint = Mouse.GetPosition(null);

            hInitOffset = scrollDualOriginal.HorizontalOffset;
            vInitOffset = scrollDualOriginal.VerticalOffset;

            e.Handled = true;
        }

        private void imgDualOriginal_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {

        }

        private void imgDualOriginal_MouseMove(object sender, MouseEventArgs e)
        {
            if (Mouse.LeftButton == MouseButtonState.Pressed)
            {
                // sender is null when the preview handler forwards here, and a null sender never
                // equals imgDualOriginal, so the forwarded call does not bounce back.
                // Without this check the two MouseMove handlers would keep calling each other
                // until the stack overflows.
                if (sender == imgDualOriginal)
                    imgDualPreview_MouseMove(null, null);

                Point point_end = Mouse.GetPosition(null);

                double horizontal_offset = refPoint.X - point_end.X + hInitOffset;
                double vertical_offset = refPoint.Y - point_end.Y + vInitOffset;

                if (horizontal_offset >= 0)
                    scrollDualOriginal.ScrollToHorizontalOffset(horizontal_offset);
                if (vertical_offset >= 0)
                    scrollDualOriginal.ScrollToVerticalOffset(vertical_offset);
            }
        }

        private void imgDualPreview_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            refPoint = Mouse.GetPosition(null);

            hInitOffset = scrollDualPreview.HorizontalOffset;
            vInitOffset = scrollDualPreview.VerticalOffset;

            e.Handled = true;
        }

        private void imgDualPreview_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {

        }

        /// <summary>
        /// Pans the dual preview pane and, when the drag started on it, also the original pane. The
        /// two panes apply the same computed offset.
        /// </summary>
        private void imgDualPreview_MouseMove(object sender, MouseEventArgs e)
        {
            if (Mouse.LeftButton == MouseButtonState.Pressed)
            {
                // The forwarding mirrors imgDualOriginal_MouseMove. Passing null for e is
                // harmless, because these handlers read only sender and the global Mouse state.
                if (sender == imgDualPreview)
                    imgDualOriginal_MouseMove(null, null);

                Point point_end = Mouse.GetPosition(null);

                double horizontal_offset = refPoint.X - point_end.X + hInitOffset;
                double vertical_offset = refPoint.Y - point_end.Y + vInitOffset;

                if (horizontal_offset >= 0)
                    scrollDualPreview.ScrollToHorizontalOffset(horizontal_offset);
                if (vertical_offset >= 0)
                    scrollDualPreview.ScrollToVerticalOffset(vertical_offset);
            }
        }

        /// <summary>
        /// Starts a drag on the split view's preview pane. As in the dual view, these offsets drive
        /// both split panes.
        /// </summary>
        private void imgSplitPreview_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            refPoint = Mouse.GetPosition(null);

            hInitOffset = scrollSplitPreview.HorizontalOffset;
            vInitOffset = scrollSplitPreview.VerticalOffset;

            e.Handled = true;
        }

        private void imgSplitPreview_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {

        }

        private void imgSplitPreview_MouseMove(object sender, MouseEventArgs e)
        {
            if (Mouse.LeftButton == MouseButtonState.Pressed)
            {
                // Forwards only when the real event came from imgSplitPreview. The forwarded call
                // arrives with a null sender, which fails the matching check in
                // imgSplitOriginal_MouseMove, so the calls do not repeat.
                if (sender == imgSplitPreview)
                    imgSplitOriginal_MouseMove(null, null);

                Point point_end = Mouse.GetPosition(null);

                double horizontal_offset = refPoint.X - point_end.X + hInitOffset;
                double vertical_offset = refPoint.Y - point_end.Y + vInitOffset;

                if (horizontal_offset >= 0)
                    scrollSplitPreview.ScrollToHorizontalOffset(horizontal_offset);
                if (vertical_offset >= 0)
                    scrollSplitPreview.ScrollToVerticalOffset(vertical_offset);
            }
        }

        private void imgSplitOriginal_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            refPoint = Mouse.GetPosition(null);

            hInitOffset = scrollSplitOriginal.HorizontalOffset;
            vInitOffset = scrollSplitOriginal.VerticalOffset;

            e.Handled = true;
        }

        private void imgSplitOriginal_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {

        }

        /// <summary>
        /// Pans the split original pane and, through the sender check, also the preview pane when
        /// the drag began here.
        /// </summary>
        private void imgSplitOriginal_MouseMove(object sender, MouseEventArgs e)
        {
            if (Mouse.LeftButton == MouseButtonState.Pressed)
            {
                if (sender == imgSplitOriginal)
                    imgSplitPreview_MouseMove(null, null);

                Point point_end = Mouse.GetPosition(null);

                double horizontal_offset = refPoint.X - point_end.X + hInitOffset;
                double vertical_offset = refPoint.Y - point_end.Y + vInitOffset;

                if (horizontal_offset >= 0)
                    scrollSplitOriginal.ScrollToHorizontalOffset(horizontal_offset);
                if (vertical_offset >= 0)
                    scrollSplitOriginal.ScrollToVerticalOffset(vertical_offset);
            }
        }
        #endregion

        #region Edit row event handlers

        /// <summary>
        /// Rotates the selected photo 90° counterclockwise by changing its stored Angle. The pixels
        /// are not touched here; the preview routines redraw from the item.
        /// </summary>
        public void btnEditRotateLeft_Click(object sender, RoutedEventArgs e)
        {
            // make sure there is a photo
            if (listViewPhoto.Items.Count <= 0)
            {
                return;
            }

            // check if selected photo exciess photo number
            if (listViewPhoto.SelectedIndex < 0 || listViewPhoto.SelectedIndex >= listViewPhoto.Items.Count)
            {
                return;
            }

            // make sure photo list has been existing.
            int nPhotoCount = listViewPhoto.Items.Count;
            if (nPhotoCount == 0)
            {
                return;
            }

            // get rotate angle
            int nCurSel = listViewPhoto.SelectedIndex;
            // SelectedIndex is used directly as an index into the ItemsSource collection. This
            // holds only while the list view shows that collection in its own order.
            PhotoFileListItem objFileItem =
                ((ObservableCollection<PhotoFileListItem>)(listViewPhoto.ItemsSource))[nCurSel];
            int nNewAngle = objFileItem.Angle;

            // Subtracting 90 with one wrap: 0 → −90 → 270, 90 → 0, 45 → 315. A single addition of
            // 360 is enough, because the result is at least −90 whenever Angle starts at 0 or
            // more.
            nNewAngle -= 90;
            if (nNewAngle < 0)
            {
                nNewAngle = 360 + nNewAngle;
            }
            
            // The angle is saved on the item and in iCurAngle before the busy check. A click while
            // a worker is running is still recorded; only the redraw for that click is skipped.
            objFileItem.Angle = nNewAngle;
            iCurAngle = nNewAngle;            

            // If either background worker is busy, or reading IsBusy throws, the handler returns
            // without redrawing.
            try
            {
                // update preview windown
                if (true == bgPreview.IsBusy || true == bgEnhance.IsBusy)
                {
                    //avoid user to click too fast to cause drawing error in preview windown
                    return;
                }
            }
            catch
            { 
                return;
            }            
            
            // Redraws the enhanced pane first and then the original pane, so both show the new
            // angle.
            EnhancePreview();
            OriginalPreview();
        }

        /// <summary>
        /// Rotates the selected photo 90° clockwise, with the same guards and redraw rules as
        /// btnEditRotateLeft_Click.
        /// </summary>
        public void btnEditRotateRight_Click(object sender, RoutedEventArgs e)
        {
            // make sure there is a photo
            if (listViewPhoto.Items.Count <= 0)
            {
                return;
            }

            // check if selected photo exciess photo number
            if (listViewPhoto.SelectedIndex < 0 || listViewPhoto.SelectedIndex >= listViewPhoto.Items.Count)
            {
                return;
            }

            // make sure photo list has been existing.
            int nPhotoCount = listViewPhoto.Items.Count;
            if (nPhotoCount == 0)
            {
                return;
            }

            // get rotate angle
            int nCurSel = listViewPhoto.SelectedIndex;
            PhotoFileListItem objFileItem =
                ((ObservableCollection<PhotoFileListItem>)(listViewPhoto.ItemsSource))[nCurSel];
            int nNewAngle = objFileItem.Angle;
            
            // 0 → 90 → 180 → 270 → 0. Any sum at or above 360 resets to 0 rather than subtracting
            // 360, so a stored 300 would become 0, not 30.
            nNewAngle += 90;
            if (nNewAngle >= 360)
            {
                nNewAngle = 0;
            }

            objFileItem.Angle = nNewAngle;
            iCurAngle = nNewAngle;            

            try
            {
                // update preview windown
                if (true == bgPreview.IsBusy || true == bgEnhance.IsBusy)
                {
                    //avoid user to click too fast to cause drawing error in preview windown
                    return;
                }
            }
            catch
            { 
                return;
            }
                        
            EnhancePreview();
            OriginalPreview();
        }

        /// <summary>
        /// Promotes the single-photo settings to every photo. It runs only while single enhance is
        /// checked and a photo is selected, and it ends by turning single enhance off.
        /// </summary>
        private void btnEditUseForAll_Click(object sender, RoutedEventArgs e)
        {
            // not enhance for all is checked, just return
            if (false == checkEnhanceSingle.IsChecked)
            {
                return;
            }

            if (listViewPhoto.Items.Count <= 0)
            {
                return;
            }

            if (listViewPhoto.SelectedIndex < 0 || listViewPhoto.SelectedIndex >= listViewPhoto.Items.Count )
            {
                return;
            }
            
            // bUseForAll stays true while the assignments below raise their Checked and
            // ValueChanged handlers synchronously, so those handlers can tell a bulk apply from a
            // user action.
            bUseForAll = true;
            
            // rotate not for single.
            int nPhotoCount = listViewPhoto.Items.Count;
            // Every item gets iCurAngle, the angle left by the last rotate click. That value is
            // not re-read from the selected item.
            for (int i = 0; i < nPhotoCount; i++)
            {
                PhotoFileListItem objItem = ((ObservableCollection<PhotoFileListItem>)(listViewPhoto.ItemsSource))[i];

                // rotate
                objItem.Angle = iCurAngle;
            }
            
            // enhance
            checkEnhance.IsChecked = true;

            // not optimize
            checkAutoOptimize.IsChecked = false;

            // use single color and auto color
            qualitySlider.Value = qualitySliderSingle.Value;
            // The global quality slider and auto-colour box take the single-photo values, after
            // checkEnhance has been switched on and checkAutoOptimize off.
            checkAutoColor.IsChecked = checkAutoColorSingle.IsChecked;

            // The flag is cleared before unchecking. checkEnhanceSingle_Unchecked then runs as a
            // normal uncheck: it hides the single panel, clears IsSingleSelect on the selected
            // item and redraws.
            bUseForAll = false;
            checkEnhanceSingle.IsChecked = false;
        }

        /// <summary>
        /// Moves the selection one photo back. On the first photo it does nothing, so the selection
        /// does not wrap.
        /// </summary>
        private void btnEditBack_Click(object sender, RoutedEventArgs e)
        {
            // make sure there is a photo
            int nPhotoCount = listViewPhoto.Items.Count;
            if (nPhotoCount <= 0)
            {
                return;
            }

            // check if selected photo exciess photo number
            if (listViewPhoto.SelectedIndex < 0 || listViewPhoto.SelectedIndex >= nPhotoCount)
            {
                return;
            }
                        
            int nCurSel = listViewPhoto.SelectedIndex;

            if (nCurSel - 1 < 0)
            {
                return;
            }

            // Setting SelectedIndex in code does not raise the list's mouse events, so the
            // mouse-up handler that loads the photo is called directly just below.
            listViewPhoto.SelectedIndex = nCurSel - 1;

            // mouse up event has not call, it is not called automatically
            // call this function to show image 
            listViewPhoto_PreviewMouseLeftButtonUp(null, null);			
        }

        /// <summary>
        /// Moves the selection one photo forward. On the last photo it returns without changing
        /// anything.
        /// </summary>
        private void btnEditNext_Click(object sender, RoutedEventArgs e)
        {
            // make sure there is a photo
            int nPhotoCount = listViewPhoto.Items.Count;
            if (nPhotoCount <= 0)
            {
                return;
            }

            // check if selected photo exciess photo number
            if (listViewPhoto.SelectedIndex < 0 || listViewPhoto.SelectedIndex >= nPhotoCount)
            {
                return;
            }
                        
            int nCurSel = listViewPhoto.SelectedIndex;
            
            // Example: with 5 photos and index 4 selected, 4+1 ≥ 5, so there is no move.
            if (nCurSel + 1 >= nPhotoCount)
            {
                return;
            }

            listViewPhoto.SelectedIndex = nCurSel + 1;

            // mouse up event has not call, it is not called automatically
            // call this function to show image 
            listViewPhoto_PreviewMouseLeftButtonUp(null, null);			
        }
        
        /// <summary>
        /// Leaves per-photo enhancement: hides the single-photo panel, clears bEnhanceSingle and
        /// marks the selected item as no longer individually enhanced.
        /// </summary>
        private void checkEnhanceSingle_Unchecked(object sender, RoutedEventArgs e)
        {          
            // single photo enhance don't show
            stackEnhanceSingle.Visibility = Visibility.Hidden;
        
            bEnhanceSingle = false;
            
            // set item not single select            
            int iSel = -1;
            // Reading SelectedIndex is wrapped so that any exception ends the handler before the
            // item is touched.
            try
            {
                iSel = listViewPhoto.SelectedIndex;
            }
            catch
            { 
                return; 
            }

            if (iSel < 0)
            {
                return;
            }

            if (listViewPhoto.Items.Count <= 0)
            {
                return;
            }

            // Only IsSingleSelect is cleared. The item's SingleEnhanceValue stays as it was.
            PhotoFileListItem objFileItem =
                ((ObservableCollection<PhotoFileListItem>)(listViewPhoto.ItemsSource))[iSel];
            objFileItem.IsSingleSelect = false;

            // update preview windown
            try
            {
                //avoid user to click too fast to cause drawing error in preview windown
                if (false == bgPreview.IsBusy && false == bgEnhance.IsBusy)
                {
                    EnhancePreview();
                    OriginalPreview();
                }
            }
            catch
            { 
            }

            // Reached only when a photo is selected. The early returns above leave
            // rectHideOptimize in its current state.
            rectHideOptimize.Visibility = Visibility.Hidden;
        }

        /// <summary>
        /// Enters per-photo enhancement: shows the single panel, sets bEnhanceSingle and marks the
        /// selected item. The checks and redraw are the same as in the Unchecked handler, but the
        /// redraw is skipped if either worker is busy.
        /// </summary>
        private void checkEnhanceSingle_Checked(object sender, RoutedEventArgs e)
        {
            // single photo enhance show
            stackEnhanceSingle.Visibility = Visibility.Visible;            
            
            bEnhanceSingle = true;

            // set item single select            
            int iSel = -1;
            try
            {
                iSel = listViewPhoto.SelectedIndex;
            }
            catch
            {
                return;
            }

            if (iSel < 0)
            {
                return;
            }

            if (listViewPhoto.Items.Count <= 0)
            {
                return;
            }

            PhotoFileListItem objFileItem =
                ((ObservableCollection<PhotoFileListItem>)(listViewPhoto.ItemsSource))[iSel];
            objFileItem.IsSingleSelect = true;
            // The slider position is copied when the box is checked, so the item starts with the
            // value already shown. The (int) cast truncates, for example 12.7 → 12.
            objFileItem.SingleEnhanceValue = (int)qualitySliderSingle.Value;
            
            // update preview windown
            try
            {
                //avoid user to click too fast to cause drawing error in preview windown
                if (false == bgPreview.IsBusy && false == bgEnhance.IsBusy)
                {
                    EnhancePreview();
                    OriginalPreview();
                }
            }
            catch
            {   
            }

            // Shown here and hidden on uncheck. As above, this only happens when a photo is
            // selected.
            rectHideOptimize.Visibility = Visibility.Visible;
        }

        private void qualitySliderSingle_ValueChanged(object sender, RoutedEventArgs e)
        {
        }

        /// <summary>
        /// The single-photo quality is applied when the left button is released over the slider, so
        /// dragging the thumb does not start a redraw on every change.
        /// </summary>
        private void qualitySliderSingle_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            int iSel = -1;
            try
            {
                iSel = listViewPhoto.SelectedIndex;
            }
            catch
            {
                return;
            }
            
            if (iSel < 0)
            {
                return;
            }
            
            if(listViewPhoto.Items.Count <= 0)
            {
                return;
            }

            // set single value and update slider value
            PhotoFileListItem objFileItem =
                ((ObservableCollection<PhotoFileListItem>)(listViewPhoto.ItemsSource))[iSel];
            objFileItem.SingleEnhanceValue = (int)qualitySliderSingle.Value;

            // Two values come from one slider reading. With the slider at 12.7 and iEnhanceOffset
            // 5, the item stores (int)12.7 = 12, while iSliderValueSingle gets (int)(17.7) = 17.
            iSliderValueSingle = (int)(qualitySliderSingle.Value + iEnhanceOffset);
            
            // update preview windown
            try
            {
                // The value is stored before this check. If a worker is busy, the new setting is
                // kept on the item but the panes are not redrawn for this release.
                if (true == bgPreview.IsBusy || true == bgEnhance.IsBusy)
                {
                    //avoid user to click too fast to cause drawing error in preview windown
                    return;
                }
            }
            catch
            { 
                return;
            }

            EnhancePreview();
            OriginalPreview();
        }
        #endregion
    }
}
