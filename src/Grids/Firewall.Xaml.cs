/*
 * Code-behind for a WPF grid that blocks three address lists from `_ipLists` (Spy, Extra from
 * AppsList, Update) through one of two back ends: the `_defender` rule manager or the `_wfp`
 * filter wrapper. The constructor probes which back ends exist, sets both toggles and the warning
 * panel, then applies DefenderArg and WfpArg by setting a toggle and calling its click handler.
 * SetupRuleButtons asks the active back end about each list, sets each FwRuleButton and delete
 * button, and reports one icon name to MainWindow.MainGrid. Throughout, WFP is the back end only
 * when WfpButton is checked and DefenderButton is not; otherwise the defender is used. The toggle
 * handlers and failed creates call DeleteRuleButton_MouseDown directly, setting one of three bool
 * fields just before the call and clearing it just after, to steer what that handler removes.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using PELRETEC.Controls;
using PELRETEC.Firewalls;
using PELRETEC.Helpers;

namespace PELRETEC.Grids
{
    /// <summary>
    /// Interaction logic for Firewall.xaml
    /// </summary>
    public partial class Firewall
    {
        #region Private

        /// <summary>
        /// Supplies the three lists, the rule version ActualFirewallRule, and the list date parts;
        /// stays null when its constructor throws.
        /// </summary>
        private readonly IpLists _ipLists;
        /// <summary>
        /// Null when its constructor throws; the constructor then sets WfpOnly, which hides the
        /// defender toggle.
        /// </summary>
        private readonly Defender _defender;
        /// <summary>
        /// Null when creation fails; the constructor then returns before any WFP toggle setup.
        /// </summary>
        private readonly WfpWrap _wfp;
        /// <summary>
        /// True only while WfpButton_Click, switching WFP off, calls the delete handler. This makes
        /// the handler take the WFP branch although WfpButton is already unchecked.
        /// </summary>
        private bool _wfpRemoved;
        /// <summary>
        /// True only while DefenderButton_Click, switching the defender off, calls the delete
        /// handler. Inside the WFP branch this sends removal to the defender instead, so both
        /// branches remove defender rules.
        /// </summary>
        private bool _defenderRemoved;
        /// <summary>
        /// While true, the delete handler removes no rule and only resets the button UI. Set around
        /// the call made after a failed create.
        /// </summary>
        private bool _fireWallUnblockSwitchOnly;

        #endregion
        #region Constructor

        public Firewall()
        {
            InitializeComponent();
            // Black system window colour is taken as a dark theme, so the grid turns black and
            // each listed label turns white to stay readable.
            if (SystemColors.WindowColor == Colors.Black)
            {
                GridFirewall.Background = new SolidColorBrush(Colors.Black);
                FirewallTabTitle.Foreground = new SolidColorBrush(Colors.White);
                BlockingMethodLabel.Foreground = new SolidColorBrush(Colors.White);
                FwOffNote.Foreground = new SolidColorBrush(Colors.White);
                IpListVersionLabel.Foreground = new SolidColorBrush(Colors.White);
                IpListByLabel.Foreground = new SolidColorBrush(Colors.White);
                FwIssuesHeader.Foreground = new SolidColorBrush(Colors.White);
                FwIssuesDescription.Foreground = new SolidColorBrush(Colors.White);
                FwNoteHeader.Foreground = new SolidColorBrush(Colors.White);
                FwNoteDescription.Foreground = new SolidColorBrush(Colors.White);
            }

            // The copied notice starts hidden. Copy2Buffer_Button_Click shows it only after a
            // successful clipboard copy.
            CopyFadeInFadeOut.Visibility = Visibility.Hidden;

            try
            {
                // A failure is reported through ExceptionDialog and leaves _ipLists null.
                _ipLists = new IpLists();
            }
            catch (Exception exception)
            {
                MainWindow.Helper.ExceptionDialog(exception, "Failed to create iplists.", ExceptionType.Error, true, true);
            }

            // With DumpRules set, the lists are written to rules.txt and copied at startup. Null
            // arguments skip the copy handler's key filter.
            if (MainWindow.Helper.DumpRules)
                Copy2Buffer_Button_Click(null, null);

            // The list date is built from the string year, month and day parts converted to int,
            // and shown in the current culture's short date form after the localized label.
            var date = new DateTime(Convert.ToInt32(_ipLists.ListYear), Convert.ToInt32(_ipLists.ListMonth), Convert.ToInt32(_ipLists.ListDay));

            FwOffNote.Text = MainWindow.Localization.LocalizationElementsMap["FwOffNote"];
            IpListVersionLabel.Content = MainWindow.Localization.LocalizationElementsMap["IpListVersionLabel"]
                                         + " "
                                         + date.Date.ToShortDateString();

            try
            {
                // Any exception here, not only one from a missing service, switches the page to
                // WFP-only mode.
                _defender = new Defender();
            }
            catch
            {
                MainWindow.Helper.WfpOnly = true;
            }

            try
            {
                // The defender toggle is enabled only when its service exists and WfpOnly is off.
                // Running with the firewall on gives a checked toggle, no warning and rule buttons
                // read from the defender. Running with it off shows warning 0 and disables the
                // rules. A stopped service only disables the rules.
                if (_defender?.FireWallServiceExist == true && !MainWindow.Helper.WfpOnly)
                {
                    DefenderButton.IsEnabled = true;

                    if (_defender.FireWallServiceRunning)
                        if (_defender.FireWallEnabled)
                        {
                            DefenderButton.IsChecked = true;
                            WarningPanel(false, 0);
                            SetupRuleButtons();
                        }
                        else
                        {
                            WarningPanel(true, 0);
                            DisableRuleButtons();
                        }
                    else
                        DisableRuleButtons();
                }
                else
                {
                    // "NA" is also the marker Localization checks, so these labels are not
                    // replaced later.
                    DefenderButton.OffLabel = "NA";
                    DisableRuleButtons();
                    if (MainWindow.Helper.WfpOnly)
                    {
                        DefenderButton.Visibility = Visibility.Collapsed;
                        WarningPanel(true, 2);
                    }
                }
            }
            catch (Exception exception)
            {
                MainWindow.Helper.ExceptionDialog(exception, "SetupRuleButtons failed.", ExceptionType.Error, true, true);
            }

            try
            {
                _wfp = new WfpWrap();
            }
            catch (Exception exception)
            {
                // Unlike the two earlier dialogs, this one passes false as its first flag.
                MainWindow.Helper.ExceptionDialog(exception, "Failed to create WFP.", ExceptionType.Error, false, true);
            }

            // NoFw is set only when both back ends failed to construct.
            if (_wfp == null && _defender == null)
                MainWindow.Helper.NoFw = true;

            if (_wfp == null)
                return;

            // Existing WFP filters mean WFP is active, so its toggle starts checked. If the
            // defender is also on, warning 1 and a red notice mark the clash. Otherwise the
            // defender toggle is locked so only one back end can be on. SetupRuleButtons then
            // reads from whichever back end the toggles select.
            if (_wfp.Exist())
            {
                WfpButton.IsEnabled = true;
                WfpButton.IsChecked = true;
                if (DefenderButton.IsChecked == true)
                {
                    WarningPanel(true, 1);
                    MainWindow.MainGrid.FirewallNotificationChange("RedEmpty");
                }
                else
                {
                    DefenderButton.IsEnabled = false;
                    if (!MainWindow.Helper.WfpOnly)
                        WarningPanel(false, 0);
                }

                SetupRuleButtons();
            }
            else if (DefenderButton.IsChecked != true)
            {
                WfpButton.IsEnabled = true;
                MainWindow.MainGrid.FirewallNotificationChange("RedEmpty");
            }

            // DefenderArg 0 forces the defender off and 1 forces it on; any other value changes
            // nothing. IsChecked is set before the call because the handler reads it to decide the
            // direction. The handler clears IsHitTestVisible on entry, and this restores it.
            if (DefenderButton.IsEnabled)
            {
                if (MainWindow.Helper.DefenderArg.Equals((byte)0) && DefenderButton.IsChecked == true)
                {
                    DefenderButton.IsChecked = false;
                    DefenderButton_Click(null, null);
                }

                if (MainWindow.Helper.DefenderArg.Equals((byte)1) && DefenderButton.IsChecked == false)
                {
                    DefenderButton.IsChecked = true;
                    DefenderButton_Click(null, null);
                }

                DefenderButton.IsHitTestVisible = true;
            }

            // WfpArg is applied to the WFP toggle the same way, but only when that toggle is
            // enabled.
            if (!WfpButton.IsEnabled) return;
            {
                if (MainWindow.Helper.WfpArg.Equals((byte)0) && WfpButton.IsChecked == true)
                {
                    WfpButton.IsChecked = false;
                    WfpButton_Click(null, null);
                }

                if (MainWindow.Helper.WfpArg.Equals((byte)1) && WfpButton.IsChecked == false)
                {
                    WfpButton.IsChecked = true;
                    WfpButton_Click(null, null);
                }

                WfpButton.IsHitTestVisible = true;
            }
        }

        #endregion
        #region Voids

        /// <summary>
        /// Used when no back end can report rule state. All three rule buttons are disabled and
        /// their delete buttons hidden.
        /// </summary>
        void DisableRuleButtons()
        {
            SpyRuleButton.Disable();
            ExtraRuleButton.Disable();
            UpdateRuleButton.Disable();
            SpyDeleteButton.Visibility = Visibility.Collapsed;
            ExtraDeleteButton.Visibility = Visibility.Collapsed;
            UpdateDeleteButton.Visibility = Visibility.Collapsed;
        }
        
        /// <summary>
        /// warning panel on off and layout
        /// </summary>
        /// <param name="show">false = hide warning panel, true = show warning panel</param>
        /// <param name="option">0 = defender, 1 = both, 2 = wfp only</param>
        void WarningPanel(bool show, byte option)
        {
            // An option other than 0, 1 or 2 shows the panel and keeps whatever text it had.
            if (show)
            {
                FwOffNoteWrap.Visibility = Visibility.Visible;
                if (option.Equals((byte)0))
                    FwOffNote.Text = MainWindow.Localization.LocalizationElementsMap["FwOffNote"];
                else if (option.Equals((byte)1))
                    FwOffNote.Text = MainWindow.Localization.LocalizationElementsMap["FwBothNote"];
                else if (option.Equals((byte)2))
                    FwOffNote.Text = MainWindow.Localization.LocalizationElementsMap["FwWFPOnlyNote"];
            }
            else
                FwOffNoteWrap.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// Buttonset setup
        /// </summary>
        void SetupRuleButtons()
        {
            #region Spy

            // Each of the three blocks follows the same steps. The back end gets the list index (0
            // Spy, 1 Extra, 2 Update) and ActualFirewallRule, and fills rule, delete and
            // needUpdate; on the WFP path needUpdate stays false. No rule gives an enabled button
            // with status 0 and no delete button. The delete flag gives an enabled button with
            // status 2, a visible delete button and the needUpdate header. A rule without the
            // delete flag gives a disabled button with status 1 and a visible delete button.
            bool rule = false, delete = false, needUpdate = false;

            // The back end choice used everywhere: WFP only with WFP on and the defender off,
            // otherwise the defender. With both toggles on, the defender is asked.
            if (WfpButton.IsChecked == true && DefenderButton.IsChecked == false)
                _wfp.CheckFilter(0, _ipLists.ActualFirewallRule, ref rule, ref delete);
            else
                _defender.CheckRule(0, _ipLists.ActualFirewallRule, ref rule, ref delete, ref needUpdate);

            if (!rule || delete)
            {
                SpyRuleButton.Enable();

                if (delete)
                {
                    SpyDeleteButton.Visibility = Visibility.Visible;
                    SpyRuleButton.ButtonStatus(2);
                    SpyRuleButton.HeaderStatus(needUpdate);
                }
                else
                {
                    SpyDeleteButton.Visibility = Visibility.Collapsed;
                    SpyRuleButton.ButtonStatus(0);
                }
            }
            else
            {
                SpyDeleteButton.Visibility = Visibility.Visible;
                SpyRuleButton.Disable();
                SpyRuleButton.ButtonStatus(1);
                SpyRuleButton.HeaderStatus(needUpdate);
            }

            // An empty list always leaves its button disabled, whatever the back end reported.
            if (_ipLists.SpyList.Count == 0)
                SpyRuleButton.Disable();

            #endregion
            #region Extra

            // The ref flags are reset before each list because a back end may leave them
            // unchanged.
            rule = false;
            delete = false;
            needUpdate = false;

            if (WfpButton.IsChecked == true && DefenderButton.IsChecked == false)
                _wfp.CheckFilter(1, _ipLists.ActualFirewallRule, ref rule, ref delete);
            else
                _defender.CheckRule(1, _ipLists.ActualFirewallRule, ref rule, ref delete, ref needUpdate);

            if (!rule || delete)
            {
                ExtraRuleButton.Enable();

                if (delete)
                {
                    ExtraDeleteButton.Visibility = Visibility.Visible;
                    ExtraRuleButton.ButtonStatus(2);
                    ExtraRuleButton.HeaderStatus(needUpdate);
                }
                else
                {
                    ExtraDeleteButton.Visibility = Visibility.Collapsed;
                    ExtraRuleButton.ButtonStatus(0);
                }
            }
            else
            {
                ExtraDeleteButton.Visibility = Visibility.Visible;
                ExtraRuleButton.Disable();
                ExtraRuleButton.ButtonStatus(1);
                ExtraRuleButton.HeaderStatus(needUpdate);
            }

            if (_ipLists.AppsList.Count == 0)
                ExtraRuleButton.Disable();

            #endregion
            #region Update

            rule = false;
            delete = false;
            needUpdate = false;

            if (WfpButton.IsChecked == true && DefenderButton.IsChecked == false)
                _wfp.CheckFilter(2, _ipLists.ActualFirewallRule, ref rule, ref delete);
            else
                _defender.CheckRule(2, _ipLists.ActualFirewallRule, ref rule, ref delete, ref needUpdate);
            if (!rule || delete)
            {
                UpdateRuleButton.Enable();
                if (delete)
                {
                    UpdateDeleteButton.Visibility = Visibility.Visible;
                    UpdateRuleButton.ButtonStatus(2);
                    UpdateRuleButton.HeaderStatus(needUpdate);
                }
                else
                {
                    UpdateDeleteButton.Visibility = Visibility.Collapsed;
                    UpdateRuleButton.ButtonStatus(0);
                }
            }
            else
            {
                UpdateDeleteButton.Visibility = Visibility.Visible;
                UpdateRuleButton.Disable();
                UpdateRuleButton.ButtonStatus(1);
                UpdateRuleButton.HeaderStatus(needUpdate);
            }

            if (_ipLists.UpdateList.Count == 0)
                UpdateRuleButton.Disable();

            #endregion

            // The overall notice is built from the UpdateIcon Uid strings of the rule buttons, and
            // a later call replaces an earlier one. With either back end on and Spy not RedEmpty,
            // Spy Done sends Done, then any Update among the three sends Update. For example, Spy
            // Done and Extra Update ends at Update. Spy RedEmpty, or both back ends off, gives
            // RedEmpty.
            if ((bool)(DefenderButton.IsChecked == true || WfpButton.IsChecked == true))
            {
                if (SpyRuleButton.UpdateIcon.Uid != "RedEmpty")
                {
                    if (SpyRuleButton.UpdateIcon.Uid == "Done")
                        MainWindow.MainGrid.FirewallNotificationChange("Done");

                    if (SpyRuleButton.UpdateIcon.Uid == "Update" || ExtraRuleButton.UpdateIcon.Uid == "Update" || UpdateRuleButton.UpdateIcon.Uid == "Update")
                        MainWindow.MainGrid.FirewallNotificationChange("Update");
                }
                else if (SpyRuleButton.UpdateIcon.Uid == "RedEmpty")
                    MainWindow.MainGrid.FirewallNotificationChange("RedEmpty");
            }
            else
                MainWindow.MainGrid.FirewallNotificationChange("RedEmpty");

            // Both back ends on always ends red, whatever the icons say, matching warning option
            // 1.
            if (DefenderButton.IsChecked == true && WfpButton.IsChecked == true)
                MainWindow.MainGrid.FirewallNotificationChange("RedEmpty");
        }

        #endregion
        #region Events

        void DefenderButton_Click(object sender, RoutedEventArgs e)
        {
            // Calls made while the toggle is not hit-testable or is disabled are ignored. The
            // handler clears hit testing next and does not restore it.
            if (!DefenderButton.IsHitTestVisible || DefenderButton.IsEnabled == false)
                return;

            DefenderButton.IsHitTestVisible = false;

            // IsChecked already holds the new state here, so checked means switching the defender
            // on.
            if (DefenderButton.IsChecked == true)
            {
                try
                {
                    // If Enable returns false or throws, the toggle reverts to unchecked. On
                    // success the rule buttons are re-read from the defender, and the WFP toggle
                    // is locked if WFP is off.
                    if (!_defender.Enable())
                        DefenderButton.IsChecked = false;
                    else
                    {
                        SetupRuleButtons();
                        if (WfpButton.IsEnabled)
                        {
                            if (WfpButton.IsChecked != true)
                                WfpButton.IsEnabled = false;
                        }

                        WarningPanel(false, 0);
                    }
                }
                catch (Exception exception)
                {
                    DefenderButton.IsChecked = false;
                    MainWindow.Helper.ExceptionDialog(exception, "Failed to switch firewall button.", ExceptionType.Warning, false, false);
                }
            }
            else
            {
                // Switching off with WFP on locks the defender toggle. With WFP locked and off,
                // WFP is unlocked and warning 0 shows that nothing is blocking.
                if (WfpButton.IsEnabled && WfpButton.IsChecked == true)
                {
                    DefenderButton.IsEnabled = false;
                    WarningPanel(false, 0);
                }
                else if (!WfpButton.IsEnabled && WfpButton.IsChecked == false)
                {
                    WfpButton.IsEnabled = true;
                    WarningPanel(true, 0);
                }

                // Removes all three defender rules through the delete handler while
                // _defenderRemoved steers it. When e is null, as in the constructor's forced call,
                // the handler's key check throws inside its try and is ignored, so removal still
                // runs.
                _defenderRemoved = true;
                DeleteRuleButton_MouseDown(SpyDeleteButton, e);
                DeleteRuleButton_MouseDown(ExtraDeleteButton, e);
                DeleteRuleButton_MouseDown(UpdateDeleteButton, e);
                _defenderRemoved = false;

                // The delete handler re-enables non-empty rule buttons, so they are disabled again
                // here. Spy's icon becomes "Empty" so notice logic does not read a stale Done or
                // Update.
                SpyRuleButton.Disable();
                SpyRuleButton.UpdateIcon.Uid = "Empty";
                ExtraRuleButton.Disable();
                UpdateRuleButton.Disable();

                // The rules are removed before Disable is called.
                _defender.Disable();

                // With WFP still on, the buttons are rebuilt from WFP, which the toggles now
                // select.
                if (WfpButton.IsChecked == true)
                    SetupRuleButtons();
            }
        }

        void WfpButton_Click(object sender, RoutedEventArgs e)
        {
            if (!WfpButton.IsHitTestVisible || WfpButton.IsEnabled == false)
                return;

            // Same hit-test guard as the defender toggle; hit testing is not restored in this
            // handler.
            WfpButton.IsHitTestVisible = false;

            if (WfpButton.IsChecked == true)
            {
                // Switching WFP on locks the defender toggle and hides the warning. The filter
                // engine is started before SetupRuleButtons asks it about filters.
                if (DefenderButton.IsEnabled)
                {
                    DefenderButton.IsEnabled = false;
                    WarningPanel(false, 0);
                }

                _wfp.Start();
                SetupRuleButtons();
            }
            else
            {
                // Switching WFP off locks WFP if the defender is on. Otherwise, if the defender
                // service exists and WfpOnly is off, the defender toggle is unlocked with warning
                // 0.
                if (DefenderButton.IsEnabled && DefenderButton.IsChecked == true)
                {
                    WfpButton.IsEnabled = false;
                    WarningPanel(false, 0);
                }
                else if (_defender?.FireWallServiceExist == true && !MainWindow.Helper.WfpOnly)
                {
                    DefenderButton.IsEnabled = true;
                    WarningPanel(true, 0);
                }

                // _wfpRemoved makes the delete handler remove WFP filters 0 to 2 although
                // WfpButton is now unchecked.
                _wfpRemoved = true;
                DeleteRuleButton_MouseDown(SpyDeleteButton, e);
                DeleteRuleButton_MouseDown(ExtraDeleteButton, e);
                DeleteRuleButton_MouseDown(UpdateDeleteButton, e);
                _wfpRemoved = false;

                // As in the defender handler, the buttons the delete handler re-enabled are
                // disabled again, and Spy's icon becomes "Empty".
                SpyRuleButton.Disable();
                SpyRuleButton.UpdateIcon.Uid = "Empty";
                ExtraRuleButton.Disable();
                UpdateRuleButton.Disable();

                // Close runs after the filters are removed. If the defender is on, the buttons are
                // then rebuilt from it.
                _wfp.Close();

                if (DefenderButton.IsChecked == true)
                    SetupRuleButtons();
            }
        }
        /// <summary>
        /// Mouse and key events both go to the shared handler, which filters keys itself.
        /// </summary>
        void RuleButton_Click(object sender, MouseButtonEventArgs e)
        {
            Firewall_rule_button_Click(sender, e);
        }

        void RuleButton_KeyDown(object sender, KeyEventArgs e)
        {
            Firewall_rule_button_Click(sender, e);
        }

        /// <summary>
        /// Creates the block rule or filter for the list that belongs to the clicked button.
        /// </summary>
        public void Firewall_rule_button_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Only Space and Return act for key events; mouse events pass through. Exceptions
                // from the check, such as a null e, are ignored.
                if (e.ToString() == "System.Windows.Input.KeyEventArgs")
                    if (e is KeyEventArgs key)
                        if (key.Key.ToString() != "Space" && key.Key.ToString() != "Return")
                            return;
            }
            catch
            {
                // ignored
            }

            // Only FwRuleButton senders act. The name is tested for "Spy", then "Extra", then
            // "Update", so the first match picks the list.
            if (!(sender is FwRuleButton button)) return;

            // The button stays disabled while creating. On failure the delete handler re-enables
            // it if its list is not empty.
            button.Disable();

            var exitCode = false;

            if (button.Name.Contains("Spy"))
            {
                // On the WFP path, filter 0 is removed and then created again with the name
                // prefix, the rule version, a display name and the Spy list. On the defender path,
                // rules under the prefix from older versions are removed, and then one rule is
                // created whose addresses are joined with commas, such as "a,b" for a and b.
                if (WfpButton.IsChecked == true && DefenderButton.IsChecked == false)
                {
                    _wfp.RemoveFilter(0);
                    exitCode = _wfp.CreateFilter(0, "PELRETEC MS Telemetry IP Block V", _ipLists.ActualFirewallRule, "PELRETEC MS Telemetry IP Block", _ipLists.SpyList);
                }
                else
                {
                    _defender.RemoveOldRules("PELRETEC MS Telemetry IP Block V", _ipLists.ActualFirewallRule);
                    exitCode = _defender.CreateRule("PELRETEC MS Telemetry IP Block V", _ipLists.ActualFirewallRule, "PELRETEC MS Telemetry IP Block", string.Join(",", _ipLists.SpyList));
                }

                // A failed create resets the button through the delete handler.
                // _fireWallUnblockSwitchOnly makes it remove nothing.
                if (!exitCode)
                {
                    _fireWallUnblockSwitchOnly = true;
                    DeleteRuleButton_MouseDown(SpyDeleteButton, e);
                    _fireWallUnblockSwitchOnly = false;
                }
                else
                {
                    SpyDeleteButton.Visibility = Visibility.Visible;

                    // Done is sent first. Done is sent again when Extra and Update are Done, and
                    // Update replaces it when either of them is Update. Both back ends on, or
                    // none, ends at RedEmpty.
                    if ((bool)(DefenderButton.IsChecked == true || WfpButton.IsChecked == true))
                    {
                        MainWindow.MainGrid.FirewallNotificationChange("Done");

                        if (UpdateRuleButton.UpdateIcon.Uid == "Done" && ExtraRuleButton.UpdateIcon.Uid == "Done")
                            MainWindow.MainGrid.FirewallNotificationChange("Done");
                        if (UpdateRuleButton.UpdateIcon.Uid == "Update" || ExtraRuleButton.UpdateIcon.Uid == "Update")
                            MainWindow.MainGrid.FirewallNotificationChange("Update");
                    }
                    else
                        MainWindow.MainGrid.FirewallNotificationChange("RedEmpty");

                    if ((bool)(DefenderButton.IsChecked == true && WfpButton.IsChecked == true))
                        MainWindow.MainGrid.FirewallNotificationChange("RedEmpty");
                }
            }
            else if (button.Name.Contains("Extra"))
            {
                // Same create flow as Spy, with index 1 and AppsList.
                if (WfpButton.IsChecked == true && DefenderButton.IsChecked == false)
                {
                    _wfp.RemoveFilter(1);
                    exitCode = _wfp.CreateFilter(1, "PELRETEC MS Third party IP Block V", _ipLists.ActualFirewallRule, "PELRETEC MS Third party IP Block", _ipLists.AppsList);
                }
                else
                {
                    _defender.RemoveOldRules("PELRETEC MS Third party IP Block V", _ipLists.ActualFirewallRule);
                    exitCode = _defender.CreateRule("PELRETEC MS Third party IP Block V", _ipLists.ActualFirewallRule, "PELRETEC MS Third party IP Block", string.Join(",", _ipLists.AppsList));
                }

                if (!exitCode)
                {
                    _fireWallUnblockSwitchOnly = true;
                    DeleteRuleButton_MouseDown(ExtraDeleteButton, e);
                    _fireWallUnblockSwitchOnly = false;
                }
                else
                {
                    ExtraDeleteButton.Visibility = Visibility.Visible;

                    if ((bool)(DefenderButton.IsChecked == true || WfpButton.IsChecked == true))
                    {
                        // The notice follows Spy's icon and then the Update button's; later calls
                        // win. For example, Spy Done and Update Update sends Done, then Update.
                        if (SpyRuleButton.UpdateIcon.Uid == "RedEmpty")
                            MainWindow.MainGrid.FirewallNotificationChange("RedEmpty");

                        if (SpyRuleButton.UpdateIcon.Uid == "Done")
                            MainWindow.MainGrid.FirewallNotificationChange("Done");

                        if (SpyRuleButton.UpdateIcon.Uid == "Done" && UpdateRuleButton.UpdateIcon.Uid == "Done")
                            MainWindow.MainGrid.FirewallNotificationChange("Done");
                        else
                            if (SpyRuleButton.UpdateIcon.Uid == "Update" || UpdateRuleButton.UpdateIcon.Uid == "Update")
                            MainWindow.MainGrid.FirewallNotificationChange("Update");
                    }
                    else
                        MainWindow.MainGrid.FirewallNotificationChange("RedEmpty");

                    if ((bool)(DefenderButton.IsChecked == true && WfpButton.IsChecked == true))
                        MainWindow.MainGrid.FirewallNotificationChange("RedEmpty");
                }
            }
            else if (button.Name.Contains("Update"))
            {
                // Same create flow as Spy, with index 2 and UpdateList.
                if (WfpButton.IsChecked == true && DefenderButton.IsChecked == false)
                {
                    _wfp.RemoveFilter(2);
                    exitCode = _wfp.CreateFilter(2, "PELRETEC MS Update IP Block V", _ipLists.ActualFirewallRule, "PELRETEC MS Update IP Block", _ipLists.UpdateList);
                }
                else
                {
                    _defender.RemoveOldRules("PELRETEC MS Update IP Block V", _ipLists.ActualFirewallRule);
                    exitCode = _defender.CreateRule("PELRETEC MS Update IP Block V", _ipLists.ActualFirewallRule, "PELRETEC MS Update IP Block", string.Join(",", _ipLists.UpdateList));
                }

                if (!exitCode)
                {
                    _fireWallUnblockSwitchOnly = true;
                    DeleteRuleButton_MouseDown(UpdateDeleteButton, e);
                    _fireWallUnblockSwitchOnly = false;
                }
                else
                {
                    UpdateDeleteButton.Visibility = Visibility.Visible;

                    if ((bool)(DefenderButton.IsChecked == true || WfpButton.IsChecked == true))
                    {
                        // Mirrors the Extra block, with ExtraRuleButton as the second button
                        // checked.
                        if (SpyRuleButton.UpdateIcon.Uid == "RedEmpty")
                            MainWindow.MainGrid.FirewallNotificationChange("RedEmpty");

                        if (SpyRuleButton.UpdateIcon.Uid == "Done")
                            MainWindow.MainGrid.FirewallNotificationChange("Done");

                        if (SpyRuleButton.UpdateIcon.Uid == "Done" && ExtraRuleButton.UpdateIcon.Uid == "Done")
                            MainWindow.MainGrid.FirewallNotificationChange("Done");
                        else
                            if (SpyRuleButton.UpdateIcon.Uid == "Update" || ExtraRuleButton.UpdateIcon.Uid == "Update")
                            MainWindow.MainGrid.FirewallNotificationChange("Update");
                    }
                    else
                        MainWindow.MainGrid.FirewallNotificationChange("RedEmpty");

                    if ((bool)(DefenderButton.IsChecked == true && WfpButton.IsChecked == true))
                        MainWindow.MainGrid.FirewallNotificationChange("RedEmpty");
                }
            }

            // Only a successful create marks the button as applied (status 1) with no update
            // header.
            if (!exitCode) return;
            
            button.ButtonStatus(1);
            button.HeaderStatus(false);
        }

        /// <summary>
        /// Removes one list's rule or filter and resets its button and the notice. Called by the
        /// delete buttons and directly by the toggle handlers and failed creates.
        /// </summary>
        public void DeleteRuleButton_MouseDown(object sender, RoutedEventArgs e)
        {
            try
            {
                // Space and Return act from the keyboard, as on the rule button, which hands its
                // key event on when a create fails.
                if (e.ToString() == "System.Windows.Input.KeyEventArgs")
                    if (e is KeyEventArgs key)
                        if (key.Key.ToString() != "Space" && key.Key.ToString() != "Return")
                            return;
            }
            catch
            {
                // ignored
            }

            // Only Button senders act. The list is chosen by the name substring, in the order Spy,
            // Extra, Update.
            if (!(sender is Button button)) return;

            if (button.Name.Contains("Spy"))
            {
                #region Spy
                // Unless only the UI is being reset, removal goes to WFP index 0 when WFP alone is
                // on or _wfpRemoved is set, and to the defender otherwise. _defenderRemoved turns
                // even the WFP branch into a defender removal. Defender rules are removed by the
                // name prefix, without a version.
                if (!_fireWallUnblockSwitchOnly)
                {
                    if ((bool)(WfpButton.IsChecked == true && DefenderButton.IsChecked == false) || _wfpRemoved)
                    {
                        if (_defenderRemoved)
                            _defender.RemoveRule("PELRETEC MS Telemetry IP Block V");
                        else
                            _wfp.RemoveFilter(0);
                    }
                    else
                        _defender.RemoveRule("PELRETEC MS Telemetry IP Block V");
                }

                // The button is re-enabled only when its list has entries, then reset to status 0
                // with no update header.
                if (_ipLists.SpyList.Count != 0)
                    SpyRuleButton.Enable();

                SpyRuleButton.ButtonStatus(0);
                SpyRuleButton.HeaderStatus(false);

                // Removing Spy always turns the notice red, whatever the other lists show.
                MainWindow.MainGrid.FirewallNotificationChange("RedEmpty");

                #endregion
            }
            else if (button.Name.Contains("Extra"))
            {
                #region Extra

                // Same removal choice as Spy, with WFP index 1 and the Third party name.
                if (!_fireWallUnblockSwitchOnly)
                {
                    if ((bool)(WfpButton.IsChecked == true && DefenderButton.IsChecked == false) || _wfpRemoved)
                    {
                        if (_defenderRemoved)
                            _defender.RemoveRule("PELRETEC MS Third party IP Block V");
                        else
                            _wfp.RemoveFilter(1);
                    }
                    else
                        _defender.RemoveRule("PELRETEC MS Third party IP Block V");
                }

                if (_ipLists.AppsList.Count != 0)
                    ExtraRuleButton.Enable();

                ExtraRuleButton.ButtonStatus(0);
                ExtraRuleButton.HeaderStatus(false);

                // Done follows Spy alone; otherwise Update if Spy or the Update list is Update;
                // otherwise red.
                if (SpyRuleButton.UpdateIcon.Uid == "Done")
                    MainWindow.MainGrid.FirewallNotificationChange("Done");
                else if (SpyRuleButton.UpdateIcon.Uid == "Update" || UpdateRuleButton.UpdateIcon.Uid == "Update")
                    MainWindow.MainGrid.FirewallNotificationChange("Update");
                else
                    MainWindow.MainGrid.FirewallNotificationChange("RedEmpty");

                #endregion
            }
            else if (button.Name.Contains("Update"))
            {
                #region Update

                // Same removal choice as Spy, with WFP index 2 and the Update name.
                if (!_fireWallUnblockSwitchOnly)
                {
                    if ((bool)(WfpButton.IsChecked == true && DefenderButton.IsChecked == false) || _wfpRemoved)
                    {
                        if (_defenderRemoved)
                            _defender.RemoveRule("PELRETEC MS Update IP Block V");
                        else
                            _wfp.RemoveFilter(2);
                    }
                    else
                        _defender.RemoveRule("PELRETEC MS Update IP Block V");
                }

                if (_ipLists.UpdateList.Count != 0)
                    UpdateRuleButton.Enable();

                UpdateRuleButton.ButtonStatus(0);
                UpdateRuleButton.HeaderStatus(false);

                // Done follows Spy alone; otherwise Update if Spy or Extra is Update; otherwise
                // red.
                if (SpyRuleButton.UpdateIcon.Uid == "Done")
                    MainWindow.MainGrid.FirewallNotificationChange("Done");
                else if (SpyRuleButton.UpdateIcon.Uid == "Update" || ExtraRuleButton.UpdateIcon.Uid == "Update")
                    MainWindow.MainGrid.FirewallNotificationChange("Update");
                else
                    MainWindow.MainGrid.FirewallNotificationChange("RedEmpty");

                #endregion
            }

            // The delete button that was passed in is hidden, even when no rule was removed.
            button.Visibility = Visibility.Collapsed;
        }

        void Copy2Buffer_Button_Click(object sender, RoutedEventArgs arguments)
        {
            // From the keyboard only Space acts, unlike Return on the other buttons. Null
            // arguments from the constructor skip this check.
            if (arguments != null)
                if (arguments.ToString() == "System.Windows.Input.KeyEventArgs")
                    if (arguments is KeyEventArgs key)
                        if (key.Key.ToString() != "Space")
                            return;

            // Each Join over a one-item array returns that item. The text becomes "Spy:", a
            // newline, one address per line, a blank line, then Extra and Update in the same form.
            // For example, Spy [a, b] gives the lines "Spy:", "a", "b", then an empty line before
            // "Extra:".
            var final = string.Join(Environment.NewLine, new[] { "Spy:" + Environment.NewLine });
            final += string.Join(Environment.NewLine, new[] { string.Join(Environment.NewLine, _ipLists.SpyList) });
            final += Environment.NewLine + Environment.NewLine;
            final += string.Join(Environment.NewLine, new[] { "Extra:" + Environment.NewLine });
            final += string.Join(Environment.NewLine, new[] { string.Join(Environment.NewLine, _ipLists.AppsList) });
            final += Environment.NewLine + Environment.NewLine;
            final += string.Join(Environment.NewLine, new[] { "Update:" + Environment.NewLine });
            final += string.Join(Environment.NewLine, new[] { string.Join(Environment.NewLine, _ipLists.UpdateList) });

            // rules.txt goes under DumpRulesPath when IsValidPath accepts it, otherwise into the
            // current directory. FileMode.Create overwrites an existing file, and any I/O error is
            // ignored.
            if (MainWindow.Helper.DumpRules)
            {
                try
                {
                    var filePath = "";
                    if (IsValidPath(MainWindow.Helper.DumpRulesPath))
                        filePath = MainWindow.Helper.DumpRulesPath + "\\";

                    var fs = new FileStream(filePath + "rules.txt", FileMode.Create, FileAccess.Write);
                    var sw = new StreamWriter(fs);
                    sw.Write(final);
                    sw.Close();
                    fs.Close();
                }
                catch
                {
                    // ignored
                }
            }

            // The notice is shown only when Copy2Buffer reports success. Setting Hidden first
            // makes the change to Visible happen even when the notice is already visible.
            if (!MainWindow.Helper.Copy2Buffer(final)) return;

            CopyFadeInFadeOut.Visibility = Visibility.Hidden;
            CopyFadeInFadeOut.Visibility = Visibility.Visible;
        }

        private bool IsValidPath(string path, bool allowRelativePaths = false)
        {
            try
            {
                // With the default false, a path passes only if its root has something besides
                // slashes. "C:\dumps" has root "C:\", trimmed to "C:", so it passes; "dumps" and
                // "\dumps" give an empty root and fail. With true, the result is
                // Path.IsPathRooted. Any exception gives false.
                return allowRelativePaths ? Path.IsPathRooted(path) : !string.IsNullOrEmpty(Path.GetPathRoot(path)?.Trim('\\', '/'));
            }
            catch
            {
                return false;
            }
        }

        void FwIssuesUrlLabel_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // UseShellExecute makes the shell open the address in its default handler.
            Process.Start(new ProcessStartInfo("https://iplist-project.example/issues/13#issuecomment-225113272") { UseShellExecute = true });
        }

        void IpListSource_button_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // Opens the list source page through the shell, like the issues link.
            Process.Start(new ProcessStartInfo("https://iplist-project.example/") { UseShellExecute = true });
        }

        /// <summary>
        /// Everything about language resources
        /// </summary>
        void Localization()
        {
            // Each text is replaced only when its localized value is non-empty; otherwise the XAML
            // text stays.
            FirewallTabTitle.Content = MainWindow.Localization.LocalizationElementsMap["TileBlockerHeader"] == "" ? FirewallTabTitle.Content : MainWindow.Localization.LocalizationElementsMap["TileBlockerHeader"];

            SpyRuleButton.RuleHeader.Text = MainWindow.Localization.LocalizationElementsMap["FwSpyHeader"] == "" ? SpyRuleButton.RuleHeader.Text : MainWindow.Localization.LocalizationElementsMap["FwSpyHeader"];
            SpyRuleButton.RuleDescription.Text = MainWindow.Localization.LocalizationElementsMap["FwSpyDescription"] == "" ? SpyRuleButton.RuleDescription.Text : MainWindow.Localization.LocalizationElementsMap["FwSpyDescription"];

            ExtraRuleButton.RuleHeader.Text = MainWindow.Localization.LocalizationElementsMap["FwExtraHeader"] == "" ? ExtraRuleButton.RuleHeader.Text : MainWindow.Localization.LocalizationElementsMap["FwExtraHeader"];
            ExtraRuleButton.RuleDescription.Text = MainWindow.Localization.LocalizationElementsMap["FwExtraDescription"] == "" ? ExtraRuleButton.RuleDescription.Text : MainWindow.Localization.LocalizationElementsMap["FwExtraDescription"];

            UpdateRuleButton.RuleHeader.Text = MainWindow.Localization.LocalizationElementsMap["FwUpdateHeader"] == "" ? UpdateRuleButton.RuleHeader.Text : MainWindow.Localization.LocalizationElementsMap["FwUpdateHeader"];
            UpdateRuleButton.RuleDescription.Text = MainWindow.Localization.LocalizationElementsMap["FwUpdateDescription"] == "" ? UpdateRuleButton.RuleDescription.Text : MainWindow.Localization.LocalizationElementsMap["FwUpdateDescription"];

            SpyRuleButton.RuleStatus.Text = MainWindow.Localization.LocalizationElementsMap["FwStatusHeader"] == "" ? SpyRuleButton.RuleStatus.Text : MainWindow.Localization.LocalizationElementsMap["FwStatusHeader"];
            ExtraRuleButton.RuleStatus.Text = MainWindow.Localization.LocalizationElementsMap["FwStatusHeader"] == "" ? ExtraRuleButton.RuleStatus.Text : MainWindow.Localization.LocalizationElementsMap["FwStatusHeader"];
            UpdateRuleButton.RuleStatus.Text = MainWindow.Localization.LocalizationElementsMap["FwStatusHeader"] == "" ? UpdateRuleButton.RuleStatus.Text : MainWindow.Localization.LocalizationElementsMap["FwStatusHeader"];

            SpyDeleteButton.ToolTip = MainWindow.Localization.LocalizationElementsMap["FwDeleteTooltip"] == "" ? SpyDeleteButton.ToolTip : MainWindow.Localization.LocalizationElementsMap["FwDeleteTooltip"];
            ExtraDeleteButton.ToolTip = MainWindow.Localization.LocalizationElementsMap["FwDeleteTooltip"] == "" ? ExtraDeleteButton.ToolTip : MainWindow.Localization.LocalizationElementsMap["FwDeleteTooltip"];
            UpdateDeleteButton.ToolTip = MainWindow.Localization.LocalizationElementsMap["FwDeleteTooltip"] == "" ? UpdateDeleteButton.ToolTip : MainWindow.Localization.LocalizationElementsMap["FwDeleteTooltip"];

            BlockingMethodLabel.Content = MainWindow.Localization.LocalizationElementsMap["BlockingMethod"] == "" ? BlockingMethodLabel.Content : MainWindow.Localization.LocalizationElementsMap["BlockingMethod"];
            // The defender's On and Off labels are localized unless the constructor marked it
            // "NA", so that marker stays visible.
            if (DefenderButton.OffLabel != "NA")
            {
                DefenderButton.OnLabel = MainWindow.Localization.LocalizationElementsMap["ToggleSwitchOn"];
                DefenderButton.OffLabel = MainWindow.Localization.LocalizationElementsMap["ToggleSwitchOff"];
            }
            DefenderButton.Header = MainWindow.Localization.LocalizationElementsMap["DefenderButton"] == "" ? DefenderButton.Header : MainWindow.Localization.LocalizationElementsMap["DefenderButton"];

            // The WFP toggle labels are set with no empty check, so an empty value blanks them.
            WfpButton.OnLabel = MainWindow.Localization.LocalizationElementsMap["ToggleSwitchOn"];
            WfpButton.OffLabel = MainWindow.Localization.LocalizationElementsMap["ToggleSwitchOff"];
            WfpButton.Header = MainWindow.Localization.LocalizationElementsMap["WfpButton"] == "" ? WfpButton.Header : MainWindow.Localization.LocalizationElementsMap["WfpButton"];

            IpListByLabel.Content = MainWindow.Localization.LocalizationElementsMap["IpListByLabel"] == "" ? IpListByLabel.Content : MainWindow.Localization.LocalizationElementsMap["IpListByLabel"];
            FwIssuesHeader.Content = MainWindow.Localization.LocalizationElementsMap["FwIssuesHeader"] == "" ? FwIssuesHeader.Content : MainWindow.Localization.LocalizationElementsMap["FwIssuesHeader"];
            FwIssuesDescription.Text = MainWindow.Localization.LocalizationElementsMap["FwIssuesDescription"] == "" ? FwIssuesDescription.Text : MainWindow.Localization.LocalizationElementsMap["FwIssuesDescription"];
            FwIssuesUrlLabel.Content = MainWindow.Localization.LocalizationElementsMap["FwIssuesUrlLabel"] == "" ? FwIssuesUrlLabel.Content : MainWindow.Localization.LocalizationElementsMap["FwIssuesUrlLabel"];
            FwNoteHeader.Content = MainWindow.Localization.LocalizationElementsMap["FwNoteHeader"] == "" ? FwNoteHeader.Content : MainWindow.Localization.LocalizationElementsMap["FwNoteHeader"];
            FwNoteDescription.Text = MainWindow.Localization.LocalizationElementsMap["FwNoteDescription"] == "" ? FwNoteDescription.Text : MainWindow.Localization.LocalizationElementsMap["FwNoteDescription"];

            Copy2BufferButton.Content = MainWindow.Localization.LocalizationElementsMap["Copy2BufferButton"] == "" ? Copy2BufferButton.Content : MainWindow.Localization.LocalizationElementsMap["Copy2BufferButton"];
            CopyFadeInFadeOut.Content = MainWindow.Localization.LocalizationElementsMap["CopyFadeInFadeOut"] == "" ? CopyFadeInFadeOut.Content : MainWindow.Localization.LocalizationElementsMap["CopyFadeInFadeOut"];
        }

        /// <summary>
        /// Runs on load, after the constructor, so Localization sees the "NA" marker and the final
        /// toggle states.
        /// </summary>
        void GridLoaded(object sender, RoutedEventArgs e)
        {
            Localization();
        }
        
        #endregion
    }
}
