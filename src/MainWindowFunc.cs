using System;
using System.IO;
using System.Windows;
using System.Windows.Threading;
using PELRETEC.Helpers;

namespace PELRETEC
{
    /// <summary>
    /// The main window's start-up steps around the panels: the splash status, what runs once every
    /// panel exists, and the exit.
    /// </summary>
    public class MainWindowFunc
    {
        /// <summary>
        /// Shows the step on the progress splash; the window is rendered at once, as the start
        /// still holds the UI thread.
        /// </summary>
        public void SplashStatusUpdate(string status)
        {
            if (MainWindow.SplashProgress == null) return;

            MainWindow.SplashProgress.Status_Label.Content = status;
            MainWindow.SplashProgress.Dispatcher.Invoke(DispatcherPriority.Render, new Action(() => { }));
        }

        public void PostSetup()
        {
            SplashStatusUpdate("Post setup");

            try
            {
                // The language list is built from the localized names, before the trees are dropped.
                MainWindow.Localization.SetupLanguageSetting();
                if (!File.Exists("Localization.json") && !File.Exists("Localization.ini"))
                    MainWindow.SettingsGrid.LanguageStack.Visibility = Visibility.Collapsed;
                MainWindow.Localization.CleanUp();
            }
            catch (Exception ex)
            {
                MainWindow.Helper.ExceptionDialog(ex, "Language setup failed.", ExceptionType.Warning, false, true);
            }

            MainWindow.SplashBase?.Close();
            MainWindow.SplashProgress?.Close();
            MainWindow.SplashProgress = null;

            if (!MainWindow.Helper.SupportedOS && MainWindow.Helper.OSWarning)
            {
                var map = MainWindow.Localization.LocalizationElementsMap;
                var message = map["UnsupportedOS"] + "\n\n" + map["UOS_Reason"] + " " + map["UOS_Reason" + MainWindow.Helper.UnsupportedReason] + "\n\n" + map["UOS_Note"];
                if (MessageBox.Show(message, map["warning"], MessageBoxButton.YesNo, MessageBoxImage.Warning) != MessageBoxResult.Yes)
                    Exit();
            }
        }

        public void Exit()
        {
            // Group policy changes are applied at once rather than at the next refresh.
            if (MainWindow.Helper.GpUpdate)
                MainWindow.Helper.RunCommand("gpupdate", "/force", true);

            Environment.Exit(0);
        }
    }
}
