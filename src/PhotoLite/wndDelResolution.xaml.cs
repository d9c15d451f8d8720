/*
 * Dialog whose OK and Cancel buttons end ShowDialog with true and false, and which moves when
 * dragged with the left mouse button anywhere on it.
 */
using System;
using System.Windows;
using System.Windows.Input;

namespace PhotoLite
{
    public partial class wndDelResolution : Window
    {
        public wndDelResolution()
        {
            InitializeComponent();
        }

        private void Window_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            this.DragMove();
        }

        private void btnOK_Click(object sender, RoutedEventArgs e)
        {
            // Assigning DialogResult also closes the window.
            this.DialogResult = true;
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
        }
    }
}
