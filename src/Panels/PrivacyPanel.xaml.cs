/*
 * Builds the privacy panel. The constructor passes its named stack panels, wraps, checkboxes and a
 * new popup to a PrivacyFunc object, then adjusts colors and section visibility for a black window
 * color, the Windows version and pro mode. It then calls PrivacyFunc.Setup and hides sections that
 * end up with no visible switch. After setup, and after every enable-all, disable-all or Windows
 * Update action, Notification_Base and Notification_Advanced recount the checked switches in
 * PrivacyFunc's lists, report the counts to MainWindow.MainGrid and call Setup_SwitchAll_Buttons.
 * Setup_SwitchAll_Buttons sets the two all-buttons and the Windows Update switch from the four
 * shared count fields, so it only reflects the switches as of the last recount.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using PELRETEC.Controls;
using PELRETEC.Helpers;

namespace PELRETEC.Panels
{
    public partial class Privacy
    {
        #region Setup

        /// <summary>
        /// Built once in the constructor; its three automation lists are what every recount and the
        /// Windows Update switch state are read from.
        /// </summary>
        public PrivacyFunc PrivacyFunc;
        /// <summary>
        /// Checked and enabled-switch counts for the base list, written only by Notification_Base
        /// and read by Setup_SwitchAll_Buttons.
        /// </summary>
        private int _notificationCountBase;
        private int _amountOfButtonsBase;
        /// <summary>
        /// Same pair for the advanced list, written only by Notification_Advanced; both stay 0
        /// until its first run.
        /// </summary>
        private int _notificationCountAdvanced;
        private int _amountOfButtonsAdvanced;

        public Privacy()
        {
            InitializeComponent();
            // The popup goes into the Main grid first and is then handed to PrivacyFunc, so both
            // refer to the same instance.
            var popup = new PelretecPopup();
            Main.Children.Add(popup);

            // PrivacyFunc gets references to the live controls, so any changes it makes to them
            // show directly in this panel; it must be filled before Setup is called further down.
            PrivacyFunc = new PrivacyFunc
            {
                BaseGpStackPanel = BaseGpStackPanel,
                BaseMsOfficeStackPanel = BaseMsOfficeStackPanel,
                BaseMsEdgeStackPanel = BaseMsEdgeStackPanel,
                BaseServicesStackPanel = BaseServicesStackPanel,
                BaseSchedulerStackPanel = BaseSchedulerStackPanel,

                AdvancedGpStackPanel = AdvancedGpStackPanel,
                AdvancedAppsStackPanel = AdvancedAppsStackPanel,
                AdvancedServicesStackPanel = AdvancedServicesStackPanel,
                AdvancedMiscStackPanel = AdvancedMiscStackPanel,

                ExperimentalListStackPanel = ExperimentalListStackPanel,

                MsOfficeWrap = MsOfficeWrap,
                MsEdgeWrap = MsEdgeWrap,

                DisableAllSecurityPanel = DisableAllSecurityPanel,
                Gp9SecurityChecker = Gp9SecurityCb,
                AdvancedPrivacyChecker = AdvancedPrivacyCb,

                WindowsUpdateStackPanel = WindowsUpdateStackPanel,
                Popup = popup
            };

            // The dark styling applies only when the system window color is exactly black; any
            // other dark shade keeps the default look.
            if (SystemColors.WindowColor == Colors.Black)
            {
                GridPrivacy.Background = new SolidColorBrush(Colors.Black);
                GridButtonsList.Background = new SolidColorBrush(Colors.Black);
                LocalGroupPolicyExpander.Foreground = new SolidColorBrush(Colors.White);
                MsOfficeText.Foreground = new SolidColorBrush(Colors.White);
                ServicesExpander.Foreground = new SolidColorBrush(Colors.White);
                SchedulerExpander.Foreground = new SolidColorBrush(Colors.White);
                LocalGroupPolicyAppText.Foreground = new SolidColorBrush(Colors.White);
                LocalGroupPolicyAdvExpander.Foreground = new SolidColorBrush(Colors.White);
                MiscellaneousExpander.Foreground = new SolidColorBrush(Colors.White);
                DisableAllPanel.Background = new SolidColorBrush(Colors.Black);
                DisableAllText.Foreground = new SolidColorBrush(Colors.White);
            }

            if (MainWindow.Helper.IncludeAdv) AdvancedPrivacyCb.IsChecked = true;

            // Relies on WinVersionEnum ordering, so every version value listed before Win10_1809
            // hides the app-permissions and miscellaneous sections.
            if (MainWindow.Helper.WinVersion < WinVersionEnum.Win10_1809) // e.g before 1809
            {
                LocalGroupPolicyAppText.Visibility = Visibility.Collapsed;
                MiscellaneousExpander.Visibility = Visibility.Collapsed;
            }


            ExperimentalExpander.Visibility = Visibility.Collapsed;
            // In pro mode the experimental section is shown, and it and the advanced sections
            // start expanded; otherwise the experimental section stays collapsed.
            if (MainWindow.Helper.proMode)
            {
                ExperimentalExpander.Visibility = Visibility.Visible;
                ExperimentalExpander.IsExpanded = true;

                LocalGroupPolicyAdvExpander.IsExpanded = true;
                AdvancedServicesExpander.IsExpanded = true;
                MiscellaneousExpander.IsExpanded = true;
            }
            else
            {
                ExperimentalExpander.Visibility = Visibility.Collapsed;
            }

        // The visibility counts below run after Setup, so they see each switch's SwitchWrap
        // visibility as Setup leaves it.
        PrivacyFunc.Setup();

            try
            {
                // Check if there are any services. If not, Hide the services Expander
                int servicesCount = 0;
                // The ToString check picks out switch children, and the as-cast with its null
                // check skips any other child whose text contains that name.
                foreach (var w in BaseServicesStackPanel.Children)
                {
                    // Only PelretecSwitch children are counted, and collapsed ones are skipped. A
                    // section with no visible switch has its expander hidden.
                    if (w.ToString().Contains("PelretecSwitch"))
                    {
                        var pelretecSwitch = w as PelretecSwitch;
                        if (pelretecSwitch != null && pelretecSwitch.SwitchWrap.Visibility != Visibility.Collapsed)
                        {
                            servicesCount += 1;
                        }
                    }
                }
                // For example, three switches that all have collapsed wraps give a count of 0, and
                // the whole Services section is hidden.
                if (servicesCount < 1)
                {
                    ServicesExpander.Visibility = Visibility.Collapsed;
                }

                // Check if there are any tasks. If not, Hide the scheduler Expander
                int schedulerCount = 0;
                foreach (var w in BaseSchedulerStackPanel.Children)
                {
                    if (w.ToString().Contains("PelretecSwitch"))
                    {
                        var pelretecSwitch = w as PelretecSwitch;
                        if (pelretecSwitch != null && pelretecSwitch.SwitchWrap.Visibility != Visibility.Collapsed)
                        {
                            schedulerCount += 1;
                        }
                    }
                }
                if (schedulerCount < 1)
                {
                    SchedulerExpander.Visibility = Visibility.Collapsed;
                }


                // Services Expander warning, "Changes require a restart" on Services Expander
                ServicesWarning.Visibility = Visibility.Collapsed;
                // The warning and reboot label start hidden and become visible as soon as one
                // visible advanced switch has an Id without "wuauserv"; if every visible switch is
                // that service, they stay hidden.
                RebootReq1.Visibility = Visibility.Collapsed;
                int advancedServicesCount = 0;
                foreach (var w in AdvancedServicesStackPanel.Children)
                {
                    if (w.ToString().Contains("PelretecSwitch"))
                    {
                        var pelretecSwitch = w as PelretecSwitch;
                        if (pelretecSwitch != null && pelretecSwitch.SwitchWrap.Visibility != Visibility.Collapsed)
                        {
                            advancedServicesCount += 1;
                            if (!pelretecSwitch.Id.Contains("wuauserv"))
                            {
                                ServicesWarning.Visibility = Visibility.Visible;
                                RebootReq1.Visibility = Visibility.Visible;
                            }
                        }
                    }
                }
                if (advancedServicesCount < 1)
                {
                    AdvancedServicesExpander.Visibility = Visibility.Collapsed;
                }

                double hh = 0;
                foreach (var w in StackPanel1.Children)
                {
                    // Only visible WrapPanel children add to the height given to the buttons list;
                    // with none, the list keeps the height of its content.
                    if (w.ToString().Contains("System.Windows.Controls.WrapPanel"))
                    {
                        // A WrapPanel with no explicit Height reports NaN; that makes the sum NaN,
                        // the test below fails, and the list height is left unchanged.
                        if (w is WrapPanel { Visibility: not Visibility.Collapsed } wrap)
                        {
                            hh += wrap.Height;
                        }
                    }
                }
                // For example, visible wraps of 120 and 80 set the list to 200; if all wraps are
                // collapsed, hh stays 0 and the height is not touched.
                if (hh > 0)
                    GridButtonsList.Height = hh;
            }
            catch (Exception ex)
            {
                // A failure here is shown as a warning, and construction still goes on to the
                // counts and localization.
                MainWindow.Helper.ExceptionDialog(ex, "Post setup failed.", ExceptionType.Warning, false, true);
            }

            try
            {
                // Each call ends in Setup_SwitchAll_Buttons; the first runs with advanced counts
                // still at 0, and the second settles the buttons with both counts current.
                Notification_Base();
                Notification_Advanced();
            }
            catch (Exception ex)
            {
                MainWindow.Helper.ExceptionDialog(ex, "Notification failed.", ExceptionType.Warning, false, true);
            }

            Localization();
        }

        #endregion

        #region Privacy UI

        /// <summary>
        /// Checking the box while only Enable-all is active turns Disable-all back on if the
        /// AllowTelemetry switch has GP9_Basic checked; unchecking it while both buttons are active
        /// triggers a full recount.
        /// </summary>
        private void Gp9SecurityChecker_CheckChanged(object sender, RoutedEventArgs e)
        {
            if (sender is CheckBox { IsChecked: true })
            {
                if (!DisableAllButton.IsEnabled && EnableAllButton.IsEnabled)
                {
                    // FirstOrDefault gives null when no Id matches, and the null-conditional then
                    // makes the test below false, so nothing changes.
                    var pelretecSwitch = PrivacyFunc.RecommendedAutomationList.FirstOrDefault(button => button.Id.Equals("AllowTelemetry"));
                    if (pelretecSwitch?.GP9_Basic.IsChecked == true)
                    {
                        DisableAllButton.IsEnabled = true;
                    }
                }
            }
            else if (DisableAllButton.IsEnabled && EnableAllButton.IsEnabled)
            {
                Notification_Base();
                Notification_Advanced();
            }
        }

        #endregion

        #region Privacy Base

        /// <summary>
        /// The recount after PrivacyFunc acts keeps the notification badges and button states in
        /// step with the switches.
        /// </summary>
        public void EnableAllButton_Click(object sender, RoutedEventArgs e)
        {
            PrivacyFunc.EnableAll_Click();
            Notification_Base();
            Notification_Advanced();
        }

        public void DisableAllButton_Click(object sender, RoutedEventArgs e)
        {
            PrivacyFunc.DisableAll_Click();

            Notification_Base();
            Notification_Advanced();
        }

        private void WuExpanderSwitch_Click(object sender, RoutedEventArgs e)
        {
            // IsHitTestVisible serves as a busy flag: it is cleared before the Windows Update call
            // so repeated clicks and keys are ignored, and nothing in this class sets it back.
            if (!WuExpanderSwitch.IsHitTestVisible) return;
            WuExpanderSwitch.IsHitTestVisible = false;
            // Passes the switch's new state; a null IsChecked counts as off.
            PrivacyFunc.WinUpdate_Click(WuExpanderSwitch.IsChecked is true);
            Notification_Base();
            Notification_Advanced();
        }

        private void WuExpanderSwitch_KeyDown(object sender, KeyEventArgs e)
        {
            // For a plain KeyEventArgs, whose ToString is its type name, every key other than
            // Space and Return is ignored.
            if (e.ToString() == "System.Windows.Input.KeyEventArgs")
                if (e.Key.ToString() != "Space" &&
                    e.Key.ToString() != "Return") return;
            if (!WuExpanderSwitch.IsHitTestVisible) return;
            // A key press does not toggle the switch itself, so the state is flipped here first
            // and the click path then runs with the new value.
            WuExpanderSwitch.IsChecked = !(WuExpanderSwitch.IsChecked is true);
            WuExpanderSwitch_Click(sender, e);
        }

        #endregion

        #region Advanced details
        /// <summary>
        /// The advanced all-buttons only forward to PrivacyFunc and do no recount in this class.
        /// </summary>
        public void AdvancedEnableAllButton_Click(object sender, RoutedEventArgs e)
        {
            PrivacyFunc.AdvancedEnableAllButton_Click(sender, e);
        }

        public void AdvancedDisableAllButton_Click(object sender, RoutedEventArgs e)
        {
            PrivacyFunc.AdvancedDisableAllButton_Click(sender, e);
        }
        #endregion

        #region Notification

        /// <summary>
        /// Only enabled switches count toward the total. For example, with 10 switches of which 8
        /// are enabled and 3 of those checked, the total is 8, the checked count is 3, and MainGrid
        /// receives 3.
        /// </summary>
        public void Notification_Base()
        {
            _notificationCountBase = 0;
            _amountOfButtonsBase = 0;

            foreach (var pelretecSwitch in PrivacyFunc.RecommendedAutomationList)
            {
                if (!pelretecSwitch.SwitchButton.IsEnabled) continue;
                _amountOfButtonsBase += 1;
                if (pelretecSwitch.SwitchButton.IsChecked is true)
                {
                    _notificationCountBase += 1;
                }
            }

            MainWindow.MainGrid.BasePrivacyNotificationChange(_notificationCountBase);
            Setup_SwitchAll_Buttons();
        }

        /// <summary>
        /// Same counting as Notification_Base, over the advanced list, reporting to the advanced
        /// badge.
        /// </summary>
        public void Notification_Advanced()
        {
            _notificationCountAdvanced = 0;
            _amountOfButtonsAdvanced = 0;

            foreach (var pelretecSwitch in PrivacyFunc.AdvancedAutomationList)
            {
                if (!pelretecSwitch.SwitchButton.IsEnabled) continue;
                _amountOfButtonsAdvanced += 1;
                if (pelretecSwitch.SwitchButton.IsChecked is true)
                {
                    _notificationCountAdvanced += 1;
                }
            }

            MainWindow.MainGrid.AdvancedPrivacyNotificationChange(_notificationCountAdvanced);
            Setup_SwitchAll_Buttons();
        }

        #endregion

        #region Setup_Switch_All_Buttons

        /// <summary>
        /// With Advanced Privacy on, Enable-all is the only active button when both lists have
        /// nothing checked, and Disable-all is the only one when both are fully checked. For
        /// example, base 0 of 5 with advanced 2 of 4 leaves both buttons active. With it off, only
        /// the base counts decide.
        /// </summary>
        private void Setup_SwitchAll_Buttons()
        {
            if (AdvancedPrivacyCb.IsChecked is true)
            {
                // Advanced Privacy is checked
                if (_notificationCountBase == 0 && _notificationCountAdvanced == 0)
                {
                    DisableAllButton.IsEnabled = false;
                    EnableAllButton.IsEnabled = true;
                }
                else if (_notificationCountBase == _amountOfButtonsBase &&
                         _notificationCountAdvanced == _amountOfButtonsAdvanced)
                {
                    DisableAllButton.IsEnabled = true;
                    EnableAllButton.IsEnabled = false;
                }
                else
                {
                    DisableAllButton.IsEnabled = true;
                    EnableAllButton.IsEnabled = true;
                }
            }
            else
            {
                // Advanced Privacy is unchecked
                if (_notificationCountBase == 0)
                {
                    DisableAllButton.IsEnabled = false;
                    EnableAllButton.IsEnabled = true;
                }
                else if (_notificationCountBase == _amountOfButtonsBase)
                {
                    DisableAllButton.IsEnabled = true;
                    EnableAllButton.IsEnabled = false;
                }
                else
                {
                    DisableAllButton.IsEnabled = true;
                    EnableAllButton.IsEnabled = true;
                }
            }

            // The Windows Update switch shows on when any enabled switch in its list is checked;
            // an empty list or one with no enabled switches gives off.
            bool winUpdate = PrivacyFunc.WindowsUpdateAutomationList.Where(pelretecSwitch => pelretecSwitch.SwitchButton.IsEnabled).Any(pelretecSwitch => pelretecSwitch.SwitchButton.IsChecked is true);

            WuExpanderSwitch.IsChecked = winUpdate;
        }

        #endregion

        #region Advanced Privacy
        /// <summary>
        /// Toggling Advanced Privacy changes which stored counts matter, so the buttons are
        /// recomputed without recounting the switches.
        /// </summary>
        private void AdvancedPrivacyChecker_Checked(object sender, RoutedEventArgs e)
        {
            Setup_SwitchAll_Buttons();
        }

        private void AdvancedPrivacyChecker_Unchecked(object sender, RoutedEventArgs e)
        {
            Setup_SwitchAll_Buttons();
        }
        #endregion

        #region Localization

        private void Localization()
        {
            // A non-empty map entry wins; otherwise the element's current value is kept as text,
            // or null if there is none.
            string Loc(object obj, string str)
            {
                return MainWindow.Localization.LocalizationElementsMap[str] != "" 
                    ? MainWindow.Localization.LocalizationElementsMap[str] 
                    : obj?.ToString();
            }

            LocalGroupPolicyExpander.Header = Loc(LocalGroupPolicyExpander.Header, "local_group_policy");
            ServicesExpander.Header = Loc(ServicesExpander.Header, "services");
            SchedulerExpander.Header = Loc(SchedulerExpander.Header, "task_scheduler");

            AdvancedText.Text = Loc(AdvancedText.Text, "advanced");
            // The note is replaced by both keys joined with a space only when the first key's
            // entry is non-empty.
            AdvancedPrivacyNote2.Text = MainWindow.Localization.LocalizationElementsMap["AdvancedPrivacyNote"] == "" ? AdvancedPrivacyNote2.Text :
                MainWindow.Localization.LocalizationElementsMap["AdvancedPrivacyNote"] + " " + MainWindow.Localization.LocalizationElementsMap["AdvancedPrivacyNote2"];
            LocalGroupPolicyAdvExpander.Header = Loc(LocalGroupPolicyAdvExpander.Header, "local_group_policy");
            LocalGroupPolicyAppText.Text = Loc(LocalGroupPolicyAppText.Text, "app_permissions");
            AdvancedServicesExpander.Header = Loc(AdvancedServicesExpander.Header, "services");
            MiscellaneousExpander.Header = Loc(MiscellaneousExpander.Header, "miscellaneous");

            ExperimentalExpander.Header = Loc(ExperimentalExpander.Header, "ExperimentalLabel");

            DisableAllText.Text = Loc(DisableAllText.Text, "ButtonDisableAll");

            // Windows 11 uses its own text key for the telemetry checkbox; every other version
            // uses the general one.
            Gp9SecurityCb.Content = Loc(Gp9SecurityCb.Content, MainWindow.Helper.WinVersion == WinVersionEnum.Win11 ? "set_telemetry_to_security_level_Win11" : "set_telemetry_to_security_level");
            AdvancedPrivacyCb.Content = Loc(AdvancedPrivacyCb.Content, "AdvancedPrivacyChecker");

            DisableAllButton.Content = Loc(DisableAllButton.Content, "ButtonDisableAll");
            EnableAllButton.Content = Loc(EnableAllButton.Content, "ButtonDefault");

            RebootReq1.Content = Loc(RebootReq1.Content, "reboot_required");


        }
        #endregion

        #region Scroll

        private void ScrollToBottomBorder_MouseLeftButtonDown(object sender, RoutedEventArgs e)
        {
            // The handler serves both mouse and key input; only KeyEventArgs other than Space or
            // Return are ignored, so mouse presses always scroll.
            if (e.ToString() == "System.Windows.Input.KeyEventArgs")
                if (e is KeyEventArgs key)
                    if (key.Key.ToString() != "Space" &&
                        key.Key.ToString() != "Return") return;

            ScrollBar.ScrollToBottom();
        }

        private void ScrollBar_ScrollChanged(object sender, ScrollChangedEventArgs e)
        {
            // A 5-pixel tolerance counts near-bottom as bottom. For example, ScrollableHeight 500
            // with offset 496 hides the border, and content that fits (height 0, offset 0) hides
            // it too.
            if (ScrollBar.VerticalOffset >= ScrollBar.ScrollableHeight - 5)
            {
                //Scrollbar is at end, so change visibility to collapsed
                ScrollToBottomBorder.Visibility = Visibility.Collapsed;
            }
            else if (ScrollToBottomBorder.Visibility != Visibility.Visible)
            {
                //Scrollbar is not at end, so changed visibility to visible
                ScrollToBottomBorder.Visibility = Visibility.Visible;
            }
        }
        #endregion
    }
}
