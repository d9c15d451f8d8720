/*
 * Update dialog that tells the user whether a newer build exists and, on request, downloads it
 * from the given URL to a fixed file in the temp folder. Its texts come from attributes of the
 * Update element in PhotoLite.xml beside the executable. The first constructor assumes a new
 * version was found, while the second picks the text and buttons from an UpdateState. btnDownload
 * starts an asynchronous WebClient download; its callbacks move the progress bar and close the
 * dialog with true on success, after which the caller can use m_sTempUpdatePath. Cancel sets a
 * flag so that the completion callback does nothing more.
 */
using System;
using System.Net;
using System.ComponentModel;
using System.IO;
using System.Windows;
using System.Windows.Input;
using System.Windows.Controls;
using System.Windows.Threading;
using System.Xml;


#region using declarations

#endregion

namespace PhotoLite
{
    /// <summary>
    /// dialog for update function
    /// </summary>
    public partial class wndUpdate : Window
    {
        /// <summary>
        /// A new client is created for each download in btnDownload_Click and disposed in the
        /// completion callback. The field is null until the first download starts.
        /// </summary>
        private WebClient downloadClient = null;

        private string m_sUpdateUrl;
        /// <summary>
        /// Public so the caller can find the downloaded file after a true DialogResult. Every
        /// download writes to this same path.
        /// </summary>
        public string m_sTempUpdatePath = Path.GetTempPath() + "iConvertUpdate.exe";

        /// <summary>
        /// Set by Cancel so that the completion callback, which WebClient still raises after
        /// CancelAsync, stops early.
        /// </summary>
        bool bCanceled = false;

        // version found
        public wndUpdate(string sUpdateUrl, int nRemainingUpdateDays)
        {
            InitializeComponent();

            // The remaining days are written here, but their panel is hidden in both constructors.
            txtUpdateDays.Text = nRemainingUpdateDays.ToString();

            m_sUpdateUrl = sUpdateUrl;

            string strXmlFile = AppDomain.CurrentDomain.BaseDirectory;
            strXmlFile += "PhotoLite.xml";

            XmlDocument doc = new XmlDocument();
            doc.XmlResolver = null;
            doc.Load(strXmlFile);

            XmlElement root = doc.DocumentElement;
            XmlNode Node = root.SelectSingleNode("/PhotoLite/Update/@UPDATE_TXT_NEWUPDATE");
            txtUpdateInfo.Text = Node.Value;
            btnOK.Visibility = Visibility.Collapsed;
            btnDownload.Visibility = Visibility.Visible;
            stackUpdateDays.Visibility = Visibility.Hidden;
        }

        // check for update
        public wndUpdate(string sUpdateUrl, int nRemainingUpdateDays, Window1.UpdateState updateState)
        {
            InitializeComponent();

            stackUpdateDays.Visibility = Visibility.Hidden;

            string strXmlFile = AppDomain.CurrentDomain.BaseDirectory;
            strXmlFile += "PhotoLite.xml";

            XmlDocument doc = new XmlDocument();
            doc.XmlResolver = null;
            doc.Load(strXmlFile);

            XmlElement root = doc.DocumentElement;
            XmlNode Node = root.SelectSingleNode("/PhotoLite/Update/@UPDATE_TXT_CONNECTING");
            txtUpdateInfo.Text = Node.Value;

            txtUpdateDays.Text = nRemainingUpdateDays.ToString();
            // Zero remaining days shows the not-found text whatever updateState says, and no
            // download is offered.
            if (nRemainingUpdateDays != 0)
            {
                switch (updateState)
                {
                    case Window1.UpdateState.NoVersionFound:
                        Node = root.SelectSingleNode("/PhotoLite/Update/@UPDATE_TXT_NOTFOUND");
                        txtUpdateInfo.Text = Node.Value;
                        btnOK.Visibility = Visibility.Visible;
                        btnDownload.Visibility = Visibility.Collapsed;
                        btnCancel.Visibility = Visibility.Collapsed;
                        break;

                    case Window1.UpdateState.NoNewVersionFound:
                        Node = root.SelectSingleNode("/PhotoLite/Update/@UPDATE_TXT_NOUPDATE");
                        txtUpdateInfo.Text = Node.Value;
                        btnOK.Visibility = Visibility.Visible;
                        btnDownload.Visibility = Visibility.Collapsed;
                        btnCancel.Visibility = Visibility.Collapsed;
                        break;

                    case Window1.UpdateState.NewVersionFound:
                        // Both places that make btnDownload visible also assign m_sUpdateUrl,
                        // which btnDownload_Click needs when it builds the Uri.
                        m_sUpdateUrl = sUpdateUrl;
                        Node = root.SelectSingleNode("/PhotoLite/Update/@UPDATE_TXT_NEWUPDATE");
                        txtUpdateInfo.Text = Node.Value;
                        btnOK.Visibility = Visibility.Collapsed;
                        btnDownload.Visibility = Visibility.Visible;
                        btnCancel.Visibility = Visibility.Visible;
                        break;
                }
            }
            else
            {
                Node = root.SelectSingleNode("/PhotoLite/Update/@UPDATE_TXT_NOTFOUND");
                txtUpdateInfo.Text = Node.Value;
                btnOK.Visibility = Visibility.Visible;
                btnDownload.Visibility = Visibility.Collapsed;
                btnCancel.Visibility = Visibility.Collapsed;
            }
        }

