/*
 * Wraps an avicap32 capture driver. Attach creates a child capture window in a given parent and
 * connects the driver by Index. ShowVideoDialog and Capture send messages to that window, and
 * Detach disconnects and destroys it. m_hCaptureWindow is the only state these calls share and is
 * IntPtr.Zero when no window exists, so Attach must run first. WebCameraEventArgs carries a single
 * Bitmap frame.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Drawing;
using System.Drawing.Imaging;
using System.Windows.Forms;
using System.Windows.Interop;
namespace WebCamera
{
    public class WebCameraEventArgs : EventArgs
    {
        private Bitmap frame;

        public WebCameraEventArgs(Bitmap frame)
        {
            this.frame = frame;
        }

        public Bitmap Frame
        {
            get { return frame; }
        }
    }


    public class Device
    {
        #region Native methods

        [DllImport("avicap32.dll")]
        private static extern IntPtr capCreateCaptureWindowA(string lpszWindowName, int dwStyle, int x, int y, int nWidth, int nHeight, IntPtr hWndParent, int nID);

        [DllImport("user32.dll")]
        private static extern IntPtr SendMessage(IntPtr hWnd, int Msg, IntPtr wParam, IntPtr lParam);

        /// <summary>
        /// Marshals lParam as an ANSI string, matching the file name that WM_CAP_FILE_SAVEDIBA
        /// takes.
        /// </summary>
        [DllImport("user32.dll", CharSet = CharSet.Ansi)]
        private static extern IntPtr SendMessage(IntPtr hWnd, int Msg, IntPtr wParam, string lParam);

        [DllImport("user32.dll")]
        private static extern bool DestroyWindow(IntPtr hWnd);

        private const int WS_CHILD = 0x40000000;
        private const int WS_VISIBLE = 0x10000000;
        private const int WM_CAP_START = 0x400;
        private const int WM_CAP_FILE_SAVEDIBA = WM_CAP_START + 25;
        private const int WM_CAP_DRIVER_CONNECT = WM_CAP_START + 10;
        private const int WM_CAP_DRIVER_DISCONNECT = WM_CAP_START + 11;
        private const int WM_CAP_DLG_VIDEOSOURCE = WM_CAP_START + 42;
        private const int WM_CAP_SET_PREVIEW = WM_CAP_START + 50;
        private const int WM_CAP_SET_PREVIEWRATE = WM_CAP_START + 52;
        private const int WM_CAP_SET_SCALE = WM_CAP_START + 53;
        private const int WM_CAP_GRAB_FRAME = WM_CAP_START + 60;

        #endregion

        public string Name;
        public string Version;
        // Video for Windows driver index, 0 to 9
        public int Index;

        private IntPtr m_hCaptureWindow = IntPtr.Zero;

        public Device(string name, string version)
        {
            Name = name;
            Version = version;
        }

        public override string ToString()
        {
            return Name + "  " + Version;
        }

        public static Device[] GetDevices()
        {
            // Each call builds a new WebCameraDeviceManager and returns its Devices array.
            return new WebCameraDeviceManager().Devices;
        }

        /// <summary>
        /// Connects the driver and shows its preview at the given size in a child window of
        /// hParent; false when the driver does not connect.
        /// </summary>
        public bool Attach(int iWidth, int iHeight, IntPtr hParent)
        {
            m_hCaptureWindow = capCreateCaptureWindowA(Name, WS_CHILD | WS_VISIBLE, 0, 0, iWidth, iHeight, hParent, 0);
            // A zero reply to the connect message means no driver answered for Index. Detach then
            // removes the window just created, so no empty child stays in the parent.
            if (SendMessage(m_hCaptureWindow, WM_CAP_DRIVER_CONNECT, (IntPtr)Index, IntPtr.Zero) == IntPtr.Zero)
            {
                Detach();
                return false;
            }
            // Scaling stretches the picture to the window. A preview rate of 66 milliseconds per
            // frame gives about 15 frames per second, and preview is switched on last.
            SendMessage(m_hCaptureWindow, WM_CAP_SET_SCALE, (IntPtr)1, IntPtr.Zero);
            SendMessage(m_hCaptureWindow, WM_CAP_SET_PREVIEWRATE, (IntPtr)66, IntPtr.Zero);
            SendMessage(m_hCaptureWindow, WM_CAP_SET_PREVIEW, (IntPtr)1, IntPtr.Zero);
            return true;
        }

        public void Detach()
        {
            // Makes Detach a no-op before Attach or when called twice.
            if (m_hCaptureWindow == IntPtr.Zero) return;
            SendMessage(m_hCaptureWindow, WM_CAP_DRIVER_DISCONNECT, (IntPtr)Index, IntPtr.Zero);
            DestroyWindow(m_hCaptureWindow);
            m_hCaptureWindow = IntPtr.Zero;
        }

        public void ShowVideoDialog()
        {
            SendMessage(m_hCaptureWindow, WM_CAP_DLG_VIDEOSOURCE, IntPtr.Zero, IntPtr.Zero);
        }

        /// <summary>
        /// Grabs one frame through a temporary DIB file.
        /// </summary>
        public Image Capture()
        {
            // GetTempFileName creates an empty file with a unique name, which the driver
            // overwrites with the grabbed frame as a DIB.
            string sFile = Path.GetTempFileName();
            try
            {
                SendMessage(m_hCaptureWindow, WM_CAP_GRAB_FRAME, IntPtr.Zero, IntPtr.Zero);
                SendMessage(m_hCaptureWindow, WM_CAP_FILE_SAVEDIBA, IntPtr.Zero, sFile);
                using (Image oFrame = Image.FromFile(sFile))
                {
                    // Image.FromFile keeps the file locked until disposed, so the frame is copied
                    // into a new Bitmap first. The original is then disposed before finally
                    // deletes the file, and the caller owns the copy.
                    return new Bitmap(oFrame);
                }
            }
            finally
            {
                File.Delete(sFile);
            }
        }
    }
}
