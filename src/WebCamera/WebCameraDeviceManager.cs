/*
 * Lists the installed video capture drivers by asking avicap32 for the name and version at driver
 * indices 0 to 9, keeping one Device per index that answers. The constructor fills the list and
 * Refresh rebuilds it.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Runtime.InteropServices;

namespace WebCamera
{
    public class WebCameraDeviceManager
    {
        #region Native methods

        [DllImport("avicap32.dll")]
        private static extern bool capGetDriverDescription(int wDriverIndex, StringBuilder lpszName, int cbName, StringBuilder lpszVer, int cbVer);

        #endregion

        #region Members

        private List<Device> devices = new List<Device>(10);

        #endregion

        #region Constructor

        public WebCameraDeviceManager()
        {
            this.Refresh();
        }

        #endregion

        #region Methods

        public void Refresh()
        {
            StringBuilder s1 = new StringBuilder(200);
            StringBuilder s2 = new StringBuilder(200);
            // A refresh lists the installed drivers anew instead of adding them again.
            this.devices.Clear();

            // Indices without a driver are skipped, so list positions can differ from driver
            // indices; Device.Index keeps the driver index.
            for (int i = 0; i < 10; i++)
            {
                if (capGetDriverDescription(i, s1, 200, s2, 200))
                {
                    Device device = new Device(s1.ToString(), (s2.ToString()));
                    device.Name = s1.ToString();
                    device.Version = s2.ToString();
                    device.Index = i;
                    this.devices.Add(device);
                }
            }
        }

        /// <summary>
        /// index is a list position, not a driver index; an out-of-range value throws
        /// ArgumentOutOfRangeException.
        /// </summary>
        public Device Device(int index)
        {
            return this.devices[index];
        }

        #endregion

        #region Properties

        public Device[] Devices
        {
            // ToArray returns a new array on each read, so callers cannot change the list itself.
            get { return this.devices.ToArray(); }
        }

        #endregion
    }
}
