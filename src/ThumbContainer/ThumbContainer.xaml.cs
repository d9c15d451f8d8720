/*
 * Shows one photo as a thumbnail with its file name and a check box that mirrors the item's
 * IsSelected in both directions. The preview is decoded 160 pixels wide in one of two ways:
 * synchronously by LoadThumb followed by SetThumb, or on the public bgImageLoader worker, which
 * nothing in this control starts. Both ways store the bitmap in biCurPreview before it is shown. A
 * failed decode falls back to the packaged no_preview image.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media.Animation;
using System.Windows.Threading;
using System.Windows.Interop;
using System.Windows.Media.Imaging;
using System.ComponentModel;
using System.Windows.Media.Effects;
using PhotoFileListData;

namespace ThumbContainer
{
    public partial class ThumbView : UserControl
    {
        #region Privat Variables
            /// <summary>
            /// Stays null with the parameterless constructor, which is why the check box handlers
            /// test it.
            /// </summary>
            private PhotoFileListData.PhotoFileListItem curPhotoItem = null;
            private System.Windows.Media.Imaging.BitmapImage biCurPreview = new System.Windows.Media.Imaging.BitmapImage();
            private string curBitmapPath = null;
            private int curInitPixelWidth = 0;
        #endregion

        #region Public Variables
            public BackgroundWorker bgImageLoader = null;
            /// <summary>
            /// Set only by LoadThumb, on success or fallback, so later LoadThumb calls return at
            /// once; the background worker does not set it.
            /// </summary>
            public bool bThumbLoaded = false;
        #endregion

        #region Supported Files
            string sRAWfiles = "*.tif, *.tiff, *.raw, *.crw, *.orf, *.3fr, *.nef, *.raf, *.nrw, *.dng, *.cr2, *.arw, *.x3f, *.rw2";
        #endregion

        #region Constructors
            public ThumbView()
            {
                this.InitializeComponent();
            }

            public ThumbView(PhotoFileListData.PhotoFileListItem PhotoItem)
            {
                this.InitializeComponent();

                curPhotoItem = PhotoItem;

                bgImageLoader = new BackgroundWorker();
                this.bgImageLoader.DoWork += new DoWorkEventHandler(bgImageLoader_DoWork);
                this.bgImageLoader.RunWorkerCompleted += new RunWorkerCompletedEventHandler(bgImageLoader_RunWorkerCompleted);

                this.PhotoLabel.Text = PhotoItem.FileName;
                curBitmapPath = PhotoItem.FileLink;
                this.PhotoCheck.IsChecked = PhotoItem.IsSelected;
                // Keeps the check box following IsSelected changes made elsewhere.
                curPhotoItem.PropertyChanged += new PropertyChangedEventHandler(ThumbView_PropertyChanged);
            }
        #endregion

        #region Thumbnail Loader
            public void LoadThumb()
            {
                if (bThumbLoaded == true) { return; }

                BitmapImage biTmpImage;
                    try
                    {
                        biTmpImage = new BitmapImage();
                        biTmpImage.BeginInit();
                        // The decoder produces a 160-pixel-wide bitmap, with height scaled in
                        // proportion, instead of the full-size image.
                        biTmpImage.DecodePixelWidth = 160;
                        biTmpImage.UriSource = new Uri(curBitmapPath);
                        biTmpImage.EndInit();
                        biTmpImage.Freeze();
                        biCurPreview = biTmpImage;
                        bThumbLoaded = true;
                    }
                    catch 
                    {
                        biTmpImage = new BitmapImage();
                        biTmpImage.BeginInit();
                        biTmpImage.DecodePixelWidth = 160;
                        // Reached on a bad path or a decode error. The fallback is also marked
                        // loaded, so the failed file is not retried.
                        biTmpImage.UriSource = new Uri("pack://application:,,,/Images/Main/no_preview.png");
                        biTmpImage.EndInit();
                        biTmpImage.Freeze();
                        biCurPreview = biTmpImage;
                        bThumbLoaded = true;
                    }
            }

            public void SetThumb()
            {
                try
                {
                    this.PhotoThumb.Source = biCurPreview;
                }
                catch
                {}
            }
        #endregion

        #region Background Image Loader
            private void bgImageLoader_DoWork(object sender, DoWorkEventArgs e)
            {
                    // Runs on a thread-pool thread. An exception here is not thrown to the caller
                    // but passed to RunWorkerCompleted as e.Error.
                    BitmapImage biTmpImage = new BitmapImage();

                    biTmpImage.BeginInit();
                    biTmpImage.DecodePixelWidth = 160;
                    biTmpImage.UriSource = new Uri(curBitmapPath);
                    biTmpImage.EndInit();
                    // The bitmap is created on the worker thread; freezing it lets the UI thread
                    // use it.
                    biTmpImage.Freeze();

                    biCurPreview = biTmpImage;
            }

            private void bgImageLoader_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
            {
                // A file that the worker could not decode gets the no_preview image from LoadThumb.
                if (e.Error != null)
                {
                    LoadThumb();
                }
                // When the worker was started from the UI thread, this handler runs there, so the
                // Image control can be set directly.
                this.PhotoThumb.Source = biCurPreview;
            }

            private void ThumbView_PropertyChanged(object sender, PropertyChangedEventArgs e)
            {
                if (e.PropertyName == "IsSelected")
                {
                    this.PhotoCheck.IsChecked = curPhotoItem.IsSelected;
                }
            }

            private void PhotoCheck_Checked(object sender, RoutedEventArgs e)
            {
                if (curPhotoItem == null) { return; }
                try
                {
                    curPhotoItem.IsSelected = true;
                }
                catch{}
            }

            private void PhotoCheck_Unchecked(object sender, RoutedEventArgs e)
            {
                if (curPhotoItem == null) { return; }
                try
                {
                    curPhotoItem.IsSelected = false;
                }
                catch {}
            }
    }
    #endregion
}
