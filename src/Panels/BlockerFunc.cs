/*
 * Drives the blocker panel: at startup it works out which of two blocking back ends is active, the
 * Windows firewall wrapper held in _defender or the filter wrapper held in _wfp. It keeps three
 * rule buttons (telemetry, extra and update lists, indexed 0, 1 and 2 in every back-end call) in
 * step with what that back end reports. Setup must run first, after MainWindow has assigned the
 * public controls, because every other method reads those controls and the three back-end fields.
 * The two switch handlers turn a back end on or off and rebuild the buttons through
 * SetupRuleButtons. The rule and delete handlers create or remove one rule, then push a status
 * string to the main grid and recount the tile counter. The target back end is chosen on each call
 * from the two switches' IsChecked values, plus private flags that redirect DeleteRuleButton_Click
 * while a switch is being turned off.
 */
using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using PELRETEC.Controls;
using PELRETEC.Firewalls;
using PELRETEC.Helpers;

namespace PELRETEC.Panels
{
    public class BlockerFunc
    {
        /// <summary>
        /// Supplies the three address lists, ActualFirewallRule and the list date parts; it is
        /// created once in Setup.
        /// </summary>
        private IpLists _ipLists;
        /// <summary>
        /// Stays null when its construction throws in Setup, which also sets WfpOnly;
        /// null-conditional checks elsewhere rely on that.
        /// </summary>
        private Defender _defender;
        /// <summary>
        /// Stays null when its construction throws; Setup then returns before touching WfpButton.
        /// </summary>
        private WfpWrap _wfp;

        /// <summary>
        /// True only while Wfp_Click's off path runs its three delete calls. WfpButton is already
        /// unchecked then, so this flag is what sends DeleteRuleButton_Click into its filter
        /// branch.
        /// </summary>
        private bool _wfpRemoved;
        /// <summary>
        /// True only while Defender_Click's off path runs its delete calls. Inside the delete
        /// handler's filter branch it sends removal back to the defender rules, so that an active
        /// filter set is left alone.
        /// </summary>
        private bool _defenderRemoved;
        /// <summary>
        /// When true, DeleteRuleButton_Click skips every back-end removal and only resets the
        /// button, delete control and notification.
        /// </summary>
        private bool _fireWallUnblockSwitchOnly;

        //Controls assigned by Mainwindow.
        public ToggleSwitch DefenderButton;
        public ToggleSwitch WfpButton;
        /// <summary>
        /// Each FwRuleButton pairs with the delete Button of the same prefix below. The handlers
        /// tell the three categories apart only by whether the control's Name contains Telemetry,
        /// Extra or Update.
        /// </summary>
        public FwRuleButton TelemetryControl;
        public FwRuleButton ExtraControl;
        public FwRuleButton UpdateControl;
        public Button TelemetryDeleteControl;
        public Button ExtraDeleteControl;
        public Button UpdateDeleteControl;
        /// <summary>
        /// Shown or collapsed only through WarningPanel, which also picks the message text.
        /// </summary>
        public WrapPanel FwOffNoteWrap;
        public TextBlock BlockingMethodMessage;
        /// <summary>
        /// Written once in Setup from the list date.
        /// </summary>
        public TextBlock IpListVersionText;