        // ------------------------------------ = [ Dialog events ] = ------------------------------------ 

        private void Window_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            DragMove();
        }

        private void btnOK_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            // The flag is set before CancelAsync, so the completion callback raised for the
            // cancellation sees it.
            bCanceled = true;

            if (downloadClient != null)
            {
                try
                {
                    // Any exception from CancelAsync is ignored so that the dialog still closes.
                    downloadClient.CancelAsync();
                }
                catch { }
            }

            DialogResult = false;
        }

        private void btnDownload_Click(object sender, RoutedEventArgs e)
        {
            string strXmlFile = AppDomain.CurrentDomain.BaseDirectory;
            strXmlFile += "PhotoLite.xml";

            XmlDocument doc = new XmlDocument();
            doc.XmlResolver = null;
            doc.Load(strXmlFile);

            XmlElement root = doc.DocumentElement;
            XmlNode Node = root.SelectSingleNode("/PhotoLite/Update/@UPDATE_TXT_UPDATE");
            txtUpdateInfo.Text = Node.Value;

            // A malformed URL throws here, before the client is created or the bar is shown.
            Uri updateUri = new Uri(m_sUpdateUrl);
           
            downloadClient = new WebClient();

            progDownload.Visibility = Visibility.Visible;
            progDownload.Value = 0;

            downloadClient.DownloadProgressChanged += new DownloadProgressChangedEventHandler(this.updateProductProgressCallback);
            downloadClient.DownloadFileCompleted += new AsyncCompletedEventHandler(this.updateProductDownloadCompletedCallback);
            // The file is written in the background, and progress and completion arrive through
            // the two handlers attached just above.
            downloadClient.DownloadFileAsync(updateUri, m_sTempUpdatePath);
            // Disabled so a second download cannot start on top of this one. It is re-enabled in
            // the completion callback unless the user cancelled.
            btnDownload.IsEnabled = false;
        }

        private void updateProductProgressCallback(object sender, DownloadProgressChangedEventArgs e)
        {
            // When called off the UI thread, the same method is queued on the bar's dispatcher
            // with the same arguments, so the bar is only changed on its own thread. For example,
            // 42 percent sets the value to 42.
            if (progDownload.CheckAccess() == true)
            {
                progDownload.Value = e.ProgressPercentage;
            }
            else
            {
                progDownload.Dispatcher.BeginInvoke(
                    DispatcherPriority.Normal,
                    new DownloadProgressChangedEventHandler(updateProductProgressCallback),
                    sender, e);
            }
        }

        private void updateProductDownloadCompletedCallback(object sender, AsyncCompletedEventArgs e)
        {
            // The client is disposed on every completion, whether the download was cancelled,
            // failed or succeeded.
            downloadClient.Dispose();
            if (bCanceled) return;

            btnDownload.IsEnabled = true;
            // A failed download shows its error and can be tried again.
            if (e.Error != null)
            {
                txtUpdateInfo.Text = e.Error.Message;
                return;
            }
            // Closes the dialog with true, telling the caller that the file at m_sTempUpdatePath
            // was downloaded.
            DialogResult = true;
        }

        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
        }
    }
}
