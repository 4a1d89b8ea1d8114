/*
 * Manages outbound block rules in the Windows Firewall for three address categories (spy, update
 * and third-party apps) and shows their state in this tab's controls. The constructor reads the
 * list version and date from MainWindow.json when it is present and finds the firewall service. If
 * that service is running, it calls SetupFireWall to compare the installed rules with the current
 * and older rule names. The block, unblock and enable handlers change firewall rules through the
 * HNetCfg COM objects and rewrite the Uid tags of buttons and icons, which later steps read back
 * as state. After each change the combined state is sent to the main window's tab notification,
 * and the copy handlers put the address lists on the clipboard.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization.Json;
using System.Security.AccessControl;
using System.Security.Principal;
using System.Text;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Xml;
using System.Xml.Linq;
using System.Xml.XPath;
using NetFwTypeLib;
using System.ServiceProcess;
using PELRETEC.Controls;
using System.Diagnostics;

namespace PELRETEC
{
    public partial class Firewall : UserControl
    {
        /// <summary>
        /// Holds the list version (ActualFirewallRule), the date parts for each Windows version and
        /// the address lists for each category. The constructor fills the version and date from
        /// MainWindow.json, and Firewall_rule_button_Click refills the lists from it before
        /// building a rule.
        /// </summary>
        IPLists iplists;
        /// <summary>
        /// Assigned only in the constructor, when a service named MpsSvc or mpssvc is installed.
        /// The handlers below use it to start the service when it is stopped or when firewall calls
        /// fail.
        /// </summary>
        public ServiceController FirewallService;
        /// <summary>
        /// Set to true only around the calls to Firewall_deleteRule_button_MouseDown made from the
        /// catch in Firewall_rule_button_Click. The delete handler then resets the controls of a
        /// failed block without removing any rule.
        /// </summary>
        private bool FireWall_Ublock_SwitchOnly = false;

        public Firewall()
        {
            // Named controls from the XAML exist only after this call, so every use of them below
            // must come after it.
            InitializeComponent();

            // When the system window color is black, the panel and the block buttons get black
            // backgrounds and the texts get white foregrounds so they stay readable against it.
            if (SystemColors.WindowColor == Colors.Black)
            {
                Grid_Firewall.Background = new SolidColorBrush(Colors.Black);
                firewall_blockspy_button.Background = new SolidColorBrush(Colors.Black);
                firewall_blockapps_button.Background = new SolidColorBrush(Colors.Black);
                firewall_blockupdate_button.Background = new SolidColorBrush(Colors.Black);

                FwSpyHeader.Foreground = new SolidColorBrush(Colors.White);
                FwSpyDescription.Foreground = new SolidColorBrush(Colors.White);
                FwExtraHeader.Foreground = new SolidColorBrush(Colors.White);
                FwAppsDescription.Foreground = new SolidColorBrush(Colors.White);
                FwUpdateHeader.Foreground = new SolidColorBrush(Colors.White);
                FwUpdateDescription.Foreground = new SolidColorBrush(Colors.White);
                Fw_OffNote.Foreground = new SolidColorBrush(Colors.White);
                IPListVersionLabel.Foreground = new SolidColorBrush(Colors.White);
                IPListByLabel.Foreground = new SolidColorBrush(Colors.White);
                Fw_IssuesHeader.Foreground = new SolidColorBrush(Colors.White);
                Fw_IssuesDescription.Foreground = new SolidColorBrush(Colors.White);
                Fw_NoteHeader.Foreground = new SolidColorBrush(Colors.White);
                Fw_NoteDescription.Foreground = new SolidColorBrush(Colors.White);
            }

            // Stays hidden until a copy to the clipboard succeeds; the copy handler sets it to
            // Hidden and then to Visible again.
            CopyFadeInFadeOut.Visibility = Visibility.Hidden;

            // If construction fails, the error is shown and iplists stays null; the next try block
            // reports any later failure through its own catch.
            try { iplists = new IPLists(); }
            catch (Exception ex) { MainWindow.helper.ExceptionDialog(ex, "Failed to create iplists.", "Error", true, true); }

            try
            {
                // The toggle's on and off captions come from the localization map rather than from
                // the XAML.
                firewall_enable_button.OnLabel = MainWindow.localization.LocalizationElementsMap["ToggleSwitchOn"];
                firewall_enable_button.OffLabel = MainWindow.localization.LocalizationElementsMap["ToggleSwitchOff"];

                // JsonReaderWriterFactory turns the JSON text into an XML tree so that values can
                // be picked with XPath; "//List_version" matches that element at any depth.
                if (MainWindow.json != null) {
                    XElement XmlRoot = XElement.Load(JsonReaderWriterFactory.CreateJsonReader(Encoding.UTF8.GetBytes(MainWindow.json), new XmlDictionaryReaderQuotas()));
                    try {
                        // UInt16.Parse throws on an empty or non-numeric version, and a missing
                        // element throws on .Value. The empty catch below swallows either case,
                        // leaving the version and date as IPLists set them.
                        iplists.ActualFirewallRule = UInt16.Parse((XmlRoot.XPathSelectElement("//List_version")).Value);
                        // The same three JSON date parts go into one set of fields chosen by
                        // Windows version. Any version other than Windows 8, 8.1 or 10 uses the
                        // Win7 fields, and the label below reads back the same set.
                        if ((MainWindow.helper.WinVersion == "Windows 8") || (MainWindow.helper.WinVersion == "Windows 8.1")) {
                            iplists.Win8_dd = XmlRoot.XPathSelectElement("//List_dd").Value;
                            iplists.Win8_MM = XmlRoot.XPathSelectElement("//List_MM").Value;
                            iplists.Win8_year = XmlRoot.XPathSelectElement("//List_year").Value;
                        }
                        else if (MainWindow.helper.WinVersion == "Windows 10") {
                            iplists.Win10_dd = XmlRoot.XPathSelectElement("//List_dd").Value;
                            iplists.Win10_MM = XmlRoot.XPathSelectElement("//List_MM").Value;
                            iplists.Win10_year = XmlRoot.XPathSelectElement("//List_year").Value;
                        }
                        else {
                            iplists.Win7_dd = XmlRoot.XPathSelectElement("//List_dd").Value;
                            iplists.Win7_MM = XmlRoot.XPathSelectElement("//List_MM").Value;
                            iplists.Win7_year = XmlRoot.XPathSelectElement("//List_year").Value;
                        }
                    }
                    catch { }
                }

                // The order of the date parts follows the first letter of the culture's short date
                // pattern, while the separator is always a dot. For example, "yyyy-MM-dd" gives
                // year.MM.dd and "M/d/yyyy" gives MM.dd.year. "dd.MM.yyyy", or a pattern starting
                // with any other letter, gives dd.MM.year.
                string DatePickerFormat = System.Threading.Thread.CurrentThread.CurrentCulture.DateTimeFormat.ShortDatePattern;
                // Content starts as the localized prefix, and the date parts are appended to it
                // with += in the branches below.
                IPListVersionLabel.Content = MainWindow.localization.LocalizationElementsMap["IPListVersionLabel"];
                if (DatePickerFormat.StartsWith("y") || DatePickerFormat.StartsWith("Y")) {
                    if ((MainWindow.helper.WinVersion == "Windows 8") || (MainWindow.helper.WinVersion == "Windows 8.1")) IPListVersionLabel.Content += iplists.Win8_year + "." + iplists.Win8_MM + "." + iplists.Win8_dd;
                    else if (MainWindow.helper.WinVersion == "Windows 10") IPListVersionLabel.Content += iplists.Win10_year + "." + iplists.Win10_MM + "." + iplists.Win10_dd;
                    else IPListVersionLabel.Content += iplists.Win7_year + "." + iplists.Win7_MM + "." + iplists.Win7_dd;
                }
                else if (DatePickerFormat.StartsWith("m") || DatePickerFormat.StartsWith("M")) {
                    if ((MainWindow.helper.WinVersion == "Windows 8") || (MainWindow.helper.WinVersion == "Windows 8.1")) IPListVersionLabel.Content += iplists.Win8_MM + "." + iplists.Win8_dd + "." + iplists.Win8_year;
                    else if (MainWindow.helper.WinVersion == "Windows 10") IPListVersionLabel.Content += iplists.Win10_MM + "." + iplists.Win10_dd + "." + iplists.Win10_year;
                    else IPListVersionLabel.Content += iplists.Win7_MM + "." + iplists.Win7_dd + "." + iplists.Win7_year;
                }
                else {
                    if ((MainWindow.helper.WinVersion == "Windows 8") || (MainWindow.helper.WinVersion == "Windows 8.1")) IPListVersionLabel.Content += iplists.Win8_dd + "." + iplists.Win8_MM + "." + iplists.Win8_year;
                    else if (MainWindow.helper.WinVersion == "Windows 10") IPListVersionLabel.Content += iplists.Win10_dd + "." + iplists.Win10_MM + "." + iplists.Win10_year;
                    else IPListVersionLabel.Content += iplists.Win7_dd + "." + iplists.Win7_MM + "." + iplists.Win7_year;
                }

                // ServiceName.Equals is case-sensitive, so the two spellings of the firewall
                // service name are tested one after the other. The name that is found is kept for
                // the ServiceController below.
                bool MsMpsSvcDoesExist = false;
                string ServiceName_MsMpsSvc = "";
                if (System.ServiceProcess.ServiceController.GetServices().Any(serviceController => serviceController.ServiceName.Equals("MpsSvc")))
                {
                    MsMpsSvcDoesExist = true;
                    ServiceName_MsMpsSvc = "MpsSvc";
                }
                // This one is not typical, but if MpsSvc is not available, check for mpssvc
                else if (System.ServiceProcess.ServiceController.GetServices().Any(serviceController => serviceController.ServiceName.Equals("mpssvc")))
                {
                    MsMpsSvcDoesExist = true;
                    ServiceName_MsMpsSvc = "mpssvc";
                }

                if (MsMpsSvcDoesExist)
                {
                    // Passing false makes GetTypeFromProgID return null instead of throwing when
                    // the ProgID is not registered. CreateInstance below would then throw, and the
                    // outer catch shows the error.
                    Type NetFwMgrType = Type.GetTypeFromProgID("HNetCfg.FwMgr", false);
                    // Built with the exact name found above, so Status and later Start calls
                    // address that service.
                    FirewallService = new System.ServiceProcess.ServiceController(ServiceName_MsMpsSvc);
                    // The firewall state and existing rules are read only while the service runs.
                    // With a stopped service the toggle is just enabled, and the rule buttons keep
                    // their XAML state until the enable handler calls SetupFireWall.
                    if (FirewallService.Status.Equals(ServiceControllerStatus.Running))
                    {
                        INetFwMgr fwMgr = (INetFwMgr)Activator.CreateInstance(NetFwMgrType);
                        // With the firewall on, the toggle is shown checked and made unclickable
                        // (no hit testing, disabled), so this tab can turn the firewall on but not
                        // off. The off note is hidden.
                        if (fwMgr.LocalPolicy.CurrentProfile.FirewallEnabled)
                        {
                            firewall_enable_button.IsHitTestVisible = false;
                            firewall_enable_button.IsChecked = true;
                            firewall_enable_button.IsEnabled = false;
                            Fw_OffNote_Wrap.Visibility = Visibility.Collapsed;
                        }
                        else
                        {
                            // With the firewall off, the toggle stays clickable so it can be
                            // switched on, and the note explaining the off state is shown.
                            firewall_enable_button.IsEnabled = true;
                            Fw_OffNote_Wrap.Visibility = Visibility.Visible;
                        }

                        // Must run after IsChecked is set above, because SetupFireWall chooses the
                        // tab notification from the toggle's checked state.
                        SetupFireWall();
                    }
                    else { firewall_enable_button.IsEnabled = true; }
                }
                else
                {
                    // Without a firewall service no rule can be managed, so the toggle's off label
                    // reads "NA" and all three unblock icons are hidden.
                    firewall_enable_button.OffLabel = "NA";

                    firewall_unblockspy_button.Visibility = Visibility.Collapsed;
                    firewall_unblockapps_button.Visibility = Visibility.Collapsed;
                    firewall_unblockupdate_button.Visibility = Visibility.Collapsed;
                }
            }
            catch (Exception ex) { MainWindow.helper.ExceptionDialog(ex, "SetupFireWall failed.", "Error", true, true); }

            // Runs even when the setup above failed, so the texts are localized in every case.
            Localization();
        }

        /// <summary>
        /// For each of the three categories, compares the installed rules with two name sets: the
        /// exact names that iplists returns as old names for the current version, and the current
        /// prefix matched with Contains. The outcome is written to Uid tags. Only current rules
        /// gives "ON" and "Done". Any old rule gives "UPD" and "Update", with the unblock icon
        /// shown. No rule at all gives an enabled block button and "RedEmpty" (spy) or "Empty"
        /// (update and apps). The last block turns these tags into the tab notification.
        /// </summary>
        private void SetupFireWall()
        {
            INetFwPolicy2 fwPolicy2 = (INetFwPolicy2)Activator.CreateInstance(Type.GetTypeFromProgID("HNetCfg.FwPolicy2"));

            // One flag is reused for all three categories, so it is reset to false before each
            // later category.
            bool UnknownOLDRulesExist = false;

            // Spy rules setup
            foreach (string OldTelemetryRuleName in iplists.Get_OldTelemetryRuleList(iplists.ActualFirewallRule))
            {
                // Any installed rule whose name exactly equals one of the old names for the
                // current version marks the category as needing an update.
                if ((fwPolicy2.Rules.OfType<INetFwRule>().Where(x => x.Name == OldTelemetryRuleName).FirstOrDefault()) != null) { UnknownOLDRulesExist = true; }
            }
            // Contains on the prefix matches a rule of any version. The block button is therefore
            // enabled either when no rule of this category exists or when an old-named one is
            // still installed.
            if ((fwPolicy2.Rules.OfType<INetFwRule>().Where(x => x.Name.Contains("PELRETEC MS Telemetry IP Block V")).FirstOrDefault() == null) || (UnknownOLDRulesExist))
            {
                // Rule not Exists
                firewall_blockspy_button.IsEnabled = true;
                if (UnknownOLDRulesExist)
                {
                    // The unblock icon is shown so that an outdated rule can be removed as well as
                    // re-created.
                    firewall_unblockspy_button.Visibility = Visibility.Visible;
                    // An outdated rule still blocks, so the description stays "ON". The button's
                    // "UPD" tag and the "Update" icon mark the rule for re-creation with the
                    // current list.
                    FwSpyDescription.Uid = "ON";
                    firewall_blockspy_button.Uid = "UPD";
                    Spy_update_icon.Uid = "Update";
                }
                else
                {
                    firewall_unblockspy_button.Visibility = Visibility.Collapsed;
                    // Only the spy category uses "RedEmpty" for no rule; the tab notification
                    // below checks that value alone to decide on the red empty state.
                    Spy_update_icon.Uid = "RedEmpty";
                }
            }
            else { FwSpyDescription.Uid = "ON"; firewall_blockspy_button.Uid = "ON"; Spy_update_icon.Uid = "Done"; }

            UnknownOLDRulesExist = false;

            // Update rules setup
            foreach (string OldUpdateRuleName in iplists.Get_OldUpdateRuleList(iplists.ActualFirewallRule))
            {
                if ((fwPolicy2.Rules.OfType<INetFwRule>().Where(x => x.Name == OldUpdateRuleName).FirstOrDefault()) != null) { UnknownOLDRulesExist = true; }
            }
            // Same check as the spy block, using the update prefix and the old update names.
            if ((fwPolicy2.Rules.OfType<INetFwRule>().Where(x => x.Name.Contains("PELRETEC MS Update IP Block V")).FirstOrDefault() == null) || (UnknownOLDRulesExist))
            {
                // Rule not Exists
                firewall_blockupdate_button.IsEnabled = true;
                if (UnknownOLDRulesExist)
                {
                    firewall_unblockupdate_button.Visibility = Visibility.Visible;
                    FwUpdateDescription.Uid = "ON";
                    firewall_blockupdate_button.Uid = "UPD";
                    Update_update_icon.Uid = "Update";
                }
                else
                {
                    firewall_unblockupdate_button.Visibility = Visibility.Collapsed;
                    // Uses "Empty" rather than "RedEmpty", so a missing update rule on its own
                    // does not turn the tab notification red.
                    Update_update_icon.Uid = "Empty";
                }
            }
            else { FwUpdateDescription.Uid = "ON"; firewall_blockupdate_button.Uid = "ON"; Update_update_icon.Uid = "Done"; }

            UnknownOLDRulesExist = false;

            // Extra rules setup
            foreach (string OldAppsRuleName in iplists.Get_OldAppsRuleList(iplists.ActualFirewallRule))
            {
                if ((fwPolicy2.Rules.OfType<INetFwRule>().Where(x => x.Name == OldAppsRuleName).FirstOrDefault()) != null) { UnknownOLDRulesExist = true; }
            }
            // Same check again, using the third-party prefix and the old apps names.
            if ((fwPolicy2.Rules.OfType<INetFwRule>().Where(x => x.Name.Contains("PELRETEC MS Third party IP Block V")).FirstOrDefault() == null) || (UnknownOLDRulesExist))
            {
                // Rule not Exists
                firewall_blockapps_button.IsEnabled = true;
                if (UnknownOLDRulesExist)
                {
                    firewall_unblockapps_button.Visibility = Visibility.Visible;
                    FwAppsDescription.Uid = "ON";
                    firewall_blockapps_button.Uid = "UPD";
                    Apps_update_icon.Uid = "Update";
                }
                else
                {
                    firewall_unblockapps_button.Visibility = Visibility.Collapsed;
                    Apps_update_icon.Uid = "Empty";
                }
            }
            else { FwAppsDescription.Uid = "ON"; firewall_blockapps_button.Uid = "ON"; Apps_update_icon.Uid = "Done"; }

            // The notification is set only from this state. With the toggle unchecked, it is
            // "RedEmpty". Spy "RedEmpty" gives "RedEmpty" whatever the others show. Spy "Done"
            // sends "Done", followed by "Update" if update or apps is "Update". Spy "Update" sends
            // "Update". Spy "Done" with both others "Empty" sends "Done" only.
            if (firewall_enable_button.IsChecked == true)
            {
                // TabItem Notification setup
                if (Spy_update_icon.Uid != "RedEmpty")
                {
                    if (Spy_update_icon.Uid == "Done") { MainWindow.MainGrid.FirewallNotificationChange("Done"); }
                    // When two calls are made, "Update" comes after "Done", so an outdated
                    // category takes precedence over a complete spy rule.
                    if (Spy_update_icon.Uid == "Update" || Apps_update_icon.Uid == "Update" || Update_update_icon.Uid == "Update") { MainWindow.MainGrid.FirewallNotificationChange("Update"); return; }
                }
                else if (Spy_update_icon.Uid == "RedEmpty") { MainWindow.MainGrid.FirewallNotificationChange("RedEmpty"); return; }
            }
            else { MainWindow.MainGrid.FirewallNotificationChange("RedEmpty"); } // TabItem Notification setup
        }

        /// <summary>
        /// Turns on the firewall after making sure its service runs. If the service is stopped, the
        /// helper sets its startup type to Automatic, the service is started, and WaitForStatus
        /// blocks until it reports Running. Any failure there unchecks the toggle, shows a warning
        /// naming the service, and returns before any firewall setting is touched.
        /// </summary>
        private void Firewall_enable_button_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                try { if (!FirewallService.Status.Equals(ServiceControllerStatus.Running)) { MainWindow.helper.SetServiceStartupType(FirewallService.ServiceName, "Automatic"); FirewallService.Start(); FirewallService.WaitForStatus(ServiceControllerStatus.Running); } }
                catch { (sender as ToggleSwitch).IsChecked = false; MessageBox.Show(MainWindow.localization.LocalizationElementsMap["FW_StartError"] + FirewallService.ServiceName, "Warning", MessageBoxButton.OK, MessageBoxImage.Warning); return; }

                Type NetFwPolicy2Type = Type.GetTypeFromProgID("HNetCfg.FwPolicy2");
                INetFwPolicy2 fwPolicy2 = (INetFwPolicy2)Activator.CreateInstance(NetFwPolicy2Type);
                // Only the public and private profiles are enabled here; the domain profile is
                // left as it is.
                fwPolicy2.set_FirewallEnabled(NET_FW_PROFILE_TYPE2_.NET_FW_PROFILE2_PUBLIC, true);
                fwPolicy2.set_FirewallEnabled(NET_FW_PROFILE_TYPE2_.NET_FW_PROFILE2_PRIVATE, true);

                // The rules are read only now because the constructor skipped this with a stopped
                // service. The toggle is checked at this point, so the tab notification follows
                // the rule state.
                SetupFireWall();
                // As in the constructor, the toggle is locked once the firewall is on, and the off
                // note is hidden.
                firewall_enable_button.IsEnabled = false;

                firewall_enable_button.IsHitTestVisible = false;
                Fw_OffNote_Wrap.Visibility = Visibility.Collapsed;
            }
            catch (Exception ex) { (sender as ToggleSwitch).IsChecked = false; MainWindow.helper.ExceptionDialog(ex, "Failed to switch firewall button.", "Warning", false, false); }
        }

        /// <summary>
        /// Creates or refreshes the block rule of the category whose Border was used, identified by
        /// its Name. Old-named rules of that category are removed first and the controls are marked
        /// as installed. The address list is then built and added as one outbound block rule named
        /// with the current version. Keyboard activations pass only for Space; mouse events always
        /// pass.
        /// </summary>
        public void Firewall_rule_button_Click(object sender, RoutedEventArgs e)
        {
            // RoutedEventArgs does not override ToString, so it returns the full runtime type
            // name, which is compared here to detect a key event.
            try { if (e.ToString() == "System.Windows.Input.KeyEventArgs") {
            var eventks = (e as KeyEventArgs).Key;
            if (eventks.ToString() != "Space") { return; }
            } }
            catch { }

            Border ThisIsUser = (Border)sender;
            ThisIsUser.IsEnabled = false; // Border User used is now locked to not be used again

            // A new policy object is created on every click, so the rule collection read below
            // reflects the firewall's current rules.
            NetFwTypeLib.INetFwPolicy2 fwPolicy2 = (NetFwTypeLib.INetFwPolicy2)Activator.CreateInstance(Type.GetTypeFromProgID("HNetCfg.FwPolicy2"));
            NetFwTypeLib.INetFwRule firewall_Rule = null;

            if (ThisIsUser.Name == "firewall_blockspy_button")
            {
                // Only names from the old list are removed; rules carrying the current name are
                // left. If reading the rules throws, the catch starts the service, waits for
                // Running and queries once more. If that retry throws too, the exception leaves
                // this handler.
                foreach (string OldTelemetryRuleName in iplists.Get_OldTelemetryRuleList(iplists.ActualFirewallRule))
                {
                    try { firewall_Rule = fwPolicy2.Rules.OfType<INetFwRule>().Where(x => x.Name == OldTelemetryRuleName).FirstOrDefault(); } // Search and detect non updated rule
                    catch { FirewallService.Start(); FirewallService.WaitForStatus(ServiceControllerStatus.Running); firewall_Rule = fwPolicy2.Rules.OfType<INetFwRule>().Where(x => x.Name == OldTelemetryRuleName).FirstOrDefault(); } // Manual start Firewall service if it not is running, search and detect non updated rule
                    if (firewall_Rule != null) { fwPolicy2.Rules.Remove(OldTelemetryRuleName); firewall_Rule = null; } // Remove non updated rule
                }
                // The controls are marked installed before the new rule is added. If adding fails,
                // the catch at the end resets these tags through the delete handler.
                firewall_unblockspy_button.Visibility = Visibility.Visible;
                FwSpyDescription.Uid = "ON"; firewall_blockspy_button.Uid = "ON"; Spy_update_icon.Uid = "Done"; // Mark it as installed

                // TabItem Notification change setup
                if (firewall_enable_button.IsChecked == true)
                {
                    // For the spy block, "Done" is sent first and sent again when update and apps
                    // are both "Done". "Update" follows when either of them is still "Update", so
                    // it is the last call made.
                    MainWindow.MainGrid.FirewallNotificationChange("Done");
                    if (Update_update_icon.Uid == "Done" && Apps_update_icon.Uid == "Done")
                    { MainWindow.MainGrid.FirewallNotificationChange("Done"); }
                    if (Update_update_icon.Uid == "Update" || Apps_update_icon.Uid == "Update")
                    { MainWindow.MainGrid.FirewallNotificationChange("Update"); }
                }
            }
            else if (ThisIsUser.Name == "firewall_blockupdate_button")
            {
                // Same removal and retry as the spy branch, using the old update rule names.
                foreach (string OldUpdateRuleName in iplists.Get_OldUpdateRuleList(iplists.ActualFirewallRule))
                {
                    try { firewall_Rule = fwPolicy2.Rules.OfType<INetFwRule>().Where(x => x.Name == OldUpdateRuleName).FirstOrDefault(); } // Search and detect non updated rule
                    catch { FirewallService.Start(); FirewallService.WaitForStatus(ServiceControllerStatus.Running); firewall_Rule = fwPolicy2.Rules.OfType<INetFwRule>().Where(x => x.Name == OldUpdateRuleName).FirstOrDefault(); } // Manual start Firewall service if it not is running, search and detect non updated rule
                    if (firewall_Rule != null) { fwPolicy2.Rules.Remove(OldUpdateRuleName); firewall_Rule = null; } // Remove non updated rule
                }
                firewall_unblockupdate_button.Visibility = Visibility.Visible;
                FwUpdateDescription.Uid = "ON"; firewall_blockupdate_button.Uid = "ON"; Update_update_icon.Uid = "Done"; // Mark it as installed

                // TabItem Notification change setup
                if (firewall_enable_button.IsChecked == true)
                {
                    // For the update block, spy "RedEmpty" sends "RedEmpty" and spy "Done" sends
                    // "Done". Then "Done" is sent again if apps is also "Done", or else "Update"
                    // if spy or apps is "Update". Example: spy "Done" with apps "Update" sends
                    // "Done" and then "Update".
                    if (Spy_update_icon.Uid == "RedEmpty")
                    { MainWindow.MainGrid.FirewallNotificationChange("RedEmpty"); }
                    if (Spy_update_icon.Uid == "Done")
                    {
                        MainWindow.MainGrid.FirewallNotificationChange("Done");
                    }
                    if (Spy_update_icon.Uid == "Done" && Apps_update_icon.Uid == "Done")
                    { MainWindow.MainGrid.FirewallNotificationChange("Done"); }
                    else if (Spy_update_icon.Uid == "Update" || Apps_update_icon.Uid == "Update")
                    { MainWindow.MainGrid.FirewallNotificationChange("Update"); }
                }
            }
            else if (ThisIsUser.Name == "firewall_blockapps_button")
            {
                // Same removal and retry as the spy branch, using the old apps rule names.
                foreach (string OldAppsRuleName in iplists.Get_OldAppsRuleList(iplists.ActualFirewallRule))
                {
                    try { firewall_Rule = fwPolicy2.Rules.OfType<INetFwRule>().Where(x => x.Name == OldAppsRuleName).FirstOrDefault(); } // Search and detect non updated rule
                    catch { FirewallService.Start(); FirewallService.WaitForStatus(ServiceControllerStatus.Running); firewall_Rule = fwPolicy2.Rules.OfType<INetFwRule>().Where(x => x.Name == OldAppsRuleName).FirstOrDefault(); } // Manual start Firewall service if it not is running, search and detect non updated rule
                    if (firewall_Rule != null) { fwPolicy2.Rules.Remove(OldAppsRuleName); firewall_Rule = null; } // Remove non updated rule
                }
                firewall_unblockapps_button.Visibility = Visibility.Visible;
                FwAppsDescription.Uid = "ON"; firewall_blockapps_button.Uid = "ON"; Apps_update_icon.Uid = "Done"; // Mark it as installed

                // TabItem Notification change setup
                if (firewall_enable_button.IsChecked == true)
                {
                    // Mirrors the update block with the roles of the update and apps states
                    // swapped.
                    if (Spy_update_icon.Uid == "RedEmpty")
                    { MainWindow.MainGrid.FirewallNotificationChange("RedEmpty"); }
                    if (Spy_update_icon.Uid == "Done")
                    {
                        MainWindow.MainGrid.FirewallNotificationChange("Done");
                    }
                    if (Spy_update_icon.Uid == "Done" && Update_update_icon.Uid == "Done")
                    { MainWindow.MainGrid.FirewallNotificationChange("Done"); }
                    else if (Spy_update_icon.Uid == "Update" || Update_update_icon.Uid == "Update")
                    { MainWindow.MainGrid.FirewallNotificationChange("Update"); }
                }
            }

            // Adding IP entrys to firewall rule
            string RemoteAddresses = null;
            // With JSON present, the category's list for the running Windows version is cleared
            // and refilled from the JSON array, so repeated clicks never append duplicates. On a
            // Windows version other than Vista, 7, 8, 8.1 or 10, no list is chosen and
            // RemoteAddresses stays null.
            if (MainWindow.json != null)
            {
                if (MainWindow.helper.WinVersion == "Windows 7" || MainWindow.helper.WinVersion == "Windows Vista") { if (ThisIsUser.Name == "firewall_blockspy_button") { iplists.SpyList_Win7.Clear(); } else if (ThisIsUser.Name == "firewall_blockupdate_button") { iplists.UpdateList_Win7.Clear(); } else if (ThisIsUser.Name == "firewall_blockapps_button") { iplists.AppsList_Win7.Clear(); } }
                else if (MainWindow.helper.WinVersion == "Windows 8" || MainWindow.helper.WinVersion == "Windows 8.1") { if (ThisIsUser.Name == "firewall_blockspy_button") { iplists.SpyList_Win8.Clear(); } else if (ThisIsUser.Name == "firewall_blockupdate_button") { iplists.UpdateList_Win8.Clear(); } else if (ThisIsUser.Name == "firewall_blockapps_button") { iplists.AppsList_Win8.Clear(); } }
                else if (MainWindow.helper.WinVersion == "Windows 10") { if (ThisIsUser.Name == "firewall_blockspy_button") { iplists.SpyList_Win10.Clear(); } else if (ThisIsUser.Name == "firewall_blockupdate_button") { iplists.UpdateList_Win10.Clear(); } else if (ThisIsUser.Name == "firewall_blockapps_button") { iplists.AppsList_Win10.Clear(); } }
                // The XPath picks the JSON array of this category; each of its child elements
                // holds one address entry.
                string SearchXpath = "";
                if (ThisIsUser.Name == "firewall_blockspy_button") { SearchXpath = "//SpyList"; }
                else if (ThisIsUser.Name == "firewall_blockupdate_button") { SearchXpath = "//UpdateList"; }
                else if (ThisIsUser.Name == "firewall_blockapps_button") { SearchXpath = "//AppsList"; }
                // The JSON text is parsed again on each click rather than being kept from the
                // constructor.
                foreach (XElement IPentry in (XElement.Load(JsonReaderWriterFactory.CreateJsonReader(Encoding.UTF8.GetBytes(MainWindow.json), new XmlDictionaryReaderQuotas()))).XPathSelectElement(SearchXpath).Elements())
                {
                    if (MainWindow.helper.WinVersion == "Windows 7" || MainWindow.helper.WinVersion == "Windows Vista") { if (ThisIsUser.Name == "firewall_blockspy_button") { iplists.SpyList_Win7.Add(IPentry.Value); } else if (ThisIsUser.Name == "firewall_blockupdate_button") { iplists.UpdateList_Win7.Add(IPentry.Value); } else if (ThisIsUser.Name == "firewall_blockapps_button") { iplists.AppsList_Win7.Add(IPentry.Value); } }
                    else if (MainWindow.helper.WinVersion == "Windows 8" || MainWindow.helper.WinVersion == "Windows 8.1") { if (ThisIsUser.Name == "firewall_blockspy_button") { iplists.SpyList_Win8.Add(IPentry.Value); } else if (ThisIsUser.Name == "firewall_blockupdate_button") { iplists.UpdateList_Win8.Add(IPentry.Value); } else if (ThisIsUser.Name == "firewall_blockapps_button") { iplists.AppsList_Win8.Add(IPentry.Value); } }
                    else if (MainWindow.helper.WinVersion == "Windows 10") { if (ThisIsUser.Name == "firewall_blockspy_button") { iplists.SpyList_Win10.Add(IPentry.Value); } else if (ThisIsUser.Name == "firewall_blockupdate_button") { iplists.UpdateList_Win10.Add(IPentry.Value); } else if (ThisIsUser.Name == "firewall_blockapps_button") { iplists.AppsList_Win10.Add(IPentry.Value); } }
                }
                // Selece propper IP List
                if (MainWindow.helper.WinVersion == "Windows 7" || MainWindow.helper.WinVersion == "Windows Vista") { if (ThisIsUser.Name == "firewall_blockspy_button") { RemoteAddresses = string.Join(",", iplists.SpyList_Win7); } else if (ThisIsUser.Name == "firewall_blockupdate_button") { RemoteAddresses = string.Join(",", iplists.UpdateList_Win7); } else if (ThisIsUser.Name == "firewall_blockapps_button") { RemoteAddresses = string.Join(",", iplists.AppsList_Win7); } }
                else if (MainWindow.helper.WinVersion == "Windows 8" || MainWindow.helper.WinVersion == "Windows 8.1") { if (ThisIsUser.Name == "firewall_blockspy_button") { RemoteAddresses = string.Join(",", iplists.SpyList_Win8); } else if (ThisIsUser.Name == "firewall_blockupdate_button") { RemoteAddresses = string.Join(",", iplists.UpdateList_Win8); } else if (ThisIsUser.Name == "firewall_blockapps_button") { RemoteAddresses = string.Join(",", iplists.AppsList_Win8); } }
                else if (MainWindow.helper.WinVersion == "Windows 10") { if (ThisIsUser.Name == "firewall_blockspy_button") { RemoteAddresses = string.Join(",", iplists.SpyList_Win10); } else if (ThisIsUser.Name == "firewall_blockupdate_button") { RemoteAddresses = string.Join(",", iplists.UpdateList_Win10); } else if (ThisIsUser.Name == "firewall_blockapps_button") { RemoteAddresses = string.Join(",", iplists.AppsList_Win10); } }
            }
            else
            {
                // Without JSON, the built-in lists of IPLists that are not tied to a Windows
                // version are used. Entries are joined with commas, the form RemoteAddresses
                // takes, so entries a, b and c become "a,b,c".
                if (ThisIsUser.Name == "firewall_blockspy_button") { RemoteAddresses = string.Join(",", iplists.SpyList); } else 
                if (ThisIsUser.Name == "firewall_blockupdate_button") { RemoteAddresses = string.Join(",", iplists.UpdateList); } else 
                if (ThisIsUser.Name == "firewall_blockapps_button") { RemoteAddresses = string.Join(",", iplists.AppsList); } 
            }

            // Adding new firewall rule
            firewall_Rule = (INetFwRule)Activator.CreateInstance(Type.GetTypeFromProgID("HNetCfg.FWRule"));
            // The rule name is a fixed prefix plus the list version, e.g. version 7 gives "PELRETEC MS
            // Telemetry IP Block V7". SetupFireWall and the delete handler find rules by Contains
            // on the prefix, so the three prefixes must stay identical in all places.
            if (ThisIsUser.Name == "firewall_blockspy_button") { firewall_Rule.Name = "PELRETEC MS Telemetry IP Block V" + iplists.ActualFirewallRule; firewall_Rule.Description = "PELRETEC MS Telemetry IP Block"; }
            if (ThisIsUser.Name == "firewall_blockupdate_button") { firewall_Rule.Name = "PELRETEC MS Update IP Block V" + iplists.ActualFirewallRule; firewall_Rule.Description = "PELRETEC MS Update IP Block"; }
            if (ThisIsUser.Name == "firewall_blockapps_button") { firewall_Rule.Name = "PELRETEC MS Third party IP Block V" + iplists.ActualFirewallRule; firewall_Rule.Description = "PELRETEC MS Third party IP Block"; }

            // The rule blocks outbound traffic to the listed remote addresses; inbound traffic is
            // not part of it.
            firewall_Rule.Action = NET_FW_ACTION_.NET_FW_ACTION_BLOCK;
            firewall_Rule.Direction = NET_FW_RULE_DIRECTION_.NET_FW_RULE_DIR_OUT;

            // SetupFireWall and the delete handler find rules by name only, so the installed
            // address list is never compared with the current one.
            firewall_Rule.RemoteAddresses = RemoteAddresses;
            firewall_Rule.Enabled = true;
            // Rules.Add commits the rule to the firewall. It throws, for example with
            // UnauthorizedAccessException, when the process lacks the rights to change firewall
            // policy.
            try { fwPolicy2.Rules.Add(firewall_Rule); }
            catch (Exception ex)
            { 
                // On any error the matching delete handler is called with
                // FireWall_Ublock_SwitchOnly set, so it only resets the buttons and icons without
                // touching firewall rules.
                FireWall_Ublock_SwitchOnly = true;
                // The unblock Image of the same category is passed as sender, because the delete
                // handler casts its sender to Image and branches on its Name.
                if (ThisIsUser.Name == "firewall_blockspy_button") { Firewall_deleteRule_button_MouseDown(firewall_unblockspy_button, e); }
                else if (ThisIsUser.Name == "firewall_blockupdate_button") { Firewall_deleteRule_button_MouseDown(firewall_unblockupdate_button, e); }
                else if (ThisIsUser.Name == "firewall_blockapps_button") { Firewall_deleteRule_button_MouseDown(firewall_unblockapps_button, e); }
                // Reset so that later clicks on the unblock icons remove rules again.
                FireWall_Ublock_SwitchOnly = false;

                // The exception type is compared by name: an access failure shows a short fixed
                // text, and any other error shows its own message.
                MessageBox.Show(ex.GetType().Name == "UnauthorizedAccessException" ? "Unauthorized Access" : ex.Message, "Error", MessageBoxButton.OK, MessageBoxImage.Warning);
            }
        }

        /// <summary>
        /// Removes every rule whose name contains the category prefix, whatever its version. It
        /// then resets that category's controls to the not-installed state and recomputes the tab
        /// notification. The sender must be an Image whose Name picks the category. When
        /// FireWall_Ublock_SwitchOnly is set, rule removal is skipped and only the controls are
        /// reset.
        /// </summary>
        public void Firewall_deleteRule_button_MouseDown(object sender, RoutedEventArgs e)
        {
            try {
                // Same key filter as in Firewall_rule_button_Click: any key event other than Space
                // ends the handler.
                if (e.ToString() == "System.Windows.Input.KeyEventArgs") {
                var eventks = (e as KeyEventArgs).Key;
                if (eventks.ToString() != "Space") { return; }
                } 
            }
            catch { }

            // The cast throws InvalidCastException for any sender that is not an Image.
            Image ThisIsUser = (Image)sender;
            NetFwTypeLib.INetFwPolicy2 fwPolicy2 = (NetFwTypeLib.INetFwPolicy2)Activator.CreateInstance(Type.GetTypeFromProgID("HNetCfg.FwPolicy2"));
            if (ThisIsUser.Name == "firewall_unblockspy_button")
            {
                // On an access error, the handler shows a warning and returns before resetting
                // anything, so the icon stays visible and the controls still show the rule as
                // installed. For other errors it starts the service, waits for Running, and runs
                // the same removal once more.
                try { if (!FireWall_Ublock_SwitchOnly) { foreach (NetFwTypeLib.INetFwRule fw_rule in fwPolicy2.Rules) { if (fw_rule.Name.Contains("PELRETEC MS Telemetry IP Block V")) { fwPolicy2.Rules.Remove(fw_rule.Name); } } } } // Remove rule
                catch (Exception ex) { if (ex.GetType().Name == "UnauthorizedAccessException") { MessageBox.Show("Unauthorized Access", "Error", MessageBoxButton.OK, MessageBoxImage.Warning); return; } FirewallService.Start(); FirewallService.WaitForStatus(ServiceControllerStatus.Running); foreach (NetFwTypeLib.INetFwRule fw_rule in fwPolicy2.Rules) { if (fw_rule.Name.Contains("PELRETEC MS Telemetry IP Block V")) { fwPolicy2.Rules.Remove(fw_rule.Name); } } } // Manual start Firewall service if it not is running and rule remove
                // Re-enables the block Border, which Firewall_rule_button_Click disabled when it
                // was used.
                firewall_blockspy_button.IsEnabled = true;
                FwSpyDescription.Uid = "OFF"; firewall_blockspy_button.Uid = "OFF"; Spy_update_icon.Uid = "RedEmpty"; // Marks itens to default
                // A missing spy rule always gives the red notification, whatever the other two
                // categories show.
                MainWindow.MainGrid.FirewallNotificationChange("RedEmpty"); // TabItem Notification change to RedEmpty
            }
            else if (ThisIsUser.Name == "firewall_unblockapps_button")
            {
                try { if (!FireWall_Ublock_SwitchOnly) { foreach (NetFwTypeLib.INetFwRule fw_rule in fwPolicy2.Rules) { if (fw_rule.Name.Contains("PELRETEC MS Third party IP Block V")) { fwPolicy2.Rules.Remove(fw_rule.Name); } } } } // Remove rule
                catch (Exception ex) { if (ex.GetType().Name == "UnauthorizedAccessException") { MessageBox.Show("Unauthorized Access", "Error", MessageBoxButton.OK, MessageBoxImage.Warning); return; } FirewallService.Start(); FirewallService.WaitForStatus(ServiceControllerStatus.Running); foreach (NetFwTypeLib.INetFwRule fw_rule in fwPolicy2.Rules) { if (fw_rule.Name.Contains("PELRETEC MS Third party IP Block V")) { fwPolicy2.Rules.Remove(fw_rule.Name); } } } // Manual start Firewall service if it not is running and rule remove
                firewall_blockapps_button.IsEnabled = true;
                // Apps uses "Empty", so the notification follows the other categories. Spy "Done"
                // gives "Done"; otherwise spy or update "Update" gives "Update"; otherwise it is
                // "RedEmpty". Example: spy "Update" with update "Done" gives "Update".
                FwAppsDescription.Uid = "OFF"; firewall_blockapps_button.Uid = "OFF"; Apps_update_icon.Uid = "Empty"; // Marks itens to default
                // TabItem Notification change to propper Notification
                if (Spy_update_icon.Uid == "Done") { MainWindow.MainGrid.FirewallNotificationChange("Done"); }
                else if (Spy_update_icon.Uid == "Update" || Update_update_icon.Uid == "Update") { MainWindow.MainGrid.FirewallNotificationChange("Update"); }
                else { MainWindow.MainGrid.FirewallNotificationChange("RedEmpty"); }
            }
            else if (ThisIsUser.Name == "firewall_unblockupdate_button")
            {
                try { if (!FireWall_Ublock_SwitchOnly) { foreach (NetFwTypeLib.INetFwRule fw_rule in fwPolicy2.Rules) { if (fw_rule.Name.Contains("PELRETEC MS Update IP Block V")) { fwPolicy2.Rules.Remove(fw_rule.Name); } } } } // Remove rule
                catch (Exception ex) { if (ex.GetType().Name == "UnauthorizedAccessException") { MessageBox.Show("Unauthorized Access", "Error", MessageBoxButton.OK, MessageBoxImage.Warning); return; } FirewallService.Start(); FirewallService.WaitForStatus(ServiceControllerStatus.Running); foreach (NetFwTypeLib.INetFwRule fw_rule in fwPolicy2.Rules) { if (fw_rule.Name.Contains("PELRETEC MS Update IP Block V")) { fwPolicy2.Rules.Remove(fw_rule.Name); } } } // Manual start Firewall service if it not is running and rule remove
                firewall_blockupdate_button.IsEnabled = true;
                // Same recomputation, with the apps state in place of the update state.
                FwUpdateDescription.Uid = "OFF"; firewall_blockupdate_button.Uid = "OFF"; Update_update_icon.Uid = "Empty"; // Marks itens to default
                // TabItem Notification change to propper Notification
                if (Spy_update_icon.Uid == "Done") { MainWindow.MainGrid.FirewallNotificationChange("Done"); }
                else if (Spy_update_icon.Uid == "Update" || Apps_update_icon.Uid == "Update") { MainWindow.MainGrid.FirewallNotificationChange("Update"); }
                else { MainWindow.MainGrid.FirewallNotificationChange("RedEmpty"); }
            }
            // Hides the clicked icon, or the icon passed in by the failed-block path. It runs
            // after any branch, including for a Name that matches none of them.
            ThisIsUser.Visibility = Visibility.Collapsed; // From for Hide detected rule
        }

        /// <summary>
        /// Copies address lists to the clipboard, one entry per line. An Image sender copies its
        /// own category; a Button sender copies all three under the headings "Spy:", "Extra:" and
        /// "Update:". Entries come from MainWindow.json when it is present, and otherwise from
        /// IPLists through GetBuiltInRule.
        /// </summary>
        private void Copy2Buffer_Button_Click(object sender, RoutedEventArgs e)
        {
            // Same Space-only key filter as the other handlers.
            if (e.ToString() == "System.Windows.Input.KeyEventArgs") {
            var eventks = (e as KeyEventArgs).Key;
            if (eventks.ToString() != "Space") { return; }
            }

            Image ThisIsUser = null;
            Button ThisIsMainUser = null;
            try
            {
                // The as operator returns null instead of throwing when the type does not match.
                // For an Image or a Button exactly one of the two variables is set; for any other
                // sender both stay null and no list is built.
                ThisIsUser = sender as Image;
                if (ThisIsUser == null) { ThisIsMainUser = sender as Button; }
            }
            catch { }

            if (MainWindow.json != null)
            {
                string FinalListToBuffer = "";
                if (ThisIsUser != null)
                {
                    string SearchXpath = "";
                    // These XPaths match the ones used when building firewall rules, so the copied
                    // entries are the ones a block rule takes from the JSON.
                    if (ThisIsUser.Name == "firewall_blockspy_Copy2Buffer_Button") { SearchXpath = "//SpyList"; }
                    else if (ThisIsUser.Name == "firewall_blockupdate_Copy2Buffer_Button") { SearchXpath = "//UpdateList"; }
                    else if (ThisIsUser.Name == "firewall_blockapps_Copy2Buffer_Button") { SearchXpath = "//AppsList"; }

                    IEnumerable<XElement> XmlRoot = (XElement.Load(JsonReaderWriterFactory.CreateJsonReader(Encoding.UTF8.GetBytes(MainWindow.json), new XmlDictionaryReaderQuotas()))).XPathSelectElement(SearchXpath).Elements();
                    List<string> FinalList = new List<string>();
                    foreach (XElement XmlIPList in XmlRoot)
                    {
                        FinalList.Add(XmlIPList.Value);
                    }
                    // Entries are joined with Environment.NewLine, giving one address per line
                    // with no trailing line break.
                    FinalListToBuffer = string.Join(Environment.NewLine, FinalList);
                }
                else if (ThisIsMainUser != null)
                {
                    // string.Join over a one-element array returns that element, so this is just
                    // the heading followed by a line break. Sections follow in the order spy, apps
                    // ("Extra:"), update, separated by a blank line. For example, spy entries a
                    // and b give "Spy:", a, b on separate lines, then an empty line before
                    // "Extra:".
                    FinalListToBuffer = string.Join(Environment.NewLine, new string[] { "Spy:" + Environment.NewLine });
                    IEnumerable<XElement> XmlRoot = (XElement.Load(JsonReaderWriterFactory.CreateJsonReader(Encoding.UTF8.GetBytes(MainWindow.json), new XmlDictionaryReaderQuotas()))).XPathSelectElement("//SpyList").Elements();
                    List<string> FinalList = new List<string>();
                    foreach (XElement XmlIPList in XmlRoot)
                    {
                        FinalList.Add(XmlIPList.Value);
                    }
                    FinalListToBuffer += string.Join(Environment.NewLine, FinalList);

                    FinalListToBuffer += Environment.NewLine + Environment.NewLine;
                    FinalListToBuffer += string.Join(Environment.NewLine, new string[] { "Extra:" + Environment.NewLine });

                    IEnumerable<XElement> XmlRoot2 = (XElement.Load(JsonReaderWriterFactory.CreateJsonReader(Encoding.UTF8.GetBytes(MainWindow.json), new XmlDictionaryReaderQuotas()))).XPathSelectElement("//AppsList").Elements();
                    List<string> FinalList2 = new List<string>();
                    foreach (XElement XmlIPList in XmlRoot2)
                    {
                        FinalList2.Add(XmlIPList.Value);
                    }
                    FinalListToBuffer += string.Join(Environment.NewLine, FinalList2);

                    FinalListToBuffer += Environment.NewLine + Environment.NewLine;
                    FinalListToBuffer += string.Join(Environment.NewLine, new string[] { "Update:" + Environment.NewLine });

                    IEnumerable<XElement> XmlRoot3 = (XElement.Load(JsonReaderWriterFactory.CreateJsonReader(Encoding.UTF8.GetBytes(MainWindow.json), new XmlDictionaryReaderQuotas()))).XPathSelectElement("//UpdateList").Elements();
                    List<string> FinalList3 = new List<string>();
                    foreach (XElement XmlIPList in XmlRoot3)
                    {
                        FinalList3.Add(XmlIPList.Value);
                    }
                    FinalListToBuffer += string.Join(Environment.NewLine, FinalList3);
                }

                // Clipboard access can fail while another process holds the clipboard. The copy is
                // therefore tried up to five times, with a 100 ms pause after each of the first
                // four failures. After the fifth failure the handler returns without showing the
                // confirmation.
                int Program_max_retries = 5;
                for (int Program_num_retries = 0; Program_num_retries < Program_max_retries; Program_num_retries++)
                {
                    try
                    {
                        Clipboard.SetDataObject(FinalListToBuffer);

                        // Setting Hidden first means each successful copy changes the label's
                        // visibility to Visible, even when an earlier copy left it visible.
                        CopyFadeInFadeOut.Visibility = Visibility.Hidden;
                        CopyFadeInFadeOut.Visibility = Visibility.Visible;

                        break;
                    }
                    catch
                    {
                        if (Program_num_retries < Program_max_retries - 1) { Thread.Sleep(100); continue; }
                        return;
                    }
                }
            }
            else
            {
                string FinalListToBuffer = "";
                // GetBuiltInRule picks the list for the running Windows version. The three results
                // are laid out with the same "Spy:", "Extra:" and "Update:" headings as in the
                // JSON branch.
                if (ThisIsUser != null) {FinalListToBuffer = GetBuiltInRule(ThisIsUser.Name); }
                else if (ThisIsMainUser != null) 
                {
                    FinalListToBuffer = string.Join(Environment.NewLine, new string[] { "Spy:" + Environment.NewLine });
                    FinalListToBuffer += string.Join(Environment.NewLine, new string[] { GetBuiltInRule("firewall_blockspy_Copy2Buffer_Button") });
                    FinalListToBuffer += Environment.NewLine + Environment.NewLine;
                    FinalListToBuffer += string.Join(Environment.NewLine, new string[] { "Extra:" + Environment.NewLine });
                    FinalListToBuffer += string.Join(Environment.NewLine, new string[] { GetBuiltInRule("firewall_blockapps_Copy2Buffer_Button") });
                    FinalListToBuffer += Environment.NewLine + Environment.NewLine;
                    FinalListToBuffer += string.Join(Environment.NewLine, new string[] { "Update:" + Environment.NewLine });
                    FinalListToBuffer += string.Join(Environment.NewLine, new string[] { GetBuiltInRule("firewall_blockupdate_Copy2Buffer_Button") });
                }
                // Unlike the JSON branch, this copy is attempted once without retries, and the
                // confirmation is shown after it.
                Clipboard.SetText(FinalListToBuffer);

                CopyFadeInFadeOut.Visibility = Visibility.Hidden;
                CopyFadeInFadeOut.Visibility = Visibility.Visible;
            }
        }

        /// <summary>
        /// Returns the built-in list of one category for the running Windows version, one entry per
        /// line; Name takes the copy button names. An unknown name, or a Windows version outside
        /// Vista, 7, 8, 8.1 and 10, returns an empty string.
        /// </summary>
        private string GetBuiltInRule(string Name)
        {
            string Program_Hosts = "";
            if (Name == "firewall_blockspy_Copy2Buffer_Button")
            {
                if (MainWindow.helper.WinVersion == "Windows 7" || MainWindow.helper.WinVersion == "Windows Vista") { Program_Hosts = string.Join(Environment.NewLine, iplists.SpyList_Win7); }
                else if (MainWindow.helper.WinVersion == "Windows 8" || MainWindow.helper.WinVersion == "Windows 8.1") { Program_Hosts = string.Join(Environment.NewLine, iplists.SpyList_Win8); }
                else if (MainWindow.helper.WinVersion == "Windows 10") { Program_Hosts =  string.Join(Environment.NewLine, iplists.SpyList_Win10); }
            }
            else if (Name == "firewall_blockapps_Copy2Buffer_Button")
            {
                if (MainWindow.helper.WinVersion == "Windows 7" || MainWindow.helper.WinVersion == "Windows Vista") {Program_Hosts =  string.Join(Environment.NewLine, iplists.AppsList_Win7); }
                else if (MainWindow.helper.WinVersion == "Windows 8" || MainWindow.helper.WinVersion == "Windows 8.1") { Program_Hosts = string.Join(Environment.NewLine, iplists.AppsList_Win8); }
                else if (MainWindow.helper.WinVersion == "Windows 10") { Program_Hosts = string.Join(Environment.NewLine, iplists.AppsList_Win10); }
            }
            else if (Name == "firewall_blockupdate_Copy2Buffer_Button")
            {
                if (MainWindow.helper.WinVersion == "Windows 7" || MainWindow.helper.WinVersion == "Windows Vista") { Program_Hosts = string.Join(Environment.NewLine, iplists.UpdateList_Win7); }
                else if (MainWindow.helper.WinVersion == "Windows 8" || MainWindow.helper.WinVersion == "Windows 8.1") { Program_Hosts = string.Join(Environment.NewLine, iplists.UpdateList_Win8); }
                else if (MainWindow.helper.WinVersion == "Windows 10") { Program_Hosts = string.Join(Environment.NewLine, iplists.UpdateList_Win10); }
            }
            return Program_Hosts;
        }

        /// <summary>
        /// Process.Start with a web address opens it in the system's default handler for such
        /// links.
        /// </summary>
        private void Fw_IssuesWWW_Label_MouseDown(object sender, MouseButtonEventArgs e)
        {
            Process.Start("https://iplists.example/blocker/issues/13#issuecomment-225113272");
        }

        /// <summary>
        /// Opens a page whose address is built by concatenating MainWindow.Program_WWW with a fixed
        /// string.
        /// </summary>
        private void Belrivik_button_MouseDown(object sender, MouseButtonEventArgs e)
        {
            Process.Start(MainWindow.Program_WWW + "https://iplists.example/blocker");
        }

        /// <summary>
        /// Replaces control texts with entries from the localization map. An empty entry keeps the
        /// text set in the XAML, so a partial translation falls back control by control.
        /// </summary>
        private void Localization()
        {
            // The tab title takes its text from the key named for the notification text block.
            FirewallTabTitle.Content = MainWindow.localization.LocalizationElementsMap["FirewallNotificationTextBlock"] == "" ? FirewallTabTitle.Content : MainWindow.localization.LocalizationElementsMap["FirewallNotificationTextBlock"];
            FwSpyHeader.Text = MainWindow.localization.LocalizationElementsMap["FwSpyHeader"] == "" ? FwSpyHeader.Text : MainWindow.localization.LocalizationElementsMap["FwSpyHeader"];
            FwSpyDescription.Text = MainWindow.localization.LocalizationElementsMap["FwSpyDescription"] == "" ? FwSpyDescription.Text : MainWindow.localization.LocalizationElementsMap["FwSpyDescription"];
            FwExtraHeader.Text = MainWindow.localization.LocalizationElementsMap["FwExtraHeader"] == "" ? FwExtraHeader.Text : MainWindow.localization.LocalizationElementsMap["FwExtraHeader"];
            FwAppsDescription.Text = MainWindow.localization.LocalizationElementsMap["FwAppsDescription"] == "" ? FwAppsDescription.Text : MainWindow.localization.LocalizationElementsMap["FwAppsDescription"];
            FwUpdateHeader.Text = MainWindow.localization.LocalizationElementsMap["FwUpdateHeader"] == "" ? FwUpdateHeader.Text : MainWindow.localization.LocalizationElementsMap["FwUpdateHeader"];
            FwUpdateDescription.Text = MainWindow.localization.LocalizationElementsMap["FwUpdateDescription"] == "" ? FwUpdateDescription.Text : MainWindow.localization.LocalizationElementsMap["FwUpdateDescription"];

            // The three delete tooltips share one key, so they always show the same text.
            WT_DelToolTip.Content = MainWindow.localization.LocalizationElementsMap["fw_delete_tooltip"] == "" ? WT_DelToolTip.Content : MainWindow.localization.LocalizationElementsMap["fw_delete_tooltip"];
            TPA_DelToolTip.Content = MainWindow.localization.LocalizationElementsMap["fw_delete_tooltip"] == "" ? TPA_DelToolTip.Content : MainWindow.localization.LocalizationElementsMap["fw_delete_tooltip"];
            WU_DelToolTip.Content = MainWindow.localization.LocalizationElementsMap["fw_delete_tooltip"] == "" ? WU_DelToolTip.Content : MainWindow.localization.LocalizationElementsMap["fw_delete_tooltip"];

            firewall_enable_button.Header = MainWindow.localization.LocalizationElementsMap["firewall_enable_button"] == "" ? firewall_enable_button.Header : MainWindow.localization.LocalizationElementsMap["firewall_enable_button"];

            Fw_OffNote.Text = MainWindow.localization.LocalizationElementsMap["Fw_OffNote"] == "" ? Fw_OffNote.Text : MainWindow.localization.LocalizationElementsMap["Fw_OffNote"];

            IPListByLabel.Content = MainWindow.localization.LocalizationElementsMap["IPListByLabel"] == "" ? IPListByLabel.Content : MainWindow.localization.LocalizationElementsMap["IPListByLabel"];

            Fw_IssuesHeader.Content = MainWindow.localization.LocalizationElementsMap["Fw_IssuesHeader"] == "" ? Fw_IssuesHeader.Content : MainWindow.localization.LocalizationElementsMap["Fw_IssuesHeader"];
            Fw_IssuesDescription.Text = MainWindow.localization.LocalizationElementsMap["Fw_IssuesDescription"] == "" ? Fw_IssuesDescription.Text : MainWindow.localization.LocalizationElementsMap["Fw_IssuesDescription"];
            Fw_IssuesWWW_Label.Content = MainWindow.localization.LocalizationElementsMap["Fw_IssuesWWW_Label"] == "" ? Fw_IssuesWWW_Label.Content : MainWindow.localization.LocalizationElementsMap["Fw_IssuesWWW_Label"];
            
            Fw_NoteHeader.Content = MainWindow.localization.LocalizationElementsMap["Fw_NoteHeader"] == "" ? Fw_NoteHeader.Content : MainWindow.localization.LocalizationElementsMap["Fw_NoteHeader"];
            Fw_NoteDescription.Text = MainWindow.localization.LocalizationElementsMap["Fw_NoteDescription"] == "" ? Fw_NoteDescription.Text : MainWindow.localization.LocalizationElementsMap["Fw_NoteDescription"];

            Copy2BufferButton.Content = MainWindow.localization.LocalizationElementsMap["Copy2BufferButton"] == "" ? Copy2BufferButton.Content : MainWindow.localization.LocalizationElementsMap["Copy2BufferButton"];
            // Sets the confirmation text that the copy handler makes visible after each successful
            // copy.
            CopyFadeInFadeOut.Content = MainWindow.localization.LocalizationElementsMap["CopyFadeInFadeOut"] == "" ? CopyFadeInFadeOut.Content : MainWindow.localization.LocalizationElementsMap["CopyFadeInFadeOut"];
        }
    }
}
