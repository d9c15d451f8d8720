using System;
using System.Diagnostics;
using System.Windows;
using System.Windows.Input;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using System.Windows.Ink;

#region using declarations

#endregion

namespace PhotoLite
{
	/// <summary>
	/// dialog class for About info
    /// </summary>
	public partial class wndAbout : Window
	{
        Window1 mainWindow = null;

        public wndAbout()
		{
            InitializeComponent();
            mainWindow = System.Windows.Application.Current.MainWindow as Window1;

            imgLogo.Source = new BitmapImage(new Uri("pack://application:,,,/Images/Logos/logo_top.png"));

            // Each of these attributes must be present, or the cast yields null and reading its
            // property throws inside the constructor.
            System.Reflection.AssemblyTrademarkAttribute myLinkReflect = (System.Reflection.AssemblyTrademarkAttribute)
            Attribute.GetCustomAttribute(System.Reflection.Assembly.GetExecutingAssembly(), typeof(System.Reflection.AssemblyTrademarkAttribute));
            txtLink.Text = myLinkReflect.Trademark;

            System.Reflection.AssemblyTitleAttribute myReflect = (System.Reflection.AssemblyTitleAttribute)
               Attribute.GetCustomAttribute(System.Reflection.Assembly.GetExecutingAssembly(), typeof(System.Reflection.AssemblyTitleAttribute));
            txtProduct.Text = myReflect.Title;
            txtVersionNr.Text = System.Reflection.Assembly.GetExecutingAssembly().GetName().Version.ToString();

            if (mainWindow.sAPPINSTALL_VERSION != null)
                txtVersionNr.Text = mainWindow.sAPPINSTALL_VERSION;

            System.Reflection.AssemblyCopyrightAttribute myCopyReflect = (System.Reflection.AssemblyCopyrightAttribute)
               Attribute.GetCustomAttribute(System.Reflection.Assembly.GetExecutingAssembly(), typeof(System.Reflection.AssemblyCopyrightAttribute));
            txtCopyright.Text = myCopyReflect.Copyright;
		}

        /// <summary>
        /// Lets the window be moved by dragging anywhere on it. DragMove throws if the left button
        /// is no longer down, and the catch ignores that.
        /// </summary>
        private void Window_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                DragMove();
            }
            catch { }
        }

        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            // Setting DialogResult closes a window shown with ShowDialog and hands the value to
            // the caller: false here, and true for the OK button.
            this.DialogResult = false;
        }

        private void btnAboutOK_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = true;
        }

        private void txtLink_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            GoToWebPage(txtLink.Text);
        }

        // Browse to a web page:
        private void GoToWebPage(string WebUrl)
        {
            // Passing the URL as the file name relies on shell execution to open it in the default
            // browser. Any failure to start is ignored.
            Process webProcess = new Process();

            webProcess.StartInfo.FileName = WebUrl;

            try
            {
                webProcess.Start();
            }
            catch { }
        }
	}
}
