using System;
using System.Windows;
using System.Windows.Controls;
using Microsoft.Win32;

namespace WebCamera
{
    #region Public Delegates 
    /// <param name="sender">The delegate's caller</param>
    /// <param name="e">Arguments</param>
    public delegate void WebCameraFrameDelegate(Object sender, WebCameraEventArgs e);
    #endregion

}
