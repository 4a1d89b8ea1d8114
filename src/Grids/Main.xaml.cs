/*
 * Builds the home tile view. At construction it applies the frame brush, a dark theme when the
 * system window colour is black, and localized text. Tile clicks are passed on to the main window.
 * The view also runs two pop-up panels, one for notifications and one for restore points, plus a
 * bell counter. Creating a restore point locks the other tiles and spins an icon while a
 * BackgroundWorker does the work; its completion handler then updates the labels and unlocks the
 * tiles. Notification states are stored as strings in each image's Uid, and the bell total is
 * recomputed from those strings.
 */
using System;
using System.Windows;
using System.Windows.Media;
using System.Globalization;
using System.Windows.Controls;
using System.Diagnostics;
using System.Threading;
using System.Windows.Input;
using System.Windows.Media.Animation;
using System.Media;
using System.ComponentModel;

namespace PELRETEC.Grids
{
    public partial class Main : UserControl
    {
        //Create bool to save state
        private bool _gridMainCanClick = true;
        /// <summary>
        /// Builds the view from XAML, then themes it, hides both panels and shows the date of the
        /// last restore point with the given description, before localizing the text.
        /// </summary>
        public Main()
        {
            InitializeComponent();
            // Stored as a resource so XAML elements that reference FrameColorBrush pick up the
            // main window's frame colour.
            Resources["FrameColorBrush"] = new SolidColorBrush(MainWindow.FrameColor);
            //Change tile colors from Light to Dark theme
            if (SystemColors.WindowColor == Colors.Black)
            {
                // Dark theme is detected only by an exact match of the system window colour to
                // black; any other colour keeps the XAML defaults.
                GridMain.Background = new SolidColorBrush(Colors.Black);
                TileBorderPrivacy.Background = new SolidColorBrush(Colors.Black);
                TileBorderAppx.Background = new SolidColorBrush(Colors.Black);
                TileBorderBlocker.Background = new SolidColorBrush(Colors.Black);
                TilePrivacyHeader.Foreground = new SolidColorBrush(Colors.White);
                TilePrivacyDescription.Foreground = new SolidColorBrush(Colors.White);
                TileBlockerHeader.Foreground = new SolidColorBrush(Colors.White);
                TileBlockerDescription.Foreground = new SolidColorBrush(Colors.White);
                TileAppsHeader.Foreground = new SolidColorBrush(Colors.White);
                TileAppsDescription.Foreground = new SolidColorBrush(Colors.White);
            }
            //Set Visibility for notification window and restore window
            NotificationAreaGrid.Visibility = Visibility.Collapsed;
            RestorePointAreaGrid.Visibility = Visibility.Collapsed;
            RestorePointAreaGrid.Margin = new Thickness(0, 47, 17, 0);
            // The lookup uses the same description string that RestoreWorker_DoWork passes when it
            // creates a point, so the label shows points made by this view.
            string restorePointTime = MainWindow.Helper.GetLastRestorePointDate("PELRETEC Restore Point");
            RestorePointDateLabel.Content = (restorePointTime != "")? restorePointTime : "";
            // With no earlier point there is nothing to restore to, so the button that opens the
            // system restore tool is hidden until a point is created (see
            // RestoreWorker_Completed).
            if (string.IsNullOrEmpty(restorePointTime))
            {
                RestorePointButton2.Visibility = Visibility.Hidden;
            }
            // Runs after the constructor's own text changes, so localized strings replace the XAML
            // defaults.
            Localization();
        }
        //Tiles click
        private void TabItem_Click(object sender, RoutedEventArgs e)
        {
            // Both panels are hidden before navigation, so they are closed if the user later
            // returns to this view.
            NotificationAreaGrid.Visibility = Visibility.Hidden;
            RestorePointAreaGrid.Visibility = Visibility.Hidden;
            ((MainWindow)Application.Current.MainWindow)?.TabItem_Click(sender, e);
        }
        //Click to update
        private void UpdateLabel_MouseDown(object sender, RoutedEventArgs e)
        {
            // UseShellExecute is set so the URL opens in the default browser and is not treated as
            // an executable path.
            Process.Start(new ProcessStartInfo("https://updates.example") { UseShellExecute = true });
        }
        //Restore point
        public void TileRestorePoint_Border_MouseDown(object sender, RoutedEventArgs e)
        {
            //Chech if Enter or Space button pressed
            if (e != null && e.ToString() == "System.Windows.Input.KeyEventArgs")
            {
                // The earlier check compares the runtime type name, which object.ToString returns,
                // so this cast only runs for keyboard events. Any key other than Space or Enter is
                // ignored, and mouse events or a null argument fall through.
                KeyEventArgs key = (KeyEventArgs)e;
                if (key.Key.ToString() != "Space" && key.Key.ToString() != "Return")
                {
                    return;
                }
            }

            // Every tile and the button are disabled until RestoreWorker_Completed re-enables
            // them, which stops a second creation or navigation while the worker runs.
            RestorePointButton.IsEnabled = false;
            RestorePointDescription.Visibility = Visibility.Visible;
            RestorePointDescription.Text = MainWindow.Localization.LocalizationElementsMap["RestorePointCreating"];
            RestorePointDescription.IsEnabled = false;
            TileBorderPrivacy.IsEnabled = false;
            TileBorderAppx.IsEnabled = false;
            TileBorderBlocker.IsEnabled = false;
            TileBorderAbout.IsEnabled = false;
            //Animation
            DoubleAnimation animation = new DoubleAnimation(360, 0, new Duration(TimeSpan.FromSeconds(1)));
            // The animation goes from 360 to 0 degrees each second and repeats forever, so the
            // icon spins anticlockwise until RestoreWorker_Completed clears it.
            RotateTransform rotateTransform = new RotateTransform();
            RestorePointAnimateImage.RenderTransform = rotateTransform;
            RestorePointAnimateImage.RenderTransformOrigin = new Point(0.571, 0.5);
            animation.RepeatBehavior = RepeatBehavior.Forever;
            rotateTransform.BeginAnimation(RotateTransform.AngleProperty, animation);
            //Create restore point in background
            bool status = false;
            // Both locals are captured by the two lambdas below. The DoWork lambda passes them by
            // ref, so the worker's writes land in the shared closure. The completion lambda reads
            // them only when it runs, after DoWork has finished, so it sees the final values.
            string restorePointTime = "";
            BackgroundWorker restoreWorker = new BackgroundWorker {WorkerReportsProgress = true};
            // DoWork runs on a thread-pool thread, so RestoreWorker_DoWork touches no controls.
            restoreWorker.DoWork += (obj, doWorkEventArgs) => RestoreWorker_DoWork(ref status, ref restorePointTime);
            // RunWorkerCompleted is raised on the thread that started the worker, here the UI
            // thread, so the completion handler can update controls.
            restoreWorker.RunWorkerCompleted += (obj, doWorkEventArgs) => RestoreWorker_Completed(rotateTransform, status, restorePointTime);
            restoreWorker.RunWorkerAsync();
        }

