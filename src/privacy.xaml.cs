using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.ServiceProcess;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Markup;
using System.Windows.Media;
using System.Windows.Shapes;
using TaskScheduler;
using Microsoft.Win32;
using LocalPolicy;
using PELRETEC.Controls;

namespace PELRETEC
{
    /// <summary>
    /// Логика взаимодействия для Privacy.xaml
    /// </summary>
    public partial class Privacy : UserControl
    {
        /// <summary>
        /// Local group policy object. It stays null when MainWindow.helper.reg4gp is set, so
        /// GPcheck, GPcreate and GPdelete may only be reached in policy-object mode.
        /// </summary>
        LocalPolicy.ComputerGroupPolicyObject gpo = null;
        /// <summary>
        /// Task scheduler connection used by SetupSchedulerButton. If creating it fails it stays
        /// null, and each task lookup then throws inside SetupSchedulerButton's try and is handled
        /// as a task that was not found.
        /// </summary>
        TaskScheduler.TaskScheduler objScheduler;

        /// <summary>
        /// When true, the enable-all and disable-all entry points run their batch through a
        /// BackgroundWorker, and when false they loop synchronously. Each of those entry points
        /// sets it back to true at its end, so a false value lasts for one call only.
        /// </summary>
        public bool SwitchAsync = true;

        /// <summary>
        /// Mirrors which GP9 level radio button is selected. GP9_Basic_Click and GP9_Security_Click
        /// compare against these flags so they write AllowTelemetry only when the selection
        /// actually changes.
        /// </summary>
        private bool GP9_Basic_Checked, GP9_Security_Checked;

        /// <summary>
        /// Policy descriptors of eight strings each: [0] the id prefix that names the switch, help
        /// image and panel, [1] a hive code, [2] the key path, [3] the value name, [4] and [5] the
        /// stored value that means on in registry and policy mode, [6] the value written when
        /// switched off in registry mode, and [7] the value written when switched off in policy
        /// mode, parsed as hexadecimal. They must stay public fields, because GP_toggleSwitch_Click
        /// finds them with GetType().GetField(Uid + "_Parameters"), and GetField without binding
        /// flags sees only public members.
        /// </summary>
        public List<string> GP1_Parameters,
                            GP2_Parameters,
                            GP3_Parameters,
                            GP4_Parameters,
                            GP5_Parameters,
                            GP6_Parameters,
                            GP7_Parameters,
                            GP8_Parameters,
                            GP10_Parameters,
                            GP12_Parameters,
                            GP13_Parameters,
                            GP14_Parameters,
                            GP15_Parameters,
                            GP16_Parameters,
                            GP17_Parameters,
                            GP18_Parameters;
        
        /// <summary>
        /// Services behind the Service switches. Each field name equals its switch's Uid, so
        /// Service_toggleSwitch_Click can fetch it by reflection, and a field stays null when
        /// SetupServiceButton did not find its service.
        /// </summary>
        public ServiceController Service1,
                                 Service2,
                                 Service3,
                                 Service4,
                                 Service5;

        /// <summary>
        /// Registered tasks behind the Scheduler switches, fetched by reflection from the switch
        /// Uid in the same way as the services. A field is null when its folder or task could not
        /// be opened.
        /// </summary>
        public IRegisteredTask Scheduler1,
                               Scheduler2,
                               Scheduler3,
                               Scheduler4,
                               Scheduler6,
                               Scheduler7,
                               Scheduler8,
                               Scheduler9,
                               Scheduler11,
                               Scheduler12;
        
        /// <summary>
        /// App-permission descriptors in the same eight-string layout as the GPn lists. In every
        /// one of them, 0 means on and 2 is the value written when the switch is turned off.
        /// </summary>
        public List<string> GPapp1_Parameters,
                            GPapp2_Parameters,
                            GPapp3_Parameters,
                            GPapp4_Parameters,
                            GPapp5_Parameters,
                            GPapp6_Parameters,
                            GPapp7_Parameters,
                            GPapp8_Parameters,
                            GPapp9_Parameters,
                            GPapp10_Parameters,
                            GPapp11_Parameters,
                            GPapp12_Parameters,
                            GPapp13_Parameters,
                            GPapp14_Parameters,
                            GPapp15_Parameters,
                            GPapp16_Parameters,
                            GPapp17_Parameters,
                            GPapp18_Parameters,
                            GPapp19_Parameters;

        /// <summary>
        /// Activity history descriptors in the same layout. For these, 1 means on and 0 is written
        /// when the switch is turned off.
        /// </summary>
        public List<string> GPact1_Parameters,
                            GPact2_Parameters,
                            GPact3_Parameters;

        // RegistryKeys //
        public RegistryKey ShowSyncProviderNotifications, TailoredExperiencesWithDiagnosticDataEnabled;

        /// <summary>
        /// Target direction of the current batch. When true, the progress handlers uncheck each
        /// queued switch, and when false they check it. Every basic and additional enable-all or
        /// disable-all entry point assigns it before building its queue, and Worker_Completed reads
        /// it to pick the direction of the additional pass.
        /// </summary>
        bool DisableAll = false;
        /// <summary>
        /// Lets a caller fill EnableOrDisableAllList_Base or EnableOrDisableAllList_Add itself.
        /// While true, the next enable-all or disable-all call skips rebuilding its queue and
        /// resets the flag, so the prepared list is used exactly once.
        /// </summary>
        public bool NotAll = false;

        /// <summary>
        /// Names of every switch in the basic section. The enable-all and disable-all loops and
        /// Notification_Base walk this list. Each name must resolve through FindName to a
        /// ToggleSwitch, because those loops read IsEnabled on the result without a null check.
        /// </summary>
        public List<string> BasePrivacyButtonCollection = new List<string> { "GP1_toggleSwitch",
                                                                             "GP2_toggleSwitch",
                                                                             "GP3_toggleSwitch",
                                                                             "GP4_toggleSwitch",
                                                                             "GP5_toggleSwitch",
                                                                             "GP6_toggleSwitch",
                                                                             "GP7_toggleSwitch",
                                                                             "GP8_toggleSwitch",
                                                                             "GP9_toggleSwitch",
                                                                             "GP10_toggleSwitch",
                                                                             "GP11_toggleSwitch",
                                                                             "GP12_toggleSwitch",
                                                                             "GP13_toggleSwitch",
                                                                             "GP14_toggleSwitch",
                                                                             "GP15_toggleSwitch",
                                                                             "GP16_toggleSwitch",
                                                                             "GP17_toggleSwitch",
                                                                             "GP18_toggleSwitch",
                                                                             "Service1_toggleSwitch",
                                                                             "Service2_toggleSwitch",
                                                                             "Service3_toggleSwitch",
                                                                             "Service4_toggleSwitch",
                                                                             "Service5_toggleSwitch",
                                                                             "Scheduler1_toggleSwitch",
                                                                             "Scheduler2_toggleSwitch",
                                                                             "Scheduler3_toggleSwitch",
                                                                             "Scheduler4_toggleSwitch",
                                                                             "Scheduler6_toggleSwitch",
                                                                             "Scheduler7_toggleSwitch",
                                                                             "Scheduler8_toggleSwitch",
                                                                             "Scheduler9_toggleSwitch",
                                                                             "Scheduler11_toggleSwitch",
                                                                             "Scheduler12_toggleSwitch" };

        /// <summary>
        /// Names of the switches in the additional section. The additional enable-all and
        /// disable-all loops and Notification_Additional walk this list under the same rule that
        /// each name must resolve to a ToggleSwitch.
        /// </summary>
        public List<string> AdditionalButtonCollection = new List<string> { "ShowSyncProviderNotifications_toggleSwitch",
                                                                             "TailoredExperiencesWithDiagnosticDataEnabled_toggleSwitch",
                                                                             "GPapp1_toggleSwitch",
                                                                             "GPapp2_toggleSwitch",
                                                                             "GPapp3_toggleSwitch",
                                                                             "GPapp4_toggleSwitch",
                                                                             "GPapp5_toggleSwitch",
                                                                             "GPapp6_toggleSwitch",
                                                                             "GPapp7_toggleSwitch",
                                                                             "GPapp8_toggleSwitch",
                                                                             "GPapp9_toggleSwitch",
                                                                             "GPapp10_toggleSwitch",
                                                                             "GPapp11_toggleSwitch",
                                                                             "GPapp12_toggleSwitch",
                                                                             "GPapp13_toggleSwitch",
                                                                             "GPapp14_toggleSwitch",
                                                                             "GPapp15_toggleSwitch",
                                                                             "GPapp16_toggleSwitch",
                                                                             "GPapp17_toggleSwitch",
                                                                             "GPapp18_toggleSwitch",
                                                                             "GPapp19_toggleSwitch",
                                                                             "GPact1_toggleSwitch",
                                                                             "GPact2_toggleSwitch",
                                                                             "GPact3_toggleSwitch" };
        /// <summary>
        /// Queues for the current basic and additional batches. The progress handlers index them
        /// with ProgressPercentage - 1, so a queue must not be replaced while its worker is still
        /// reporting.
        /// </summary>
        public List<ToggleSwitch> EnableOrDisableAllList_Base;
        public List<ToggleSwitch> EnableOrDisableAllList_Add;

        /// <summary>
        /// Results of the last Notification_Base and Notification_Additional: checked switches and
        /// enabled switches per section. Setup_SwitchAll_Buttons compares these four numbers to
        /// decide which of the two buttons is enabled.
        /// </summary>
        int Notification_count_Base = 0;
        int Amount_of_buttons_Base = 0;
        int Notification_count_Additional = 0;
        int Amount_of_buttons_Additional = 0;