        /// <summary>
        /// The order of steps matters. The defender switch is settled before the filter wrapper is
        /// checked, because the WFP decisions read DefenderButton.IsChecked and IsEnabled. The
        /// argument overrides run last, so they act on the state detected on the machine.
        /// </summary>
        public void Setup()
        {
            try
            {
                _ipLists = new IpLists();
            }
            catch (Exception ex)
            {
                MainWindow.Helper.ExceptionDialog(ex, "Failed to create iplists.", ExceptionType.Error);
            }

            // Convert.ToInt32 parses each date part. An unparsable part or an impossible date
            // throws here, outside any try block, and ends Setup.
            var lastupdatedate = new DateTime(Convert.ToInt32(_ipLists.ListYear), Convert.ToInt32(_ipLists.ListMonth), Convert.ToInt32(_ipLists.ListDay));
            // Joins the localized label and the date, in the current culture's short date format.
            IpListVersionText.Text = MainWindow.Localization.LocalizationElementsMap["latest_available_rules"] + " " + lastupdatedate.Date.ToShortDateString();
           
            try
            {
                // The Defender constructor is wrapped so that Setup can continue without it.
                _defender = new Defender();
            }
            catch
            {
                // Any exception from the constructor switches the app to filter-only mode and
                // leaves _defender null.
                MainWindow.Helper.WfpOnly = true;
            }

            // One try covers the whole defender branch, so a failure shows a single dialog and
            // Setup still goes on to the filter wrapper.
            try
            {
                //Without the Windows firewall service the defender object can be null
                if (_defender?.FireWallServiceExist == true && !MainWindow.Helper.WfpOnly) 
                {
                    //Defender can be present but set to wfp only by registry
                    DefenderButton.IsEnabled = true;
                    // When the service exists but is stopped, the switch stays enabled and
                    // unchecked and the rule buttons are disabled, with no warning shown.
                    if (_defender.FireWallServiceRunning)
                    {
                        if (_defender.FireWallEnabled)
                        {
                            // The switch is set before SetupRuleButtons runs, because that method
                            // reads the defender rules whenever DefenderButton is not unchecked.
                            DefenderButton.IsChecked = true;

                            WarningPanel(false, 0);
                            SetupRuleButtons();
                        }
                        else
                        {
                            // When the service runs but the firewall is off, message 0 is shown
                            // and the rule buttons stay disabled.
                            WarningPanel(true, 0);
                            DisableRuleButtons();
                        }
                    }
                    else
                    {
                        DisableRuleButtons();
                    }
                }
                else
                {
                    // Covers a missing service, a null _defender and filter-only mode; the switch
                    // is labelled NA and left in its default enabled state.
                    DefenderButton.OffLabel = "NA";

                    DisableRuleButtons();

                    if (MainWindow.Helper.WfpOnly)
                    {
                        //Do not show the switch but mention that wfp is used
                        DefenderButton.Visibility = Visibility.Collapsed;
                        // Message 2 stays up for the rest of Setup, because the filter branch
                        // below hides the panel only when WfpOnly is false.
                        WarningPanel(true, 2);
                    }
                }
            }
            catch (Exception ex)
            {
                MainWindow.Helper.ExceptionDialog(ex, "SetupRuleButtons failed.", ExceptionType.Error);
            }

            try
            {
                _wfp = new WfpWrap();
            }
            catch (Exception ex)
            {
                // The dialog is raised here; _wfp stays null after it.
                MainWindow.Helper.ExceptionDialog(ex, "Failed to create WFP.", ExceptionType.Error, false);
            }

            // NoFw is set only when neither wrapper could be constructed.
            if (_wfp == null && _defender == null)
            {
                MainWindow.Helper.NoFw = true;
            }

            //No WFP exiting
            if (_wfp == null) return;

            // An existing filter set turns the WFP switch on at start.
            if (_wfp.Exist())
            {
                WfpButton.IsEnabled = true;
                WfpButton.IsChecked = true;

                // With both back ends active, message 1 is shown and the notification is forced to
                // RedEmpty.
                if (DefenderButton.IsChecked == true)
                {
                    WarningPanel(true, 1);
                    MainWindow.MainGrid.FirewallNotificationChange("RedEmpty");
                }
                else
                {
                    // The defender switch is locked so that only the filter back end can be
                    // toggled while it is in use.
                    DefenderButton.IsEnabled = false;

                    //Defender is not running so the permaban also cannot be added yet
                    if (!MainWindow.Helper.WfpOnly)
                    {
                        WarningPanel(false, 0);
                    }
                }

                // Reads the filters when the defender switch is unchecked, and the defender rules
                // otherwise.
                SetupRuleButtons();
            }
            else
            {
                // With no filters present, the WFP switch is offered only if the defender switch
                // is not on, and the notification goes red.
                if (DefenderButton.IsChecked != true)
                {
                    WfpButton.IsEnabled = true;
                    MainWindow.MainGrid.FirewallNotificationChange("RedEmpty");
                }
            }

            // DefenderArg 0 forces the firewall off and 1 forces it on. IsChecked is flipped first
            // because Defender_Click takes its direction from IsChecked. Any other value, or a
            // value that already matches, leaves the state alone.
            if (DefenderButton.IsEnabled)
            {
                if (MainWindow.Helper.DefenderArg.Equals(0) && DefenderButton.IsChecked == true)
                {
                    DefenderButton.IsChecked = false;
                    Defender_Click();
                }
                else if (MainWindow.Helper.DefenderArg.Equals(1) && DefenderButton.IsChecked == false)
                {
                    DefenderButton.IsChecked = true;
                    Defender_Click();
                }
                // From here on the switch accepts input, and its handler's guard lets calls
                // through.
                DefenderButton.IsHitTestVisible = true;
            }
            // WfpArg is applied the same way, after the defender override, so it sees the defender
            // switch as left by that override.
            if (WfpButton.IsEnabled)
            {
                if (MainWindow.Helper.WfpArg.Equals(0) && WfpButton.IsChecked == true)
                {
                    WfpButton.IsChecked = false;
                    Wfp_Click();
                }
                else if (MainWindow.Helper.WfpArg.Equals(1) && WfpButton.IsChecked == false)
                {
                    WfpButton.IsChecked = true;
                    Wfp_Click();
                }
                WfpButton.IsHitTestVisible = true;
            }
            // Sets the tile counter from the icon states that SetupRuleButtons left behind.
            UpdateAdvancedCounter();
        }

