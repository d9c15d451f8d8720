/*
 * Splash window whose image is set in code after InitializeComponent, loaded from an application
 * resource through a pack URI.
 */
using System;

using System.Windows;
using System.Windows.Media.Animation;
using System.Windows.Controls;


namespace PhotoLite
{
    #region splashScreen

    public partial class splashScreen : Window
    {
        public splashScreen()
        {
            InitializeComponent();
            imgSplash.Source = new System.Windows.Media.Imaging.BitmapImage(new Uri("pack://application:,,,/Images/Splash/Splash_SimplyGoodPictures.png"));
        }
    }
    #endregion
}
