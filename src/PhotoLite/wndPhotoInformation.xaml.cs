/*
 * Fills a read-only details dialog from one PhotoFileListItem. The constructor loads the image as
 * a preview and copies each metadata string into its text box. The buttons either end the dialog
 * with a false result or open the photo's folder in Explorer.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media.Animation;
using System.Diagnostics;
using System.Windows.Media.Imaging;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using PhotoFileListData;

namespace PhotoLite
{
    public partial class wndPhotoInformation : Window
    {
        public wndPhotoInformation(PhotoFileListData.PhotoFileListItem pitem)
        {
            InitializeComponent();
            #region Set Image
                BitmapImage biTmp;
                try
                {
                    // A FileLink that is not an absolute URI, or an image that cannot be loaded,
                    // throws here, and the packaged no_preview image is shown instead.
                    biTmp = new BitmapImage(new Uri(pitem.FileLink));
                    imgCover.Source = biTmp;
                }
                catch
                {
                    biTmp = new BitmapImage(new Uri(@"pack://application:,,,/Images/Main/no_preview.png"));
                    imgCover.Source = biTmp;
                }
            #endregion
            #region Set Details
                txtInfoTitle.Text = pitem.FileName;
                txtInfoFormat.Text = pitem.FileFormat;
                txtInfoResolution.Text = pitem.FileResolution;
                txtInfoFilesize.Text = pitem.FileSize;
                txtInfoCaptureDate.Text = pitem.FileCaptureDate;
                txtInfoLastModified.Text = pitem.FileDateLastChanged;
                txtInfoCamera.Text = pitem.FileCamera;
                txtInfoSoftware.Text = pitem.FileSoftware;
                txtInfoLatitude.Text = pitem.FileGpsLatitude;
                txtInfoLongitude.Text = pitem.FileGpsLongitude;
                txtSourcePath.Text = pitem.FileLink;
            #endregion
        }

        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
        }

        private void Window_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            this.DragMove();
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
        }

        private void btnOpenFolder_Click(object sender, RoutedEventArgs e)
        {
            // Everything before the last backslash of the shown path is the folder, quoted so that
            // a path with spaces reaches explorer as one argument. For example, C:\Pics\a.jpg
            // opens C:\Pics.
            Process.Start("explorer", "\"" + txtSourcePath.Text.Remove(txtSourcePath.Text.LastIndexOf(@"\")) + "\"");
        }
    }
}