        public Privacy()
        {
            InitializeComponent();

            // A WPF element can have only one logical parent, so Grid_buttons_list is removed from
            // Main before it becomes the content of ScrollBar. Its margin is then reset to zero
            // inside the new host.
            Main.Children.Remove(Grid_buttons_list);
            ScrollBar.Content = Grid_buttons_list;
            Grid_buttons_list.Margin = new Thickness(0, 0, 0, 0);

            // The two GP9 level radio buttons and the security option start hidden. The GP9 setup
            // below shows them only for editions that pass its product-name checks.
            GP9_Basic.Visibility = Visibility.Collapsed;
            GP9_Security.Visibility = Visibility.Collapsed;

            DisableAll_SecurityPanel.Visibility = Visibility.Collapsed;

            float PopupColorPercent = 0.8f;
            // The popup background is the main frame colour scaled to 80 percent per channel, and
            // the byte cast drops the fraction. For example, a channel of 200 becomes 160, and 255
            // becomes 204.
            Color PopupBackgroundColor = Color.FromRgb((byte)(MainWindow.FrameColor.R * PopupColorPercent), (byte)(MainWindow.FrameColor.G * PopupColorPercent), (byte)(MainWindow.FrameColor.B * PopupColorPercent));
            this.Resources["PopupBorderBackgroundBrush"] = new SolidColorBrush(PopupBackgroundColor);

            // Setting up > Grid_Privacy Background for High Contrast: Black //
            if (SystemColors.WindowColor == Colors.Black)
            {
                // When the system window colour is black, the page and list backgrounds are
                // painted black and every section label is painted white, so the label text stays
                // readable.
                Grid_Privacy.Background = new SolidColorBrush(Colors.Black);
                Grid_buttons_list.Background = new SolidColorBrush(Colors.Black);

                LocalGroupPolicy_label.Foreground = new SolidColorBrush(Colors.White);
                Services_label.Foreground = new SolidColorBrush(Colors.White);
                Scheduler_label.Foreground = new SolidColorBrush(Colors.White);
                LocalGroupPolicyApp_label.Foreground = new SolidColorBrush(Colors.White);
                LocalGroupPolicyActivity_label.Foreground = new SolidColorBrush(Colors.White);
                Misc_label.Foreground = new SolidColorBrush(Colors.White);
            }

            // Setting up > ToggleSwitches > Service Controller & Task Scheduler //
            try
            {
                // Creates the task scheduler COM object from its class id and connects it with no
                // arguments. On failure only a dialog is shown, and the scheduler rows then hide
                // themselves as their lookups fail.
                objScheduler = (TaskScheduler.TaskScheduler)Activator.CreateInstance(Type.GetTypeFromCLSID(new Guid("0F87369F-A4E5-4CFC-BD3E-73E6154572DD")));
                objScheduler.Connect();
            }
            catch (Exception ex)
            {
                MainWindow.helper.ExceptionDialog(ex, "Failed to create \"objScheduler\".", "Error");
            }

            // Chooses the policy mode once for the whole page. Registry mode is forced when the
            // product name contains "Home", the edition id contains "Core", or reg4gp is already
            // set. Otherwise a policy object is created, and if that constructor throws, the page
            // also falls back to registry mode.
            try
            {
                // Setting up > ToggleSwitches > LocalGroupPolicy //
                if (MainWindow.helper.WindowsVersion("ProductName").Contains("Home") || MainWindow.helper.WinEditionID.Contains("Core") || MainWindow.helper.reg4gp == true)
                {
                    MainWindow.helper.reg4gp = true;
                }
                else { gpo = new ComputerGroupPolicyObject(); }
            }
            catch { MainWindow.helper.reg4gp = true; }

            // MainWindow.helper.includeAdd pre-ticks the additional checker. With it ticked, a
            // basic enable-all or disable-all also runs the matching additional pass from
            // Worker_Completed.
            if (MainWindow.helper.includeAdd)
            {
                Additional_Privacy_Checker.IsChecked = true;
            }

            try
            {
                // Basic GPButtons //
                GP1_Parameters = new List<string> { "GP1", "HLM", @"Software\Policies\Microsoft\Internet Explorer\SQM", "DisableCustomerImprovementProgram", "0", "0", "1", "1" };
                // Exclude lists the WinVersion values for which a setting's panel is collapsed.
                // The same variable is reassigned before each call, and an empty list, as for GP6
                // or GP12, shows the setting on every version.
                List<string> Exclude = new List<string> { "Windows Vista" };
                SetupGPButtons(GP1_Parameters, GroupPolicySection.Machine, Exclude);

                GP2_Parameters = new List<string> { "GP2", "HLM", @"SOFTWARE\Policies\Microsoft\Windows\OneDrive", "DisableFileSyncNGSC", "0", "0", "1", "1" };
                Exclude = new List<string> { "Windows Vista", "Windows 7" };
                SetupGPButtons(GP2_Parameters, GroupPolicySection.Machine, Exclude);

                // This descriptor is inverted compared with GP1. A stored 1 or a missing value
                // means on, and switching off writes 0.
                GP3_Parameters = new List<string> { "GP3", "HLM", @"SOFTWARE\Policies\Microsoft\Windows\Windows Search", "AllowCortana", "1", "1", "0", "0" };
                Exclude = new List<string> { "Windows Vista", "Windows 7", "Windows 8", "Windows 8.1" };
                SetupGPButtons(GP3_Parameters, GroupPolicySection.Machine, Exclude);

                GP4_Parameters = new List<string> { "GP4", "HLM", @"SOFTWARE\Policies\Microsoft\Windows\Windows Search", "AllowSearchToUseLocation", "1", "1", "0", "0" };
                Exclude = new List<string> { "Windows Vista", "Windows 7", "Windows 8", "Windows 8.1" };
                SetupGPButtons(GP4_Parameters, GroupPolicySection.Machine, Exclude);

                GP5_Parameters = new List<string> { "GP5", "HLM", @"SOFTWARE\Policies\Microsoft\Windows\Windows Error Reporting", "BypassDataThrottling", "0", "0", "1", "1" };
                Exclude = new List<string> { "Windows Vista" };
                SetupGPButtons(GP5_Parameters, GroupPolicySection.Machine, Exclude);

                // GP6 has an empty exclusion list, so its row is set up on every version,
                // including those excluded for GP5.
                GP6_Parameters = new List<string> { "GP6", "HLM", @"SOFTWARE\Policies\Microsoft\Windows\Windows Error Reporting", "Disabled", "0", "0", "1", "1" };
                Exclude = new List<string> { };
                SetupGPButtons(GP6_Parameters, GroupPolicySection.Machine, Exclude);

                GP7_Parameters = new List<string> { "GP7", "HLM", @"SOFTWARE\Policies\Microsoft\Windows\AppCompat", "DisableUAR", "0", "0", "1", "1" };
                Exclude = new List<string> { "Windows Vista" };
                SetupGPButtons(GP7_Parameters, GroupPolicySection.Machine, Exclude);

                GP8_Parameters = new List<string> { "GP8", "HLM", @"SOFTWARE\Policies\Microsoft\Windows\AppCompat", "DisableInventory", "0", "0", "1", "1" };
                Exclude = new List<string> { "Windows Vista" };
                SetupGPButtons(GP8_Parameters, GroupPolicySection.Machine, Exclude);

                // Setting up > ToggleSwitch > Basic Privacy Setting //
                if (MainWindow.helper.WinVersion == "Windows 10")
                {
                    try
                    {
                        // GP9 is not passed through SetupGPButtons because it drives a switch plus
                        // two radio buttons. Its labels and Uid are therefore set by hand here.
                        GP9_toggleSwitch.OnLabel = MainWindow.localization.LocalizationElementsMap["ToggleSwitchOn"];
                        GP9_toggleSwitch.OffLabel = MainWindow.localization.LocalizationElementsMap["ToggleSwitchOff"];
                        // The Uid "GP9" makes GP_toggleSwitch_KeyDown and Worker_ProgressChanged
                        // send this switch to GP9_toggleSwitch_Click instead of the
                        // descriptor-driven handler.
                        GP9_toggleSwitch.Uid = "GP9";

                        if (MainWindow.helper.reg4gp)
                        {
                            // In registry mode the level radios and the security option are shown
                            // only when the product name contains neither "Pro" nor "Home". The
                            // policy-object branch below checks only "Pro".
                            if (!MainWindow.helper.WindowsVersion("ProductName").Contains("Pro") && !MainWindow.helper.WindowsVersion("ProductName").Contains("Home"))
                            {
                                DisableAll_SecurityPanel.Visibility = Visibility.Visible;
                                GP9_Basic.Visibility = Visibility.Visible;
                                GP9_Security.Visibility = Visibility.Visible;

                                // MainWindow.helper.security pre-ticks the security checker. With
                                // it ticked, a basic disable-all ends by moving GP9 to the
                                // Security level in Worker_Completed.
                                if (MainWindow.helper.security)
                                {
                                    GP9_Security_Checker.IsChecked = true;
                                }
                            }

                            int value = 0;
                            // Reads AllowTelemetry. A stored 0 selects Security and a stored 1
                            // selects Basic, and both leave the switch off. Any other stored value
                            // turns the switch on with Basic preselected and both radios disabled,
                            // so a stored 3, for example, shows an on switch with unusable radios.
                            if (MainWindow.helper.RegistryCheck("HLM", @"SOFTWARE\Policies\Microsoft\Windows\DataCollection", "AllowTelemetry", ref value))
                            {
                                GP9_toggleSwitch.IsEnabled = true;
                                if (value == 0 || value == 1)
                                {
                                    if (value == 0)
                                    {
                                        GP9_Security.IsChecked = true;
                                        GP9_Security_Checked = true;
                                    }
                                    else if (value == 1)
                                    {
                                        GP9_Basic.IsChecked = true;
                                        GP9_Basic_Checked = true;
                                    }
                                }
                                else
                                {
                                    // Values other than 0 and 1 are treated like the default
                                    // state, so the radios are locked until the switch is turned
                                    // off.
                                    GP9_toggleSwitch.IsChecked = true;

                                    GP9_Basic.IsChecked = true;
                                    GP9_Basic_Checked = true;

                                    GP9_Basic.IsEnabled = false;
                                    GP9_Security.IsEnabled = false;
                                }
                            }
                            else
                            {
                                // A missing AllowTelemetry value starts the switch on with Basic
                                // preselected. This is the same state GP9_toggleSwitch_Click
                                // leaves after deleting the value.
                                GP9_toggleSwitch.IsEnabled = true;
                                GP9_toggleSwitch.IsChecked = true;

                                GP9_Basic.IsChecked = true;
                                GP9_Basic_Checked = true;

                                GP9_Basic.IsEnabled = false;
                                GP9_Security.IsEnabled = false;
                            }
                        }
                        else
                        {
                            // Policy-object branch. The radios are shown whenever the product name
                            // lacks "Pro", and the value is read from the local policy through
                            // GPcheck with the same 0, 1 and other mapping as above.
                            if (!MainWindow.helper.WindowsVersion("ProductName").Contains("Pro"))
                            {
                                DisableAll_SecurityPanel.Visibility = Visibility.Visible;
                                GP9_Basic.Visibility = Visibility.Visible;
                                GP9_Security.Visibility = Visibility.Visible;

                                if (MainWindow.helper.security)
                                {
                                    GP9_Security_Checker.IsChecked = true;
                                }
                            }

                            int value = 0;
                            if (GPcheck(@"SOFTWARE\Policies\Microsoft\Windows\DataCollection", "AllowTelemetry", GroupPolicySection.Machine, ref value))
                            {
                                GP9_toggleSwitch.IsEnabled = true;
                                if (value == 0 || value == 1)
                                {
                                    if (value == 0)
                                    {
                                        GP9_Security.IsChecked = true;
                                        GP9_Security_Checked = true;
                                    }
                                    else if (value == 1)
                                    {
                                        GP9_Basic.IsChecked = true;
                                        GP9_Basic_Checked = true;
                                    }
                                }
                                else
                                {
                                    // As in registry mode, any stored level other than 0 or 1
                                    // counts as on and locks the radios.
                                    GP9_toggleSwitch.IsChecked = true;

                                    GP9_Basic.IsChecked = true;
                                    GP9_Basic_Checked = true;

                                    GP9_Basic.IsEnabled = false;
                                    GP9_Security.IsEnabled = false;
                                }
                            }
                            else
                            {
                                GP9_toggleSwitch.IsEnabled = true;
                                GP9_toggleSwitch.IsChecked = true;

                                GP9_Basic.IsChecked = true;
                                GP9_Basic_Checked = true;

                                GP9_Basic.IsEnabled = false;
                                GP9_Security.IsEnabled = false;
                            }
                        }
                    }
                    catch (Exception GP9_Exception)
                    {
                        (FindName("GP9_panel") as WrapPanel).Visibility = Visibility.Collapsed;
                        // On failure the GP9 panel is collapsed and a warning is shown. The
                        // remaining policy setup in this try block continues normally.
                        MainWindow.helper.ExceptionDialog(GP9_Exception, "SetupGP GP9 failed.", "Warning");
                    }
                }
                else
                {
                    (FindName("GP9_panel") as WrapPanel).Visibility = Visibility.Collapsed;
                }

                // Back to GPButtons 10 //
                GP10_Parameters = new List<string> { "GP10", "HLM", @"SOFTWARE\Policies\Microsoft\InputPersonalization", "AllowInputPersonalization", "1", "1", "0", "0" };
                Exclude = new List<string> { "Windows Vista", "Windows 7", "Windows 8", "Windows 8.1" };
                SetupGPButtons(GP10_Parameters, GroupPolicySection.Machine, Exclude);

                // Setting up > ToggleSwitch > Basic Privacy Setting 2 //
                if (MainWindow.helper.WinVersion != "Windows XP")
                {
                    try
                    {
                        // GP11 combines two registry values in one switch, so it is set up by hand
                        // rather than through a descriptor. Its Uid "GP11" routes clicks to
                        // GP11_toggleSwitch_Click.
                        GP11_toggleSwitch.OnLabel = MainWindow.localization.LocalizationElementsMap["ToggleSwitchOn"];
                        GP11_toggleSwitch.OffLabel = MainWindow.localization.LocalizationElementsMap["ToggleSwitchOff"];
                        GP11_toggleSwitch.Uid = "GP11";

                        if (MainWindow.helper.reg4gp)
                        {
                            // Registry mode needs both values present before it reads them. The
                            // switch is on only when both are 0 and off when both exist but either
                            // is nonzero. When either value is missing, the switch starts on. For
                            // example, text 0 and ink 1 gives off.
                            int textValue = 0;
                            int inkValue = 0;
                            if (MainWindow.helper.RegistryCheck("HLM", @"SOFTWARE\Policies\Microsoft\InputPersonalization", "RestrictImplicitTextCollection", ref textValue) &&
                                MainWindow.helper.RegistryCheck("HLM", @"SOFTWARE\Policies\Microsoft\InputPersonalization", "RestrictImplicitInkCollection", ref inkValue))
                            {
                                GP11_toggleSwitch.IsEnabled = true;
                                if (textValue.Equals(0) && inkValue.Equals(0))
                                {
                                    GP11_toggleSwitch.IsChecked = true;
                                }
                            }
                            else
                            {
                                GP11_toggleSwitch.IsEnabled = true;
                                GP11_toggleSwitch.IsChecked = true;
                            }
                        }
                        else
                        {
                            int value = 0;
                            // Policy mode joins the two checks with a short-circuit OR into one
                            // shared variable. When the text value exists, it alone decides and
                            // the ink value is not read, and the ink value counts only when the
                            // text value is missing.
                            if (GPcheck(@"SOFTWARE\Policies\Microsoft\InputPersonalization", "RestrictImplicitTextCollection", GroupPolicySection.Machine, ref value) ||
                                GPcheck(@"SOFTWARE\Policies\Microsoft\InputPersonalization", "RestrictImplicitInkCollection", GroupPolicySection.Machine, ref value))
                            {
                                GP11_toggleSwitch.IsEnabled = true;
                                // A shared value of 0 means on. When neither value exists in the
                                // policy, the switch also starts on.
                                if (value.Equals(0))
                                {
                                    GP11_toggleSwitch.IsChecked = true;
                                }
                            }
                            else
                            {
                                GP11_toggleSwitch.IsEnabled = true;
                                GP11_toggleSwitch.IsChecked = true;
                            }
                        }

                    }
                    catch (Exception GP11_Exception)
                    {
                        (FindName("GP11_panel") as WrapPanel).Visibility = Visibility.Collapsed;
                        MainWindow.helper.ExceptionDialog(GP11_Exception, "SetupGP GP11 failed.", "Warning");
                    }
                }
                else
                {
                    (FindName("GP11_panel") as WrapPanel).Visibility = Visibility.Collapsed;
                }

                // Back to GPButtons 12 //
                GP12_Parameters = new List<string> { "GP12", "HLM", @"SOFTWARE\Policies\Microsoft\Windows\WDI\{9c5a40da-b965-4fc3-8781-88dd50a6299d}", "ScenarioExecutionEnabled", "1", "1", "0", "0" };
                Exclude = new List<string> { };
                SetupGPButtons(GP12_Parameters, GroupPolicySection.Machine, Exclude);

                GP13_Parameters = new List<string> { "GP13", "HLM", @"SOFTWARE\Policies\Microsoft\Windows\ScriptedDiagnosticsProvider\Policy", "DisableQueryRemoteServer", "1", "1", "0", "0" };
                Exclude = new List<string> { "Windows Vista" };
                SetupGPButtons(GP13_Parameters, GroupPolicySection.Machine, Exclude);

                GP14_Parameters = new List<string> { "GP14", "HLM", @"SOFTWARE\Policies\Microsoft\Windows\AdvertisingInfo", "DisabledByGroupPolicy", "0", "0", "1", "1" };
                Exclude = new List<string> { "Windows Vista", "Windows 7", "Windows 8" };
                SetupGPButtons(GP14_Parameters, GroupPolicySection.Machine, Exclude);

                GP15_Parameters = new List<string> { "GP15", "HLM", @"SOFTWARE\Policies\Microsoft\SQMClient\Windows", "CEIPEnable", "1", "1", "0", "0" };
                Exclude = new List<string> { "Windows Vista" };
                SetupGPButtons(GP15_Parameters, GroupPolicySection.Machine, Exclude);

                // GP16 uses 1 for on and writes 2 when switched off, so the value written on off
                // does not have to be 0 or 1.
                GP16_Parameters = new List<string> { "GP16", "HLM", @"SOFTWARE\Policies\Microsoft\Messenger\Client", "CEIP", "1", "1", "2", "2" };
                Exclude = new List<string> { };
                SetupGPButtons(GP16_Parameters, GroupPolicySection.Machine, Exclude);

                GP17_Parameters = new List<string> { "GP17", "HLM", @"SOFTWARE\Policies\Microsoft\SearchCompanion", "DisableContentFileUpdates", "0", "0", "1", "1" };
                Exclude = new List<string> { };
                SetupGPButtons(GP17_Parameters, GroupPolicySection.Machine, Exclude);

                GP18_Parameters = new List<string> { "GP18", "HLM", @"SOFTWARE\Policies\Microsoft\Windows\CloudContent", "DisableWindowsConsumerFeatures", "0", "0", "1", "1" };
                Exclude = new List<string> { "Windows Vista", "Windows 7", "Windows 8", "Windows 8.1" };
                SetupGPButtons(GP18_Parameters, GroupPolicySection.Machine, Exclude);
            }
            catch (Exception DataException)
            {
                MainWindow.helper.ExceptionDialog(DataException, "\"SetupGP\" fail catched.", "Warning");
            }

            // Setting up > ToggleSwitches > Service Controller //
            try
            {
                // Each call stores a ServiceController into the field passed by reference. The
                // second argument names the switch, help image and panel, and it must equal the
                // field name for Service_toggleSwitch_Click's reflection lookup.
                SetupServiceButton(ref Service1, "Service1", "DiagTrack");
                SetupServiceButton(ref Service2, "Service2", "diagnosticshub.standardcollector.service");
                SetupServiceButton(ref Service3, "Service3", "dmwappushservice");
                SetupServiceButton(ref Service4, "Service4", "DcpSvc");
                SetupServiceButton(ref Service5, "Service5", "WMPNetworkSvc");
            }
            catch (Exception ServiceException)
            {
                MainWindow.helper.ExceptionDialog(ServiceException, "\"SetupService\" fail catched.", "Warning");
            }

            // Setting up > ToggleSwitches > Scheduler //
            try
            {
                // Each call stores the found task into the field passed by reference. The folder
                // path and task name are used verbatim against the scheduler's folder tree, and
                // the second argument must equal the field name.
                SetupSchedulerButton(ref Scheduler1, "Scheduler1", @"Microsoft\Windows\Customer Experience Improvement Program", "Consolidator");
                SetupSchedulerButton(ref Scheduler2, "Scheduler2", @"Microsoft\Windows\Customer Experience Improvement Program", "KernelCeipTask");
                SetupSchedulerButton(ref Scheduler3, "Scheduler3", @"Microsoft\Windows\Customer Experience Improvement Program", "UsbCeip");
                SetupSchedulerButton(ref Scheduler4, "Scheduler4", @"Microsoft\Windows\Customer Experience Improvement Program", "BthSQM");
                SetupSchedulerButton(ref Scheduler6, "Scheduler6", @"Microsoft\Windows\PI", "Sqm-Tasks");
                SetupSchedulerButton(ref Scheduler7, "Scheduler7", @"Microsoft\Windows\Autochk", "Proxy");
                SetupSchedulerButton(ref Scheduler8, "Scheduler8", @"Microsoft\Windows\Application Experience", "Microsoft Compatibility Appraiser");
                SetupSchedulerButton(ref Scheduler9, "Scheduler9", @"Microsoft\Windows\Application Experience", "ProgramDataUpdater");
                SetupSchedulerButton(ref Scheduler11, "Scheduler11", @"Microsoft\Windows\DiskDiagnostic", "Microsoft-Windows-DiskDiagnosticDataCollector");
                SetupSchedulerButton(ref Scheduler12, "Scheduler12", @"Microsoft\Windows\NetTrace", "GatherNetworkInfo");
            }
            catch (Exception SchedulerException)
            {
                MainWindow.helper.ExceptionDialog(SchedulerException, "\"SetupScheduler\" fail catched.", "Warning");
            }

            // Setting up > ToggleSwitches > Additional Setting > App Privacy //
            try
            {
                // All app-permission settings share this one Exclude list. Any "Windows 10" entry
                // added for a build check must be removed again before the next setting, or that
                // setting would be hidden as well.
                List<string> Exclude = new List<string> { "Windows Vista", "Windows 7", "Windows 8", "Windows 8.1" };
                // Additional GPButtons //
                GPapp1_Parameters = new List<string> { "GPapp1", "HLM", @"Software\Policies\Microsoft\Windows\AppPrivacy", "LetAppsAccessAccountInfo", "0", "0", "2", "2" };
                SetupGPButtons(GPapp1_Parameters, GroupPolicySection.Machine, Exclude);

                GPapp2_Parameters = new List<string> { "GPapp2", "HLM", @"Software\Policies\Microsoft\Windows\AppPrivacy", "LetAppsAccessCalendar", "0", "0", "2", "2" };
                SetupGPButtons(GPapp2_Parameters, GroupPolicySection.Machine, Exclude);

                GPapp3_Parameters = new List<string> { "GPapp3", "HLM", @"Software\Policies\Microsoft\Windows\AppPrivacy", "LetAppsAccessCallHistory", "0", "0", "2", "2" };
                SetupGPButtons(GPapp3_Parameters, GroupPolicySection.Machine, Exclude);

                GPapp4_Parameters = new List<string> { "GPapp4", "HLM", @"Software\Policies\Microsoft\Windows\AppPrivacy", "LetAppsAccessCamera", "0", "0", "2", "2" };
                SetupGPButtons(GPapp4_Parameters, GroupPolicySection.Machine, Exclude);

                GPapp5_Parameters = new List<string> { "GPapp5", "HLM", @"Software\Policies\Microsoft\Windows\AppPrivacy", "LetAppsAccessContacts", "0", "0", "2", "2" };
                SetupGPButtons(GPapp5_Parameters, GroupPolicySection.Machine, Exclude);

                GPapp6_Parameters = new List<string> { "GPapp6", "HLM", @"Software\Policies\Microsoft\Windows\AppPrivacy", "LetAppsAccessEmail", "0", "0", "2", "2" };
                SetupGPButtons(GPapp6_Parameters, GroupPolicySection.Machine, Exclude);

                // Build gating: "Windows 10" is added for builds below the threshold, the setting
                // is set up, and the entry is removed. For example, build 1709 hides GPapp7, which
                // needs 1803, but keeps GPapp15, GPapp17 and GPapp18, which need 1703.
                if (MainWindow.helper.W10Build < 1803)
                {
                    Exclude.Add("Windows 10");
                }
                GPapp7_Parameters = new List<string> { "GPapp7", "HLM", @"Software\Policies\Microsoft\Windows\AppPrivacy", "LetAppsAccessGazeInput", "0", "0", "2", "2" };
                SetupGPButtons(GPapp7_Parameters, GroupPolicySection.Machine, Exclude);
                // Remove returns false and changes nothing when the entry was never added, as
                // happens on builds at or above the threshold.
                Exclude.Remove("Windows 10");

                GPapp8_Parameters = new List<string> { "GPapp8", "HLM", @"Software\Policies\Microsoft\Windows\AppPrivacy", "LetAppsAccessLocation", "0", "0", "2", "2" };
                SetupGPButtons(GPapp8_Parameters, GroupPolicySection.Machine, Exclude);

                GPapp9_Parameters = new List<string> { "GPapp9", "HLM", @"Software\Policies\Microsoft\Windows\AppPrivacy", "LetAppsAccessMessaging", "0", "0", "2", "2" };
                SetupGPButtons(GPapp9_Parameters, GroupPolicySection.Machine, Exclude);

                GPapp10_Parameters = new List<string> { "GPapp10", "HLM", @"Software\Policies\Microsoft\Windows\AppPrivacy", "LetAppsAccessMicrophone", "0", "0", "2", "2" };
                SetupGPButtons(GPapp10_Parameters, GroupPolicySection.Machine, Exclude);

                GPapp11_Parameters = new List<string> { "GPapp11", "HLM", @"Software\Policies\Microsoft\Windows\AppPrivacy", "LetAppsAccessMotion", "0", "0", "2", "2" };
                SetupGPButtons(GPapp11_Parameters, GroupPolicySection.Machine, Exclude);

                GPapp12_Parameters = new List<string> { "GPapp12", "HLM", @"Software\Policies\Microsoft\Windows\AppPrivacy", "LetAppsAccessNotifications", "0", "0", "2", "2" };
                SetupGPButtons(GPapp12_Parameters, GroupPolicySection.Machine, Exclude);

                GPapp13_Parameters = new List<string> { "GPapp13", "HLM", @"Software\Policies\Microsoft\Windows\AppPrivacy", "LetAppsAccessPhone", "0", "0", "2", "2" };
                SetupGPButtons(GPapp13_Parameters, GroupPolicySection.Machine, Exclude);

                GPapp14_Parameters = new List<string> { "GPapp14", "HLM", @"Software\Policies\Microsoft\Windows\AppPrivacy", "LetAppsAccessRadios", "0", "0", "2", "2" };
                SetupGPButtons(GPapp14_Parameters, GroupPolicySection.Machine, Exclude);

                // The same add, set up and remove pattern with a 1703 threshold. GPapp16 in
                // between is set up with the plain list.
                if (MainWindow.helper.W10Build < 1703)
                {
                    Exclude.Add("Windows 10");
                }
                GPapp15_Parameters = new List<string> { "GPapp15", "HLM", @"Software\Policies\Microsoft\Windows\AppPrivacy", "LetAppsAccessTasks", "0", "0", "2", "2" };
                SetupGPButtons(GPapp15_Parameters, GroupPolicySection.Machine, Exclude);
                Exclude.Remove("Windows 10");

                GPapp16_Parameters = new List<string> { "GPapp16", "HLM", @"Software\Policies\Microsoft\Windows\AppPrivacy", "LetAppsAccessTrustedDevices", "0", "0", "2", "2" };
                SetupGPButtons(GPapp16_Parameters, GroupPolicySection.Machine, Exclude);

                if (MainWindow.helper.W10Build < 1703)
                {
                    Exclude.Add("Windows 10");
                }
                GPapp17_Parameters = new List<string> { "GPapp17", "HLM", @"Software\Policies\Microsoft\Windows\AppPrivacy", "LetAppsGetDiagnosticInfo", "0", "0", "2", "2" };
                SetupGPButtons(GPapp17_Parameters, GroupPolicySection.Machine, Exclude);
                Exclude.Remove("Windows 10");

                if (MainWindow.helper.W10Build < 1703)
                {
                    Exclude.Add("Windows 10");
                }
                GPapp18_Parameters = new List<string> { "GPapp18", "HLM", @"Software\Policies\Microsoft\Windows\AppPrivacy", "LetAppsRunInBackground", "0", "0", "2", "2" };
                SetupGPButtons(GPapp18_Parameters, GroupPolicySection.Machine, Exclude);
                Exclude.Remove("Windows 10");

                GPapp19_Parameters = new List<string> { "GPapp19", "HLM", @"Software\Policies\Microsoft\Windows\AppPrivacy", "LetAppsSyncWithDevices", "0", "0", "2", "2" };
                SetupGPButtons(GPapp19_Parameters, GroupPolicySection.Machine, Exclude);
            }
            catch(Exception error)
            {
                MainWindow.helper.ExceptionDialog(error, "\"SetupGPApp\" fail catched.", "Warning");
            }

            // Setting up > ToggleSwitches > Additional Setting > Activity History //
            try
            {
                // Below build 1803 the activity section title is collapsed and all three activity
                // settings are excluded. The section therefore disappears as a whole.
                List<string> Exclude = new List<string> { "Windows Vista", "Windows 7", "Windows 8", "Windows 8.1" };
                if (MainWindow.helper.W10Build < 1803)
                {
                    Exclude.Add("Windows 10");
                    TitleActivityWrap.Visibility = Visibility.Collapsed;
                }

                // Activity descriptors read a stored 1 or a missing value as on, and switching off
                // writes 0.
                GPact1_Parameters = new List<string> { "GPact1", "HLM", @"Software\Policies\Microsoft\Windows\System", "PublishUserActivities", "1", "1", "0", "0" };
                SetupGPButtons(GPact1_Parameters, GroupPolicySection.Machine, Exclude);

                GPact2_Parameters = new List<string> { "GPact2", "HLM", @"Software\Policies\Microsoft\Windows\System", "UploadUserActivities", "1", "1", "0", "0" };
                SetupGPButtons(GPact2_Parameters, GroupPolicySection.Machine, Exclude);

                GPact3_Parameters = new List<string> { "GPact3", "HLM", @"Software\Policies\Microsoft\Windows\System", "EnableActivityFeed", "1", "1", "0", "0" };
                SetupGPButtons(GPact3_Parameters, GroupPolicySection.Machine, Exclude);
            }
            catch (Exception error)
            {
                MainWindow.helper.ExceptionDialog(error, "\"SetupGPact\" fail catched.", "Warning");
            }

            // Setting up > ToggleSwitches > Additional Setting > Miscellaneous > HKCU //
            try
            {
                // The two per-user settings exist only on Windows 10. The RegistryKey fields stay
                // null on other versions, where the whole additional section is collapsed below.
                if (MainWindow.helper.WinVersion == "Windows 10")
                {
                    // ShowSyncProviderNotifications is created with 1 when it is missing and is
                    // then shown as on. TailoredExperiencesWithDiagnosticDataEnabled is not
                    // created, so its row is hidden when the value is absent.
                    SetupRegistryButton("HCU", @"SOFTWARE\Microsoft\Windows\CurrentVersion\Explorer\Advanced", "ShowSyncProviderNotifications", ref ShowSyncProviderNotifications, 1, true);
                    SetupRegistryButton("HCU", @"Software\Microsoft\Windows\CurrentVersion\Privacy", "TailoredExperiencesWithDiagnosticDataEnabled", ref TailoredExperiencesWithDiagnosticDataEnabled, 1, false);
                }
            }
            catch (Exception error)
            {
                MainWindow.helper.ExceptionDialog(error, "\"SetupMisc\" fail catched.", "Warning");
            }

            // Outside Windows 10 the additional section, its checker grid and its entry in the
            // main window are collapsed. Notification_Additional is skipped below on those
            // versions.
            if (MainWindow.helper.WinVersion != "Windows 10")
            {
                StackPanel_Add.Visibility = Visibility.Collapsed;
                Additional_Privacy_Grid.Visibility = Visibility.Collapsed;
                MainWindow.MainGrid.AdditionalPrivacy_Wrap.Visibility = Visibility.Collapsed;
            }

            try
            {
                // Resize Grid_buttons_list to Visible GP or Service Button //
                double buttonsHeight = 0;
                // Sums the Height of each visible WrapPanel in StackPanel1 to size the scrolled
                // list. The ToString test works because WrapPanel does not override ToString and
                // so returns its type name. Each counted panel needs an explicit Height, because
                // an unset Height is NaN and would make the total NaN.
                foreach (var element in StackPanel1.Children)
                {
                    if (element.ToString().Contains("System.Windows.Controls.WrapPanel"))
                    {
                        WrapPanel panel = element as WrapPanel;
                        if (panel.Visibility != Visibility.Collapsed)
                        {
                            buttonsHeight += panel.Height;
                        }
                    }
                }
                Grid_buttons_list.Height = buttonsHeight;
            }
            catch (Exception error)
            {
                MainWindow.helper.ExceptionDialog(error, "Post setup failed.", "Warning");
            }

            // Setting up > Notification_label & SwitchAll Buttons & placement //
            try
            {
                // The badges are counted only after all setup is done, so the counts and button
                // states reflect each switch's final enabled and checked state.
                Notification_Base();
                if (MainWindow.helper.WinVersion == "Windows 10")
                {
                    Notification_Additional();
                }
            }
            catch (Exception error)
            {
                MainWindow.helper.ExceptionDialog(error, "Notification failed.", "Warning");
            }

            // Setting up Localization //
            Localization();
        }