        /// <summary>
        /// Only disables and hides the controls; icon Uids are left as they were.
        /// </summary>
        private void DisableRuleButtons()
        {
            TelemetryControl.Disable();
            ExtraControl.Disable();
            UpdateControl.Disable();
            TelemetryDeleteControl.Visibility = Visibility.Collapsed;
            ExtraDeleteControl.Visibility = Visibility.Collapsed;
            UpdateDeleteControl.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// Option 0, 1 or 2 picks one of three localized messages. Any other option shows the panel
        /// with whatever text it already had.
        /// </summary>
        private void WarningPanel(bool show, byte option)
        {
            if (show)
            {
                FwOffNoteWrap.Visibility = Visibility.Visible;
                if (option.Equals(0))
                    BlockingMethodMessage.Text = MainWindow.Localization.LocalizationElementsMap["message_blocker_1"];
                else if (option.Equals(1))
                    BlockingMethodMessage.Text = MainWindow.Localization.LocalizationElementsMap["message_blocker_2"];
                else if (option.Equals(2))
                    BlockingMethodMessage.Text = MainWindow.Localization.LocalizationElementsMap["message_blocker_3"];
            }
            else
            {
                FwOffNoteWrap.Visibility = Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Queries the active back end for rule indexes 0, 1 and 2 in turn. Each result maps to one
        /// of three button states. If no rule exists, the button is enabled with status 0 and its
        /// delete control hidden. If a rule exists and fwEntered is set, the button is enabled with
        /// status 2 and delete visible. If a rule exists and fwEntered is not set, the button is
        /// disabled with status 1 and delete visible. It then derives the main grid notification
        /// from the icon Uids.
        /// </summary>
        private void SetupRuleButtons()
        {
            bool fwExist = false;
            bool fwEntered = false;
            bool fwEnabled = false;

            if (WfpButton.IsChecked == true && DefenderButton.IsChecked == false)
            {
                // CheckFilter has no enabled output, so fwEnabled stays false in filter mode and
                // the header status is always false there.
                _wfp.CheckFilter(0, _ipLists.ActualFirewallRule, out fwExist, out fwEntered);
            }
            else
            {
                _defender.CheckRule(0, _ipLists.ActualFirewallRule, out fwExist, out fwEntered, out fwEnabled);
            }

            // Example: fwExist false and fwEntered false gives the first state, with status 0 and
            // delete hidden.
            if (!fwExist || fwEntered)
            {
                TelemetryControl.Enable();

                if (fwEntered)
                {
                    TelemetryDeleteControl.Visibility = Visibility.Visible;

                    TelemetryControl.ButtonStatus(2);
                    TelemetryControl.HeaderStatus(fwEnabled);
                }
                else
                {
                    TelemetryDeleteControl.Visibility = Visibility.Collapsed;

                    TelemetryControl.ButtonStatus(0);
                }
            }
            else
            {
                TelemetryDeleteControl.Visibility = Visibility.Visible;

                TelemetryControl.Disable();
                TelemetryControl.ButtonStatus(1);
                TelemetryControl.HeaderStatus(fwEnabled);
            }

            //Disable button if nothing to do
            if (_ipLists.TelemetryList.Count == 0)
            {
               TelemetryControl.Disable();
            }

            // The reset matters mainly for fwEnabled: in filter mode nothing assigns it, so a
            // value from the previous query would otherwise carry over.
            fwExist = false;
            fwEntered = false;
            fwEnabled = false;

            if (WfpButton.IsChecked == true && DefenderButton.IsChecked == false)
            {
                _wfp.CheckFilter(1, _ipLists.ActualFirewallRule, out fwExist, out fwEntered);
            }
            else
            {
                _defender.CheckRule(1, _ipLists.ActualFirewallRule, out fwExist, out fwEntered, out fwEnabled);
            }
            
            if (!fwExist || fwEntered)
            {
                ExtraControl.Enable();

                if (fwEntered)
                {
                    ExtraDeleteControl.Visibility = Visibility.Visible;

                    ExtraControl.ButtonStatus(2);
                    ExtraControl.HeaderStatus(fwEnabled);
                }
                else
                {
                    ExtraDeleteControl.Visibility = Visibility.Collapsed;

                    ExtraControl.ButtonStatus(0);
                }
            }
            else
            {
                ExtraDeleteControl.Visibility = Visibility.Visible;

                ExtraControl.Disable();
                ExtraControl.ButtonStatus(1);
                ExtraControl.HeaderStatus(fwEnabled);
            }

            if (_ipLists.ExtraList.Count == 0)
            {
                ExtraControl.Disable();
            }

            fwExist = false;
            fwEntered = false;
            fwEnabled = false;

            if (WfpButton.IsChecked == true && DefenderButton.IsChecked == false)
            {
                _wfp.CheckFilter(2, _ipLists.ActualFirewallRule, out fwExist, out fwEntered);
            }
            else
            {
                _defender.CheckRule(2, _ipLists.ActualFirewallRule, out fwExist, out fwEntered, out fwEnabled);
            }

            if (!fwExist || fwEntered)
            {
                UpdateControl.Enable();

                if (fwEntered)
                {
                    UpdateDeleteControl.Visibility = Visibility.Visible;

                    UpdateControl.ButtonStatus(2);
                    UpdateControl.HeaderStatus(fwEnabled);
                }
                else
                {
                    UpdateDeleteControl.Visibility = Visibility.Collapsed;

                    UpdateControl.ButtonStatus(0);
                }
            }
            else
            {
                UpdateDeleteControl.Visibility = Visibility.Visible;

                UpdateControl.Disable();
                UpdateControl.ButtonStatus(1);
                UpdateControl.HeaderStatus(fwEnabled);
            }

            if (_ipLists.UpdateList.Count == 0)
            {
                UpdateControl.Disable();
            }

            // The calls are made in sequence. With telemetry Done and extra Update, the grid
            // receives Done and then Update. With neither switch on, or with telemetry RedEmpty,
            // it receives RedEmpty.
            if (DefenderButton.IsChecked == true || WfpButton.IsChecked == true)
            {
                if (TelemetryControl.UpdateIcon.Uid != "RedEmpty")
                {
                    if (TelemetryControl.UpdateIcon.Uid == "Done")
                    {
                        MainWindow.MainGrid.FirewallNotificationChange("Done");
                    }
                    if (TelemetryControl.UpdateIcon.Uid == "Update" || ExtraControl.UpdateIcon.Uid == "Update" || UpdateControl.UpdateIcon.Uid == "Update")
                    {
                        MainWindow.MainGrid.FirewallNotificationChange("Update");
                    }
                }
                else if (TelemetryControl.UpdateIcon.Uid == "RedEmpty")
                {
                    MainWindow.MainGrid.FirewallNotificationChange("RedEmpty");
                }
            }
            else
            {
                MainWindow.MainGrid.FirewallNotificationChange("RedEmpty");
            }
            // With both back ends active, RedEmpty is sent last, after any Done or Update above.
            if (DefenderButton.IsChecked == true && WfpButton.IsChecked == true)
            {
                MainWindow.MainGrid.FirewallNotificationChange("RedEmpty");
            }
        }

        public void Defender_Click()
        {
            // This is a re-entrancy guard: the switch is made non-hit-testable while it works, and
            // hit testing is turned back on when it is done.
            if (!DefenderButton.IsHitTestVisible || !DefenderButton.IsEnabled)
                return;

            // This value stays false until the end of the method, including after a caught
            // exception.
            DefenderButton.IsHitTestVisible = false;

            if (DefenderButton.IsChecked == true)
            {
                try
                {
                    // A false result from Enable puts the switch back to off without touching the
                    // rule buttons.
                    if (!_defender.Enable())
                    {
                        DefenderButton.IsChecked = false;
                    }
                    else
                    {
                        // The defender switch is checked now, so the buttons are rebuilt from the
                        // defender rules.
                        SetupRuleButtons();

                        //If the wfp buttons was previously forced enabled.
                        if (WfpButton.IsEnabled && WfpButton.IsChecked != true)
                            WfpButton.IsEnabled = false;

                        // The call hides message 0, which may have been shown when the firewall
                        // was found off.
                        WarningPanel(false, 0);
                    }
                }
                catch(Exception ex)
                {
                    // Any exception also reverts the switch, and the user sees a warning dialog.
                    DefenderButton.IsChecked = false;
                    MainWindow.Helper.ExceptionDialog(ex, "Failed to switch firewall button.", ExceptionType.Warning, false, false);
                }
            }
            else
            {
                // Turning the firewall off makes the filter switch available and shows message 0
                // when it was locked and off.
                if (!WfpButton.IsEnabled && WfpButton.IsChecked == false)
                {
                    WfpButton.IsEnabled = true;

                    WarningPanel(true, 0);
                }
                // If the filter back end is on, the defender switch is locked and the warning
                // hidden, leaving the filters as the only active method.
                if (WfpButton.IsEnabled && WfpButton.IsChecked == true)
                {
                    DefenderButton.IsEnabled = false;

                    WarningPanel(false, 0);
                }

                // With the flag set, the delete calls remove defender rules even when the WFP
                // switch routing would point them at the filters.
                _defenderRemoved = true;
                if (_defender.FireWallServiceRunning) //If service is not running because it's disabled , it will immediately activate them if the maintool/maincontroller is closed
                {
                    DeleteRuleButton_Click(TelemetryDeleteControl, null);
                    DeleteRuleButton_Click(ExtraDeleteControl, null);
                    DeleteRuleButton_Click(UpdateDeleteControl, null);
                }
                _defenderRemoved = false;

                // Only the telemetry icon Uid is reset here; extra and update keep whatever their
                // delete calls set.
                TelemetryControl.Disable();
                TelemetryControl.UpdateIcon.Uid = "Empty";
                ExtraControl.Disable();
                UpdateControl.Disable();

                // Disable runs after the rules have been removed.
                _defender.Disable();
               
                // Rebuilds the buttons from the filters, since the defender switch is now
                // unchecked.
                if (WfpButton.IsChecked == true)
                    SetupRuleButtons();
            }

            DefenderButton.IsHitTestVisible = true;
        }

        public void Wfp_Click()
        {
            // Uses the same hit-test guard as Defender_Click.
            if (!WfpButton.IsHitTestVisible || !WfpButton.IsEnabled)
                return;

            WfpButton.IsHitTestVisible = false;
            
            if (WfpButton.IsChecked == true)
            {
                // Turning the filters on locks the defender switch but leaves its IsChecked value
                // unchanged.
                if (DefenderButton.IsEnabled)
                {
                    DefenderButton.IsEnabled = false;

                    WarningPanel(false, 0);
                }

                // If the defender switch is still checked, SetupRuleButtons keeps reading the
                // defender rules, because it uses the filters only when that switch is unchecked.
                _wfp.Start();

                SetupRuleButtons();
            }
            else
            {
                // If the firewall is on, the filter switch is locked off and the firewall becomes
                // the only method.
                if (DefenderButton.IsEnabled && DefenderButton.IsChecked == true)
                {
                    WfpButton.IsEnabled = false;

                    WarningPanel(false, 0);
                }
                else
                {
                    //Tru wfp with the firewall running without windows firewall service!
                    if (_defender?.FireWallServiceExist == true && !MainWindow.Helper.WfpOnly)
                    {
                        // The defender switch is offered again only when the service exists and
                        // filter-only mode is off; message 0 is shown with it.
                        DefenderButton.IsEnabled = true;

                        WarningPanel(true, 0);
                    }
                }
                
                // Forces the three delete calls into the filter branch, although WfpButton is
                // already unchecked.
                _wfpRemoved = true;
                DeleteRuleButton_Click(TelemetryDeleteControl, null);
                DeleteRuleButton_Click(ExtraDeleteControl, null);
                DeleteRuleButton_Click(UpdateDeleteControl, null);
                _wfpRemoved = false;

                TelemetryControl.Disable();
                TelemetryControl.UpdateIcon.Uid = "Empty";
                ExtraControl.Disable();
                UpdateControl.Disable();

                // Close is called only after the filters have been removed.
                _wfp.Close();

                if (DefenderButton.IsChecked == true) //We are either running with only the firewall or combined
                    SetupRuleButtons();
            }

            WfpButton.IsHitTestVisible = true;
        }

        /// <summary>
        /// Creates or recreates the rule for one category. It first removes any old rule or filter,
        /// then creates a new one from the current list. On success it shows the delete control and
        /// updates the notification. On failure it resets the button through the delete handler
        /// without touching the back end.
        /// </summary>
        public void Firewall_rule_button_Click(object sender, RoutedEventArgs e)
        {
            FwRuleButton button = sender as FwRuleButton;
            if (button == null)
                return;

            // Nothing is created when neither back end is switched on.
            if (DefenderButton.IsChecked == false && WfpButton.IsChecked == false)
                return;

            // The button stays disabled after a successful creation, which matches the state
            // SetupRuleButtons gives an existing rule.
            button.Disable();

            bool fwEnabled = false;

            if (button.Name.Contains("Telemetry"))
            {
                // This name is used only for creation in both back ends.
                String ruleName = "Blocker MicrosoftTelemetry V";

                if (WfpButton.IsChecked == true && DefenderButton.IsChecked == false)
                {
                    // Removing first means that a repeated click replaces the filter for index 0
                    // rather than adding a second one.
                    _wfp.RemoveFilter(0);
                    fwEnabled = _wfp.CreateFilter(0, ruleName, _ipLists.ActualFirewallRule, "Blocker MicrosoftTelemetry", _ipLists.TelemetryList);
                }
                else
                {
                    // Both names are removed before creation, so at most one telemetry rule
                    // remains afterwards.
                    _defender.RemoveRule("PELRETEC MS Telemetry IP Block");
                    _defender.RemoveRule(ruleName);

                    // The whole list goes into a single rule as one comma-separated string;
                    // entries a, b and c become "a,b,c".
                    string[] addresses = _ipLists.TelemetryList.ToArray();
                    fwEnabled = _defender.CreateRule(ruleName, _ipLists.ActualFirewallRule, "Blocker MicrosoftTelemetry", string.Join(",", addresses));
                }

                // A failed creation goes through the delete handler in UI-only mode, which
                // re-enables the button and sets status 0.
                if (!fwEnabled)                     
                {
                    _fireWallUnblockSwitchOnly = true;
                    DeleteRuleButton_Click(TelemetryDeleteControl, e);
                    _fireWallUnblockSwitchOnly = false;
                }
                else
                {
                    TelemetryDeleteControl.Visibility = Visibility.Visible;

                    if (DefenderButton.IsChecked == true || WfpButton.IsChecked == true)
                    {
                        // Sends Done, then Done again if the other two icons are Done, then Update
                        // if either of them shows Update; the last call is the one made last.
                        MainWindow.MainGrid.FirewallNotificationChange("Done");

                        if ((UpdateControl.UpdateIcon.Uid == "Done" && ExtraControl.UpdateIcon.Uid == "Done"))
                        {
                            MainWindow.MainGrid.FirewallNotificationChange("Done");
                        }
                        if (UpdateControl.UpdateIcon.Uid == "Update" || ExtraControl.UpdateIcon.Uid == "Update")
                        {
                            MainWindow.MainGrid.FirewallNotificationChange("Update");
                        }
                    }
                    else
                    {
                        MainWindow.MainGrid.FirewallNotificationChange("RedEmpty");
                    }

                    // Both back ends active always ends with RedEmpty.
                    if (DefenderButton.IsChecked == true && WfpButton.IsChecked == true)
                    {
                        MainWindow.MainGrid.FirewallNotificationChange("RedEmpty");
                    }
                }
            }
            else if (button.Name.Contains("Extra"))
            {
                String ruleName = "Blocker MicrosoftExtra V";

                if (WfpButton.IsChecked == true && DefenderButton.IsChecked == false)
                {
                    _wfp.RemoveFilter(1);
                    fwEnabled = _wfp.CreateFilter(1, ruleName, _ipLists.ActualFirewallRule, "Blocker MicrosoftExtra", _ipLists.ExtraList);
                }
                else
                {
                    _defender.RemoveRule("PELRETEC MS Third party IP Block");
                    _defender.RemoveRule(ruleName);

                    string[] addresses = _ipLists.ExtraList.ToArray();
                    fwEnabled = _defender.CreateRule(ruleName, _ipLists.ActualFirewallRule, "Blocker MicrosoftExtra", string.Join(",", addresses));
                }

                if (!fwEnabled)                    
                {
                    _fireWallUnblockSwitchOnly = true;
                    DeleteRuleButton_Click(ExtraDeleteControl, e);
                    _fireWallUnblockSwitchOnly = false;
                }
                else
                {
                    ExtraDeleteControl.Visibility = Visibility.Visible;

                    if (DefenderButton.IsChecked == true || WfpButton.IsChecked == true)
                    {
                        // For extra, telemetry decides first: RedEmpty or Done is sent, then Done
                        // or Update depending on telemetry together with update.
                        if (TelemetryControl.UpdateIcon.Uid == "RedEmpty")
                        {
                            MainWindow.MainGrid.FirewallNotificationChange("RedEmpty");
                        }
                        if (TelemetryControl.UpdateIcon.Uid == "Done")
                        {
                            MainWindow.MainGrid.FirewallNotificationChange("Done");
                        }
                        if (TelemetryControl.UpdateIcon.Uid == "Done" && UpdateControl.UpdateIcon.Uid == "Done")
                        {
                            MainWindow.MainGrid.FirewallNotificationChange("Done");
                        }
                        else if (TelemetryControl.UpdateIcon.Uid == "Update" || UpdateControl.UpdateIcon.Uid == "Update")
                        {
                            MainWindow.MainGrid.FirewallNotificationChange("Update");
                        }
                    }
                    else
                    {
                        MainWindow.MainGrid.FirewallNotificationChange("RedEmpty");
                    }

                    if (DefenderButton.IsChecked == true && WfpButton.IsChecked == true)
                    {
                        MainWindow.MainGrid.FirewallNotificationChange("RedEmpty");
                    }
                }
            }
            else if (button.Name.Contains("Update"))
            {
                String ruleName = "Blocker MicrosoftWindowsUpdate V";

                if (WfpButton.IsChecked == true && DefenderButton.IsChecked == false)
                {
                    _wfp.RemoveFilter(2);
                    fwEnabled = _wfp.CreateFilter(2, ruleName, _ipLists.ActualFirewallRule, "Blocker MicrosoftWindowsUpdate", _ipLists.UpdateList);
                }
                else
                {
                    _defender.RemoveRule("PELRETEC MS Update IP Block");
                    _defender.RemoveRule(ruleName);

                    string[] addresses = _ipLists.UpdateList.ToArray();
                    fwEnabled = _defender.CreateRule(ruleName, _ipLists.ActualFirewallRule, "Blocker MicrosoftWindowsUpdate", string.Join(",", addresses));
                }

                if (!fwEnabled)                     
                {
                    _fireWallUnblockSwitchOnly = true;
                    DeleteRuleButton_Click(UpdateDeleteControl, e);
                    _fireWallUnblockSwitchOnly = false;
                }
                else
                {
                    UpdateDeleteControl.Visibility = Visibility.Visible;

                    if (DefenderButton.IsChecked == true || WfpButton.IsChecked == true)
                    {
                        // This repeats the extra category's sequence, with the extra icon in place
                        // of the update icon.
                        if (TelemetryControl.UpdateIcon.Uid == "RedEmpty")
                        {
                            MainWindow.MainGrid.FirewallNotificationChange("RedEmpty");
                        }
                        if (TelemetryControl.UpdateIcon.Uid == "Done")
                        {
                            MainWindow.MainGrid.FirewallNotificationChange("Done");
                        }
                        if (TelemetryControl.UpdateIcon.Uid == "Done" && ExtraControl.UpdateIcon.Uid == "Done")
                        {
                            MainWindow.MainGrid.FirewallNotificationChange("Done");
                        }
                        else if (TelemetryControl.UpdateIcon.Uid == "Update" || ExtraControl.UpdateIcon.Uid == "Update")
                        {
                            MainWindow.MainGrid.FirewallNotificationChange("Update");
                        }
                    }
                    else
                    {
                        MainWindow.MainGrid.FirewallNotificationChange("RedEmpty");
                    }

                    if (DefenderButton.IsChecked == true && WfpButton.IsChecked == true)
                    {
                        MainWindow.MainGrid.FirewallNotificationChange("RedEmpty");
                    }
                }
            }

            // Status 1 and header false are set only after a successful creation; a failed one
            // keeps the status 0 set by the delete handler.
            if(fwEnabled)
            {
                button.ButtonStatus(1);
                button.HeaderStatus(false);
            }

            UpdateAdvancedCounter();
        }

        /// <summary>
        /// Counts the extra and update categories only; telemetry is ignored. Done and Done gives
        /// 0. One Empty and one Done gives 1. Anything else gives 2, so Done with Update gives 2
        /// and Empty with Empty also gives 2.
        /// </summary>
        public void UpdateAdvancedCounter()
        {
            if (ExtraControl.UpdateIcon.Uid == "Done" && UpdateControl.UpdateIcon.Uid == "Done")
            {
                MainWindow.MainGrid.BlockerTile.Counter = "0";
                return;
            }
            if (ExtraControl.UpdateIcon.Uid == "Empty" && UpdateControl.UpdateIcon.Uid == "Done" || ExtraControl.UpdateIcon.Uid == "Done" && UpdateControl.UpdateIcon.Uid == "Empty")
            {
                MainWindow.MainGrid.BlockerTile.Counter = "1";
                return;
            }
            MainWindow.MainGrid.BlockerTile.Counter = "2";
        }

        /// <summary>
        /// Removes one category's rule from the back end selected by the switches and flags, then
        /// resets that button to status 0, hides the sender and recounts the tile.
        /// </summary>
        public void DeleteRuleButton_Click(object sender, RoutedEventArgs e)
        {
            Button button = sender as Button;
            if (button == null)
                return;

            if (button.Name.Contains("Telemetry"))
            {
                if (!_fireWallUnblockSwitchOnly)
                {
                    // The && binds before ||, so the filter branch runs when the filters are on
                    // and the defender switch is off, or when _wfpRemoved is set.
                    if (WfpButton.IsChecked == true && DefenderButton.IsChecked == false || _wfpRemoved)
                    {
                        // Reached when Defender_Click turns the firewall off while the filters
                        // stay on. The defender rules are removed and the filters are kept.
                        if (_defenderRemoved)
                        {
                            _defender.RemoveRule("PELRETEC MS Telemetry IP Block");
                            _defender.RemoveRule("Blocker MicrosoftTelemetry");
                        }
                        else _wfp.RemoveFilter(0);
                    }
                    else
                    {
                        _defender.RemoveRule("PELRETEC MS Telemetry IP Block");
                        _defender.RemoveRule("Blocker MicrosoftTelemetry");
                    }
                }

                // The button is re-enabled only for a non-empty list, the same rule
                // SetupRuleButtons applies.
                if (_ipLists.TelemetryList.Count != 0)
                    TelemetryControl.Enable();

                TelemetryControl.ButtonStatus(0);
                TelemetryControl.HeaderStatus(false);

                // Deleting telemetry always turns the notification red, whatever the other two
                // categories show.
                MainWindow.MainGrid.FirewallNotificationChange("RedEmpty");
            }
            else if (button.Name.Contains("Extra"))
            {
                if (!_fireWallUnblockSwitchOnly)
                {
                    if (WfpButton.IsChecked == true && DefenderButton.IsChecked == false || _wfpRemoved)
                    {
                        if (_defenderRemoved)
                        {
                            _defender.RemoveRule("PELRETEC MS Third party IP Block");
                            _defender.RemoveRule("Blocker MicrosoftExtra");
                        }
                        else _wfp.RemoveFilter(1);
                    }
                    else
                    {
                        _defender.RemoveRule("PELRETEC MS Third party IP Block");
                        _defender.RemoveRule("Blocker MicrosoftExtra");
                    }
                }

                if (_ipLists.ExtraList.Count != 0)
                    ExtraControl.Enable();

                ExtraControl.ButtonStatus(0);
                ExtraControl.HeaderStatus(false);

                // For extra and update, the notification follows the telemetry icon first and
                // falls back to red.
                if (TelemetryControl.UpdateIcon.Uid == "Done")
                {
                    MainWindow.MainGrid.FirewallNotificationChange("Done");
                }
                else if (TelemetryControl.UpdateIcon.Uid == "Update" || UpdateControl.UpdateIcon.Uid == "Update")
                {
                    MainWindow.MainGrid.FirewallNotificationChange("Update");
                }
                else
                {
                    MainWindow.MainGrid.FirewallNotificationChange("RedEmpty");
                }
            }
            else if (button.Name.Contains("Update"))
            {
                if (!_fireWallUnblockSwitchOnly)
                {
                    if (WfpButton.IsChecked == true && DefenderButton.IsChecked == false || _wfpRemoved)
                    {
                        if (_defenderRemoved)
                        {
                            _defender.RemoveRule("PELRETEC MS Update IP Block");
                            _defender.RemoveRule("Blocker MicrosoftWindowsUpdate");
                        }
                        else _wfp.RemoveFilter(2);
                    }
                    else
                    {
                        _defender.RemoveRule("PELRETEC MS Update IP Block");
                        _defender.RemoveRule("Blocker MicrosoftWindowsUpdate");
                    }
                }

                if (_ipLists.UpdateList.Count != 0)
                    UpdateControl.Enable();

                UpdateControl.ButtonStatus(0);
                UpdateControl.HeaderStatus(false);

                if (TelemetryControl.UpdateIcon.Uid == "Done")
                {
                    MainWindow.MainGrid.FirewallNotificationChange("Done");
                }
                else if (TelemetryControl.UpdateIcon.Uid == "Update" || ExtraControl.UpdateIcon.Uid == "Update")
                {
                    MainWindow.MainGrid.FirewallNotificationChange("Update");
                }
                else
                {
                    MainWindow.MainGrid.FirewallNotificationChange("RedEmpty");
                }
            }

            // The sender is hidden, which is the delete control itself on both the user path and
            // the failed-creation path.
            button.Visibility = Visibility.Collapsed;

            UpdateAdvancedCounter();
        }

        /// <summary>
        /// Builds the three lists as text. Each section is a header line, then one address per
        /// line; a blank line separates sections and the last section has no trailing newline. For
        /// a telemetry list of a and b, the text starts "Telemetry:", then a, then b, then an empty
        /// line. The single-element string.Join calls simply return that element.
        /// </summary>
        public String Copy2Buffer_Click()
        {
            String text = string.Join(System.Environment.NewLine, new[] { "Telemetry:" + Environment.NewLine });
            text = text + string.Join(System.Environment.NewLine, new[] { string.Join(Environment.NewLine, _ipLists.TelemetryList) });
            text = text + Environment.NewLine + Environment.NewLine;

            text = text + string.Join(System.Environment.NewLine, new[] { "Extra:" + Environment.NewLine });
            text = text + string.Join(System.Environment.NewLine, new[] { string.Join(Environment.NewLine, _ipLists.ExtraList) });
            text = text + Environment.NewLine + Environment.NewLine;

            text = text + string.Join(System.Environment.NewLine, new[] { "Update:" + Environment.NewLine });
            text = text + string.Join(System.Environment.NewLine, new[] { string.Join(Environment.NewLine, _ipLists.UpdateList) });
            // With DumpRules set, the same text is written to rules.txt, replacing any existing
            // file.
            if (MainWindow.Helper.DumpRules)
            {
                try
                {
                    string path = "";
                    // An invalid or empty DumpRulesPath leaves path empty, so the file is created
                    // relative to the current working directory.
                    if (IsValidPath(MainWindow.Helper.DumpRulesPath))
                        path = MainWindow.Helper.DumpRulesPath + @"\";
                    // Any error from opening or writing the file is swallowed, and the text is
                    // still returned.
                    using (FileStream filestream = new FileStream(path + "rules.txt", FileMode.Create, FileAccess.Write))
                    using (StreamWriter streamwriter = new StreamWriter(filestream))
                        streamwriter.Write(text);
                }
                catch
                {
                    //Nothing
                }
            }
            return text;
        }

        /// <summary>
        /// By default it requires a root that still has something left after its slashes are
        /// trimmed. C:\dumps has root C:\, trimmed to C:, and passes. \dumps has root \, trimmed to
        /// empty, and fails. A relative name has an empty root and fails. With the flag set it
        /// returns Path.IsPathRooted instead. Any exception from the Path calls yields false.
        /// </summary>
        private bool IsValidPath(string path, bool allowRelativePaths = false)
        {
            try
            {
                if (allowRelativePaths)
                {
                    return Path.IsPathRooted(path);
                }

                string root = Path.GetPathRoot(path);
                // A null root, as Path.GetPathRoot returns for null input, turns into null through
                // ?. and counts as empty.
                return
                    string.IsNullOrEmpty(root?.Trim(new[] { '\\', '/' })) == false;
            }
            catch
            {
                return false;
            }
        }
    }
}
