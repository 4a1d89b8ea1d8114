using System;
using System.Net.NetworkInformation;
using System.Windows;
using Microsoft.Win32;

namespace PELRETEC
{
    public partial class SplashWindow : Window
    {
        /// <summary>
        /// A null Progress shows the version layout. Any other value shows only the progress text.
        /// </summary>
        public SplashWindow(string Progress)
        {
            ShowInTaskbar = false; // Do not show the application in taskbar | Used for Splash Screen
            InitializeComponent();
            
            // Configure splash screen
            if (Progress != null)
            {
                Status_Label.Content = Progress;

                // Hide Version Specific dialogs
                Splash_Ellipse.Visibility = Visibility.Collapsed;
                Version_Label.Visibility = Visibility.Collapsed;
                SplashUfo_Image.Visibility = Visibility.Collapsed;
            }
            else
            {
                // Reads the static MainWindow.Helper, which must be set before a version splash is
                // built.
                Version_Label.Content = MainWindow.Helper.PELRETEC_Version;
                Status_Label.Visibility = Visibility.Collapsed;
            }
        }
    }
}
