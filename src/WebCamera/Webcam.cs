using System;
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
            // Returns the same Bitmap passed to the constructor. No copy is made.
            get { return frame; }
        }
    }


    public class Device
    {
        public string Name;
        public string Version;

        public Device(string name, string version)
        {
            Name = name;
            Version = version;
        }

        public override string ToString()
        {
            // Name and Version are joined by two spaces.
            return Name + "  " + Version;
        }
    }
}