        // Create & access & delete LGPO key using Computer Policy respectively //
        private bool GPcheck(string path, string name, GroupPolicySection section, ref int value)
        {
            // Opens the path read-only under the policy root for the section, so the gpo field
            // must be non-null here. When the key or value is missing, value is left untouched and
            // false is returned.
            RegistryKey key = gpo.GetRootRegistryKey(section).OpenSubKey(path);

            if (key != null && key.GetValue(name) != null)
            {
                try
                {
                    // A DWORD unboxes straight to int. Any other value type makes the cast throw,
                    // and the value is then read as a string and parsed as hexadecimal, so "10"
                    // becomes 16.
                    value = (int)key.GetValue(name);
                }
                catch
                {
                    string val = key.GetValue(name) as string;
                    value = Convert.ToInt32(val, 16);
                }

                return true;
            }

            return false;
        }
        private void GPcreate(string keyPath, string name, int value, GroupPolicySection section)
        {
            // Creates the key path under the policy root if needed and writes the value as a
            // DWORD. Both keys are closed by their using blocks before gpo.Save stores the change
            // in the policy.
            using (RegistryKey gp_key = gpo.GetRootRegistryKey(section))
            using (RegistryKey val_key = gp_key.CreateSubKey(keyPath))
            {
                val_key.SetValue(name, value, RegistryValueKind.DWord);
            }
            gpo.Save();
        }
        private void GPdelete(string keyPath, string name, GroupPolicySection section)
        {
            int value = 0;
            string hkey = "";

            // Maps the policy section to the hive code that MainWindow.helper.RegistryCheck
            // expects. The value is removed from the policy, and Save is called, only when that
            // check finds the value in the live registry.
            if (section == GroupPolicySection.Machine)
                hkey = "HLM";
            else if (section == GroupPolicySection.Root)
                hkey = "HCR";
            else if (section == GroupPolicySection.User)
                hkey = "HCU";

            if (MainWindow.helper.RegistryCheck(hkey, keyPath, name, ref value))
            {
                using (RegistryKey gp_key = gpo.GetRootRegistryKey(section))
                using (RegistryKey val_key = gp_key.OpenSubKey(keyPath, true))
                {
                    try
                    {
                        // DeleteValue throws when the value is already absent from the policy, and
                        // OpenSubKey returns null when the path is missing. Either error is
                        // ignored, so Save still runs afterwards.
                        val_key.DeleteValue(name);
                    }
                    catch { }
                }
                gpo.Save();
            }
        }

