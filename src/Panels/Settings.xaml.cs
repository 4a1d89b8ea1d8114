/*
 * Settings panel with two tasks: system restore points and the app language. The constructor shows
 * the date of the last restore point with the app's fixed description and hides the Restore button
 * when there is none. Creating a restore point runs on a BackgroundWorker while an icon spins; the
 * completion handler updates the text and stops the spin. Choosing a language stores the selected
 * culture in MainWindow.Helper and writes it through ConfigFile.SaveConfig.
 */
using System;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Media;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;

namespace PELRETEC.Panels
{
    // ReSharper disable once RedundantExtendsListEntry Intellisense error
    public partial class Settings
    {
        /// <summary>
        /// Cleared only after a restore point is created successfully.
        /// </summary>
        public static bool Waiter = true;
        /// <summary>
        /// True while the constructor runs, so LanguageCbox_SelectionChanged ignores selection
        /// changes raised during setup.
        /// </summary>
        private readonly bool _selfSetup = true;

        public Settings()
        {
            InitializeComponent();
            var restorePointDate = MainWindow.Helper.GetLastRestorePointDate("PELRETEC Restore Point");
            RestorePointDateText.Text = restorePointDate != "" ? restorePointDate : "";
            // With no earlier restore point there is nothing to return to, so the Restore button
            // is hidden.
            if (string.IsNullOrEmpty(restorePointDate))
            {
                RestorePointRestoreBtn.Visibility = Visibility.Collapsed;
            }

            _selfSetup = false;

            Localization();
        }

        public void TileRestorePoint_Border_MouseDown(object sender, RoutedEventArgs e)
        {
            // The handler serves both mouse and keyboard. EventArgs.ToString returns the type
            // name, which identifies a key press, and only Space or Enter goes on; mouse events
            // always pass.
            if (e != null && e.ToString() == "System.Windows.Input.KeyEventArgs")
            {
                var eventKeyArgs = e as KeyEventArgs;
                if (eventKeyArgs == null || (eventKeyArgs.Key.ToString() != "Space" &&
                    eventKeyArgs.Key.ToString() != "Return")) return;
            }

            RestorePointCreateBtn.IsEnabled = false;
            RestorePointDescription.Visibility = Visibility.Visible;
            RestorePointDescription.Text = MainWindow.Localization.LocalizationElementsMap["restore_point_creating"];
            RestorePointDescription.IsEnabled = false;

            // Rotating from 360 to 0 every second, forever, spins the icon counter-clockwise until
            // the completion handler clears the animation.
            var da = new DoubleAnimation(360, 0, new Duration(TimeSpan.FromSeconds(1)));
            var rt = new RotateTransform();

            RestorePointAnimateImage.RenderTransform = rt;
            RestorePointAnimateImage.RenderTransformOrigin = new Point(0.571, .5);
            da.RepeatBehavior = RepeatBehavior.Forever;
            rt.BeginAnimation(RotateTransform.AngleProperty, da);

            // These locals are captured by both lambdas. DoWork fills them through ref on the
            // worker thread, and RunWorkerCompleted reads them after DoWork has returned.
            var status = false;
            var restorePointTime = "";

            var restoreWorker = new BackgroundWorker { WorkerReportsProgress = true };
            restoreWorker.DoWork += (obj, a) => { RestoreWorker_DoWork(ref status, ref restorePointTime); };
            restoreWorker.RunWorkerCompleted +=
                (obj, a) => { RestoreWorker_Completed(rt, status, restorePointTime); };
            restoreWorker.RunWorkerAsync(); // run worker async while animation
        }

        private static void RestoreWorker_DoWork(ref bool status, ref string restorePointTime)
        {
            try
            {
                // The time is taken before creation starts, so the displayed time is when the
                // attempt began.
                restorePointTime = DateTime.Now.ToString(CultureInfo.CurrentCulture);
                MainWindow.Helper.CreateRestorePoint("PELRETEC Restore Point");
                status = true;
                Waiter = false;
            }
            catch
            {
                // On failure a warning box is shown and status stays false, so the completion
                // handler shows the failed text.
                MessageBox.Show("Failed to create a restore point", "", MessageBoxButton.OK, MessageBoxImage.Warning);
                status = false;
            }
        }

        private void RestoreWorker_Completed(RotateTransform anim, bool status, string restorePointTime)
        {
            if (status)
            {
                RestorePointDateText.Text = restorePointTime;
                RestorePointDescription.Text = MainWindow.Localization.LocalizationElementsMap["restore_point_success"];
                RestorePointRestoreBtn.Visibility = Visibility.Visible;
            }
            else
            {
                RestorePointDescription.Text = MainWindow.Localization.LocalizationElementsMap["restore_point_failed"];
            }

            RestorePointCreateBtn.IsEnabled = true;
            RestorePointDescription.IsEnabled = true;
            // Beeps on success and on failure alike.
            SystemSounds.Beep.Play();
            anim.BeginAnimation(RotateTransform.AngleProperty, null);
        }

        public void TileRestorePoint2_Border_MouseDown(object sender, RoutedEventArgs e)
        {
            if (e != null && e.ToString() == "System.Windows.Input.KeyEventArgs")
            {
                var eventKeyArgs = e as KeyEventArgs;
                if (eventKeyArgs == null || (eventKeyArgs.Key.ToString() != "Space" &&
                    eventKeyArgs.Key.ToString() != "Return")) return;
            }

            // rstrui opens the Windows System Restore wizard.
            MainWindow.Helper.RunCommand("rstrui", "", true);
        }

        private void Localization()
        {
            // Uses the localized string when it is non-empty and otherwise keeps the control's
            // current text; an empty "restore" entry leaves the button's own caption.
            string Loc(object obj, string str)
            {
                return MainWindow.Localization.LocalizationElementsMap[str] != ""
                    ? MainWindow.Localization.LocalizationElementsMap[str]
                    : obj?.ToString();
            }

            RestartText.Text = Loc(RestartText.Text, "restart_required");
            RestorePointHeader.Text = Loc(RestorePointHeader.Text, "restore_point").ToUpper();
            RestorePointDescription.Text = Loc(RestorePointDescription.Text, "create_a_system_restore_point");
            RestorePointCreateBtn.Content = Loc(RestorePointCreateBtn.Content, "create");
            RestorePointRestoreBtn.Content = Loc(RestorePointRestoreBtn.Content, "restore");
            LanguageText.Text = Loc(LanguageText.Text, "language").ToUpper();
            RestartText.Text = Loc(RestartText.Text, "restart_required");
        }

        private void LanguageCbox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (_selfSetup) return;
            const string jsonFileName = "Localization.json";
            const string iniFileName = "Localization.ini";
            var filePath = string.Empty;

            if (File.Exists(jsonFileName)) filePath = jsonFileName;
            else if (File.Exists(iniFileName)) filePath = iniFileName;

            // File.Exists on an empty path is false, so with neither localization file the whole
            // language section is hidden.
            if (!File.Exists(filePath))
            {
                LanguageStack.Visibility = Visibility.Collapsed;
                return;
            }

            // Acts only while the drop-down is open, which skips selection changes that arrive
            // with it closed; closing it here finishes the user's pick.
            if (!LanguageCbox.IsDropDownOpen) return;
            LanguageCbox.IsDropDownOpen = false;

            var selectedItem = LanguageCbox.SelectedItem as TextBlock;
            // The selected TextBlock's Uid is stored as the current culture and then written to
            // the config file by SaveConfig.
            MainWindow.Helper.CurrentCulture = selectedItem?.Uid;

            MainWindow.Helper.ConfigFile.SaveConfig();
        }
    }
}
