/*
 * Shows a live camera preview inside this dialog and saves one grabbed frame as a JPEG in the
 * user's Pictures folder. The saved path is handed back to the main window through sCameraFile.
 * Window_Loaded fills the device list and attaches the first device. Changing the selection
 * detaches the old device and attaches the new one. Import, Close and Cancel each detach the
 * selected device before ending the dialog; only Import can set sCameraFile to a path, while Close
 * and Cancel set it to null.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Interop;
using System.Xml;
using CaptureDevice = WebCamera.Device;

namespace PhotoLite
{
    public partial class wndCamera : Window
    {
        /// <summary>
        /// The application's main window, cast to Window1; its sCameraFile field carries the
        /// dialog's result.
        /// </summary>
        Window1 mainWindow = null;

        #region Constructor
            public wndCamera()
            {
                InitializeComponent();
                mainWindow = System.Windows.Application.Current.MainWindow as Window1;
            }
        #endregion

        #region Window Event Handlers
            private void Window_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
            {
                this.DragMove();
            }

            private void Window_Loaded(object sender, RoutedEventArgs e)
            {
                    // Enumerate Devices
                    foreach (CaptureDevice dev in CaptureDevice.GetDevices())
                    {
                        var item = new ComboBoxItem();
                        item.Content = dev.Name;
                        item.Tag = dev;
                        cmbDevices.Items.Add(item);
                    }
                    // Set SelectedItem
                    if (cmbDevices.Items.Count > 0)
                    {
                        // Selecting index 0 raises SelectionChanged with no removed items, which
                        // that handler ignores, so the first device is attached here instead. The
                        // window handle it needs already exists when Loaded fires.
                        cmbDevices.SelectedIndex = 0;
                    }
                    int index = cmbDevices.SelectedIndex;
                    if (index != -1)
                    {
                        AttachSelectedDevice();
                    }
            }

            /// <summary>
            /// Attaches the selected device to this window, or says that no camera could be
            /// connected.
            /// </summary>
            private void AttachSelectedDevice()
            {
                    // The capture window becomes a child of this window's native handle, so
                    // attaching only works once the window has been shown.
                    IntPtr hwnd = new WindowInteropHelper(this).Handle;
                    bool attached = false;
                    try
                    {
                        // The && short-circuits: an item whose Tag is not a device gives false
                        // without calling Attach. A null SelectedItem throws, and the catch turns
                        // that into false as well.
                        attached = (cmbDevices.SelectedItem as ComboBoxItem).Tag as CaptureDevice != null && ((cmbDevices.SelectedItem as ComboBoxItem).Tag as CaptureDevice).Attach(640, 480, hwnd);
                    }
                    catch 
                    {
                        attached = false;
                    }
                    if (attached == false)
                    {
                        try
                        {
                            // The message is the TXT_NO_CAMERA attribute of /PhotoLite/Messages in
                            // PhotoLite.xml, in the application folder. A missing file, node or
                            // attribute throws into the empty catch, and then no message is shown.
                            string sXmlFile = AppDomain.CurrentDomain.BaseDirectory;
                            sXmlFile += "PhotoLite.xml";
                            var xmlDoc = new XmlDocument();
                            // With no resolver, loading never fetches external DTDs or entities
                            // named in the file.
                            xmlDoc.XmlResolver = null;
                            xmlDoc.Load(sXmlFile);
                            XmlElement xmlRoot = xmlDoc.DocumentElement;
                            XmlNode xmlMessage = xmlRoot.SelectSingleNode("/PhotoLite/Messages/@TXT_NO_CAMERA");
                            var wnMsg = new wndMessage(xmlMessage.Value);
                            wnMsg.ShowDialog();
                        }
                        catch { }
                    }
            }
        #endregion

        #region Misc De/Constructors
            #region btnClose_Click - destructor
                private void btnClose_Click(object sender, RoutedEventArgs e)
                {
                    mainWindow.sCameraFile = null;

                    // Detach returns early for a device that never created a capture window.
                    // Errors in the cast chain are swallowed.
                    try
                    {
                        var r = ((cmbDevices.SelectedItem as ComboBoxItem).Tag as CaptureDevice);
                        if (r != null)
                        {
                            r.Detach();
                        }
                    }
                    catch { }

                    try
                    {
                        // Setting DialogResult throws InvalidOperationException when the window
                        // was opened with Show rather than ShowDialog, so the catch closes it
                        // directly.
                        this.DialogResult = false;
                    }
                    catch
                    {
                        this.Close();
                    }
                }
            #endregion
        #endregion

        #region All other Capture Dev stuff...
            private void cmbDevices_SelectionChanged(object sender, SelectionChangedEventArgs e)
            {
                // The first selection, made by Window_Loaded, is attached there.
                if (e.RemovedItems.Count == 0) return;

                // The old device's capture window is destroyed before the new device creates its
                // own.
                try
                {
                    ((e.RemovedItems[0] as ComboBoxItem).Tag as CaptureDevice).Detach();
                }
                catch { }
                AttachSelectedDevice();
            }

            private void btnCamSettings_Click(object sender, RoutedEventArgs e)
            {
                try
                {
                    var r = ((cmbDevices.SelectedItem as ComboBoxItem).Tag as CaptureDevice);
                    if (r != null)
                    {
                        r.ShowVideoDialog();
                    }
                }
                catch { }
            }

            private void btnImport_Click(object sender, RoutedEventArgs e)
            {
                string sLocation = Environment.GetFolderPath(Environment.SpecialFolder.MyPictures);
                // Keeps only the last character of the Pictures path. A path ending in a backslash
                // is used as is; any other gets one appended, so ...\Pictures becomes
                // ...\Pictures\.
                string sSuffix = sLocation.Remove(0, (sLocation.Length) - 1);
                if (sSuffix == @"\")
                {
                    sLocation = Environment.GetFolderPath(Environment.SpecialFolder.MyPictures);
                }
                else
                {
                    sLocation = Environment.GetFolderPath(Environment.SpecialFolder.MyPictures) + @"\";
                }

                string sFile;
                string sPath;

                // The name holds the current short date and long time. ':' and '/' become '-'
                // because Windows file names cannot contain them, so 10:15:30 is written as
                // 10-15-30.
                sFile = "Photomizer Cam " + DateTime.Now.ToShortDateString() + " " + DateTime.Now.ToLongTimeString() + ".jpg";
                sFile = sFile.Replace(":", "-").Replace("/", "-");

                sPath = sLocation + sFile;

                try
                {
                    var r = ((cmbDevices.SelectedItem as ComboBoxItem).Tag as CaptureDevice);
                    if (r != null)
                    {
                        // The captured image is disposed once saved, and the path is handed over
                        // only after the save succeeded.
                        using (System.Drawing.Image curCamImg = r.Capture())
                        {
                            curCamImg.Save(sPath, System.Drawing.Imaging.ImageFormat.Jpeg);
                        }
                        mainWindow.sCameraFile = sPath;
                    }
                }
                catch
                {
                    // Any capture or save error clears the path. When the Tag is not a device,
                    // sCameraFile keeps its earlier value.
                    mainWindow.sCameraFile = null;
                }

                try
                {
                    var r = ((cmbDevices.SelectedItem as ComboBoxItem).Tag as CaptureDevice);
                    if (r != null)
                    {
                        r.Detach();
                    }
                }
                catch { }

                try
                {
                    // The result is true even when nothing was saved, so the caller tells success
                    // apart by sCameraFile being non-null.
                    this.DialogResult = true;
                }
                catch
                {
                    this.Close();
                }
            }

            private void btnCancel_Click(object sender, RoutedEventArgs e)
            {
                mainWindow.sCameraFile = null;

                try
                {
                    var r = ((cmbDevices.SelectedItem as ComboBoxItem).Tag as CaptureDevice);
                    if (r != null)
                    {
                        r.Detach();
                    }
                }
                catch { }

                try
                {
                    this.DialogResult = false;
                }
                catch
                {
                    this.Close();
                }
            }
        #endregion
    }
}
