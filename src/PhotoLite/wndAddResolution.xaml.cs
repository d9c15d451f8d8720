/*
 * Lets the user type a new width and height and hands them to the main window's photo-conversion
 * control through its iNewWidth and iNewHeight fields. OK parses both boxes and closes the dialog
 * with a true result, while Close and Cancel reset both fields to 0 and close with a false result.
 * KeyDown handlers filter keystrokes to digits, and KeyUp handlers colour each box red whenever
 * its text no longer parses as an Int32.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using System.Windows.Media.Animation;
using System.Windows.Ink;

namespace PhotoLite
{
    public partial class wndAddResolution : Window
    {
        /// <summary>
        /// The main window as Window1; the as-cast leaves this null if the application's main
        /// window is some other type.
        /// </summary>
        private Window1 mainWindow = null;

        public wndAddResolution()
        {
            InitializeComponent();
            this.mainWindow = Application.Current.MainWindow as Window1;
        }
        private void Window_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            this.DragMove();
        }

        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            // A width and height of 0 are what the conversion control is left with when the dialog
            // is dismissed.
            mainWindow.ucConvertPhoto.iNewWidth = 0;
            mainWindow.ucConvertPhoto.iNewHeight = 0;
            try
            {
                // WPF throws InvalidOperationException when DialogResult is set on a window not
                // opened with ShowDialog, so the catch closes it directly instead.
                this.DialogResult = false;
            }
            catch
            {
                this.Close();
            }
        }

        private void btnOK_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Parses in base 10; empty text or a value beyond Int32, such as "99999999999",
                // throws, and the return keeps the dialog open.
                mainWindow.ucConvertPhoto.iNewWidth = Convert.ToInt32(this.txtNewWidth.Text, 10);
                mainWindow.ucConvertPhoto.iNewHeight = Convert.ToInt32(this.txtNewHeight.Text, 10);
            }
            catch
            {
                return;
            }

            try
            {
                this.DialogResult = true;
            }
            catch
            {
                this.Close();
            }
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            mainWindow.ucConvertPhoto.iNewWidth = 0;
            mainWindow.ucConvertPhoto.iNewHeight = 0;
            try
            {
                this.DialogResult = false;
            }
            catch
            {
                this.Close();
            }
        }

        private void txtNewWidth_KeyDown(object sender, KeyEventArgs e)
        {
            txtNewWidth.Foreground = new SolidColorBrush(Color.FromArgb(255, 0, 0, 0));
            // Holding either Shift key blocks every key, so shifted digit keys cannot type their
            // symbols.
            if (Keyboard.IsKeyDown(Key.LeftShift) || Keyboard.IsKeyDown(Key.RightShift))
            {
                e.Handled = true;
                return;
            }
            if (e.Key >= Key.D0 && e.Key <= Key.D9)
            {
                return;
            }
            if (e.Key >= Key.NumPad0 && e.Key <= Key.NumPad9)
            {
                return;
            }

            // Anything that is not a top-row or keypad digit is marked handled and so rejected.
            e.Handled = true;
        }

        private void txtNewHeight_KeyDown(object sender, KeyEventArgs e)
        {
            txtNewHeight.Foreground = new SolidColorBrush(Color.FromArgb(255, 0, 0, 0));
            if (Keyboard.IsKeyDown(Key.LeftShift) || Keyboard.IsKeyDown(Key.RightShift))
            {
                e.Handled = true;
                return;
            }
            if (e.Key >= Key.D0 && e.Key <= Key.D9)
            {
                return;
            }
            if (e.Key >= Key.NumPad0 && e.Key <= Key.NumPad9)
            {
                return;
            }

            e.Handled = true;
        }

        private void txtNewHeight_KeyUp(object sender, KeyEventArgs e)
        {
            int num = -1;
            try
            {
                // An empty box throws FormatException here and turns the text red, for example
                // after the last digit is deleted.
                num = Convert.ToInt32(this.txtNewHeight.Text, 10);
                txtNewHeight.Foreground = new SolidColorBrush(Color.FromArgb(255, 0, 0, 0));
            }
            catch
            {
                txtNewHeight.Foreground = new SolidColorBrush(Color.FromArgb(255, 255, 0, 0));
                return;
            }
        }

        private void txtNewWidth_KeyUp(object sender, KeyEventArgs e)
        {
            int num = -1;
            try
            {
                num = Convert.ToInt32(this.txtNewWidth.Text, 10);
                txtNewWidth.Foreground = new SolidColorBrush(Color.FromArgb(255, 0, 0, 0));
            }
            catch
            {
                txtNewWidth.Foreground = new SolidColorBrush(Color.FromArgb(255, 255, 0, 0));
                return;
            }


        }

    }
}
