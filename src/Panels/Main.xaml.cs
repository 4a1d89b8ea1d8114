/*
 * Code-behind for the main dashboard panel, which shows a privacy tile, a blocker tile and menu
 * buttons. After the XAML loads, the constructor sets the frame brush, the background and
 * localized text. The host window pushes status in through the three public Change methods, which
 * set image tags, counters and which tile buttons are enabled. Clicks on tiles and menu buttons go
 * to navigation handlers on the application's main window, or call handlers on the privacy and
 * blocker grids by reflection.
 */
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace PELRETEC.Panels
{
    public partial class Main : UserControl
    {
        public Main()
        {
            // Must run first: the named elements used below exist only after the XAML is loaded.
            InitializeComponent();

            // Stored under this key in the control's own resources, so XAML lookups by that key
            // get the frame colour.
            Resources["FrameColorBrush"] = new SolidColorBrush(MainWindow.FrameColor);

            // Only an exact black system window colour switches the grid to a black background;
            // any other colour keeps the XAML background.
            if (SystemColors.WindowColor == Colors.Black)
            {
                GridMain.Background = new SolidColorBrush(Colors.Black);
            }

            Localization();
        }

        private void UpdateText_MouseDown(object sender, RoutedEventArgs e)
        {
            Process.Start("https://product-site.example");
        }

        private void DashboardXPromo_MouseDown(object sender, MouseButtonEventArgs e)
        {
            Process.Start("https://store.steampowered.com/app/972390/DashboardX/");
        }

        private void Localization()
        {
            // Uses the mapped string unless it is empty, in which case the element keeps its
            // current content as text; a null element value gives null.
            string Loc(object obj, string str) => MainWindow.Localization.LocalizationElementsMap[str] != "" ? MainWindow.Localization.LocalizationElementsMap[str] : obj?.ToString();

            // Same fallback rule, but reads the private map.
            string LocPrivate(object obj, string str) => MainWindow.Localization.PrivateLocalizationElementsMap[str] != "" ? MainWindow.Localization.PrivateLocalizationElementsMap[str] : obj?.ToString();

            DashboardXPromoText.Text = LocPrivate(DashboardXPromoText.Text, "steam");

            PrivacyTile.Header = Loc(PrivacyTile.Header, "telemetry");
            PrivacyTile.CounterDescription = Loc(PrivacyTile.CounterDescription, "advanced_settings_available");
            PrivacyTile.PrimaryBtnContent = Loc(PrivacyTile.PrimaryBtnContent, "disable");
            PrivacyTile.SecondaryBtnContent = Loc(PrivacyTile.SecondaryBtnContent, "revert");

            BlockerTile.Header = Loc(BlockerTile.Header, "telemetry_ips");
            BlockerTile.CounterDescription = Loc(BlockerTile.CounterDescription, "advanced_settings_available");
            BlockerTile.PrimaryBtnContent = Loc(BlockerTile.PrimaryBtnContent, "block");
            BlockerTile.SecondaryBtnContent = Loc(BlockerTile.SecondaryBtnContent, "revert");

            PrivacyMenuBtn.Content = Loc(PrivacyMenuBtn.Content, "privacy");
            BlockerMenuBtn.Content = Loc(BlockerMenuBtn.Content, "blocker");
            AppsMenuBtn.Content = Loc(AppsMenuBtn.Content, "apps");

            SettingsBtnPopupText.Text = Loc(SettingsBtnPopupText.Text, "settings");
            AboutBtnPopupText.Text = Loc(AboutBtnPopupText.Text, "about");
        }

        /// <summary>
        /// The image's Uid holds the status tag. Only "RedEmpty" enables the primary button and
        /// disables the secondary one; any other tag does the reverse.
        /// </summary>
        public void FirewallNotificationChange(string notification)
        {
            FirewallNotificationImage.Uid = notification;

            if (FirewallNotificationImage.Uid == "RedEmpty")
            {
                BlockerTile.PrimaryBtnIsEnabled = true;
                BlockerTile.SecondaryBtnIsEnabled = false;
                return;
            }

            BlockerTile.PrimaryBtnIsEnabled = false;
            BlockerTile.SecondaryBtnIsEnabled = true;
        }

        /// <summary>
        /// For example, a count of 3 shows "3" with the red image and enables the primary button.
        /// Zero or less hides the counter and shows green.
        /// </summary>
        public void BasePrivacyNotificationChange(int count)
        {
            if (count > 0)
            {
                BaseNotificationImage.Uid = "Red";
                BaseNotificationCounterLabel.Content = count.ToString();
                PrivacyTile.PrimaryBtnIsEnabled = true;
                BaseNotificationCounterLabel.Visibility = Visibility.Visible;
            }
            else
            {
                PrivacyTile.PrimaryBtnIsEnabled = false;
                PrivacyTile.SecondaryBtnIsEnabled = true;
                BaseNotificationImage.Uid = "Green";
                BaseNotificationCounterLabel.Visibility = Visibility.Hidden;
            }

        }

        /// <summary>
        /// Negative counts show as "0", the same as zero.
        /// </summary>
        public void AdvancedPrivacyNotificationChange(int count)
        {
            if (count > 0)
            {
                PrivacyTile.Counter = count.ToString();
            }
            else
            {
                PrivacyTile.Counter = "0";
            }
        }

        /// <summary>
        /// The null-conditional calls do nothing when the main window is not a MainWindow.
        /// </summary>
        private void PrivacyTile_Click(object sender, System.EventArgs e)
        {
            (Application.Current.MainWindow as MainWindow)?.PrivacyNavBarItem_Click(null, null);
            (Application.Current.MainWindow as MainWindow)?.PrivacyNavBarItem.Checked();
        }

        private void BlockerTile_Click(object sender, System.EventArgs e)
        {
            (Application.Current.MainWindow as MainWindow)?.BlockerNavBarItem_Click(null, null);
            (Application.Current.MainWindow as MainWindow)?.BlockerNavBarItem.Checked();
        }

        /// <summary>
        /// Returns early when there is no main window. The cast below throws if the main window is
        /// of another type.
        /// </summary>
        private void TileButton_Click(object sender, System.EventArgs e)
        {
            if (Application.Current.MainWindow == null) return;

            ((MainWindow) Application.Current.MainWindow).NavBar.Visibility = Visibility.Visible;

            // The sender is matched against each menu button in turn. A sender that matches none
            // only leaves the nav bar visible.
            if (sender.Equals(PrivacyMenuBtn))
            {
                ((MainWindow)Application.Current.MainWindow).PrivacyNavBarItem_Click(null, null);
            }
            else if (sender.Equals(BlockerMenuBtn))
            {
                ((MainWindow)Application.Current.MainWindow).BlockerNavBarItem_Click(null, null);
            }
            else if (sender.Equals(AppsMenuBtn))
            {
                ((MainWindow)Application.Current.MainWindow).AppsNavBarItem_Click(null, null);
            }
            else if (sender.Equals(SettingsMenuBtn))
            {
                ((MainWindow)Application.Current.MainWindow).SettingsNavBarItem_Click(null, null);
            }
            else if (sender.Equals(AboutMenuBtn))
            {
                ((MainWindow)Application.Current.MainWindow).AboutNavBarItem_Click(null, null);
            }
        }

        private void PrivacyTile_PrimaryClick(object sender, System.EventArgs e)
        {            
            // The advanced checkbox is cleared before the grid handler runs, so that handler sees
            // it unchecked.
            MainWindow.PrivacyGrid.AdvancedPrivacyCb.IsChecked = false;
            // GetMethod with only a name finds public methods, so if none is found the call is
            // skipped without error. The two null arguments fill the handler's sender and
            // event-args parameters.
            MainWindow.PrivacyGrid.GetType().GetMethod("DisableAllButton_Click")?.Invoke(MainWindow.PrivacyGrid, new object[2]);
        }

        private void PrivacyTile_SecondaryClick(object sender, System.EventArgs e)
        {
            MainWindow.PrivacyGrid.AdvancedPrivacyCb.IsChecked = false;
            MainWindow.PrivacyGrid.GetType().GetMethod("EnableAllButton_Click")
                ?.Invoke(MainWindow.PrivacyGrid, new object[2]);
        }

        private void BlockerTile_PrimaryClick(object sender, System.EventArgs e)
        {
            // Passes the grid's Telemetry element as the sender, so the handler acts as if that
            // element raised the click.
            MainWindow.BlockerGrid.GetType().GetMethod("RuleButton_Click")?.Invoke(MainWindow.BlockerGrid, new object[] { MainWindow.BlockerGrid.Telemetry, null });
        }

        private void BlockerTile_SecondaryClick(object sender, System.EventArgs e)
        {
            // Same pattern as the primary click, with TelemetryDelete as the sender of the delete
            // handler.
            MainWindow.BlockerGrid.GetType().GetMethod("DeleteRuleButton_MouseDown")?.Invoke(MainWindow.BlockerGrid, new object[] { MainWindow.BlockerGrid.TelemetryDelete, null });
        }
    }
}