        //Create a restore point
        private static void RestoreWorker_DoWork(ref bool status, ref string restorePointTime)
        {
            // Any exception from creating the point becomes status false, which the completion
            // handler shows as the failure text.
            try
            {
                // The time is captured before creation starts, so the label shows when the request
                // began, formatted in the current culture.
                restorePointTime = DateTime.Now.ToString(CultureInfo.CurrentCulture);
                MainWindow.Helper.CreateRestorePoint("PELRETEC Restore Point");
                status = true;
                // This shared static is cleared only on success and is never set back to true in
                // this class.
                Waiter = false;
            }
            catch
            {
                // The message box is shown from the worker thread, and the completion event waits
                // until it is dismissed.
                MessageBox.Show("Failed to create a restore point", "", MessageBoxButton.OK, MessageBoxImage.Warning);
                status = false;
            }
        }

        //Change text after complete
        private void RestoreWorker_Completed(RotateTransform anim, bool status, string restorePointTime)
        {
            //Change Label content
            if (status)
            {
                // On success the new date replaces the label and the restore-tool button appears,
                // matching the constructor's rule that the button shows only when a point exists.
                RestorePointDateLabel.Content = restorePointTime;
                RestorePointDescription.Text = MainWindow.Localization.LocalizationElementsMap["RestorePointSuccess"];
                RestorePointButton2.Visibility = Visibility.Visible;
            }
            else
            {
                RestorePointDescription.Text = MainWindow.Localization.LocalizationElementsMap["RestorePointFailed"];
            }
            //Restore IsEnabled and visibility options
            RestorePointButton.IsEnabled = true;
            // Runs for both success and failure, undoing every disable made in
            // TileRestorePoint_Border_MouseDown.
            RestorePointDescription.IsEnabled = true;
            TileBorderPrivacy.IsEnabled = true;
            TileBorderAppx.IsEnabled = true;
            TileBorderBlocker.IsEnabled = true;
            TileBorderAbout.IsEnabled = true;
            //End animation
            SystemSounds.Beep.Play();
            // Passing null removes the animation, so the angle returns to its base value of 0 and
            // the icon stops upright.
            anim.BeginAnimation(RotateTransform.AngleProperty, null);
        }
        //Run Windows Restore Point application
        public void TileRestorePoint2_Border_MouseDown(object sender, RoutedEventArgs e)
        {
            //Check if Enter or Space button pressed
            if (e != null && e.ToString() == "System.Windows.Input.KeyEventArgs")
            {
                KeyEventArgs key = (KeyEventArgs)e;
                if (key.Key.ToString() != "Space" && key.Key.ToString() != "Return")
                {
                    return;
                }
            }

            // Opens the system restore tool with no arguments; it uses the same Space/Enter filter
            // as the creation handler.
            MainWindow.Helper.RunCommand("rstrui", "");
        }
        //Localization
        private void Localization()
        {
            // For each key, an empty localized string keeps the text already set in XAML, and a
            // non-empty string replaces it.
            TilePrivacyHeader.Content = (MainWindow.Localization.LocalizationElementsMap["TilePrivacyHeader"] == "") ? TilePrivacyHeader.Content : MainWindow.Localization.LocalizationElementsMap["TilePrivacyHeader"];
            TilePrivacyDescription.Text = (MainWindow.Localization.LocalizationElementsMap["TilePrivacyDescription"] == "") ? TilePrivacyDescription.Text : MainWindow.Localization.LocalizationElementsMap["TilePrivacyDescription"];
            TileBlockerHeader.Content = (MainWindow.Localization.LocalizationElementsMap["TileBlockerHeader"] == "") ? TileBlockerHeader.Content : MainWindow.Localization.LocalizationElementsMap["TileBlockerHeader"];
            TileBlockerDescription.Text = (MainWindow.Localization.LocalizationElementsMap["TileBlockerDescription"] == "") ? TileBlockerDescription.Text : MainWindow.Localization.LocalizationElementsMap["TileBlockerDescription"];
            TileAppsHeader.Content = (MainWindow.Localization.LocalizationElementsMap["TileAppsHeader"] == "") ? TileAppsHeader.Content : MainWindow.Localization.LocalizationElementsMap["TileAppsHeader"];
            TileAppsDescription.Text = (MainWindow.Localization.LocalizationElementsMap["TileAppsDescription"] == "") ? TileAppsDescription.Text : MainWindow.Localization.LocalizationElementsMap["TileAppsDescription"];
            RestorePointHeader.Content = (MainWindow.Localization.LocalizationElementsMap["RestorePointHeader"] == "") ? RestorePointHeader.Content : MainWindow.Localization.LocalizationElementsMap["RestorePointHeader"];
            RestorePointDescription.Text = (MainWindow.Localization.LocalizationElementsMap["RestorePointDescription"] == "") ? RestorePointDescription.Text : MainWindow.Localization.LocalizationElementsMap["RestorePointDescription"];
            RestorePointButton.Content = (MainWindow.Localization.LocalizationElementsMap["RestorePointButton"] == "") ? RestorePointButton.Content : MainWindow.Localization.LocalizationElementsMap["RestorePointButton"];
            RestorePointButton2.Content = (MainWindow.Localization.LocalizationElementsMap["RestorePointButton2"] == "") ? RestorePointButton2.Content : MainWindow.Localization.LocalizationElementsMap["RestorePointButton2"];
            BaseNotificationTextBlock.Text = (MainWindow.Localization.LocalizationElementsMap["BaseNotificationTextBlock"] == "") ? BaseNotificationTextBlock.Text : MainWindow.Localization.LocalizationElementsMap["BaseNotificationTextBlock"];
            AdvancedNotificationTextBlock.Text = (MainWindow.Localization.LocalizationElementsMap["AdvancedNotificationTextBlock"] == "") ? AdvancedNotificationTextBlock.Text : MainWindow.Localization.LocalizationElementsMap["AdvancedNotificationTextBlock"];
            // The blocker notification reuses the TileBlockerHeader entry, so it always shows the
            // same text as the blocker tile header.
            BlockerNotificationTextBlock.Text = (MainWindow.Localization.LocalizationElementsMap["TileBlockerHeader"] == "") ? BlockerNotificationTextBlock.Text : MainWindow.Localization.LocalizationElementsMap["TileBlockerHeader"];
        }
        //Show notification window
        private void NotificationsBorder_Click(object sender, RoutedEventArgs e)
        {
            //Chech if Enter or Space button pressed
            if (e.ToString() == "System.Windows.Input.KeyEventArgs")
            {
                KeyEventArgs key = (KeyEventArgs) e;
                if (key.Key.ToString() != "Space" && key.Key.ToString() != "Return")
                {
                    return;
                }
            }
            //Set bool to save state
            _gridMainCanClick = false;
            //Set visibility for notification window
            RestorePointAreaGrid.Visibility = Visibility.Hidden;
            // Opening this panel hides the restore panel first, so at most one panel is visible; a
            // second activation toggles it closed.
            if (NotificationAreaGrid.Visibility == Visibility.Visible)
            {
                NotificationAreaGrid.Visibility = Visibility.Hidden;
            }
            else
            {
                NotificationAreaGrid.Visibility = Visibility.Visible;
            }
        }
        //Show restore point window
        private void RestorePointBorder_MouseLeftButtonDown(object sender, RoutedEventArgs e)
        {
            //Chech if Enter or Space button pressed
            if (e.ToString() == "System.Windows.Input.KeyEventArgs")
            {
                KeyEventArgs key = (KeyEventArgs)e;
                if (key.Key.ToString() != "Space" && key.Key.ToString() != "Return")
                {
                    return;
                }
            }
            //Set bool to save state
            _gridMainCanClick = false;
            //Set visibility for restore point window
            NotificationAreaGrid.Visibility = Visibility.Hidden;
            // Mirrors NotificationsBorder_Click: it hides the other panel, then toggles this one.
            if (RestorePointAreaGrid.Visibility == Visibility.Visible)
            {
                RestorePointAreaGrid.Visibility = Visibility.Hidden;
            }
            else
            {
                RestorePointAreaGrid.Visibility = Visibility.Visible;
            }
        }
        //Lock notification areas
        private void GridMain_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            //Check should be window closed or not
            if (_gridMainCanClick)
            {
                // The flag is false only when a handler that ran earlier for the same click (a
                // panel toggle or GridMain_Lock) cleared it. In that case the panels stay as they
                // are; otherwise a click anywhere on the grid closes both.
                NotificationAreaGrid.Visibility = Visibility.Hidden;
                RestorePointAreaGrid.Visibility = Visibility.Hidden;
            }
            // Reset after every click, so a cleared flag protects the panels for a single click
            // only.
            _gridMainCanClick = true;
        }
        //Click lock
        private void GridMain_Lock(object sender, MouseButtonEventArgs e)
        {
            // Clears the flag so the next GridMain_MouseLeftButtonDown leaves the panels open, for
            // example for clicks inside a panel.
            _gridMainCanClick = false;
        }
        //Change Firewall notification count
        public void FirewallNotificationChange(string notification)
        {
            // The caller's string is stored as given; BellNotificationChange treats only "Done" as
            // the clear state.
            FirewallNotificationImage.Uid = notification;
            BellNotificationChange();
        }
        //Change Base Privacy notification count
        public void BasePrivacyNotificationChange(int count)
        {
            // A positive count sets the image to "Red" and shows the number; zero or a negative
            // count sets "Green" and hides the counter.
            if (count > 0)
            {
                BaseNotificationImage.Uid = "Red";
                BaseNotificationCounterLabel.Content = count.ToString();
                BaseNotificationCounterLabel.Visibility = Visibility.Visible;
            }
            else
            {
                BaseNotificationImage.Uid = "Green";
                BaseNotificationCounterLabel.Visibility = Visibility.Collapsed;
            }
            BellNotificationChange();
        }
        //Change Advanced Privacy notification count
        public void AdvancedPrivacyNotificationChange(int count)
        {
            if (count > 0)
            {
                // Advanced issues use "Gray" rather than "Red", and BellNotificationChange never
                // reads this image, so advanced counts never change the bell.
                AdvancedNotificationImage.Uid = "Gray";
                AdvancedNotificationCounterLabel.Content = count.ToString();
                AdvancedNotificationCounterLabel.Visibility = Visibility.Visible;
            }
            else
            {
                AdvancedNotificationImage.Uid = "Green";
                AdvancedNotificationCounterLabel.Visibility = Visibility.Collapsed;
            }
            BellNotificationChange();
        }
        //Change main bell notification
        private void BellNotificationChange()
        {
            int notCount = 0;
            // Each source adds at most 1, however many issues it reports. For example, a base
            // count of 5 ("Red") with a firewall Uid of "Done" gives a bell count of 1; adding any
            // other firewall state gives 2.
            if (BaseNotificationImage.Uid != "Green")
            {
                notCount++;
            }
            if (FirewallNotificationImage.Uid != "Done")
            {
                notCount++;
            }

            // A total of zero collapses both the bell badge image and its label, so they take no
            // layout space.
            if (notCount > 0)
            {
                NotificationsCountImage.Visibility = Visibility.Visible;
                NotificationsCountLabel.Visibility = Visibility.Visible;
                NotificationsCountLabel.Content = notCount;
            }
            else
            {
                NotificationsCountImage.Visibility = Visibility.Collapsed;
                NotificationsCountLabel.Visibility = Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Public static, so it is shared by every instance and readable from outside; this class
        /// only ever sets it to false, after a successful restore point.
        /// </summary>
        public static bool Waiter = true;
    }
}
