/*
 * Builds the home screen: a dark palette when the system window color is black, localized tile
 * text, and two pop-up panels (notifications and restore point) that open from their own buttons
 * and close on a click elsewhere. Clicking the restore point tile creates a restore point on a
 * BackgroundWorker while a spinning icon plays and the other tiles are disabled; the completion
 * handler then restores the UI. Public methods take status values from outside, record them in
 * each status image's Uid, and then recount the bell badge from those Uids. The Grid_Main_CanClick
 * flag is shared by the click handlers to tell a click on a panel or button from a click on empty
 * space.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Input;
using System.Media;
using System.Windows.Media.Animation;
using System.Threading;
using System.ComponentModel;
using System.Diagnostics;

namespace PELRETEC
{
    public partial class Main : UserControl
    {
        /// <summary>
        /// Cleared by the tile, panel and lock handlers so that Grid_Main's own handler, if it runs
        /// after them for the same click, keeps the panels open; that handler always resets it to
        /// true.
        /// </summary>
        private bool Grid_Main_CanClick = true;
        public Main()
        {
            InitializeComponent();
            // The icon brush comes from the main window's frame color.
            this.Resources["MainMenuIconBrush"] = new SolidColorBrush(MainWindow.FrameColor);
            // Only a black system window color switches the background to black and the tile text
            // to white; in every other case the markup colors stay.
            if (SystemColors.WindowColor == Colors.Black)
            {
                Grid_Main.Background = new SolidColorBrush(Colors.Black);
                TileBorder_Privacy.Background = new SolidColorBrush(Colors.Black);
                TileBorder_Appx.Background = new SolidColorBrush(Colors.Black);
                TileBorder_Firewall.Background = new SolidColorBrush(Colors.Black);
                TilePrivacyHeader.Foreground = new SolidColorBrush(Colors.White);
                TilePrivacyDescription.Foreground = new SolidColorBrush(Colors.White);
                TileFirewallHeader.Foreground = new SolidColorBrush(Colors.White);
                TileFirewallDescription.Foreground = new SolidColorBrush(Colors.White);
                TileAppsHeader.Foreground = new SolidColorBrush(Colors.White);
                TileAppsDescription.Foreground = new SolidColorBrush(Colors.White);
            }


            // Hidden keeps the layout space of both panels while nothing is open.
            NotificationAreaGrid.Visibility = Visibility.Hidden;
            RestorePointAreaGrid.Visibility = Visibility.Hidden;
            RestorePointAreaGrid.Margin = new Thickness(0, 47, 17, 0);

            {
                string LastRestorePointDate = MainWindow.helper.GetLastRestorePointDate(@"PELRETEC Restore Point");
                // An empty date string leaves the label blank.
                if (LastRestorePointDate != "")
                {
                    RestorePointDateLabel.Content = LastRestorePointDate;
                }
                else
                {
                    RestorePointDateLabel.Content = "";
                }
            }

            // Runs last, after the colors are set, so localized text replaces the markup defaults.
            Localization();
        }

        private void TabItem_Click(Object sender, RoutedEventArgs e)
        {
            // Both panels close before the main window handles the tab switch.
            NotificationAreaGrid.Visibility = Visibility.Collapsed;
            RestorePointAreaGrid.Visibility = Visibility.Collapsed;
            ((MainWindow)Application.Current.MainWindow).TabItem_Click(sender, e);
        }

        private void Update_label_MouseDown(object sender, RoutedEventArgs e)
        {
            // Opens the updates page via Process.Start.
            System.Diagnostics.Process.Start(@"https://updates.example");
        }

        private void TileRestorePoint_Border_MouseDown(object sender, RoutedEventArgs e)
        {
            // RoutedEventArgs.ToString returns the type name, so this checks whether a key press
            // raised the handler; keys other than Space and Return are ignored, and mouse clicks
            // always pass.
            if (e.ToString() == "System.Windows.Input.KeyEventArgs")
            {
                KeyEventArgs s = e as KeyEventArgs;
                if ((s.Key.ToString() != "Space") && (s.Key.ToString() != "Return"))
                {
                    return;
                }
            }

            RestorePointDescription.Visibility = Visibility.Visible;
            RestorePointDescription.Text = MainWindow.localization.LocalizationElementsMap["RestorePointCreating"];
            RestorePointDescription.IsEnabled = false;

            // Disabling the other tiles keeps them from being used until RestoreWorker_Completed
            // turns them back on.
            TileBorder_Privacy.IsEnabled = false;
            TileBorder_Appx.IsEnabled = false;
            TileBorder_Firewall.IsEnabled = false;
            TileBorder_About.IsEnabled = false;

            // Turns from 360 to 0 degrees each second without end; only RestoreWorker_Completed
            // stops it.
            DoubleAnimation anim = new DoubleAnimation(360, 0, new Duration(TimeSpan.FromSeconds(1)));
            RotateTransform rt = new RotateTransform();
            RestorePointAnimateImage.RenderTransform = rt;
            RestorePointAnimateImage.RenderTransformOrigin = new Point(0.571d, 0.5d);
            anim.RepeatBehavior = RepeatBehavior.Forever;
            rt.BeginAnimation(RotateTransform.AngleProperty, anim);

            // изолируем работу в бэкграунд потоке
            // создаём воркер
            BackgroundWorker RestoreWorker = new BackgroundWorker {WorkerReportsProgress = true};

            // выполняем работу
            bool status = false;
            // Written inside DoWork and read in RunWorkerCompleted; both lambdas capture these
            // locals, and the completion event fires only after DoWork has returned.
            string RestorePointTime = "";
            RestoreWorker.DoWork += new DoWorkEventHandler(
            delegate (object obj, DoWorkEventArgs a)
            {
                RestoreWorker_DoWork(ref status, ref RestorePointTime);
            });

            // по завершению выполним действия
            RestoreWorker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(
            delegate (object obj, RunWorkerCompletedEventArgs a)
            {
                // RunWorkerCompleted is raised on the thread that started the worker, so the
                // labels can be set here.
                RestoreWorker_Completed(rt, status, RestorePointTime);
            });

            // запускаем бэкграунд процесс
            RestoreWorker.RunWorkerAsync();

        }

        private void RestoreWorker_DoWork(ref bool status, ref string RestorePointTime)
        {
            try
            {
                // Taken before the creation call, in the current culture's default format, so the
                // label shows when the attempt began.
                RestorePointTime = DateTime.Now.ToString();
                // Any exception leaves status false and shows the warning box.
                MainWindow.helper.CreateRestorePoint(@"PELRETEC Restore Point");
                status = true;
            }
            catch
            {
                MessageBox.Show("Failed to create a restore point", "", MessageBoxButton.OK, MessageBoxImage.Warning);
                status = false;
            }
        }

        private void RestoreWorker_Completed(RotateTransform anim, bool status, string RestorePointTime)
        {

            // Only a success replaces the date label; on failure it keeps the previous date.
            if (status)
            {
                RestorePointDateLabel.Content = RestorePointTime;
                RestorePointDescription.Text = MainWindow.localization.LocalizationElementsMap["RestorePointSuccess"];
            }
            else
            {
                RestorePointDescription.Text = MainWindow.localization.LocalizationElementsMap["RestorePointFailed"];
            }

            // The tiles, the description and the sound are reset on both outcomes.
            RestorePointDescription.IsEnabled = true;

            TileBorder_Privacy.IsEnabled = true;
            TileBorder_Appx.IsEnabled = true;
            TileBorder_Firewall.IsEnabled = true;
            TileBorder_About.IsEnabled = true;

            SystemSounds.Beep.Play();

            // Passing null removes the animation, so the angle falls back to its base value of 0.
            anim.BeginAnimation(RotateTransform.AngleProperty, null);
        }

        private void Localization()
        {
            // For each key, an empty localized string keeps the text already set in markup.
            TilePrivacyHeader.Content = MainWindow.localization.LocalizationElementsMap["TilePrivacyHeader"] == "" ? TilePrivacyHeader.Content : MainWindow.localization.LocalizationElementsMap["TilePrivacyHeader"];
            TilePrivacyDescription.Text = MainWindow.localization.LocalizationElementsMap["TilePrivacyDescription"] == "" ? TilePrivacyDescription.Text : MainWindow.localization.LocalizationElementsMap["TilePrivacyDescription"];

            TileFirewallHeader.Content = MainWindow.localization.LocalizationElementsMap["TileFirewallHeader"] == "" ? TileFirewallHeader.Content : MainWindow.localization.LocalizationElementsMap["TileFirewallHeader"];
            TileFirewallDescription.Text = MainWindow.localization.LocalizationElementsMap["TileFirewallDescription"] == "" ? TileFirewallDescription.Text : MainWindow.localization.LocalizationElementsMap["TileFirewallDescription"];

            TileAppsHeader.Content = MainWindow.localization.LocalizationElementsMap["TileAppsHeader"] == "" ? TileAppsHeader.Content : MainWindow.localization.LocalizationElementsMap["TileAppsHeader"];
            TileAppsDescription.Text = MainWindow.localization.LocalizationElementsMap["TileAppsDescription"] == "" ? TileAppsDescription.Text : MainWindow.localization.LocalizationElementsMap["TileAppsDescription"];

            RestorePointHeader.Content = MainWindow.localization.LocalizationElementsMap["RestorePointHeader"] == "" ? RestorePointHeader.Content : MainWindow.localization.LocalizationElementsMap["RestorePointHeader"];
            RestorePointDescription.Text = MainWindow.localization.LocalizationElementsMap["RestorePointDescription"] == "" ? RestorePointDescription.Text : MainWindow.localization.LocalizationElementsMap["RestorePointDescription"];
            RestorePointButton.Content = MainWindow.localization.LocalizationElementsMap["RestorePointButton"] == "" ? RestorePointButton.Content : MainWindow.localization.LocalizationElementsMap["RestorePointButton"];

            BaseNotificationTextBlock.Text = MainWindow.localization.LocalizationElementsMap["BaseNotificationTextBlock"] == "" ? BaseNotificationTextBlock.Text : MainWindow.localization.LocalizationElementsMap["BaseNotificationTextBlock"];
            AdditionalNotificationTextBlock.Text = MainWindow.localization.LocalizationElementsMap["AdditionalNotificationTextBlock"] == "" ? AdditionalNotificationTextBlock.Text : MainWindow.localization.LocalizationElementsMap["AdditionalNotificationTextBlock"];
            FirewallNotificationTextBlock.Text = MainWindow.localization.LocalizationElementsMap["FirewallNotificationTextBlock"] == "" ? FirewallNotificationTextBlock.Text : MainWindow.localization.LocalizationElementsMap["FirewallNotificationTextBlock"];
        }

        private void NotificationsBorder_Click(object sender, RoutedEventArgs e)
        {
            if (e.ToString() == "System.Windows.Input.KeyEventArgs")
            {
                KeyEventArgs s = e as KeyEventArgs;
                if ((s.Key.ToString() != "Space") && (s.Key.ToString() != "Return"))
                {
                    return;
                }
            }

            // Stops Grid_Main's handler from closing the panel this click just opened.
            Grid_Main_CanClick = false;
            // Only one panel is open at a time: opening notifications closes the restore point
            // panel.
            RestorePointAreaGrid.Visibility = Visibility.Collapsed;

            // A second click on the same button closes the panel again.
            if (NotificationAreaGrid.Visibility == Visibility.Visible)
            {
                NotificationAreaGrid.Visibility = Visibility.Collapsed;
            }
            else
            {
                NotificationAreaGrid.Visibility = Visibility.Visible;
            }
        }

        private void RestorePointBorder_MouseLeftButtonDown(object sender, RoutedEventArgs e)
        {
            if (e.ToString() == "System.Windows.Input.KeyEventArgs")
            {
                KeyEventArgs s = e as KeyEventArgs;
                if ((s.Key.ToString() != "Space") && (s.Key.ToString() != "Return"))
                {
                    return;
                }
            }

            // Works like NotificationsBorder_Click, with the two panels swapped.
            Grid_Main_CanClick = false;
            NotificationAreaGrid.Visibility = Visibility.Collapsed;

            if (RestorePointAreaGrid.Visibility == Visibility.Visible)
            {
                RestorePointAreaGrid.Visibility = Visibility.Collapsed;
            }
            else
            {
                RestorePointAreaGrid.Visibility = Visibility.Visible;
            }

        }

        /// <summary>
        /// A click on empty space closes both panels unless a handler earlier in this click cleared
        /// the flag.
        /// </summary>
        private void Grid_Main_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (Grid_Main_CanClick)
            {
                NotificationAreaGrid.Visibility = Visibility.Collapsed;
                RestorePointAreaGrid.Visibility = Visibility.Collapsed;
            }
            Grid_Main_CanClick = true;
        }

        /// <summary>
        /// Only clears the flag, so the click that follows keeps the panels open.
        /// </summary>
        private void Grid_Main_Lock(object sender, MouseButtonEventArgs e)
        {
            Grid_Main_CanClick = false;
        }

        public void FirewallNotificationChange(string Notification)
        {
            // Uid holds the firewall status tag; BellNotificationChange counts any value other
            // than "Done".
            FirewallNotificationImage.Uid = Notification;
            BellNotificationChange();
        }

        public void BasePrivacyNotificationChange(int Count)
        {
            // A count of zero or less shows "Green" and hides the counter; a positive count shows
            // "Red" and the number.
            if (Count > 0)
            {
                BaseNotificationImage.Uid = "Red";
                BaseNotificationCounterLabel.Content = Count.ToString();
                BaseNotificationCounterLabel.Visibility = Visibility.Visible;
            }
            else
            {
                BaseNotificationImage.Uid = "Green";
                BaseNotificationCounterLabel.Visibility = Visibility.Hidden;
            }
            BellNotificationChange();
        }

        /// <summary>
        /// Updates its own image and counter but does not change the bell count, since
        /// BellNotificationChange reads only the base and firewall tags.
        /// </summary>
        public void AdditionalPrivacyNotificationChange(int Count)
        {
            if (Count > 0)
            {
                AdditionalNotificationImage.Uid = "Red";
                AdditionalNotificationCounterLabel.Content = Count.ToString();
                AdditionalNotificationCounterLabel.Visibility = Visibility.Visible;
            }
            else
            {
                AdditionalNotificationImage.Uid = "Green";
                AdditionalNotificationCounterLabel.Visibility = Visibility.Hidden;
            }
            BellNotificationChange();
        }

        /// <summary>
        /// Recounts from the Uid tags: base "Red" plus firewall "Warning" gives 2, base "Green"
        /// plus firewall "Done" gives 0 and hides the badge.
        /// </summary>
        private void BellNotificationChange()
        {
            int CountOfNotifications = 0;

            if (BaseNotificationImage.Uid != "Green")
            {
                CountOfNotifications += 1;
            }
            if (FirewallNotificationImage.Uid != "Done")
            {
                CountOfNotifications += 1;
            }

            if (CountOfNotifications > 0)
            {
                NotificationsCountImage.Visibility = Visibility.Visible;
                NotificationsCountLabel.Visibility = Visibility.Visible;
                NotificationsCountLabel.Content = CountOfNotifications;
            }
            else
            {
                NotificationsCountImage.Visibility = Visibility.Hidden;
                NotificationsCountLabel.Visibility = Visibility.Hidden;
            }
        }

    }
}