        // Create Local Group Policy // Create and Access Registry //
        private void SetupGPButtons(List<string> Parameters, GroupPolicySection GPSection, List<string> Exclude)
        {
            // The switch, help image and panel are all found by naming convention from
            // Parameters[0]. The switch and the panel must exist, because both are used without
            // null checks, also inside the catch block.
            ToggleSwitch toggleSwitch_name = FindName(Convert.ToString(Parameters[0] + "_toggleSwitch")) as ToggleSwitch;
            var GP_Button_help = FindName(Convert.ToString(Parameters[0] + "_Help"));
            WrapPanel GP_Button_panel = FindName(Convert.ToString(Parameters[0] + "_panel")) as WrapPanel;

            try
            {
                // The on and off captions come from the localization map before any version check,
                // so they are set even for rows that end up collapsed.
                toggleSwitch_name.OnLabel = MainWindow.localization.LocalizationElementsMap["ToggleSwitchOn"];
                toggleSwitch_name.OffLabel = MainWindow.localization.LocalizationElementsMap["ToggleSwitchOff"];

                // An excluded version only collapses the panel. In that case the Uid is never
                // assigned and no registry or policy value is read.
                if (!Exclude.Contains(MainWindow.helper.WinVersion))
                {
                    toggleSwitch_name.Uid = Parameters[0];

                    if (MainWindow.helper.reg4gp)
                    {
                        int value = 0;
                        // Registry mode reads through MainWindow.helper.RegistryCheck using the
                        // hive code in Parameters[1] and compares the stored value against
                        // Parameters[4] as text.
                        if (MainWindow.helper.RegistryCheck(Parameters[1], Parameters[2], Parameters[3], ref value))
                        {
                            toggleSwitch_name.IsEnabled = true;
                            if (value.ToString() == Parameters[4])
                            {
                                toggleSwitch_name.IsChecked = true;
                            }
                        }
                        else
                        {
                            // A missing value starts the switch on in both modes, because on means
                            // the policy value is absent.
                            toggleSwitch_name.IsEnabled = true;
                            toggleSwitch_name.IsChecked = true;
                        }
                    }
                    else
                    {
                        int value = 0;
                        // Policy mode reads from the local policy object and compares against
                        // Parameters[5].
                        if (GPcheck(Parameters[2], Parameters[3], GPSection, ref value))
                        {
                            toggleSwitch_name.IsEnabled = true;
                            if (value.ToString() == Parameters[5])
                            {
                                toggleSwitch_name.IsChecked = true;
                            }
                        }
                        else
                        {
                            toggleSwitch_name.IsEnabled = true;
                            toggleSwitch_name.IsChecked = true;
                        }
                    }
                }
                else
                {
                    GP_Button_panel.Visibility = Visibility.Collapsed;
                }
            }
            catch (Exception SetupGPexceprion)
            {
                // Any error leaves the switch unchecked and disabled and collapses its panel.
                // Notification_Base and the enable-all and disable-all loops only count enabled
                // switches, so this row is left out of them.
                toggleSwitch_name.IsChecked = false;
                toggleSwitch_name.IsEnabled = false;

                GP_Button_panel.Visibility = Visibility.Collapsed;
                MainWindow.helper.ExceptionDialog(SetupGPexceprion, "SetupGP " + Parameters[0] + " failed.", "Warning");
            }
        }

        // Setup Services Controller ToggleSwitch //
        private void SetupServiceButton(ref ServiceController ServiceController, string ServiceControllerName, string ServiceName)
        {
            var Tip = FindName(ServiceControllerName + "_Help") as Image;
            ToggleSwitch toggleSwitch_name = FindName(ServiceControllerName + "_toggleSwitch") as ToggleSwitch;

            bool service = false;
            WrapPanel Service_Button_panel = FindName(ServiceControllerName + "_panel") as WrapPanel;

            try
            {
                // Checks installation by an exact, case-sensitive name match over all services. An
                // error shows a warning and leaves the service treated as not installed.
                service = ServiceController.GetServices().Any(serviceController => serviceController.ServiceName.Equals(ServiceName));
            }
            catch(Exception serviceException) { MainWindow.helper.ExceptionDialog(serviceException, "getService " + ServiceName + " failed.", "Warning"); }

            if (service)
            {
                toggleSwitch_name.OnLabel = MainWindow.localization.LocalizationElementsMap["ToggleSwitchOn"];
                toggleSwitch_name.OffLabel = MainWindow.localization.LocalizationElementsMap["ToggleSwitchOff"];

                try
                {
                    toggleSwitch_name.Uid = ServiceControllerName;
                    // The header shows the service's display name. Its description is stored in
                    // the help image's Uid, where HelpImage_MouseDown reads it for the popup.
                    toggleSwitch_name.Header = MainWindow.helper.GetServiceDisplayName(ServiceName);

                    Tip.Uid = MainWindow.helper.GetServiceDescription(ServiceName);

                    toggleSwitch_name.IsEnabled = true;

                    // The new controller is written back through the ref parameter into the
                    // ServiceN field. The switch starts on when the service is running or its
                    // startup type is anything other than "Disabled", so a stopped service set to
                    // manual start also shows on.
                    ServiceController = new ServiceController(ServiceName);
                    if (ServiceController.Status.Equals(ServiceControllerStatus.Running) || MainWindow.helper.GetServiceStartupType(ServiceName) != "Disabled")
                    {
                        toggleSwitch_name.IsChecked = true;
                    }
                }
                catch (Exception controllerException) 
                {
                    // If anything after the installation check fails, the switch is cleared and
                    // disabled and both the help image and the row are hidden before the warning.
                    toggleSwitch_name.IsChecked = false;
                    toggleSwitch_name.IsEnabled = false;

                    Tip.Visibility = Visibility.Collapsed;

                    Service_Button_panel.Visibility = Visibility.Collapsed;
                    MainWindow.helper.ExceptionDialog(controllerException, "getService " + ServiceName + " failed.", "Warning");
                }
            }
            else
            {
                // When the service is not installed, its help image and row are hidden. The switch
                // gets neither captions nor a Uid.
                Tip.Visibility = Visibility.Collapsed;

                Service_Button_panel.Visibility = Visibility.Collapsed;
            }
        }

        // Setup Task Scheduler ToggleSwitch //
        private void SetupSchedulerButton(ref IRegisteredTask Task, string TaskHandleName, string Path, string Name)
        {
            var Tip = FindName(TaskHandleName + "_Help") as Image;

            WrapPanel Task_Button_panel = FindName(TaskHandleName + "_panel") as WrapPanel;

            try
            {
                // Any failure to reach the folder or the task is swallowed and treated as a task
                // that was not found. This includes a null objScheduler.
                ITaskFolder folder = objScheduler.GetFolder(Path);
                Task = folder.GetTask(Name);
            }
            catch { Task = null; }

            if (Task != null)
            {
                // The switch is only looked up once the task exists, so rows for missing tasks
                // never touch their switch.
                ToggleSwitch toggleSwitch_name = FindName(TaskHandleName + "_toggleSwitch") as ToggleSwitch;
                toggleSwitch_name.OnLabel = MainWindow.localization.LocalizationElementsMap["ToggleSwitchOn"];
                toggleSwitch_name.OffLabel = MainWindow.localization.LocalizationElementsMap["ToggleSwitchOff"];

                try
                {
                    // The task's registration description is stored in the help image's Uid for
                    // the popup. The switch starts on when the task is enabled.
                    Tip.Uid = Task.Definition.RegistrationInfo.Description;
                    toggleSwitch_name.Uid = TaskHandleName;

                    toggleSwitch_name.IsEnabled = true;
                    if (Task.Enabled)
                    {
                        toggleSwitch_name.IsChecked = true;
                    }
                }
                catch (Exception TaskSchedulerException)
                {
                    toggleSwitch_name.IsChecked = false;
                    toggleSwitch_name.IsEnabled = false;

                    Tip.Visibility = Visibility.Collapsed;

                    Task_Button_panel.Visibility = Visibility.Collapsed;
                    // A task that exists but whose definition or state cannot be read is handled
                    // like a failed setup: the switch is disabled and the row is hidden.
                    MainWindow.helper.ExceptionDialog(TaskSchedulerException, "SetupSchedulerButton " + TaskHandleName + " failed.", "Warning");
                }
            }
            else
            {
                Tip.Visibility = Visibility.Collapsed;

                Task_Button_panel.Visibility = Visibility.Collapsed;
            }
        }

        // Setup Registry Controll ToggleSwitch INT //
        private void SetupRegistryButton(string Section, string Path, string Name, ref RegistryKey RegistryKey, int InitValue, bool CreateRegistry)
        {
            // Binds one integer registry value to a switch whose name, help image and panel all
            // derive from the value name. The opened key is stored in the caller's field for later
            // use by Registry_toggleSwitch_Click.
            ToggleSwitch toggleSwitch_name = FindName(Name + "_toggleSwitch") as ToggleSwitch;
            var Tip = FindName(Name + "_Help") as Image;
            WrapPanel Registry_Button_panel = FindName(Name + "_panel") as WrapPanel;

            try
            {
                // The Uid is the value name itself. Registry_toggleSwitch_Click uses it both as
                // the field name for the stored key and as the value name inside that key.
                toggleSwitch_name.Uid = Name;
                toggleSwitch_name.OnLabel = MainWindow.localization.LocalizationElementsMap["ToggleSwitchOn"];
                toggleSwitch_name.OffLabel = MainWindow.localization.LocalizationElementsMap["ToggleSwitchOff"];

                // Section codes map to registry roots, and CreateSubKey opens the path writable
                // and creates it when it is missing. A code outside these five opens nothing.
                if (Section == "HCR")
                {
                    RegistryKey = Registry.ClassesRoot.CreateSubKey(Path, RegistryKeyPermissionCheck.Default);
                }
                else if (Section == "HCU")
                {
                    RegistryKey = Registry.CurrentUser.CreateSubKey(Path, RegistryKeyPermissionCheck.Default);
                }
                else if (Section == "HLM")
                {
                    RegistryKey = Registry.LocalMachine.CreateSubKey(Path, RegistryKeyPermissionCheck.Default);
                }
                else if (Section == "HU")
                {
                    RegistryKey = Registry.Users.CreateSubKey(Path, RegistryKeyPermissionCheck.Default);
                }
                else if (Section == "HCC")
                {
                    RegistryKey = Registry.CurrentConfig.CreateSubKey(Path, RegistryKeyPermissionCheck.Default);
                }
                else { }

                int value = 0;
                // If the value exists, the switch is enabled and is on only when the value equals
                // InitValue. If it is missing, CreateRegistry decides: true writes InitValue and
                // shows the switch on, and false hides the row.
                if (MainWindow.helper.RegistryCheck(Section, Path, Name, ref value))
                {
                    toggleSwitch_name.IsEnabled = true;
                    if (value.Equals(InitValue))
                    {
                        toggleSwitch_name.IsChecked = true;
                    }
                }
                else
                {
                    if (CreateRegistry)
                    {
                        // SetValue with an int and no kind stores a DWORD. The value therefore has
                        // the type that Registry_toggleSwitch_Click's int cast needs.
                        RegistryKey.SetValue(Name, InitValue);

                        toggleSwitch_name.IsEnabled = true;
                        toggleSwitch_name.IsChecked = true;
                    }
                    else
                    {
                        Tip.Visibility = Visibility.Collapsed;

                        Registry_Button_panel.Visibility = Visibility.Collapsed;
                    }
                }
            }
            catch (Exception UserIProfileIDException)
            {
                toggleSwitch_name.IsChecked = false;
                toggleSwitch_name.IsEnabled = false;

                Tip.Visibility = Visibility.Collapsed;

                Registry_Button_panel.Visibility = Visibility.Collapsed;
                MainWindow.helper.ExceptionDialog(UserIProfileIDException, "SetupRegistryButton " + Name + " failed.", "Warning");
            }
        }

        // Setup Registry Controll ToggleSwitch STR //
        private void SetupRegistryButton(string Section, string Path, string Name, string InitValue, bool CreateRegistry)
        {
            // String form of the same binding. Here the key is local to this call, and the switch
            // starts on only when the stored string exactly equals InitValue.
            ToggleSwitch toggleSwitch_name = FindName(Name + "_toggleSwitch") as ToggleSwitch;
            WrapPanel Registry_Button_panel = FindName(Name + "_panel") as WrapPanel;

            try
            {
                toggleSwitch_name.Uid = Name;
                toggleSwitch_name.OnLabel = MainWindow.localization.LocalizationElementsMap["ToggleSwitchOn"];
                toggleSwitch_name.OffLabel = MainWindow.localization.LocalizationElementsMap["ToggleSwitchOff"];

                RegistryKey RegistryKey = null;

                if (Section == "HCR")
                {
                    RegistryKey = Registry.ClassesRoot.CreateSubKey(Path, RegistryKeyPermissionCheck.Default);
                }
                else if (Section == "HCU")
                {
                    RegistryKey = Registry.CurrentUser.CreateSubKey(Path, RegistryKeyPermissionCheck.Default);
                }
                else if (Section == "HLM")
                {
                    RegistryKey = Registry.LocalMachine.CreateSubKey(Path, RegistryKeyPermissionCheck.Default);
                }
                else if (Section == "HU")
                {
                    RegistryKey = Registry.Users.CreateSubKey(Path, RegistryKeyPermissionCheck.Default);
                }
                else if (Section == "HCC")
                {
                    RegistryKey = Registry.CurrentConfig.CreateSubKey(Path, RegistryKeyPermissionCheck.Default);
                }
                else { }

                string value = "";
                if (MainWindow.helper.RegistryCheck(Section, Path, Name, ref value))
                {
                    toggleSwitch_name.IsEnabled = true;
                    if (value.Equals(InitValue))
                    {
                        toggleSwitch_name.IsChecked = true;
                    }
                }
                else
                {
                    if (CreateRegistry)
                    {
                        // A missing value is created as a string value holding InitValue, and the
                        // row is shown as on.
                        RegistryKey.SetValue(Name, InitValue, RegistryValueKind.String);

                        toggleSwitch_name.IsEnabled = true;
                        toggleSwitch_name.IsChecked = true;
                    }
                    else
                    {
                        // This form has no help image lookup, so only the panel is collapsed when
                        // the value is missing and must not be created.
                        Registry_Button_panel.Visibility = Visibility.Collapsed;
                    }
                }
            }
            catch (Exception UserIProfileIDException)
            {
                toggleSwitch_name.IsChecked = false;
                toggleSwitch_name.IsEnabled = false;

                Registry_Button_panel.Visibility = Visibility.Collapsed;
                MainWindow.helper.ExceptionDialog(UserIProfileIDException, "SetupRegistryButton " + Name + " failed.", "Warning");
            }
        }

        // Click toggleSwitch to activate GP Button //
        private void GP_toggleSwitch_KeyDown(object sender, KeyEventArgs e)
        {
            // KeyEventArgs does not override ToString, so this compares the runtime type name.
            // Keys other than Space and Return leave the handler early.
            if (e.ToString() == "System.Windows.Input.KeyEventArgs")
            {
                KeyEventArgs keyBoard = e as KeyEventArgs;

                if (keyBoard.Key.ToString() != "Space" && keyBoard.Key.ToString() != "Return")
                {
                    return;
                }
            }

            ToggleSwitch tSwitch = sender as ToggleSwitch;
            if (tSwitch.IsHitTestVisible)
            {
                // The state is flipped here before the handler runs, because every click handler
                // treats IsChecked as the wanted new state.
                if (tSwitch.IsChecked == true)
                    tSwitch.IsChecked = false;
                else
                    tSwitch.IsChecked = true;

                // The Uid selects the handler. GP9 and GP11 have dedicated handlers, and every
                // other policy switch goes to the descriptor-driven GP_toggleSwitch_Click.
                switch (tSwitch.Uid)
                {
                    case "GP9":
                        GP9_toggleSwitch_Click(sender, e);
                        break;
                    case "GP11":
                        GP11_toggleSwitch_Click(sender, e);
                        break;
                    default:
                        GP_toggleSwitch_Click(sender, e);
                        break;
                }
            }
        }
        // ToggleSwitch Click for GP //
        public void GP_toggleSwitch_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                var ToggleSwitch = sender as ToggleSwitch;

