using System;
using System.Windows;
using System.Windows.Input;

namespace PhotoLite
{
    public partial class wndMessage : Window
    {
        public wndMessage(string sMessage)
        {
            InitializeComponent();
            txtMessage.Text = sMessage;
        }

        /// <summary>
        /// For the modeless use while files are added: the window then has nothing to close it.
        /// </summary>
        public void HideButtons()
        {
            btnOK.Visibility = Visibility.Hidden;
        }

        private void Window_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            this.DragMove();
        }

        private void btnOK_Click(object sender, RoutedEventArgs e)
        {
            // Setting DialogResult throws unless the window was opened with ShowDialog.
            try
            {
                this.DialogResult = true;
            }
            catch
            {
                this.Close();
            }
        }
    }
}
