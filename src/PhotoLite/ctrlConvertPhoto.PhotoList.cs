/*
 * Manages the photo list of the conversion control. Files can come from dialogs, a folder, the
 * camera window, the command line or drag-and-drop; each becomes a PhotoFileListItem through
 * GetPhotoItem and is added by AddItemToListViews. Two views are kept index-aligned: the detail
 * list bound to an ObservableCollection and the thumbnail view holding one ThumbView per item, so
 * every add and delete touches both at the same position. Selecting a single item in either view
 * is mirrored to the other, loads the item's enhancement settings and starts the enhanced and
 * original previews unless a worker is busy. The bListKeyDown flag suppresses that mirroring and
 * preview work while the delete-key handlers remove items, and emptying the list restores
 * placeholder images and disables the main menus.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Effects;
using System.Windows.Media.Imaging;
using System.Windows.Media.Animation;
using System.Xml;
using System.ComponentModel;

using System.IO;
using System.Diagnostics;
using PhotoLite.Metadata;

namespace PhotoLite
{
    /// <summary>
    /// Interaction logic for ctrlConvertPhoto.xaml
    /// </summary>
    public partial class ctrlConvertPhoto : UserControl
    {
        #region Single Auto Color

        /// <summary>
        /// Turns automatic colour on for the item selected in the detail list and in the class-wide
        /// bAutoColorSingle flag, then redraws both previews. Nothing happens without a selection.
        /// If bgPreview or bgEnhance is still running, the flag is stored but the redraw is
        /// skipped, and nothing queues it for later.
        /// </summary>
        private void checkAutoColorSingle_Checked(object sender, RoutedEventArgs e)
        {
            int iSelectedIndex = -1;
            try
            {
                iSelectedIndex = listViewPhoto.SelectedIndex;
            }
            catch
            {
                return;
            }
            if (iSelectedIndex < 0)
                return;
            if (listViewPhoto.Items.Count <= 0)
                return;

            // The item is fetched from the bound collection by SelectedIndex, which matches the
            // displayed order as long as the view is neither sorted nor filtered.
            PhotoFileListData.PhotoFileListItem photoItem =
                (listViewPhoto.ItemsSource as ObservableCollection<PhotoFileListData.PhotoFileListItem>)[iSelectedIndex];

            photoItem.AutoColorSingle = true;
            bAutoColorSingle = true;

            try
            {
                if (bgPreview.IsBusy || bgEnhance.IsBusy)
                {
                    return;
                }
            }
            catch
            {
                return;
            }
            // The enhanced preview is started before the original one, the same order used by
            // every handler in this file.
            EnhancePreview();
            OriginalPreview();
        }

        /// <summary>
        /// Mirror of the checked handler: it clears the flag on the item and in bAutoColorSingle,
        /// with the same early returns and the same skipped redraw while a worker is busy.
        /// </summary>
        private void checkAutoColorSingle_Unchecked(object sender, RoutedEventArgs e)
        {
            int iSelectedIndex = -1;

            try
            {
                iSelectedIndex = listViewPhoto.SelectedIndex;
            }
            catch
            {
                return;
            }
            if (iSelectedIndex < 0)
                return;
            if (listViewPhoto.Items.Count <= 0)
                return;

            PhotoFileListData.PhotoFileListItem photoItem =
                (listViewPhoto.ItemsSource as ObservableCollection<PhotoFileListData.PhotoFileListItem>)[iSelectedIndex];

            photoItem.AutoColorSingle = false;
            bAutoColorSingle = false;
            try
            {
                if (bgPreview.IsBusy || bgEnhance.IsBusy)
                {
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

        #region Main Lists

        /// <summary>
        /// Returns the text of the first property whose Id equals nPropertyId, decoded with the
        /// system default encoding and with every NUL character stripped, because EXIF text values
        /// end in a zero byte. It returns null when no property matches.
        /// </summary>
        private string ReadExifData(System.Drawing.Imaging.PropertyItem[] items, int nPropertyId)
        {
            foreach (System.Drawing.Imaging.PropertyItem propertyItem in items)
            {
                if (propertyItem.Id == nPropertyId)
                {
                    byte[] data = propertyItem.Value;
                    string result = System.Text.Encoding.Default.GetString(data).Replace("\0", "");
                    return result;
                }
            }
            return null;
        }
        /// <summary>
        /// Fills the capture date, camera, software and GPS fields of photoItem from the image's
        /// property items. Ids not listed leave the item unchanged, and a later property with the
        /// same id overwrites an earlier one.
        /// </summary>
        private void ReadExifData(System.Drawing.Imaging.PropertyItem[] items, PhotoFileListData.PhotoFileListItem photoItem)
        {
            foreach (System.Drawing.Imaging.PropertyItem propertyItem in items)
            {
                switch (propertyItem.Id)
                {
                    case (int)ExifData.DateTime:
                        try
                        {
                            // An EXIF date has the form "YYYY:MM:DD hh:mm:ss". Splitting on colon
                            // and space gives six parts, and only the first three build the date,
                            // so the time of day is dropped.
                            string[] sDate =
                                System.Text.Encoding.Default.GetString(propertyItem.Value).Replace("\0", "").
                                    Split(new char[] { ':', ' ' });

                            DateTime dateCh =
                                new DateTime(Convert.ToInt32(sDate[0]), Convert.ToInt32(sDate[1]), Convert.ToInt32(sDate[2]));

                            // Formatted with the current culture's short date pattern.
                            photoItem.FileCaptureDate = dateCh.ToShortDateString();
                        }
                        catch
                        {
                            // Any failure, such as fewer than three parts, non-numeric text or an
                            // impossible day, stores the raw text instead of leaving the field
                            // empty.
                            photoItem.FileCaptureDate = System.Text.Encoding.Default.GetString(propertyItem.Value).Replace("\0", "");
                        }
                        break;

                    case (int)ExifData.Camera:
                        photoItem.FileCamera = System.Text.Encoding.Default.GetString(propertyItem.Value).Replace("\0", "");
                        break;
                    case (int)ExifData.Software:
                        photoItem.FileSoftware = System.Text.Encoding.Default.GetString(propertyItem.Value).Replace("\0", "");
                        break;
                    case (int)ExifData.GpsLatitude:
                        // The raw bytes go to GPSRational, and its ToString result is what the
                        // item shows; latitude and longitude are stored separately.
                        photoItem.FileGpsLatitude = (new GPSRational(propertyItem.Value)).ToString();
                        break;
                    case (int)ExifData.GpsLongitude:
                        photoItem.FileGpsLongitude = (new GPSRational(propertyItem.Value)).ToString();
                        break;
                    case 3:
                        break;
                }

            }
        }

        /// <summary>
        /// Builds a new list item from file-system data only; pixel size and EXIF are read later by
        /// menuPhotoInformation_Click. For "photos\trip.beach.jpg" the name is the text between the
        /// last backslash and the last dot, "trip.beach", and the format is the text after the last
        /// dot, upper-cased to "JPG". FileInfo.Length throws if the file does not exist.
        /// </summary>
        public PhotoFileListData.PhotoFileListItem GetPhotoItem(string sInputFile)
        {
            string sInputFileName = sInputFile.Remove(0, sInputFile.LastIndexOf("\\") + 1);
            sInputFileName = sInputFileName.Remove(sInputFileName.LastIndexOf("."));
            string sInputFileFormat = sInputFile.Remove(0, sInputFile.LastIndexOf(".") + 1);

            FileInfo fileInfo = new FileInfo(sInputFile);
            long len = fileInfo.Length;
            // Integer division truncates, so 1500 bytes shows as "1 KB" and anything under 1024
            // bytes shows as "0 KB".
            len /= 1024;

            PhotoFileListData.PhotoFileListItem photoItem = new PhotoFileListData.PhotoFileListItem();

            photoItem.FileFormat = sInputFileFormat.ToUpper();
            photoItem.FileSize = len.ToString() + " KB";
            photoItem.FileDateLastChanged = fileInfo.LastWriteTime.ToShortDateString();
            photoItem.FileName = sInputFileName;
            photoItem.FileLink = sInputFile;
            photoItem.CreateTime = fileInfo.CreationTime;
            photoItem.WriteTime = fileInfo.LastWriteTime;
            photoItem.AccessTime = fileInfo.LastAccessTime;
            // New items start with IsSelected true. This flag is separate from the ListView
            // selection and is changed by the check and uncheck menu items.
            photoItem.IsSelected = true;

            return photoItem;
        }

        /// <summary>
        /// Appends the item to the bound collection and a matching ThumbView to the thumbnail view,
        /// so both stay at the same index, then refreshes the counters. A null item is ignored. The
        /// cast of ItemsSource requires the list to be bound to an ObservableCollection of these
        /// items.
        /// </summary>
        public void AddItemToListViews(PhotoFileListData.PhotoFileListItem inputItem)
        {
            if (inputItem == null)
                return;
            (listViewPhoto.ItemsSource as ObservableCollection<PhotoFileListData.PhotoFileListItem>).Add(inputItem);

            ThumbContainer.ThumbView tv = new ThumbContainer.ThumbView(inputItem);
            imgViewPhoto.Items.Add(tv);
            // A file that cannot be decoded gets the no_preview placeholder.
            tv.LoadThumb();
            tv.SetThumb();

            // The count in this tab and the count in the batch processing control are both set
            // from the detail list's item count.
            CountItems();
        }

        /// <summary>
        /// Removes the item at the same index from both views so they stay aligned. A negative
        /// index is ignored, while an index past the end throws from RemoveAt.
        /// </summary>
        private void DeleteItemFromListViews(int iItemIndex)
        {
            if (iItemIndex < 0)
                return;
            (listViewPhoto.ItemsSource as ObservableCollection<PhotoFileListData.PhotoFileListItem>).RemoveAt(iItemIndex);
            imgViewPhoto.Items.RemoveAt(iItemIndex);
            CountItems();
        }

        private void CountItems()
        {
            if (listViewPhoto.Items.Count < 0)
                return;
            txtTabImageCount.Text = listViewPhoto.Items.Count.ToString();
            mainWindow.ucBatchProcessing.txt_NumPhotosAdded.Text = listViewPhoto.Items.Count.ToString();
        }

        /// <summary>
        /// Opens a single photo in place of the current list. The item is built first,
        /// menuDeleteAll_Click runs with null arguments, and then the item is added and selected,
        /// which raises the selection handler that starts the previews.
        /// </summary>
        public void btnOpenPhoto_Click(object sender, RoutedEventArgs e)
        {
            System.Windows.Forms.OpenFileDialog openFileDialog =
                new System.Windows.Forms.OpenFileDialog();
            openFileDialog.Filter = stdFileFilter;
            openFileDialog.Multiselect = false;

            // The last folder is reused only if it still exists; otherwise the dialog opens at its
            // default location.
            if (sLastFileDir != null)
            {
                DirectoryInfo diLastFile = new DirectoryInfo(sLastFileDir);
                if (diLastFile.Exists)
                    openFileDialog.InitialDirectory = sLastFileDir;
            }

            if (openFileDialog.ShowDialog() != System.Windows.Forms.DialogResult.OK)
                return;

            string sFileName = openFileDialog.FileName;
            PhotoFileListData.PhotoFileListItem photoItem = GetPhotoItem(sFileName);

            menuDeleteAll_Click(null, null);
            AddItemToListViews(photoItem);
            listViewPhoto.SelectedItem = photoItem;
        }

        /// <summary>
        /// Appends one or more chosen files to the list. A modeless message window with its buttons
        /// hidden stays open while the items are built and added on the UI thread, and it is closed
        /// afterwards.
        /// </summary>
        public void btnAddPhotos_Click(object sender, RoutedEventArgs e)
        {
            System.Windows.Forms.OpenFileDialog openFileDialog =
                new System.Windows.Forms.OpenFileDialog();
            openFileDialog.Filter = stdFileFilter;
            openFileDialog.Multiselect = true;

            if (sLastFileDir != null)
            {
                DirectoryInfo diLastFile = new DirectoryInfo(sLastFileDir);
                if (diLastFile.Exists)
                    openFileDialog.InitialDirectory = sLastFileDir;
            }


            if (openFileDialog.ShowDialog() != System.Windows.Forms.DialogResult.OK)
                return;

            // The message text is read from the TXT_ADDFILESINPROGRESS attribute of the Convert
            // element in PhotoLite.xml beside the executable. A missing file or attribute throws
            // here, before any file is added.
            string sAppPath = AppDomain.CurrentDomain.BaseDirectory;
            sAppPath += "PhotoLite.xml";
            XmlDocument doc = new XmlDocument();
            doc.Load(sAppPath);
            XmlElement root = doc.DocumentElement;
            XmlNode node = root.SelectSingleNode("/PhotoLite/Convert/@TXT_ADDFILESINPROGRESS");

            wndMessage mw = new wndMessage(node.Value.ToString());
            mw.HideButtons();
            mw.Show();
            // The folder of the first chosen file becomes the starting folder next time.
            FileInfo fi = new FileInfo(openFileDialog.FileNames[0]);
            sLastFileDir = fi.DirectoryName;
            for (int i = 0; i < openFileDialog.FileNames.Length; i++)
            {
                string sFileName = openFileDialog.FileNames[i];
                PhotoFileListData.PhotoFileListItem photoItem = GetPhotoItem(sFileName);
                AddItemToListViews(photoItem);
            }
            mw.Close();
        }

        /// <summary>
        /// Adds every file in a chosen folder whose extension appears in stdFileFilter, also
        /// searching subfolders when checkSubFolder is ticked. The same modeless progress message
        /// as in btnAddPhotos_Click is shown, and each return after it appears closes it.
        /// </summary>
        public void btnOpenFolder_Click(object sender, RoutedEventArgs e)
        {
            System.Windows.Forms.FolderBrowserDialog openFolderDialog =
                new System.Windows.Forms.FolderBrowserDialog();

            if (sLastFolderDir != null)
            {
                DirectoryInfo diLastFile = new DirectoryInfo(sLastFolderDir);
                if (diLastFile.Exists)
                    openFolderDialog.SelectedPath = sLastFolderDir;
            }

            if (openFolderDialog.ShowDialog() != System.Windows.Forms.DialogResult.OK)
                return;

            string sAppPath = AppDomain.CurrentDomain.BaseDirectory;
            sAppPath += "PhotoLite.xml";
            XmlDocument doc = new XmlDocument();
            doc.Load(sAppPath);
            XmlElement root = doc.DocumentElement;
            XmlNode node = root.SelectSingleNode("/PhotoLite/Convert/@TXT_ADDFILESINPROGRESS");

            wndMessage mw = new wndMessage(node.Value.ToString());
            mw.HideButtons();
            mw.Show();




            sLastFolderDir = openFolderDialog.SelectedPath;
            string sDirStr = openFolderDialog.SelectedPath;
            // Keeps only the last character. For "D:\Pics" that is "s", so a backslash is appended
            // to give "D:\Pics\", while a drive root such as "D:\" already ends in one and is left
            // as is.
            string sDirTypeStr = sDirStr.Remove(0, sDirStr.Length - 1);
            if (sDirTypeStr != "\\")
            {
                sDirStr += "\\";
            }




            bool bSearchSubFolders = false;
            // IsChecked is a nullable bool, and the cast throws if the box is in the indeterminate
            // state.
            bSearchSubFolders = (bool)checkSubFolder.IsChecked;

            DirectoryInfo di = new DirectoryInfo(sDirStr);

            // If the folder no longer exists by the time it is read, the message closes and
            // nothing is added.
            if (!di.Exists)
            {
                mw.Close();
                return;
            }



            // Stays null if GetFiles throws; with AllDirectories one unreadable subfolder fails
            // the whole search, nothing is added and the error is shown.
            FileInfo[] fileInfos = null;
            if (bSearchSubFolders)
            {
                try
                {
                    fileInfos = di.GetFiles("*.*", SearchOption.AllDirectories);
                }
                catch (Exception ex)
                {
                    // Only the recursive search reports its error; the top-level search below
                    // fails silently and adds nothing.
                    new wndMessage(ex.Message).ShowDialog();
                }
            }
            else
            {
                try
                {
                    fileInfos = di.GetFiles("*.*", SearchOption.TopDirectoryOnly);
                }
                catch
                {
                }
            }

            if (fileInfos == null)
            {
                mw.Close();
                return;
            }
            foreach (FileInfo fi in fileInfos)
            {
                // Extension includes the dot, such as ".jpg". The test is a substring match on the
                // filter string, so any extension whose text appears anywhere in it is accepted; a
                // file without an extension is skipped.
                if (fi.Extension.Length > 0 && stdFileFilter.Contains(fi.Extension.ToLower()))
                {
                    PhotoFileListData.PhotoFileListItem photoItem = GetPhotoItem(fi.FullName);
                    AddItemToListViews(photoItem);
                }
            }
            mw.Close();
        }

        private void btnOpenCamera_Click(object sender, RoutedEventArgs e)
        {
            OpenWebCamera();
        }

        public void OpenCamera()
        {

        }

        /// <summary>
        /// Shows the camera window modally and adds mainWindow.sCameraFile to the list only when
        /// the dialog returns true and that path is not null. ShowDialog returns a nullable bool,
        /// and the cast needs it to have a value once the window closes.
        /// </summary>
        public void OpenWebCamera()
        {
            wndCamera wnd = new wndCamera();
            if (!(bool)wnd.ShowDialog())
                return;

            if (mainWindow.sCameraFile != null)
            {
                PhotoFileListData.PhotoFileListItem photoItem = GetPhotoItem(mainWindow.sCameraFile);
                AddItemToListViews(photoItem);
            }
        }

        /// <summary>
        /// Adds a file passed on the command line, then selects index 0. That is the new item only
        /// when the list was empty before. Selecting it raises the selection handler that loads the
        /// previews.
        /// </summary>
        public void OpenCmdFile(string path)
        {
            PhotoFileListData.PhotoFileListItem photoItem = GetPhotoItem(path);
            AddItemToListViews(photoItem);

            //Select Item
            try
            {
                if (listViewPhoto.Items.Count > 0)
                    listViewPhoto.SelectedIndex = 0;
            }
            catch
            {
            }
        }

        #endregion

        /// <summary>
        /// Switches to the detail list. It shows the list, hides the thumbnails, moves the
        /// glowSelect effect to this button and sets the tab label from the MENU_VIEW_DETAIL_LIST
        /// attribute in PhotoLite.xml, which is loaded again on every click.
        /// </summary>
        private void btnShowListView_Click(object sender, RoutedEventArgs e)
        {
            listViewPhoto.Visibility = Visibility.Visible;
            imgViewPhoto.Visibility = Visibility.Hidden;


            btnShowListView.BitmapEffect = (BitmapEffect)FindResource("glowSelect");
            btnShowImageView.BitmapEffect = null;

            string sAppPath = AppDomain.CurrentDomain.BaseDirectory;
            sAppPath += "PhotoLite.xml";
            XmlDocument doc = new XmlDocument();
            doc.Load(sAppPath);
            XmlElement root = doc.DocumentElement;
            XmlNode node = root.SelectSingleNode("/PhotoLite/Menu/@MENU_VIEW_DETAIL_LIST");

            txtTabList.Text = node.Value.ToString();

        }

        /// <summary>
        /// Counterpart of btnShowListView_Click for the thumbnail view, using MENU_VIEW_PHOTO_LIST
        /// for the label. Both views stay populated; only their visibility changes.
        /// </summary>
        private void btnShowImageView_Click(object sender, RoutedEventArgs e)
        {
            listViewPhoto.Visibility = Visibility.Hidden;
            imgViewPhoto.Visibility = Visibility.Visible;


            btnShowImageView.BitmapEffect = (BitmapEffect)FindResource("glowSelect");
            btnShowListView.BitmapEffect = null;

            string sAppPath = AppDomain.CurrentDomain.BaseDirectory;
            sAppPath += "PhotoLite.xml";
            XmlDocument doc = new XmlDocument();
            doc.Load(sAppPath);
            XmlElement root = doc.DocumentElement;
            XmlNode node = root.SelectSingleNode("/PhotoLite/Menu/@MENU_VIEW_PHOTO_LIST");

            txtTabList.Text = node.Value.ToString();
        }

        private void listViewPhoto_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {

        }

        /// <summary>
        /// Reacts to a change in the detail list. With no valid selection, or with more than one
        /// selected item, it returns at once, so a multi-selection keeps the previews of the last
        /// single item.
        /// </summary>
        private void listViewPhoto_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if(listViewPhoto.Items.Count<=0)
                return;
            if (listViewPhoto.SelectedIndex < 0 ||
                listViewPhoto.SelectedIndex >= listViewPhoto.Items.Count)
                return;
            int iNumItems = listViewPhoto.Items.Count;
            if (iNumItems == 0)
                return;
            int iNumSelectedItems = listViewPhoto.SelectedItems.Count;
            if (iNumSelectedItems > 1)
                return;

            int iItemIndex = listViewPhoto.SelectedIndex;
            PhotoFileListData.PhotoFileListItem photoItem =
                (listViewPhoto.ItemsSource as ObservableCollection<PhotoFileListData.PhotoFileListItem>)[iItemIndex];
            // sCurImagePath and iCurAngle are class fields that hold the current item's path and
            // angle for the rest of the control.
            sCurImagePath = photoItem.FileLink;
            iCurAngle = photoItem.Angle;

            // The thumbnail view follows; skipped while the delete-key handlers remove items.
            if (!bListKeyDown)
            {
                imgViewPhoto.SelectedIndex = iItemIndex;
            }

            // Menu items are enabled as soon as one item is selected; the delete handlers disable
            // them again when the list empties.
            mainWindow.EnableMenuItems(true);

            // Per-item enhancement settings are restored into the shared controls; setting
            // checkEnhanceSingle and checkAutoColorSingle fires their handlers, which write the
            // slider value and the colour flag back to the same item, so the slider comes first.
            if (photoItem.IsSingleSelect)
            {
                qualitySliderSingle.Value = photoItem.SingleEnhanceValue;
                checkEnhanceSingle.IsChecked = true;
                checkAutoColorSingle.IsChecked = photoItem.AutoColorSingle;
            }
            else
            {
                checkEnhanceSingle.IsChecked = false;
            }

            // Runs only when not deleting. It shows the working overlay and starts both previews,
            // but if a worker is still busy it returns here, so btnViewFitSize_Click below is
            // skipped as well.
            if (!bListKeyDown)
            {
                if (bgPreview.IsBusy || bgEnhance.IsBusy)
                {
                    return;
                }
                gridWorking.Visibility = Visibility.Visible;
                EnhancePreview();
                OriginalPreview();
            }

            // The fit-size handler is called directly with null arguments. It runs after the
            // previews start, and also on every selection change raised during deletes.
            btnViewFitSize_Click(null, null);
        }

        /// <summary>
        /// Adds dropped files whose extension appears in stdFileFilter. The extension is the
        /// lower-cased text after the last dot. A name without a dot gives LastIndexOf -1, so
        /// Remove(0, 0) leaves the full path as the text that is matched. Other drop formats are
        /// ignored.
        /// </summary>
        private void listViewPhotoFiles_Drop(object sender, System.Windows.DragEventArgs de)
        {
            if (de.Data.GetDataPresent(System.Windows.DataFormats.FileDrop))
            {
                string[] vsFileNames = (string[])de.Data.GetData(System.Windows.DataFormats.FileDrop);
                for (int i = 0; i < vsFileNames.Length; i++)
                {
                    string sFileName = vsFileNames[i];
                    string sCheckFormat = sFileName;
                    int iPosPoint = sCheckFormat.LastIndexOf(".");
                    sCheckFormat = sCheckFormat.Remove(0, iPosPoint + 1);
                    if (!stdFileFilter.Contains(sCheckFormat.ToLower()))
                    {
                        continue;
                    }
                    PhotoFileListData.PhotoFileListItem photoItem = GetPhotoItem(sFileName);
                    AddItemToListViews(photoItem);
                }
            }
        }

        /// <summary>
        /// Delete removes every item selected in the detail list from both views. bListKeyDown
        /// stays raised for the whole loop, so the selection changes fired by each removal neither
        /// move the thumbnail selection nor start previews. It is lowered before the final preview.
        /// </summary>
        private void listViewPhoto_KeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            if (e.Key != Key.Delete)
                return;

            int iNumItems = listViewPhoto.Items.Count;
            if (iNumItems <= 0)
                return;
            if (listViewPhoto.SelectedIndex < 0 ||
                listViewPhoto.SelectedIndex >= iNumItems)
                return;
            int i = 0;
            int iNumSelectedItems = listViewPhoto.SelectedItems.Count;
            bListKeyDown = true;

            // Selected items are taken from the last one back to the first. For each one the
            // collection is scanned, the match is removed at its index, and iNumItems is reduced
            // to follow the shrinking collection. Any exception inside the scan is swallowed and
            // the loop moves on.
            for (i = 0; i < iNumSelectedItems; i++)
            {
                for (int j = 0; j < iNumItems; j++)
                {
                    try
                    {
                        if (
                            (listViewPhoto.ItemsSource as ObservableCollection<PhotoFileListData.PhotoFileListItem>)[j] == listViewPhoto.SelectedItems[iNumSelectedItems - i - 1])
                        {

                            DeleteItemFromListViews(j);


                            ICollectionView view = CollectionViewSource.GetDefaultView(listViewPhoto.ItemsSource);
                            // Refresh rebuilds the default collection view after each removal.
                            view.Refresh();

                            iNumItems--;
                        }

                    }
                    catch
                    {
                    }
                }
            }

            int iNum = listViewPhoto.Items.Count;
            // With the list empty, every preview and original image is set to a placeholder PNG
            // file, m_bDefaultImageLoaded is set and the main menus are disabled. The same block
            // appears in the other two delete handlers.
            if (iNum == 0)
            {
                imgSinglePreview.Source = new BitmapImage(new Uri(_sPNGFile_Original));
                imgDualPreview.Source = new BitmapImage(new Uri(_sPNGFile_Original));
                imgDualOriginal_Copy.Source = new BitmapImage(new Uri(_sPNGFile_Original));
                m_bDefaultImageLoaded = true;
                imgSplitPreview.Source = new BitmapImage(new Uri(_sPNGFile_Original));
                imgSingleOriginal.Source = new BitmapImage(new Uri(_sPNGFile_Optimized));
                imgDualOriginal.Source = new BitmapImage(new Uri(_sPNGFile_Optimized));
                imgSplitOriginal.Source = new BitmapImage(new Uri(_sPNGFile_Optimized));
                
                mainWindow.EnableMenuItems(false);
            }


            bListKeyDown = false;

            // Previews are rebuilt for whatever item is selected after the deletes, unless a
            // worker is busy.
            try
            {
                if (bgPreview.IsBusy || bgEnhance.IsBusy)
                {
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
        /// Mirrors a single thumbnail selection into the detail list. The list's own handler then
        /// writes the same index back and starts the previews. This step is skipped during deletes
        /// and for multiple selections.
        /// </summary>
        private void imgViewPhoto_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            int iNumSelectedItems = imgViewPhoto.SelectedItems.Count;
            if (iNumSelectedItems > 1)
                return;
            if (!bListKeyDown)
            {
                listViewPhoto.SelectedIndex = imgViewPhoto.SelectedIndex;
            }

        }

        private void imgViewPhoto_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {

        }

        /// <summary>
        /// Same extension filter and adding as listViewPhotoFiles_Drop, for files dropped on the
        /// thumbnail view.
        /// </summary>
        private void imgViewPhoto_Drop(object sender, System.Windows.DragEventArgs de)
        {
            if (de.Data.GetDataPresent(System.Windows.DataFormats.FileDrop))
            {
                string[] vsFileNames = (string[])de.Data.GetData(System.Windows.DataFormats.FileDrop);
                for (int i = 0; i < vsFileNames.Length; i++)
                {
                    string sFileName = vsFileNames[i];
                    string sCheckFormat = sFileName;
                    int iPosPoint = sCheckFormat.LastIndexOf(".");
                    sCheckFormat = sCheckFormat.Remove(0, iPosPoint + 1);
                    if (!stdFileFilter.Contains(sCheckFormat.ToLower()))
                    {
                        continue;
                    }
                    PhotoFileListData.PhotoFileListItem photoItem = GetPhotoItem(sFileName);
                    AddItemToListViews(photoItem);
                }
            }
        }

        /// <summary>
        /// Thumbnail-view version of listViewPhoto_KeyDown, with the same reverse loop and
        /// empty-list reset. Matching is done against imgViewPhoto.Items, and
        /// DeleteItemFromListViews removes that index from both views.
        /// </summary>
        private void imgViewPhoto_KeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            if (e.Key != Key.Delete)
                return;

            int iNumItems = imgViewPhoto.Items.Count;
            if (iNumItems <= 0)
                return;
            if (imgViewPhoto.SelectedIndex < 0 ||
                imgViewPhoto.SelectedIndex >= iNumItems)
                return;
            int i = 0;
            int iNumSelectedItems = imgViewPhoto.SelectedItems.Count;
            bListKeyDown = true;
            for (i = 0; i < iNumSelectedItems; i++)
            {
                for (int j = 0; j < iNumItems; j++)
                {
                    try
                    {
                        if (imgViewPhoto.Items[j] == imgViewPhoto.SelectedItems[iNumSelectedItems - i - 1])
                        {
                            DeleteItemFromListViews(j);


                            ICollectionView view = CollectionViewSource.GetDefaultView(listViewPhoto.ItemsSource);
                            view.Refresh();

                            iNumItems--;
                        }
                    }
                    catch
                    {
                    }
                }
            }

            int iNum = imgViewPhoto.Items.Count;
            if (iNum == 0)
            {
                imgSinglePreview.Source = new BitmapImage(new Uri(_sPNGFile_Original));
                imgDualPreview.Source = new BitmapImage(new Uri(_sPNGFile_Original));
                imgDualOriginal_Copy.Source = new BitmapImage(new Uri(_sPNGFile_Original));
                m_bDefaultImageLoaded = true;
                imgSplitPreview.Source = new BitmapImage(new Uri(_sPNGFile_Original));
                imgSingleOriginal.Source = new BitmapImage(new Uri(_sPNGFile_Optimized));
                imgDualOriginal.Source = new BitmapImage(new Uri(_sPNGFile_Optimized));
                imgSplitOriginal.Source = new BitmapImage(new Uri(_sPNGFile_Optimized));
                
                mainWindow.EnableMenuItems(false);
            }
            // Copies the detail list's selection back to the thumbnails while bListKeyDown is
            // still set, so imgViewPhoto_SelectionChanged does not push it back into the list.
            imgViewPhoto.SelectedIndex = listViewPhoto.SelectedIndex;

            bListKeyDown = false;

            try
            {
                if (bgPreview.IsBusy || bgEnhance.IsBusy)
                {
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
        /// Shows the information window for the selected item. Pixel size and EXIF fields are read
        /// through System.Drawing the first time. ExifLoaded is set only after a successful read,
        /// so a file that fails is retried on the next call, and the window still opens with
        /// whatever the item already holds.
        /// </summary>
        public void menuPhotoInformation_Click(object sender, RoutedEventArgs e)
        {
            if (listViewPhoto.Items.Count <= 0)
                return;
            if (listViewPhoto.SelectedIndex < 0 ||
                listViewPhoto.SelectedIndex >= listViewPhoto.Items.Count)
                return;
            int iNumItems = listViewPhoto.Items.Count;
            if (iNumItems == 0)
                return;

            int iItemIndex = listViewPhoto.SelectedIndex;
            PhotoFileListData.PhotoFileListItem photoItem =
                (listViewPhoto.ItemsSource as ObservableCollection<PhotoFileListData.PhotoFileListItem>)[iItemIndex];

            if (!photoItem.ExifLoaded)
            {
                try
                {
                    // The using block disposes the image, releasing the file before the window
                    // opens.
                    using (System.Drawing.Image imageSelected = System.Drawing.Image.FromFile(photoItem.FileLink))
                    {
                        // Stored as text such as "4000 x 3000" and also as the two separate
                        // numbers.
                        photoItem.FileResolution = imageSelected.Width.ToString() + " x " + imageSelected.Height.ToString();
                        photoItem.nWidth = imageSelected.Width;
                        photoItem.nHeight = imageSelected.Height;

                        ReadExifData(imageSelected.PropertyItems, photoItem);
                    }
                    photoItem.ExifLoaded = true;
                }
                catch
                {
                }
            }

            wndPhotoInformation wndPI = new wndPhotoInformation(photoItem);
            wndPI.ShowDialog();

        }

        /// <summary>
        /// Opens the folder that holds the selected file. The path is cut at its last backslash and
        /// passed to Process.Start, which opens the folder through the shell.
        /// </summary>
        private void menuOpenPath_Click(object sender, RoutedEventArgs e)
        {
            if (listViewPhoto.Items.Count <= 0)
                return;
            if (listViewPhoto.SelectedIndex < 0 ||
                listViewPhoto.SelectedIndex >= listViewPhoto.Items.Count)
                return;
            int iNumItems = listViewPhoto.Items.Count;
            if (iNumItems == 0)
                return;

            int iItemIndex = listViewPhoto.SelectedIndex;
            PhotoFileListData.PhotoFileListItem photoItem =
                (listViewPhoto.ItemsSource as ObservableCollection<PhotoFileListData.PhotoFileListItem>)[iItemIndex];

            string sPath = photoItem.FileLink.Remove(photoItem.FileLink.LastIndexOf("\\"));
            Process.Start(sPath);
        }

        /// <summary>
        /// Sets the IsSelected flag of the selected item. Only SelectedIndex is used, so with
        /// several selected items only the first one changes.
        /// </summary>
        private void menuCheckItem_Click(object sender, RoutedEventArgs e)
        {
            if (listViewPhoto.Items.Count <= 0)
                return;
            if (listViewPhoto.SelectedIndex < 0 ||
                listViewPhoto.SelectedIndex >= listViewPhoto.Items.Count)
                return;
            int iNumItems = listViewPhoto.Items.Count;
            if (iNumItems == 0)
                return;

            int iItemIndex = listViewPhoto.SelectedIndex;
            PhotoFileListData.PhotoFileListItem photoItem =
                (listViewPhoto.ItemsSource as ObservableCollection<PhotoFileListData.PhotoFileListItem>)[iItemIndex];
            photoItem.IsSelected = true;

        }

        /// <summary>
        /// Same as menuCheckItem_Click, but it clears the flag.
        /// </summary>
        private void menuUncheckItem_Click(object sender, RoutedEventArgs e)
        {
            if (listViewPhoto.Items.Count <= 0)
                return;
            if (listViewPhoto.SelectedIndex < 0 ||
                listViewPhoto.SelectedIndex >= listViewPhoto.Items.Count)
                return;
            int iNumItems = listViewPhoto.Items.Count;
            if (iNumItems == 0)
                return;

            int iItemIndex = listViewPhoto.SelectedIndex;
            PhotoFileListData.PhotoFileListItem photoItem =
                (listViewPhoto.ItemsSource as ObservableCollection<PhotoFileListData.PhotoFileListItem>)[iItemIndex];
            photoItem.IsSelected = false;

        }

        /// <summary>
        /// Sets IsSelected on every item in the bound collection, regardless of the list selection.
        /// </summary>
        private void menuCheckAll_Click(object sender, RoutedEventArgs e)
        {
            int iNumItems = listViewPhoto.Items.Count;
            if (iNumItems == 0)
                return;

            for (int i = 0; i < iNumItems; i++)
            {
                PhotoFileListData.PhotoFileListItem photoItem =
                (listViewPhoto.ItemsSource as ObservableCollection<PhotoFileListData.PhotoFileListItem>)[i];
                photoItem.IsSelected = true;
            }

        }

        /// <summary>
        /// Clears IsSelected on every item in the bound collection.
        /// </summary>
        private void menuUncheckAll_Click(object sender, RoutedEventArgs e)
        {
            int iNumItems = listViewPhoto.Items.Count;
            if (iNumItems == 0)
                return;

            for (int i = 0; i < iNumItems; i++)
            {
                PhotoFileListData.PhotoFileListItem photoItem =
                (listViewPhoto.ItemsSource as ObservableCollection<PhotoFileListData.PhotoFileListItem>)[i];
                photoItem.IsSelected = false;
            }
        }

        /// <summary>
        /// Removes only the item at SelectedIndex from both views, even when several are selected.
        /// It then refreshes the view and applies the same empty-list reset as the key handlers,
        /// without starting new previews.
        /// </summary>
        public void menuDeleteItem_Click(object sender, RoutedEventArgs e)
        {
            if (listViewPhoto.Items.Count <= 0)
                return;
            if (listViewPhoto.SelectedIndex < 0 ||
                listViewPhoto.SelectedIndex >= listViewPhoto.Items.Count)
                return;
            int iNumItems = listViewPhoto.Items.Count;
            if (iNumItems == 0)
                return;

            int iItemIndex = listViewPhoto.SelectedIndex;
            PhotoFileListData.PhotoFileListItem photoItem =
                (listViewPhoto.ItemsSource as ObservableCollection<PhotoFileListData.PhotoFileListItem>)[iItemIndex];

            DeleteItemFromListViews(iItemIndex);

            ICollectionView view = CollectionViewSource.GetDefaultView(listViewPhoto.ItemsSource);
            view.Refresh();

            int iNum = listViewPhoto.Items.Count;
            if (iNum == 0)
            {
                imgSinglePreview.Source = new BitmapImage(new Uri(_sPNGFile_Original));
                imgDualPreview.Source = new BitmapImage(new Uri(_sPNGFile_Original));
                imgDualOriginal_Copy.Source = new BitmapImage(new Uri(_sPNGFile_Original));
                m_bDefaultImageLoaded = true;
                imgSplitPreview.Source = new BitmapImage(new Uri(_sPNGFile_Original));
                imgSingleOriginal.Source = new BitmapImage(new Uri(_sPNGFile_Optimized));
                imgDualOriginal.Source = new BitmapImage(new Uri(_sPNGFile_Optimized));
                imgSplitOriginal.Source = new BitmapImage(new Uri(_sPNGFile_Optimized));
                
                mainWindow.EnableMenuItems(false);
            }

        }

    }
}