                // IsHitTestVisible is the re-entry guard. The handler acts only while it is true
                // and clears it before touching the registry. The batch progress handlers set it
                // back after each item they process.
                if (ToggleSwitch.IsHitTestVisible)
                {
                    // Both badges are recounted before the write, using the IsChecked value that
                    // has already been flipped.
                    Notification_Base();
                    if (MainWindow.helper.WinVersion == "Windows 10")
                    {
                        Notification_Additional();
                    }

                    ToggleSwitch.IsHitTestVisible = false;

                    // On means the policy value should be absent. Registry mode deletes
                    // Parameters[3] at path Parameters[2] under the local machine hive and ignores
                    // a value that is already missing. Policy mode removes it through GPdelete.
                    if ((bool)ToggleSwitch.IsChecked)
                    {
                        if (MainWindow.helper.reg4gp)
                        {
                            using RegistryKey rKey = Registry.LocalMachine.CreateSubKey((GetType().GetField(ToggleSwitch.Uid + "_Parameters").GetValue(this) as List<string>)[2], RegistryKeyPermissionCheck.Default);
                            try
                            {
                                rKey.DeleteValue((GetType().GetField(ToggleSwitch.Uid + "_Parameters").GetValue(this) as List<string>)[3]);
                            }
                            catch { }
                        }
                        else
                            GPdelete((GetType().GetField(ToggleSwitch.Uid + "_Parameters").GetValue(this) as List<string>)[2], (GetType().GetField(ToggleSwitch.Uid + "_Parameters").GetValue(this) as List<string>)[3], GroupPolicySection.Machine);

                    }
                    else
                    {
                        if (MainWindow.helper.reg4gp)
                        {
                            using RegistryKey rKey = Registry.LocalMachine.CreateSubKey((GetType().GetField(ToggleSwitch.Uid + "_Parameters").GetValue(this) as List<string>)[2], RegistryKeyPermissionCheck.Default);
                            // Off in registry mode writes Parameters[6] as a DWORD. Both branches
                            // ignore Parameters[1] and use the machine hive, since they call
                            // Registry.LocalMachine and GroupPolicySection.Machine.
                            rKey.SetValue((GetType().GetField(ToggleSwitch.Uid + "_Parameters").GetValue(this) as List<string>)[3], (GetType().GetField(ToggleSwitch.Uid + "_Parameters").GetValue(this) as List<string>)[6], RegistryValueKind.DWord);
                        }
                        else
                            GPcreate((GetType().GetField(ToggleSwitch.Uid + "_Parameters").GetValue(this) as List<string>)[2], (GetType().GetField(ToggleSwitch.Uid + "_Parameters").GetValue(this) as List<string>)[3], Convert.ToInt32((GetType().GetField(ToggleSwitch.Uid + "_Parameters").GetValue(this) as List<string>)[7], 16), GroupPolicySection.Machine);
                    }
                }
            }
            catch(Exception error)
            {
                // On failure the switch is flipped back to the state it had before the click, and
                // the error is shown as a warning. The catch leaves IsHitTestVisible as it is.
                var ToggleSwitch = sender as ToggleSwitch;

                if ((bool)ToggleSwitch.IsChecked)
                {
                    ToggleSwitch.IsChecked = false;
                }
                else
                {
                    ToggleSwitch.IsChecked = true;
                }

                MainWindow.helper.ExceptionDialog(error, "Failed to switch " + ToggleSwitch.Uid, "Warning", false, false);
            }
        }
        // ToggleSwitch Click for GP9 //
        public void GP9_toggleSwitch_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // This handler works on the GP9_toggleSwitch field rather than on sender, and it
                // recounts only the basic badge.
                if (GP9_toggleSwitch.IsHitTestVisible)
                {
                    Notification_Base();

                    GP9_toggleSwitch.IsHitTestVisible = false;

                    // On deletes AllowTelemetry. If the level radios are visible, Basic is
                    // selected and both radios are disabled, which is the same look the
                    // constructor gives to a missing value.
                    if (((bool)GP9_toggleSwitch.IsChecked))
                    {
                        if (MainWindow.helper.reg4gp)
                        {
                            // Basic
                            using RegistryKey rKey = Registry.LocalMachine.CreateSubKey(@"SOFTWARE\Policies\Microsoft\Windows\DataCollection", RegistryKeyPermissionCheck.Default);
                            try
                            {
                                // Basic
                                rKey.DeleteValue("AllowTelemetry");
                            }
                            catch { }
                            if (GP9_Basic.IsVisible || GP9_Security.IsVisible)
                            {
                                // Only for Notification Panel
                                GP9_Basic.IsChecked = true;

                                GP9_Basic.IsEnabled = false;
                                GP9_Security.IsEnabled = false;

                                GP9_Basic_Checked = true;
                                GP9_Security_Checked = false;
                            }
                        }
                        else
                        {
                            // Policy mode removes AllowTelemetry from the local policy. The radio
                            // handling matches the registry branch.
                            GPdelete(@"SOFTWARE\Policies\Microsoft\Windows\DataCollection", "AllowTelemetry", GroupPolicySection.Machine);
                            if (GP9_Basic.IsVisible || GP9_Security.IsVisible)
                            {
                                // Only for Notification Panel
                                GP9_Basic.IsChecked = true;

                                GP9_Basic.IsEnabled = false;
                                GP9_Security.IsEnabled = false;

                                GP9_Basic_Checked = true;
                                GP9_Security_Checked = false;
                            }
                        }
                    }
                    else
                    {
                        // Off writes AllowTelemetry = 1. With the radios visible, they are enabled
                        // and Basic is selected, so the user can then switch to Security through
                        // GP9_Security_Click.
                        if (MainWindow.helper.reg4gp)
                        {
                            using RegistryKey rKey = Registry.LocalMachine.CreateSubKey(@"SOFTWARE\Policies\Microsoft\Windows\DataCollection", RegistryKeyPermissionCheck.Default);
                            rKey.SetValue("AllowTelemetry", 1, RegistryValueKind.DWord);
                            if (GP9_Basic.IsVisible || GP9_Security.IsVisible)
                            {
                                GP9_Basic.IsEnabled = true;
                                GP9_Security.IsEnabled = true;

                                // Only for Notification Panel
                                GP9_Basic.IsChecked = true;

                                GP9_Basic_Checked = true;
                                GP9_Security_Checked = false;
                            }
                        }
                        else
                        {
                            GPcreate(@"SOFTWARE\Policies\Microsoft\Windows\DataCollection", "AllowTelemetry", 1, GroupPolicySection.Machine);
                            if (GP9_Basic.IsVisible || GP9_Security.IsVisible)
                            {
                                GP9_Basic.IsEnabled = true;
                                GP9_Security.IsEnabled = true;

                                // Only for Notification Panel
                                GP9_Basic.IsChecked = true;

                                GP9_Basic_Checked = true;
                                GP9_Security_Checked = false;
                            }
                        }
                    }
                }
            }
            catch(Exception error)
            {
                // Same rollback as in GP_toggleSwitch_Click: the switch returns to its previous
                // state and a warning names its Uid.
                var ToggleSwitch = sender as ToggleSwitch;

                if ((bool)ToggleSwitch.IsChecked)
                {
                    ToggleSwitch.IsChecked = false;
                }
                else
                {
                    ToggleSwitch.IsChecked = true;
                }

                MainWindow.helper.ExceptionDialog(error, "Failed to switch " + ToggleSwitch.Uid, "Warning", false, false);
            }
        }

        // GP9 Security
        private void GP9_Security_Checker_Checked(object sender, RoutedEventArgs e)
        {
            // This case arises when every counted switch is already off, so only enable-all is
            // usable, and GP9 still sits at Basic. Disable-all then still has work to do, because
            // Worker_Completed moves GP9 to Security, so the disable-all button is enabled here.
            if (!DisableAll_button.IsEnabled && EnableAll_button.IsEnabled && GP9_Basic.IsChecked == true)
            {
                DisableAll_button.IsEnabled = true;
            }
        }
        private void GP9_Security_Checker_Unchecked(object sender, RoutedEventArgs e)
        {
            // Unticking the checker recomputes both badges and buttons through the normal
            // counting, but only when both buttons are currently enabled.
            if (DisableAll_button.IsEnabled && EnableAll_button.IsEnabled)
            {
                Notification_Base();
                Notification_Additional();
            }
        }

        // GP9 RadioButton Click //
        private void GP9_Basic_Click(object sender, RoutedEventArgs e)
        {
            // Acts only when Basic is not already selected. The two flags are updated before
            // AllowTelemetry = 1 is written in the current mode.
            if (!GP9_Basic_Checked)
            {
                GP9_Basic_Checked = true;
                GP9_Security_Checked = false;

                if (MainWindow.helper.reg4gp)
                {
                    using RegistryKey rKey = Registry.LocalMachine.CreateSubKey(@"SOFTWARE\Policies\Microsoft\Windows\DataCollection", RegistryKeyPermissionCheck.Default);
                    rKey.SetValue("AllowTelemetry", 1, RegistryValueKind.DWord);
                }
                else
                    GPcreate(@"SOFTWARE\Policies\Microsoft\Windows\DataCollection", "AllowTelemetry", 1, GroupPolicySection.Machine);

                // Mirrors GP9_Security_Checker_Checked. With the checker ticked and everything
                // else off, going back to Basic gives disable-all something to do again.
                if (!DisableAll_button.IsEnabled && EnableAll_button.IsEnabled && GP9_Security_Checker.IsChecked == true)
                {
                    DisableAll_button.IsEnabled = true;
                }
            }
        }
        private void GP9_Security_Click(object sender, RoutedEventArgs e)
        {
            // Writes AllowTelemetry = 0 in the current mode. Worker_Completed calls this with null
            // arguments, which works because neither argument is read.
            if (!GP9_Security_Checked)
            {
                GP9_Basic_Checked = false;
                GP9_Security_Checked = true;

                if (MainWindow.helper.reg4gp)
                {
                    using RegistryKey rKey = Registry.LocalMachine.CreateSubKey(@"SOFTWARE\Policies\Microsoft\Windows\DataCollection", RegistryKeyPermissionCheck.Default);
                    rKey.SetValue("AllowTelemetry", 0, RegistryValueKind.DWord);
                }
                else
                    GPcreate(@"SOFTWARE\Policies\Microsoft\Windows\DataCollection", "AllowTelemetry", 0, GroupPolicySection.Machine);

                // When both buttons are enabled, recounting lets Setup_SwitchAll_Buttons settle
                // them again after the level change.
                if (DisableAll_button.IsEnabled && EnableAll_button.IsEnabled)
                {
                    Notification_Base();
                    Notification_Additional();
                }
            }
        }

        // Click toggleSwitch to activate GP11 Button cuz Restricting implicit information collection for handwriting and typing take 2 registers to change //
        public void GP11_toggleSwitch_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (GP11_toggleSwitch.IsHitTestVisible)
                {
                    Notification_Base();

                    GP11_toggleSwitch.IsHitTestVisible = false;

                    // On in registry mode writes 0 to both restriction values, while in policy
                    // mode it deletes both. Off writes 1 to both in either mode, so the text and
                    // ink values always change together.
                    if (((bool)GP11_toggleSwitch.IsChecked))
                    {
                        if (MainWindow.helper.reg4gp)
                        {
                            using RegistryKey rKey1 = Registry.LocalMachine.CreateSubKey(@"SOFTWARE\Policies\Microsoft\InputPersonalization", RegistryKeyPermissionCheck.Default);
                            rKey1.SetValue("RestrictImplicitTextCollection", 0, RegistryValueKind.DWord);

                            using RegistryKey rKey2 = Registry.LocalMachine.CreateSubKey(@"SOFTWARE\Policies\Microsoft\InputPersonalization", RegistryKeyPermissionCheck.Default);
                            rKey2.SetValue("RestrictImplicitInkCollection", 0, RegistryValueKind.DWord);
                        }
                        else
                        {
                            // Policy mode removes each value separately. GPdelete saves the policy
                            // after each removal it performs.
                            GPdelete(@"SOFTWARE\Policies\Microsoft\InputPersonalization", "RestrictImplicitTextCollection", GroupPolicySection.Machine);
                            GPdelete(@"SOFTWARE\Policies\Microsoft\InputPersonalization", "RestrictImplicitInkCollection", GroupPolicySection.Machine);
                        }
                    }
                    else
                    {
                        if (MainWindow.helper.reg4gp)
                        {
                            using RegistryKey rKey1 = Registry.LocalMachine.CreateSubKey(@"SOFTWARE\Policies\Microsoft\InputPersonalization", RegistryKeyPermissionCheck.Default);
                            rKey1.SetValue("RestrictImplicitTextCollection", 1, RegistryValueKind.DWord);

                            using RegistryKey rKey2 = Registry.LocalMachine.CreateSubKey(@"SOFTWARE\Policies\Microsoft\InputPersonalization", RegistryKeyPermissionCheck.Default);
                            rKey2.SetValue("RestrictImplicitInkCollection", 1, RegistryValueKind.DWord);
                        }
                        else
                        {
                            GPcreate(@"SOFTWARE\Policies\Microsoft\InputPersonalization", "RestrictImplicitTextCollection", 1, GroupPolicySection.Machine);
                            GPcreate(@"SOFTWARE\Policies\Microsoft\InputPersonalization", "RestrictImplicitInkCollection", 1, GroupPolicySection.Machine);
                        }
                    }
                }
            }
            catch(Exception error)
            {
                var ToggleSwitch = sender as ToggleSwitch;

                if ((bool)ToggleSwitch.IsChecked)
                {
                    ToggleSwitch.IsChecked = false;
                }
                else
                {
                    ToggleSwitch.IsChecked = true;
                }

                MainWindow.helper.ExceptionDialog(error, "Failed to switch " + ToggleSwitch.Uid, "Warning", false, false);
            }
        }

        // ToggleSwitch Click for Service //
        private void Service_toggleSwitch_KeyDown(object sender, KeyEventArgs e)
        {
            // Same key filter and manual flip as GP_toggleSwitch_KeyDown, followed by a direct
            // call to the service handler.
            if (e.ToString() == "System.Windows.Input.KeyEventArgs")
            {
                KeyEventArgs keyBoard = e as KeyEventArgs;

                if (keyBoard.Key.ToString() != "Space" && keyBoard.Key.ToString() != "Return")
                {
                    return;
                }
            }

            ToggleSwitch tSwitch = sender as ToggleSwitch;
            if (tSwitch.IsHitTestVisible)
            {
                if (tSwitch.IsChecked == true)
                    tSwitch.IsChecked = false;
                else
                    tSwitch.IsChecked = true;
                Service_toggleSwitch_Click(sender, e);
            }
        }
        public void Service_toggleSwitch_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                var ToggleSwitch = sender as ToggleSwitch;

                if (ToggleSwitch.IsHitTestVisible)
                {
                    Notification_Base();

                    ToggleSwitch.IsHitTestVisible = false;

                    // The Uid, for example "Service1", names the public ServiceController field.
                    // That field is non-null only when SetupServiceButton found the service.
                    ServiceController ServiceName = (GetType().GetField(ToggleSwitch.Uid).GetValue(this) as ServiceController);
                    if ((bool)ToggleSwitch.IsChecked)
                    {
                        // On sets the startup type to Automatic first, then starts the service
                        // only if it is exactly in the Stopped state. A service in any other state
                        // is left as it is.
                        MainWindow.helper.SetServiceStartupType(ServiceName.ServiceName, "Automatic");

                        if (ServiceName.Status.Equals(ServiceControllerStatus.Stopped))
                        {
                            ServiceName.Start();
                            // The wait is bounded, so a service that never reaches Running ends
                            // in the warning below instead of hanging the window.
                            ServiceName.WaitForStatus(ServiceControllerStatus.Running, TimeSpan.FromSeconds(30));
                        }
                    }
                    else
                    {
                        // Off stops only a running service and waits up to 30 seconds for it to
                        // stop. The startup type is set to Disabled after the stop, and a timeout
                        // throws, so the catch rolls the switch back.
                        if (ServiceName.Status.Equals(ServiceControllerStatus.Running))
                        {
                            ServiceName.Stop();
                            ServiceName.WaitForStatus(ServiceControllerStatus.Stopped, TimeSpan.FromSeconds(30));
                        }
                        MainWindow.helper.SetServiceStartupType(ServiceName.ServiceName, "Disabled");
                    }
                }
            }
            catch (Exception error)
            {
                var ToggleSwitch = sender as ToggleSwitch;

                if ((bool)ToggleSwitch.IsChecked)
                {
                    ToggleSwitch.IsChecked = false;
                }
                else
                {
                    ToggleSwitch.IsChecked = true;
                }

                MainWindow.helper.ExceptionDialog(error, "Failed to switch " + ToggleSwitch.Uid, "Warning", false, false);
            }
        }

        // ToggleSwitch Click for Task Scheduler //
        private void Scheduler_toggleSwitch_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.ToString() == "System.Windows.Input.KeyEventArgs")
            {
                KeyEventArgs keyBoard = e as KeyEventArgs;

                if (keyBoard.Key.ToString() != "Space" && keyBoard.Key.ToString() != "Return")
                {
                    return;
                }
            }

            ToggleSwitch tSwitch = sender as ToggleSwitch;
            if (tSwitch.IsHitTestVisible)
            {
                if (tSwitch.IsChecked == true)
                    tSwitch.IsChecked = false;
                else
                    tSwitch.IsChecked = true;
                Scheduler_toggleSwitch_Click(sender, e);
            }
        }
        public void Scheduler_toggleSwitch_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                var ToggleSwitch = sender as ToggleSwitch;

                if (ToggleSwitch.IsHitTestVisible)
                {
                    Notification_Base();

                    ToggleSwitch.IsHitTestVisible = false;

                    // Looks up the IRegisteredTask field named by the Uid and sets its Enabled
                    // property to the new switch state. A null task is skipped without error.
                    IRegisteredTask instance = GetType().GetField(ToggleSwitch.Uid).GetValue(this) as IRegisteredTask;
                    if ((bool)ToggleSwitch.IsChecked)
                    {
                        if (instance != null)
                        {
                            instance.Enabled = true;
                        }
                    }
                    else
                    {
                        if (instance != null)
                        {
                            instance.Enabled = false;
                        }
                    }
                }
            }
            catch (Exception error)
            {
                var ToggleSwitch = sender as ToggleSwitch;

                if ((bool)ToggleSwitch.IsChecked)
                {
                    ToggleSwitch.IsChecked = false;
                }
                else
                {
                    ToggleSwitch.IsChecked = true;
                }

                MainWindow.helper.ExceptionDialog(error, "Failed to switch " + ToggleSwitch.Uid, "Warning", false, false);
            }
        }

        // ToggleSwitch Click for Registry //
        private void Registry_toggleSwitch_KeyDown(object sender, KeyEventArgs e)
        {
            // Same key filter and manual flip as the other key handlers, followed by a call to the
            // registry handler.
            if (e.ToString() == "System.Windows.Input.KeyEventArgs")
            {
                KeyEventArgs keyBoard = e as KeyEventArgs;

                if (keyBoard.Key.ToString() != "Space" && keyBoard.Key.ToString() != "Return")
                {
                    return;
                }
            }

            ToggleSwitch tSwitch = sender as ToggleSwitch;
            if (tSwitch.IsHitTestVisible)
            {
                if (tSwitch.IsChecked == true)
                    tSwitch.IsChecked = false;
                else
                    tSwitch.IsChecked = true;
                Registry_toggleSwitch_Click(sender, e);
            }
        }
        public void Registry_toggleSwitch_Click(object sender, RoutedEventArgs e)
        {
            var ToggleSwitch = sender as ToggleSwitch;

            if (ToggleSwitch.IsHitTestVisible)
            {
                // Only the additional badge is recounted, since these switches belong to the
                // additional section. This handler has no try block, so an error reaches its
                // caller.
                Notification_Additional();

                ToggleSwitch.IsHitTestVisible = false;

                // The Uid serves twice: as the name of the RegistryKey field filled by
                // SetupRegistryButton, and as the value name inside that key.
                RegistryKey RegistryName = (GetType().GetField(ToggleSwitch.Uid).GetValue(this) as RegistryKey);
                if ((bool)ToggleSwitch.IsChecked)
                {
                    // The stored value is cast to int, so it must exist as a DWORD. Turning on
                    // writes 1 when the stored value is 0, and otherwise 0. Turning off writes 0
                    // when the stored value is 1, and otherwise 1. For example, a stored 1
                    // switched off becomes 0.
                    if ((int)RegistryName.GetValue(ToggleSwitch.Uid) == 0)
                    {
                        RegistryName.SetValue(ToggleSwitch.Uid, 1);
                    }
                    else
                    {
                        RegistryName.SetValue(ToggleSwitch.Uid, 0);
                    }
                }
                else
                {
                    if ((int)RegistryName.GetValue(ToggleSwitch.Uid) == 1)
                    {
                        RegistryName.SetValue(ToggleSwitch.Uid, 0);
                    }
                    else
                    {
                        RegistryName.SetValue(ToggleSwitch.Uid, 1);
                    }
                }
            }
        }

        // EnableAll Button Click Using BackgroundWorker //
        public void EnableAll_button_Click(object sender, RoutedEventArgs e)
        {
            DisableAll = false;

            // Unless NotAll says the queue was prepared by the caller, this collects every
            // enabled, unchecked basic switch so it can be turned on.
            if (!NotAll)
            {
                EnableOrDisableAllList_Base = new List<ToggleSwitch> { };
                foreach (var toggleSwitch_name in BasePrivacyButtonCollection)
                {
                    var toggleSwitch = FindName(toggleSwitch_name) as ToggleSwitch;
                    if (toggleSwitch.IsEnabled && (bool)toggleSwitch.IsChecked == false)
                    {
                        EnableOrDisableAllList_Base.Add(toggleSwitch);
                    }
                }
            }
            else
            {
                NotAll = false;
            }

            // The pass also starts with an empty queue when the additional checker or the GP9
            // security checker is ticked. An empty worker loop completes at once and still reaches
            // Worker_Completed, which runs the follow-up steps.
            if (EnableOrDisableAllList_Base.Count > 0 || Additional_Privacy_Checker.IsChecked == true || GP9_Security_Checker.IsChecked == true)
            {
                MainWindow.ProgressGrid.Show(1);

                // Async mode runs Worker_DoWork on a background thread, and its progress reports
                // are raised back on the UI thread. The synchronous branch calls
                // Worker_ProgressChanged for each index directly and never calls Worker_Completed,
                // so neither the GP9 security step nor the additional pass follows it.
                if (SwitchAsync)
                {
                    BackgroundWorker worker = new BackgroundWorker();
                    worker.WorkerReportsProgress = true;
                    worker.DoWork += Worker_DoWork;
                    worker.ProgressChanged += Worker_ProgressChanged;
                    worker.RunWorkerCompleted += Worker_Completed;
                    worker.RunWorkerAsync();
                }
                else
                {
                    for (int i = 0; i < EnableOrDisableAllList_Base.Count; i++)
                    {
                        var Progress = new ProgressChangedEventArgs(i + 1, null);
                        Worker_ProgressChanged(null, Progress);
                    }
                }
            }
            SwitchAsync = true;

            // This final recount runs immediately. In async mode the batch is still in progress,
            // so the badges keep updating as each handler recounts during the batch.
            Notification_Base();
            if (MainWindow.helper.WinVersion == "Windows 10")
            {
                Notification_Additional();
            }
        }
        // DisableAll Button Click Using BackgroundWorker //
        public void DisableAll_button_Click(object sender, RoutedEventArgs e)
        {
            // Same flow as EnableAll_button_Click with the opposite target: it queues enabled,
            // checked switches and unchecks them.
            DisableAll = true;

            if (!NotAll)
            {
                EnableOrDisableAllList_Base = new List<ToggleSwitch> { };
                foreach (var toggleSwitch_name in BasePrivacyButtonCollection)
                {
                    var toggleSwitch = FindName(toggleSwitch_name) as ToggleSwitch;
                    if (toggleSwitch.IsEnabled && (bool)toggleSwitch.IsChecked == true)
                    {
                        EnableOrDisableAllList_Base.Add(toggleSwitch);
                    }
                }
            }
            else
            {
                NotAll = false;
            }

            if (EnableOrDisableAllList_Base.Count > 0 || Additional_Privacy_Checker.IsChecked == true || GP9_Security_Checker.IsChecked == true)
            {
                MainWindow.ProgressGrid.Show(1);

                if (SwitchAsync)
                {
                    BackgroundWorker worker = new BackgroundWorker();
                    worker.WorkerReportsProgress = true;
                    worker.DoWork += Worker_DoWork;
                    worker.ProgressChanged += Worker_ProgressChanged;
                    worker.RunWorkerCompleted += Worker_Completed;
                    worker.RunWorkerAsync();
                }
                else
                {
                    for (int i = 0; i < EnableOrDisableAllList_Base.Count; i++)
                    {
                        var Progress = new ProgressChangedEventArgs(i + 1, null);
                        Worker_ProgressChanged(null, Progress);
                    }
                }
            }
            else
            {
                // When no work is queued and neither checker is ticked, the queue is cleared and
                // the progress overlay is hidden.
                EnableOrDisableAllList_Base = new List<ToggleSwitch> { };
                MainWindow.ProgressGrid.Hide();
            }
            SwitchAsync = true;

            Notification_Base();
            if (MainWindow.helper.WinVersion == "Windows 10")
            {
                Notification_Additional();
            }
        }

        // https://stackoverflow.com/questions/12261462/how-to-pause-a-backgroundworker-while-update-text //
        private void Worker_DoWork(object sender, DoWorkEventArgs e)
        {
            // Runs on the worker thread and only paces the batch. Before every item after the
            // first it sleeps 8000 ms for Service5, 1000 ms for GP11, 300 ms for other policy
            // switches and 500 ms otherwise, then reports i + 1 so the UI thread handles item i.
            // For three policy items the reports are 1, 2 and 3 with 300 ms gaps.
            for (int i = 0; i < EnableOrDisableAllList_Base.Count; i++)
            {
                if (i != 0)
                {
                    string ToggleSwitchName = "";
                    // The switch name is read through the dispatcher because the ToggleSwitch
                    // belongs to the UI thread. Invoke blocks until the lambda has run, so the
                    // captured i is still the current index.
                    Application.Current.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Background, new Action(() => { ToggleSwitchName = EnableOrDisableAllList_Base[i].Name; }));
                    if (ToggleSwitchName.Equals("Service5_toggleSwitch"))
                    {
                        System.Threading.Thread.Sleep(8000);
                    }
                    else if (ToggleSwitchName.Equals("GP11_toggleSwitch"))
                    {
                        System.Threading.Thread.Sleep(1000);
                    }
                    else if (ToggleSwitchName.Contains("GP"))
                    {
                        System.Threading.Thread.Sleep(300);
                    }
                    else
                    {
                        System.Threading.Thread.Sleep(500);
                    }
                }
                (sender as BackgroundWorker).ReportProgress(i + 1);
            }
        }
        private void Worker_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            // The target state is set first, because each click handler reads IsChecked as the
            // wanted state.
            if (DisableAll)
            {
                EnableOrDisableAllList_Base[e.ProgressPercentage - 1].IsChecked = false;
            }
            else
            {
                EnableOrDisableAllList_Base[e.ProgressPercentage - 1].IsChecked = true;
            }

            string MethodName = "";
            // The handler is chosen by name prefix, so GP9 and GP11 must be tested before the
            // plain GP prefix. GetMethod without binding flags finds only public methods, so these
            // handlers must stay public.
            if (EnableOrDisableAllList_Base[e.ProgressPercentage - 1].Name.StartsWith("GP9"))
            {
                MethodName = "GP9_toggleSwitch_Click";
            }
            else if (EnableOrDisableAllList_Base[e.ProgressPercentage - 1].Name.StartsWith("GP11"))
            {
                MethodName = "GP11_toggleSwitch_Click";
            }
            else if (EnableOrDisableAllList_Base[e.ProgressPercentage - 1].Name.StartsWith("GP"))
            {
                MethodName = "GP_toggleSwitch_Click";
            }
            else if (EnableOrDisableAllList_Base[e.ProgressPercentage - 1].Name.StartsWith("Scheduler"))
            {
                MethodName = "Scheduler_toggleSwitch_Click";
            }
            else if (EnableOrDisableAllList_Base[e.ProgressPercentage - 1].Name.StartsWith("Service"))
            {
                MethodName = "Service_toggleSwitch_Click";
            }
            // The null event argument is passed through to the handler. None of the handlers
            // reached here read it.
            GetType().GetMethod(MethodName).Invoke(this, new object[] { EnableOrDisableAllList_Base[e.ProgressPercentage - 1], null });
            // Re-enables hit testing for the switch after its handler cleared it. The overlay then
            // shows this item's position out of the queue length.
            EnableOrDisableAllList_Base[e.ProgressPercentage - 1].IsHitTestVisible = true;
            MainWindow.ProgressGrid.Status(e.ProgressPercentage, EnableOrDisableAllList_Base.Count);
        }
        private void Worker_Completed(object sender, RunWorkerCompletedEventArgs e)
        {
            // After a disable-all with the security checker ticked, GP9 is moved to Security: the
            // radio is selected and its click logic runs, which writes AllowTelemetry = 0.
            if (DisableAll && GP9_Security_Checker.IsChecked == true)
            {
                GP9_Security.IsChecked = true;
                GP9_Security_Click(null, null);
            }

            // The basic queue is cleared and the overlay hidden before the additional pass begins.
            // That pass calls ProgressGrid.Show again if it has work.
            EnableOrDisableAllList_Base = new List<ToggleSwitch> { };
            MainWindow.ProgressGrid.Hide();

            // The additional pass runs in the same direction as the basic pass that just finished.
            if (Additional_Privacy_Checker.IsChecked == true)
            {
                if (DisableAll)
                {
                    Additional_DisableAll_button_Click(null, null);
                }
                else
                {
                    Additional_EnableAll_button_Click(null, null);
                }
            }
        }

        /// Additional Privacy > MainPP nud nud ///
        public void Additional_EnableAll_button_Click(object sender, RoutedEventArgs e)
        {
            DisableAll = false;

            // Additional counterpart of EnableAll_button_Click. It queues enabled, unchecked
            // switches from AdditionalButtonCollection, passes 2 rather than 1 to
            // ProgressGrid.Show, and does no badge recount of its own.
            if (!NotAll)
            {
                EnableOrDisableAllList_Add = new List<ToggleSwitch> { };
                foreach (var toggleSwitch_name in AdditionalButtonCollection)
                {
                    var toggleSwitch = FindName(toggleSwitch_name) as ToggleSwitch;
                    if (toggleSwitch.IsEnabled && (bool)toggleSwitch.IsChecked == false)
                    {
                        EnableOrDisableAllList_Add.Add(toggleSwitch);
                    }
                }
            }
            else
            {
                NotAll = false;
            }

            if (EnableOrDisableAllList_Add.Count > 0)
            {
                MainWindow.ProgressGrid.Show(2);

                if (SwitchAsync)
                {
                    BackgroundWorker worker = new BackgroundWorker();
                    worker.WorkerReportsProgress = true;
                    worker.DoWork += Additional_Worker_DoWork;
                    worker.ProgressChanged += Additional_Worker_ProgressChanged;
                    worker.RunWorkerCompleted += Additional_Worker_Completed;
                    worker.RunWorkerAsync();
                }
                else
                {
                    for (int i = 0; i < EnableOrDisableAllList_Add.Count; i++)
                    {
                        var Progress = new ProgressChangedEventArgs(i + 1, null);
                        Additional_Worker_ProgressChanged(null, Progress);
                    }
                }
            }
            else
            {
                EnableOrDisableAllList_Base = new List<ToggleSwitch> { };
                MainWindow.ProgressGrid.Hide();
            }
            SwitchAsync = true;
        }
        public void Additional_DisableAll_button_Click(object sender, RoutedEventArgs e)
        {
            // Same as Additional_EnableAll_button_Click, but it queues the enabled, checked
            // switches so they are turned off.
            DisableAll = true;

            if (!NotAll)
            {
                EnableOrDisableAllList_Add = new List<ToggleSwitch> { };
                foreach (var toggleSwitch_name in AdditionalButtonCollection)
                {
                    var toggleSwitch = FindName(toggleSwitch_name) as ToggleSwitch;
                    if (toggleSwitch.IsEnabled && (bool)toggleSwitch.IsChecked == true)
                    {
                        EnableOrDisableAllList_Add.Add(toggleSwitch);
                    }
                }
            }
            else
            {
                NotAll = false;
            }

            if (EnableOrDisableAllList_Add.Count > 0)
            {
                MainWindow.ProgressGrid.Show(2);

                if (SwitchAsync)
                {
                    BackgroundWorker worker = new BackgroundWorker();
                    worker.WorkerReportsProgress = true;
                    worker.DoWork += Additional_Worker_DoWork;
                    worker.ProgressChanged += Additional_Worker_ProgressChanged;
                    worker.RunWorkerCompleted += Additional_Worker_Completed;
                    worker.RunWorkerAsync();
                }
                else
                {
                    for (int i = 0; i < EnableOrDisableAllList_Add.Count; i++)
                    {
                        var Progress = new ProgressChangedEventArgs(i + 1, null);
                        Additional_Worker_ProgressChanged(null, Progress);
                    }
                }
            }
            SwitchAsync = true;
        }

        // Switch all toggleSwitch Functions sw BackgroundWorker //
        private void Additional_Worker_DoWork(object sender, DoWorkEventArgs e)
        {
            // Paces the additional batch with a fixed 500 ms pause before every item after the
            // first. For four items the reports 1 to 4 arrive over about 1.5 seconds.
            for (int i = 0; i < EnableOrDisableAllList_Add.Count; i++)
            {
                if (i != 0)
                {
                    System.Threading.Thread.Sleep(500);
                }
                (sender as BackgroundWorker).ReportProgress(i + 1);
            }
        }
        private void Additional_Worker_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            // The target state is set before dispatch, as in the basic pass.
            if (DisableAll)
            {
                EnableOrDisableAllList_Add[e.ProgressPercentage - 1].IsChecked = false;
            }
            else
            {
                EnableOrDisableAllList_Add[e.ProgressPercentage - 1].IsChecked = true;
            }

            string MethodName = "";
            // GPapp and GPact switches go to GP_toggleSwitch_Click, which finds their descriptor
            // lists by Uid. The two per-user switches go to Registry_toggleSwitch_Click.
            if (EnableOrDisableAllList_Add[e.ProgressPercentage - 1].Name.StartsWith("GP"))
            {
                MethodName = "GP_toggleSwitch_Click";
            }
            else
            {
                MethodName = "Registry_toggleSwitch_Click";
            }
            GetType().GetMethod(MethodName).Invoke(this, new object[] { EnableOrDisableAllList_Add[e.ProgressPercentage - 1], null });
            EnableOrDisableAllList_Add[e.ProgressPercentage - 1].IsHitTestVisible = true;
            MainWindow.ProgressGrid.Status(e.ProgressPercentage, EnableOrDisableAllList_Add.Count);
        }
        private void Additional_Worker_Completed(object sender, RunWorkerCompletedEventArgs e)
        {
            // Clears the queue and hides the overlay. Badges are not recounted here, because the
            // handlers already recounted them while the batch ran.
            EnableOrDisableAllList_Add = new List<ToggleSwitch> { };
            MainWindow.ProgressGrid.Hide();
        }


        // ---------------------------------- Popup on HelpImage Mouse Enter/Left ---------------------------------- //
        // Mouse enter //
        private void HelpImage_MouseEnter(object sender, MouseEventArgs e)
        {
            (sender as Image).Opacity = 0.9;
        }

        // Key down //
        private void HelpImage_KeyDown(object sender, KeyEventArgs e)
        {
            // Space or Return on a focused help image opens the same popup as a mouse press. The
            // null event argument is not read by HelpImage_MouseDown.
            if (e.ToString() == "System.Windows.Input.KeyEventArgs")
            {
                KeyEventArgs keyBoard = e as KeyEventArgs;

                if (keyBoard.Key.ToString() != "Space" && keyBoard.Key.ToString() != "Return")
                {
                    return;
                }
            }

            HelpImage_MouseDown(sender, null);
        }
        private void HelpImage_MouseDown(object sender, MouseEventArgs e)
        {
            Image Help_Image = sender as Image;
            // One shared popup serves every help image. Its padding and offsets are reset and its
            // text is replaced each time it opens.
            Popup Popup = FindName("Popup") as System.Windows.Controls.Primitives.Popup;

            Popup_text.Padding = new Thickness(6, 6, 6, 6);

            Popup.HorizontalOffset = 0;
            Popup.VerticalOffset = 0;

            // Policy rows take their text from the localization map, while service and scheduler
            // rows show the description stored in the image's Uid during setup. Images without a
            // case here get the default text.
            switch (Help_Image.Name)
            {
                case "GP1_Help":
                    Popup_text.Text = MainWindow.localization.LocalizationElementsMap["GP1_help"];
                    break;
                case "GP2_Help":
                    Popup_text.Text = MainWindow.localization.LocalizationElementsMap["GP2_help"];
                    break;
                case "GP3_Help":
                    Popup_text.Text = MainWindow.localization.LocalizationElementsMap["GP3_help"];
                    break;
                case "GP4_Help":
                    Popup_text.Text = MainWindow.localization.LocalizationElementsMap["GP4_help"];
                    break;
                case "GP5_Help":
                    Popup_text.Text = MainWindow.localization.LocalizationElementsMap["GP5_help"];
                    break;
                case "GP6_Help":
                    Popup_text.Text = MainWindow.localization.LocalizationElementsMap["GP6_help"];
                    break;
                case "GP7_Help":
                    Popup_text.Text = MainWindow.localization.LocalizationElementsMap["GP7_help"];
                    break;
                case "GP8_Help":
                    Popup_text.Text = MainWindow.localization.LocalizationElementsMap["GP8_help"];
                    break;
                case "GP9_Help":
                    Popup_text.Text = MainWindow.localization.LocalizationElementsMap["GP9_help"];
                    break;
                case "GP10_Help":
                    Popup_text.Text = MainWindow.localization.LocalizationElementsMap["GP10_help"];
                    break;
                case "GP11_Help":
                    Popup_text.Text = MainWindow.localization.LocalizationElementsMap["GP11_help"];
                    break;
                case "GP12_Help":
                    Popup_text.Text = MainWindow.localization.LocalizationElementsMap["GP12_help"];
                    break;
                case "GP13_Help":
                    Popup_text.Text = MainWindow.localization.LocalizationElementsMap["GP13_help"];
                    break;
                case "GP14_Help":
                    Popup_text.Text = MainWindow.localization.LocalizationElementsMap["GP14_help"];
                    break;
                case "GP15_Help":
                    Popup_text.Text = MainWindow.localization.LocalizationElementsMap["GP15_help"];
                    break;
                case "GP16_Help":
                    Popup_text.Text = MainWindow.localization.LocalizationElementsMap["GP16_help"];
                    break;
                case "GP17_Help":
                    Popup_text.Text = MainWindow.localization.LocalizationElementsMap["GP17_help"];
                    break;
                case "GP18_Help":
                    Popup_text.Text = MainWindow.localization.LocalizationElementsMap["GP18_help"];
                    break;
                case "Service1_Help":
                    Popup_text.Text = Help_Image.Uid;
                    break;
                case "Service2_Help":
                    Popup_text.Text = Help_Image.Uid;
                    break;
                case "Service3_Help":
                    Popup_text.Text = Help_Image.Uid;
                    break;
                case "Service4_Help":
                    Popup_text.Text = Help_Image.Uid;
                    break;
                case "Service5_Help":
                    Popup_text.Text = Help_Image.Uid;
                    break;
                case "Scheduler1_Help":
                    Popup_text.Text = Help_Image.Uid;
                    break;
                case "Scheduler2_Help":
                    Popup_text.Text = Help_Image.Uid;
                    break;
                case "Scheduler3_Help":
                    Popup_text.Text = Help_Image.Uid;
                    break;
                case "Scheduler4_Help":
                    Popup_text.Text = Help_Image.Uid;
                    break;
                case "Scheduler6_Help":
                    Popup_text.Text = Help_Image.Uid;
                    break;
                case "Scheduler7_Help":
                    Popup_text.Text = Help_Image.Uid;
                    break;
                case "Scheduler8_Help":
                    Popup_text.Text = Help_Image.Uid;
                    break;
                case "Scheduler9_Help":
                    Popup_text.Text = Help_Image.Uid;
                    break;
                case "Scheduler11_Help":
                    Popup_text.Text = Help_Image.Uid;
                    break;
                case "Scheduler12_Help":
                    Popup_text.Text = Help_Image.Uid;
                    break;
                case "GPact1_Help":
                    Popup_text.Text = MainWindow.localization.LocalizationElementsMap["GPact1_Help"];
                    break;
                case "GPact2_Help":
                    Popup_text.Text = MainWindow.localization.LocalizationElementsMap["GPact2_Help"];
                    break;
                case "GPact3_Help":
                    Popup_text.Text = MainWindow.localization.LocalizationElementsMap["GPact3_Help"];
                    break;
                case "ShowSyncProviderNotifications_Help":
                    Popup_text.Text = MainWindow.localization.LocalizationElementsMap["Misc1_help"];
                    break;
                case "TailoredExperiencesWithDiagnosticDataEnabled_Help":
                    Popup_text.Text = MainWindow.localization.LocalizationElementsMap["Misc2_help"];
                    break;
                default:
                    Popup_text.Text = "Temp Text";
                    break;
            }
            Popup.IsOpen = true;
        }
        private void HelpImage_MouseLeave(object sender, MouseEventArgs e)
        {
            // Leaving dims the image back to 0.5 opacity, down from the 0.9 set on mouse enter,
            // and closes the shared popup.
            Image Help_Image = sender as Image;
            Help_Image.Opacity = 0.5;

            Popup Popup = FindName("Popup") as System.Windows.Controls.Primitives.Popup;
            Popup.IsOpen = false;
        }

        // Notification count and SwitchAll Buttons placement //
        public void Notification_Base()
        {
            // Recomputes both counts from zero. Every enabled basic switch adds to the total, and
            // each enabled, checked one adds to the badge, which goes to the main window. Switches
            // disabled by a failed setup are left out of both counts.
            Notification_count_Base = 0;
            Amount_of_buttons_Base = 0;
            foreach (var toggleSwitch_name in BasePrivacyButtonCollection)
            {
                var SearchTheName = FindName(toggleSwitch_name) as ToggleSwitch;
                if (SearchTheName.IsEnabled)
                {
                    Amount_of_buttons_Base++;
                    if (SearchTheName.IsChecked == true)
                    {
                        Notification_count_Base++;
                    }
                }
            }
            MainWindow.MainGrid.BasePrivacyNotificationChange(Notification_count_Base);
            // Setup_SwitchAll_Buttons also reads the additional counts from the last
            // Notification_Additional, which this call does not refresh.
            Setup_SwitchAll_Buttons();
        }
        public void Notification_Additional()
        {
            // Same counting over AdditionalButtonCollection, feeding the additional badge. The
            // basic counts from the last Notification_Base are reused for the button decision.
            Notification_count_Additional = 0;
            Amount_of_buttons_Additional = 0;
            foreach (var toggleSwitch_name in AdditionalButtonCollection)
            {
                var SearchTheName = FindName(toggleSwitch_name) as ToggleSwitch;
                if (SearchTheName.IsEnabled)
                {
                    Amount_of_buttons_Additional++;
                    if (SearchTheName.IsChecked == true)
                    {
                        Notification_count_Additional++;
                    }
                }
            }
            MainWindow.MainGrid.AdditionalPrivacyNotificationChange(Notification_count_Additional);
            Setup_SwitchAll_Buttons();
        }
        private void Setup_SwitchAll_Buttons()
        {
            // Three cases. With nothing checked in either section, only enable-all is enabled.
            // With every counted switch checked in both sections, only disable-all is enabled. Any
            // mix enables both, for example 12 of 30 basic and 0 of 24 additional checked. Exactly
            // one case always applies, because the third catches every nonzero count that the
            // second does not.
            if (Notification_count_Base == 0 && Notification_count_Additional == 0)
            {
                DisableAll_button.IsEnabled = false;
                EnableAll_button.IsEnabled = true;
            }
            else if (Notification_count_Base == Amount_of_buttons_Base && Notification_count_Additional == Amount_of_buttons_Additional)
            {
                DisableAll_button.IsEnabled = true;
                EnableAll_button.IsEnabled = false;
            }
            else if (Notification_count_Base != 0 || Notification_count_Additional != 0)
            {
                DisableAll_button.IsEnabled = true;
                EnableAll_button.IsEnabled = true;
            }
        }

        // Localization //
        private void Localization()
        {
            // Each text is replaced only when its map entry is non-empty. An empty entry keeps the
            // text already set in markup or during setup.
            BasePrivacyLabel.Content = MainWindow.localization.LocalizationElementsMap["BaseNotificationTextBlock"] == "" ? BasePrivacyLabel.Content : MainWindow.localization.LocalizationElementsMap["BaseNotificationTextBlock"];

            LocalGroupPolicy_label.Content = MainWindow.localization.LocalizationElementsMap["LocalGroupPolicy_label"] == "" ? LocalGroupPolicy_label.Content : MainWindow.localization.LocalizationElementsMap["LocalGroupPolicy_label"];

            GP1_toggleSwitch.Header = MainWindow.localization.LocalizationElementsMap["GP1"] == "" ? GP1_toggleSwitch.Header : MainWindow.localization.LocalizationElementsMap["GP1"];
            GP2_toggleSwitch.Header = MainWindow.localization.LocalizationElementsMap["GP2"] == "" ? GP2_toggleSwitch.Header : MainWindow.localization.LocalizationElementsMap["GP2"];
            GP3_toggleSwitch.Header = MainWindow.localization.LocalizationElementsMap["GP3"] == "" ? GP3_toggleSwitch.Header : MainWindow.localization.LocalizationElementsMap["GP3"];
            GP4_toggleSwitch.Header = MainWindow.localization.LocalizationElementsMap["GP4"] == "" ? GP4_toggleSwitch.Header : MainWindow.localization.LocalizationElementsMap["GP4"];
            GP5_toggleSwitch.Header = MainWindow.localization.LocalizationElementsMap["GP5"] == "" ? GP5_toggleSwitch.Header : MainWindow.localization.LocalizationElementsMap["GP5"];
            GP6_toggleSwitch.Header = MainWindow.localization.LocalizationElementsMap["GP6"] == "" ? GP6_toggleSwitch.Header : MainWindow.localization.LocalizationElementsMap["GP6"];
            GP7_toggleSwitch.Header = MainWindow.localization.LocalizationElementsMap["GP7"] == "" ? GP7_toggleSwitch.Header : MainWindow.localization.LocalizationElementsMap["GP7"];
            GP8_toggleSwitch.Header = MainWindow.localization.LocalizationElementsMap["GP8"] == "" ? GP8_toggleSwitch.Header : MainWindow.localization.LocalizationElementsMap["GP8"];
            GP9_toggleSwitch.Header = MainWindow.localization.LocalizationElementsMap["GP9"] == "" ? GP9_toggleSwitch.Header : MainWindow.localization.LocalizationElementsMap["GP9"];
            GP10_toggleSwitch.Header = MainWindow.localization.LocalizationElementsMap["GP10"] == "" ? GP10_toggleSwitch.Header : MainWindow.localization.LocalizationElementsMap["GP10"];
            GP11_toggleSwitch.Header = MainWindow.localization.LocalizationElementsMap["GP11"] == "" ? GP11_toggleSwitch.Header : MainWindow.localization.LocalizationElementsMap["GP11"];
            GP12_toggleSwitch.Header = MainWindow.localization.LocalizationElementsMap["GP12"] == "" ? GP12_toggleSwitch.Header : MainWindow.localization.LocalizationElementsMap["GP12"];
            GP13_toggleSwitch.Header = MainWindow.localization.LocalizationElementsMap["GP13"] == "" ? GP13_toggleSwitch.Header : MainWindow.localization.LocalizationElementsMap["GP13"];
            GP14_toggleSwitch.Header = MainWindow.localization.LocalizationElementsMap["GP14"] == "" ? GP14_toggleSwitch.Header : MainWindow.localization.LocalizationElementsMap["GP14"];
            GP15_toggleSwitch.Header = MainWindow.localization.LocalizationElementsMap["GP15"] == "" ? GP15_toggleSwitch.Header : MainWindow.localization.LocalizationElementsMap["GP15"];
            GP16_toggleSwitch.Header = MainWindow.localization.LocalizationElementsMap["GP16"] == "" ? GP16_toggleSwitch.Header : MainWindow.localization.LocalizationElementsMap["GP16"];
            GP17_toggleSwitch.Header = MainWindow.localization.LocalizationElementsMap["GP17"] == "" ? GP17_toggleSwitch.Header : MainWindow.localization.LocalizationElementsMap["GP17"];
            GP18_toggleSwitch.Header = MainWindow.localization.LocalizationElementsMap["GP18"] == "" ? GP18_toggleSwitch.Header : MainWindow.localization.LocalizationElementsMap["GP18"];

            // Only the services section label is localized here. Each service switch keeps the
            // display name that SetupServiceButton put in its header.
            Services_label.Content = MainWindow.localization.LocalizationElementsMap["Services_label"] == "" ? Services_label.Content : MainWindow.localization.LocalizationElementsMap["Services_label"];

            Scheduler_label.Content = MainWindow.localization.LocalizationElementsMap["Scheduler_label"] == "" ? Scheduler_label.Content : MainWindow.localization.LocalizationElementsMap["Scheduler_label"];
            Scheduler1_toggleSwitch.Header = MainWindow.localization.LocalizationElementsMap["Scheduler1"] == "" ? Scheduler1_toggleSwitch.Header : MainWindow.localization.LocalizationElementsMap["Scheduler1"];
            Scheduler2_toggleSwitch.Header = MainWindow.localization.LocalizationElementsMap["Scheduler2"] == "" ? Scheduler2_toggleSwitch.Header : MainWindow.localization.LocalizationElementsMap["Scheduler2"];
            Scheduler3_toggleSwitch.Header = MainWindow.localization.LocalizationElementsMap["Scheduler3"] == "" ? Scheduler3_toggleSwitch.Header : MainWindow.localization.LocalizationElementsMap["Scheduler3"];
            Scheduler4_toggleSwitch.Header = MainWindow.localization.LocalizationElementsMap["Scheduler4"] == "" ? Scheduler4_toggleSwitch.Header : MainWindow.localization.LocalizationElementsMap["Scheduler4"];
            Scheduler6_toggleSwitch.Header = MainWindow.localization.LocalizationElementsMap["Scheduler6"] == "" ? Scheduler6_toggleSwitch.Header : MainWindow.localization.LocalizationElementsMap["Scheduler6"];
            Scheduler7_toggleSwitch.Header = MainWindow.localization.LocalizationElementsMap["Scheduler7"] == "" ? Scheduler7_toggleSwitch.Header : MainWindow.localization.LocalizationElementsMap["Scheduler7"];
            Scheduler8_toggleSwitch.Header = MainWindow.localization.LocalizationElementsMap["Scheduler8"] == "" ? Scheduler8_toggleSwitch.Header : MainWindow.localization.LocalizationElementsMap["Scheduler8"];
            Scheduler9_toggleSwitch.Header = MainWindow.localization.LocalizationElementsMap["Scheduler9"] == "" ? Scheduler9_toggleSwitch.Header : MainWindow.localization.LocalizationElementsMap["Scheduler9"];
            Scheduler11_toggleSwitch.Header = MainWindow.localization.LocalizationElementsMap["Scheduler11"] == "" ? Scheduler11_toggleSwitch.Header : MainWindow.localization.LocalizationElementsMap["Scheduler11"];
            Scheduler12_toggleSwitch.Header = MainWindow.localization.LocalizationElementsMap["Scheduler12"] == "" ? Scheduler12_toggleSwitch.Header : MainWindow.localization.LocalizationElementsMap["Scheduler12"];

            AdditionalPrivacyLabel.Content = MainWindow.localization.LocalizationElementsMap["AdditionalNotificationTextBlock"] == "" ? AdditionalPrivacyLabel.Content : MainWindow.localization.LocalizationElementsMap["AdditionalNotificationTextBlock"];
            LocalGroupPolicyApp_label.Content = MainWindow.localization.LocalizationElementsMap["LocalGroupPolicyApp_label"] == "" ? LocalGroupPolicyApp_label.Content : MainWindow.localization.LocalizationElementsMap["LocalGroupPolicyApp_label"];
            GPapp1_toggleSwitch.Header = MainWindow.localization.LocalizationElementsMap["GPapp1"] == "" ? GPapp1_toggleSwitch.Header : MainWindow.localization.LocalizationElementsMap["GPapp1"];
            GPapp2_toggleSwitch.Header = MainWindow.localization.LocalizationElementsMap["GPapp2"] == "" ? GPapp2_toggleSwitch.Header : MainWindow.localization.LocalizationElementsMap["GPapp2"];
            GPapp3_toggleSwitch.Header = MainWindow.localization.LocalizationElementsMap["GPapp3"] == "" ? GPapp3_toggleSwitch.Header : MainWindow.localization.LocalizationElementsMap["GPapp3"];
            GPapp4_toggleSwitch.Header = MainWindow.localization.LocalizationElementsMap["GPapp4"] == "" ? GPapp4_toggleSwitch.Header : MainWindow.localization.LocalizationElementsMap["GPapp4"];
            GPapp5_toggleSwitch.Header = MainWindow.localization.LocalizationElementsMap["GPapp5"] == "" ? GPapp5_toggleSwitch.Header : MainWindow.localization.LocalizationElementsMap["GPapp5"];
            GPapp6_toggleSwitch.Header = MainWindow.localization.LocalizationElementsMap["GPapp6"] == "" ? GPapp6_toggleSwitch.Header : MainWindow.localization.LocalizationElementsMap["GPapp6"];
            GPapp7_toggleSwitch.Header = MainWindow.localization.LocalizationElementsMap["GPapp7"] == "" ? GPapp7_toggleSwitch.Header : MainWindow.localization.LocalizationElementsMap["GPapp7"];
            GPapp8_toggleSwitch.Header = MainWindow.localization.LocalizationElementsMap["GPapp8"] == "" ? GPapp8_toggleSwitch.Header : MainWindow.localization.LocalizationElementsMap["GPapp8"];
            GPapp9_toggleSwitch.Header = MainWindow.localization.LocalizationElementsMap["GPapp9"] == "" ? GPapp9_toggleSwitch.Header : MainWindow.localization.LocalizationElementsMap["GPapp9"];
            GPapp10_toggleSwitch.Header = MainWindow.localization.LocalizationElementsMap["GPapp10"] == "" ? GPapp10_toggleSwitch.Header : MainWindow.localization.LocalizationElementsMap["GPapp10"];
            GPapp11_toggleSwitch.Header = MainWindow.localization.LocalizationElementsMap["GPapp11"] == "" ? GPapp11_toggleSwitch.Header : MainWindow.localization.LocalizationElementsMap["GPapp11"];
            GPapp12_toggleSwitch.Header = MainWindow.localization.LocalizationElementsMap["GPapp12"] == "" ? GPapp12_toggleSwitch.Header : MainWindow.localization.LocalizationElementsMap["GPapp12"];
            GPapp13_toggleSwitch.Header = MainWindow.localization.LocalizationElementsMap["GPapp13"] == "" ? GPapp13_toggleSwitch.Header : MainWindow.localization.LocalizationElementsMap["GPapp13"];
            GPapp14_toggleSwitch.Header = MainWindow.localization.LocalizationElementsMap["GPapp14"] == "" ? GPapp14_toggleSwitch.Header : MainWindow.localization.LocalizationElementsMap["GPapp14"];
            GPapp15_toggleSwitch.Header = MainWindow.localization.LocalizationElementsMap["GPapp15"] == "" ? GPapp15_toggleSwitch.Header : MainWindow.localization.LocalizationElementsMap["GPapp15"];
            GPapp16_toggleSwitch.Header = MainWindow.localization.LocalizationElementsMap["GPapp16"] == "" ? GPapp16_toggleSwitch.Header : MainWindow.localization.LocalizationElementsMap["GPapp16"];
            GPapp17_toggleSwitch.Header = MainWindow.localization.LocalizationElementsMap["GPapp17"] == "" ? GPapp17_toggleSwitch.Header : MainWindow.localization.LocalizationElementsMap["GPapp17"];
            GPapp18_toggleSwitch.Header = MainWindow.localization.LocalizationElementsMap["GPapp18"] == "" ? GPapp18_toggleSwitch.Header : MainWindow.localization.LocalizationElementsMap["GPapp18"];
            GPapp19_toggleSwitch.Header = MainWindow.localization.LocalizationElementsMap["GPapp19"] == "" ? GPapp19_toggleSwitch.Header : MainWindow.localization.LocalizationElementsMap["GPapp19"];

            LocalGroupPolicyActivity_label.Content = MainWindow.localization.LocalizationElementsMap["LocalGroupPolicyActivity_label"] == "" ? LocalGroupPolicyActivity_label.Content : MainWindow.localization.LocalizationElementsMap["LocalGroupPolicyActivity_label"];
            GPact1_toggleSwitch.Header = MainWindow.localization.LocalizationElementsMap["GPact1"] == "" ? GPact1_toggleSwitch.Header : MainWindow.localization.LocalizationElementsMap["GPact1"];
            GPact2_toggleSwitch.Header = MainWindow.localization.LocalizationElementsMap["GPact2"] == "" ? GPact2_toggleSwitch.Header : MainWindow.localization.LocalizationElementsMap["GPact2"];
            GPact3_toggleSwitch.Header = MainWindow.localization.LocalizationElementsMap["GPact3"] == "" ? GPact3_toggleSwitch.Header : MainWindow.localization.LocalizationElementsMap["GPact3"];

            Misc_label.Content = MainWindow.localization.LocalizationElementsMap["Misc_label"] == "" ? Misc_label.Content : MainWindow.localization.LocalizationElementsMap["Misc_label"];
            ShowSyncProviderNotifications_toggleSwitch.Header = MainWindow.localization.LocalizationElementsMap["Misc1"] == "" ? ShowSyncProviderNotifications_toggleSwitch.Header : MainWindow.localization.LocalizationElementsMap["Misc1"];
            TailoredExperiencesWithDiagnosticDataEnabled_toggleSwitch.Header = MainWindow.localization.LocalizationElementsMap["Misc2"] == "" ? TailoredExperiencesWithDiagnosticDataEnabled_toggleSwitch.Header : MainWindow.localization.LocalizationElementsMap["Misc2"];
 
            // The disable-all label and button share the "ButtonDisableAll" key. The enable-all
            // button uses "ButtonDefault".
            DisableAll_label.Content = MainWindow.localization.LocalizationElementsMap["ButtonDisableAll"] == "" ? DisableAll_label.Content : MainWindow.localization.LocalizationElementsMap["ButtonDisableAll"];
            GP9_Security_Checker.Content = MainWindow.localization.LocalizationElementsMap["GP9_Security_Checker"] == "" ? GP9_Security_Checker.Content : MainWindow.localization.LocalizationElementsMap["GP9_Security_Checker"];
            Additional_Privacy_Checker.Content = MainWindow.localization.LocalizationElementsMap["Additional_Privacy_Checker"] == "" ? Additional_Privacy_Checker.Content : MainWindow.localization.LocalizationElementsMap["Additional_Privacy_Checker"];
            DisableAll_button.Content = MainWindow.localization.LocalizationElementsMap["ButtonDisableAll"] == "" ? DisableAll_button.Content : MainWindow.localization.LocalizationElementsMap["ButtonDisableAll"];
            EnableAll_button.Content = MainWindow.localization.LocalizationElementsMap["ButtonDefault"] == "" ? EnableAll_button.Content : MainWindow.localization.LocalizationElementsMap["ButtonDefault"];
        }

        // Scroll to bottom //
        private void ScrollToBottomBorder_MouseLeftButtonDown(object sender, RoutedEventArgs e)
        {
            // Declared with RoutedEventArgs so it can handle mouse and key events alike. A key
            // event other than Space or Return is ignored, and any other event scrolls the list to
            // its end.
            if (e.ToString() == "System.Windows.Input.KeyEventArgs")
            {
                KeyEventArgs keyBoard = e as KeyEventArgs;

                if (keyBoard.Key.ToString() != "Space" && keyBoard.Key.ToString() != "Return")
                {
                    return;
                }
            }

            ScrollBar.ScrollToBottom();
        }
    }
}
