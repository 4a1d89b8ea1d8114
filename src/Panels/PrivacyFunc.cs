using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using Microsoft.Win32;
using PELRETEC.Controls;
using PELRETEC.Helpers;

namespace PELRETEC.Panels
{
    public class PrivacyFunc
    {
        //Controls assigned by the Privacy panel.
        public StackPanel BaseGpStackPanel;
        public StackPanel BaseMsOfficeStackPanel;
        public StackPanel BaseMsEdgeStackPanel;
        public StackPanel BaseServicesStackPanel;
        public StackPanel BaseSchedulerStackPanel;
        public StackPanel AdvancedGpStackPanel;
        public StackPanel AdvancedAppsStackPanel;
        public StackPanel AdvancedServicesStackPanel;
        public StackPanel AdvancedMiscStackPanel;
        public StackPanel ExperimentalListStackPanel;
        public StackPanel WindowsUpdateStackPanel;
        public WrapPanel MsOfficeWrap;
        public WrapPanel MsEdgeWrap;
        public Grid DisableAllSecurityPanel;
        public CheckBox Gp9SecurityChecker;
        public CheckBox AdvancedPrivacyChecker;
        public PelretecPopup Popup;

        // The panel counts these before Setup has run, so they exist from the start.
        public List<PelretecSwitch> RecommendedAutomationList = new List<PelretecSwitch>();
        public List<PelretecSwitch> AdvancedAutomationList = new List<PelretecSwitch>();
        public List<PelretecSwitch> WindowsUpdateAutomationList = new List<PelretecSwitch>();

        // The switches a bulk action changes, and whether it turns them off.
        private List<PelretecSwitch> _switchList = new List<PelretecSwitch>();
        private bool _disableAll;

        public void Setup()
        {
            // Without a local group policy object (e.g. Home editions) policies go to the registry.
            if (!MainWindow.Helper.reg4gp)
            {
                try
                {
                    MainWindow.Helper.Gpo.Init();
                }
                catch
                {
                    MainWindow.Helper.reg4gp = true;
                }
            }

            // Telemetry at the security level applies to Enterprise (LTSB/LTSC too) and Education.
            var edition = MainWindow.Helper.WinEditionID ?? "";
            if (MainWindow.Helper.WinVersion >= WinVersionEnum.Win10 && (edition.Contains("Enterprise") || edition.Contains("Education")))
            {
                DisableAllSecurityPanel.Visibility = Visibility.Visible;
                if (MainWindow.Helper.security) Gp9SecurityChecker.IsChecked = true;
            }
            else
            {
                DisableAllSecurityPanel.Visibility = Visibility.Collapsed;
            }

            // Group Policy: Windows
            Add(PelretecSwitchGrid.BaseGp, AutomationList.Base,
                new PelretecSwitch(SwitchTypeEnum.Gp, "CEIPEnable") { SwitchParameters = Gp(@"SOFTWARE\Policies\Microsoft\SQMClient\Windows", "CEIPEnable", 0), OsSupport = WinVersionEnum.Win7 },
                new PelretecSwitch(SwitchTypeEnum.Gp, "DisableCustomerImprovementProgram") { SwitchParameters = Gp(@"SOFTWARE\Policies\Microsoft\Internet Explorer\SQM", "DisableCustomerImprovementProgram", 0), OsSupport = WinVersionEnum.Win7 },
                new PelretecSwitch(SwitchTypeEnum.Gp, "CEIP") { SwitchParameters = Gp(@"SOFTWARE\Policies\Microsoft\Messenger\Client", "CEIP", 2) },
                new PelretecSwitch(SwitchTypeEnum.Gp, "AllowCortana") { SwitchParameters = Gp(@"SOFTWARE\Policies\Microsoft\Windows\Windows Search", "AllowCortana", 0), OsSupport = WinVersionEnum.Win10 },
                new PelretecSwitch(SwitchTypeEnum.Gp, "AllowSearchToUseLocation") { SwitchParameters = Gp(@"SOFTWARE\Policies\Microsoft\Windows\Windows Search", "AllowSearchToUseLocation", 0), OsSupport = WinVersionEnum.Win10 },
                new PelretecSwitch(SwitchTypeEnum.Gp, "WindowsErrorReporting") { SwitchParameters = Gp(@"SOFTWARE\Policies\Microsoft\Windows\Windows Error Reporting", "Disabled", 1) },
                new PelretecSwitch(SwitchTypeEnum.Gp, "DisableUAR") { SwitchParameters = Gp(@"SOFTWARE\Policies\Microsoft\Windows\AppCompat", "DisableUAR", 1), OsSupport = WinVersionEnum.Win7 },
                new PelretecSwitch(SwitchTypeEnum.Gp, "DisableInventory") { SwitchParameters = Gp(@"SOFTWARE\Policies\Microsoft\Windows\AppCompat", "DisableInventory", 1), OsSupport = WinVersionEnum.Win7 },
                // Off is Security (0), or Basic (1) through the second option.
                new PelretecSwitch(SwitchTypeEnum.Gp, "AllowTelemetry") { SwitchParameters = new SwitchParameters { Section = SectionEnum.Machine, Path = @"SOFTWARE\Policies\Microsoft\Windows\DataCollection", Name = "AllowTelemetry", ValueOff = 0, ValueOff2 = 1 }, OsSupport = WinVersionEnum.Win10, AltHeaderWin = WinVersionEnum.Win11 },
                new PelretecSwitch(SwitchTypeEnum.Gp, "RestrictImplicitCollection") { SwitchParameters = new SwitchParameters { Section = SectionEnum.Machine, Path = @"SOFTWARE\Policies\Microsoft\InputPersonalization", Name = "RestrictImplicitTextCollection", Name2 = "RestrictImplicitInkCollection", ValueOff = 1 } },
                new PelretecSwitch(SwitchTypeEnum.Gp, "AllowInputPersonalization") { SwitchParameters = Gp(@"SOFTWARE\Policies\Microsoft\InputPersonalization", "AllowInputPersonalization", 0), OsSupport = WinVersionEnum.Win10, AltHeaderBuild = new List<int> { 1809 }, AltHelpBuild = new List<int> { 1809 } },
                new PelretecSwitch(SwitchTypeEnum.Gp, "AllowLinguisticDataCollection") { SwitchParameters = Gp(@"SOFTWARE\Policies\Microsoft\Windows\TextInput", "AllowLinguisticDataCollection", 0), OsSupport = WinVersionEnum.Win10, W10BuildSupport = 1803 },
                new PelretecSwitch(SwitchTypeEnum.Gp, "ScenarioExecutionEnabled") { SwitchParameters = Gp(@"SOFTWARE\Policies\Microsoft\Windows\WDI\{9c5a40da-b965-4fc3-8781-88dd50a6299d}", "ScenarioExecutionEnabled", 0) },
                new PelretecSwitch(SwitchTypeEnum.Gp, "DisableQueryRemoteServer") { SwitchParameters = Gp(@"SOFTWARE\Policies\Microsoft\Windows\ScriptedDiagnosticsProvider\Policy", "DisableQueryRemoteServer", 0), OsSupport = WinVersionEnum.Win7 },
                new PelretecSwitch(SwitchTypeEnum.Gp, "AdvertisingInfo") { SwitchParameters = Gp(@"SOFTWARE\Policies\Microsoft\Windows\AdvertisingInfo", "DisabledByGroupPolicy", 1), OsSupport = WinVersionEnum.Win81 },
                new PelretecSwitch(SwitchTypeEnum.Gp, "DisableContentFileUpdates") { SwitchParameters = Gp(@"SOFTWARE\Policies\Microsoft\SearchCompanion", "DisableContentFileUpdates", 1) },
                new PelretecSwitch(SwitchTypeEnum.Gp, "DisableWindowsConsumerFeatures") { SwitchParameters = Gp(@"SOFTWARE\Policies\Microsoft\Windows\CloudContent", "DisableWindowsConsumerFeatures", 1), OsSupport = WinVersionEnum.Win10 });

            // Group Policy: MS Office (user policies of Office 2016 and later)
            if (MainWindow.Helper.NoMOcheck || MainWindow.Helper.Reg.RegistryOpenSubKey(SectionEnum.User, @"Software\Microsoft\Office\16.0") != null)
                Add(PelretecSwitchGrid.BaseMsOffice, AutomationList.Base,
                    new PelretecSwitch(SwitchTypeEnum.Gp, "qmenable") { SwitchParameters = Gp(@"Software\Policies\Microsoft\Office\16.0\Common", "qmenable", 0, SectionEnum.User) },
                    new PelretecSwitch(SwitchTypeEnum.Gp, "sendtelemetry") { SwitchParameters = Gp(@"Software\Policies\Microsoft\Office\Common\ClientTelemetry", "sendtelemetry", 3, SectionEnum.User) },
                    new PelretecSwitch(SwitchTypeEnum.Gp, "sendcustomerdata") { SwitchParameters = Gp(@"Software\Policies\Microsoft\Office\16.0\Common", "sendcustomerdata", 0, SectionEnum.User) });
            else
                MsOfficeWrap.Visibility = Visibility.Collapsed;

            // Group Policy: MS Edge (Chromium)
            if (MainWindow.Helper.NoMOcheck || File.Exists($@"{Environment.GetFolderPath(Environment.SpecialFolder.ProgramFilesX86)}\Microsoft\Edge\Application\msedge.exe"))
                Add(PelretecSwitchGrid.BaseMsEdge, AutomationList.Base,
                    new PelretecSwitch(SwitchTypeEnum.Gp, "AddressBarMicrosoftSearchInBingProviderEnabled") { SwitchParameters = Gp(@"SOFTWARE\Policies\Microsoft\Edge", "AddressBarMicrosoftSearchInBingProviderEnabled", 0), OsSupport = WinVersionEnum.Win7 },
                    new PelretecSwitch(SwitchTypeEnum.Gp, "AlternateErrorPagesEnabled") { SwitchParameters = Gp(@"SOFTWARE\Policies\Microsoft\Edge", "AlternateErrorPagesEnabled", 0), OsSupport = WinVersionEnum.Win7 },
                    new PelretecSwitch(SwitchTypeEnum.Gp, "AutofillAddressEnabled") { SwitchParameters = Gp(@"SOFTWARE\Policies\Microsoft\Edge", "AutofillAddressEnabled", 0), OsSupport = WinVersionEnum.Win7 },
                    new PelretecSwitch(SwitchTypeEnum.Gp, "AutofillCreditCardEnabled") { SwitchParameters = Gp(@"SOFTWARE\Policies\Microsoft\Edge", "AutofillCreditCardEnabled", 0), OsSupport = WinVersionEnum.Win7 },
                    new PelretecSwitch(SwitchTypeEnum.Gp, "NetworkPredictionOptions") { SwitchParameters = Gp(@"SOFTWARE\Policies\Microsoft\Edge", "NetworkPredictionOptions", 2), OsSupport = WinVersionEnum.Win7 },
                    new PelretecSwitch(SwitchTypeEnum.Gp, "PersonalizationReportingEnabled") { SwitchParameters = Gp(@"SOFTWARE\Policies\Microsoft\Edge", "PersonalizationReportingEnabled", 0), OsSupport = WinVersionEnum.Win7 });
            else
                MsEdgeWrap.Visibility = Visibility.Collapsed;

            // Services
            Add(PelretecSwitchGrid.BaseServices, AutomationList.Base,
                new PelretecSwitch(SwitchTypeEnum.Service, "DiagTrack") { SwitchParameters = Service("DiagTrack", 2, true) },
                new PelretecSwitch(SwitchTypeEnum.Service, "dhscs") { SwitchParameters = Service("diagnosticshub.standardcollector.service", 3) },
                new PelretecSwitch(SwitchTypeEnum.Service, "dmwappushservice") { SwitchParameters = Service("dmwappushservice", 3) },
                new PelretecSwitch(SwitchTypeEnum.Service, "DcpSvc") { SwitchParameters = Service("DcpSvc", 3) },
                new PelretecSwitch(SwitchTypeEnum.Service, "WMPNetworkSvc") { SwitchParameters = Service("WMPNetworkSvc", 3) });

            // Task Scheduler. Four of them also deny running their program when off.
            Add(PelretecSwitchGrid.BaseScheduler, AutomationList.Base,
                SchedulerTask("Consolidator", @"Microsoft\Windows\Customer Experience Improvement Program", "Consolidator", "Off also denies running wsqmcons.exe."),
                SchedulerTask("KernelCeipTask", @"Microsoft\Windows\Customer Experience Improvement Program", "KernelCeipTask"),
                SchedulerTask("UsbCeip", @"Microsoft\Windows\Customer Experience Improvement Program", "UsbCeip"),
                SchedulerTask("BthSQM", @"Microsoft\Windows\Customer Experience Improvement Program", "BthSQM"),
                SchedulerTask("SqmTasks", @"Microsoft\Windows\PI", "Sqm-Tasks"),
                SchedulerTask("BackgroundUploadTask", @"Microsoft\Windows\SettingSync", "BackgroundUploadTask"),
                SchedulerTask("Proxy", @"Microsoft\Windows\Autochk", "Proxy"),
                SchedulerTask("MCA", @"Microsoft\Windows\Application Experience", "Microsoft Compatibility Appraiser", "Off also denies running compattelrunner.exe and DiagTrackRunner.exe."),
                SchedulerTask("ProgramDataUpdater", @"Microsoft\Windows\Application Experience", "ProgramDataUpdater"),
                SchedulerTask("AitAgent", @"Microsoft\Windows\Application Experience", "AitAgent", "Off also denies running aitagent.exe."),
                SchedulerTask("DiskDiagnosticDataCollector", @"Microsoft\Windows\DiskDiagnostic", "Microsoft-Windows-DiskDiagnosticDataCollector"),
                SchedulerTask("GatherNetworkInfo", @"Microsoft\Windows\NetTrace", "GatherNetworkInfo"),
                SchedulerTask("DeviceCensus", @"Microsoft\Windows\Device Information", "Device", "Off also denies running devicecensus.exe."));

            // Advanced: Group Policy
            Add(PelretecSwitchGrid.AdvancedGp, AutomationList.Advanced,
                new PelretecSwitch(SwitchTypeEnum.Gp, "PublishUserActivities") { SwitchParameters = Gp(@"SOFTWARE\Policies\Microsoft\Windows\System", "PublishUserActivities", 0), OsSupport = WinVersionEnum.Win10, W10BuildSupport = 1803 },
                new PelretecSwitch(SwitchTypeEnum.Gp, "UploadUserActivities") { SwitchParameters = Gp(@"SOFTWARE\Policies\Microsoft\Windows\System", "UploadUserActivities", 0), OsSupport = WinVersionEnum.Win10, W10BuildSupport = 1803 },
                new PelretecSwitch(SwitchTypeEnum.Gp, "EnableActivityFeed") { SwitchParameters = Gp(@"SOFTWARE\Policies\Microsoft\Windows\System", "EnableActivityFeed", 0), OsSupport = WinVersionEnum.Win10, W10BuildSupport = 1803 },
                new PelretecSwitch(SwitchTypeEnum.Gp, "AllowCrossDeviceClipboard") { SwitchParameters = Gp(@"SOFTWARE\Policies\Microsoft\Windows\System", "AllowCrossDeviceClipboard", 0), OsSupport = WinVersionEnum.Win10, W10BuildSupport = 1809 },
                new PelretecSwitch(SwitchTypeEnum.Gp, "AllowDeviceNameInTelemetry") { SwitchParameters = Gp(@"SOFTWARE\Policies\Microsoft\Windows\DataCollection", "AllowDeviceNameInTelemetry", 0), OsSupport = WinVersionEnum.Win10, W10BuildSupport = 1803 },
                new PelretecSwitch(SwitchTypeEnum.Gp, "DisableSettingSync") { SwitchParameters = Gp(@"SOFTWARE\Policies\Microsoft\Windows\SettingSync", "DisableSettingSync", 2), OsSupport = WinVersionEnum.Win8 },
                new PelretecSwitch(SwitchTypeEnum.Gp, "DisableFileSyncNGSC") { SwitchParameters = Gp(@"SOFTWARE\Policies\Microsoft\Windows\OneDrive", "DisableFileSyncNGSC", 1), OsSupport = WinVersionEnum.Win8 },
                new PelretecSwitch(SwitchTypeEnum.Gp, "DisableAntiSpyware") { SwitchParameters = Gp(@"SOFTWARE\Policies\Microsoft\Windows Defender", "DisableAntiSpyware", 1), OsSupport = WinVersionEnum.Win8 },
                new PelretecSwitch(SwitchTypeEnum.Gp, "AllowClipboardHistory") { SwitchParameters = Gp(@"SOFTWARE\Policies\Microsoft\Windows\System", "AllowClipboardHistory", 0), OsSupport = WinVersionEnum.Win10, W10BuildSupport = 1809 },
                new PelretecSwitch(SwitchTypeEnum.Gp, "EnableSmartScreen") { SwitchParameters = Gp(@"SOFTWARE\Policies\Microsoft\Windows\System", "EnableSmartScreen", 0), OsSupport = WinVersionEnum.Win8 });

            // Advanced: App permissions, 2 = force deny
            Add(PelretecSwitchGrid.AdvancedApps, AutomationList.Advanced,
                AppPrivacy("LetAppsAccessAccountInfo"),
                AppPrivacy("LetAppsAccessCalendar"),
                AppPrivacy("LetAppsAccessCallHistory"),
                AppPrivacy("LetAppsAccessCamera"),
                AppPrivacy("LetAppsAccessContacts"),
                AppPrivacy("LetAppsAccessEmail"),
                AppPrivacy("LetAppsAccessGazeInput", 1803),
                AppPrivacy("LetAppsAccessLocation"),
                AppPrivacy("LetAppsAccessMessaging"),
                AppPrivacy("LetAppsAccessMicrophone"),
                AppPrivacy("LetAppsAccessMotion"),
                AppPrivacy("LetAppsAccessNotifications"),
                AppPrivacy("LetAppsAccessPhone"),
                AppPrivacy("LetAppsAccessRadios"),
                AppPrivacy("LetAppsAccessTasks", 1703),
                AppPrivacy("LetAppsAccessTrustedDevices"),
                AppPrivacy("LetAppsGetDiagnosticInfo", 1703),
                new PelretecSwitch(SwitchTypeEnum.Gp, "LetAppsRunInBackground") { SwitchParameters = Gp(@"SOFTWARE\Policies\Microsoft\Windows\AppPrivacy", "LetAppsRunInBackground", 2), OsSupport = WinVersionEnum.Win10, W10BuildSupport = 1703, WarningText = "Apps that can't run in the background may stop showing notifications and updating their tiles." },
                new PelretecSwitch(SwitchTypeEnum.Gp, "LetAppsSyncWithDevices") { SwitchParameters = Gp(@"SOFTWARE\Policies\Microsoft\Windows\AppPrivacy", "LetAppsSyncWithDevices", 2), OsSupport = WinVersionEnum.Win10, AltHeaderBuild = new List<int> { 1709 } },
                AppPrivacy("LetAppsActivateWithVoice", 1903),
                AppPrivacy("LetAppsActivateWithVoiceAboveLock", 1903),
                AppPrivacy("LetAppsAccessBackgroundSpatialPerception", 1903));

            // Advanced: Services. The per-user services get their start type set on the template.
            Add(PelretecSwitchGrid.AdvancedServices, AutomationList.Advanced,
                new PelretecSwitch(SwitchTypeEnum.Service, "CDPUserSvc") { SwitchParameters = Service("CDPUserSvc", 2, false, true), OsSupport = WinVersionEnum.Win10 },
                new PelretecSwitch(SwitchTypeEnum.Service, "OneSyncSvc") { SwitchParameters = Service("OneSyncSvc", 2, false, true), OsSupport = WinVersionEnum.Win10 },
                new PelretecSwitch(SwitchTypeEnum.Service, "PimIndexMaintenanceSvc") { SwitchParameters = Service("PimIndexMaintenanceSvc", 3, false, true), OsSupport = WinVersionEnum.Win10 },
                new PelretecSwitch(SwitchTypeEnum.Service, "UnistoreSvc") { SwitchParameters = Service("UnistoreSvc", 3, false, true), OsSupport = WinVersionEnum.Win10 },
                new PelretecSwitch(SwitchTypeEnum.Service, "UserDataSvc") { SwitchParameters = Service("UserDataSvc", 3, false, true), OsSupport = WinVersionEnum.Win10 },
                new PelretecSwitch(SwitchTypeEnum.Service, "MessagingService") { SwitchParameters = Service("MessagingService", 3, false, true), OsSupport = WinVersionEnum.Win10 },
                new PelretecSwitch(SwitchTypeEnum.Service, "WpnUserService") { SwitchParameters = Service("WpnUserService", 2, false, true), OsSupport = WinVersionEnum.Win10 });

            // Advanced: Miscellaneous (the panel shows it from 1809)
            Add(PelretecSwitchGrid.AdvancedMisc, AutomationList.Advanced,
                new PelretecSwitch(SwitchTypeEnum.Registry, "ShowSyncProviderNotifications") { SwitchParameters = Reg(@"SOFTWARE\Microsoft\Windows\CurrentVersion\Explorer\Advanced", "ShowSyncProviderNotifications", 1, 0, true), OsSupport = WinVersionEnum.Win10, W10BuildSupport = 1809 },
                new PelretecSwitch(SwitchTypeEnum.Registry, "TailoredExperiencesWithDiagnosticDataEnabled") { SwitchParameters = Reg(@"Software\Microsoft\Windows\CurrentVersion\Privacy", "TailoredExperiencesWithDiagnosticDataEnabled", 1, 0, false), OsSupport = WinVersionEnum.Win10, W10BuildSupport = 1809 },
                new PelretecSwitch(SwitchTypeEnum.Registry, "StartTrackProgs") { SwitchParameters = Reg(@"Software\Microsoft\Windows\CurrentVersion\Explorer\Advanced", "Start_TrackProgs", 1, 0, true), OsSupport = WinVersionEnum.Win10, W10BuildSupport = 1809 },
                new PelretecSwitch(SwitchTypeEnum.Registry, "HttpAcceptLanguageOptOut") { SwitchParameters = Reg(@"Control Panel\International\User Profile", "HttpAcceptLanguageOptOut", 0, 1, true), OsSupport = WinVersionEnum.Win10, W10BuildSupport = 1809 });

            // Windows Update
            Add(PelretecSwitchGrid.WindowsUpdate, AutomationList.WinUpdate,
                new PelretecSwitch(SwitchTypeEnum.Gp, "WUGP") { SwitchParameters = Gp(@"Software\Microsoft\Windows\CurrentVersion\Policies\WindowsUpdate", "DisableWindowsUpdateAccess", 1, SectionEnum.User) },
                new PelretecSwitch(SwitchTypeEnum.Service, "wuauserv") { SwitchParameters = Service("wuauserv", 3) },
                // Its start type can't be changed through the service manager, only in the registry.
                new PelretecSwitch(SwitchTypeEnum.Service, "WaaSMedicSvc") { SwitchParameters = Service("WaaSMedicSvc", 3, false, true) },
                new PelretecSwitch(SwitchTypeEnum.Service, "UsoSvc") { SwitchParameters = Service("UsoSvc", 2) },
                SchedulerTask("WaaSMedicTask", @"Microsoft\Windows\WaaSMedic", "PerformRemediation"),
                SchedulerTask("ScheduleScanStaticTask", @"Microsoft\Windows\UpdateOrchestrator", "Schedule Scan Static Task"));

            // Experimental
            if (MainWindow.Helper.proMode)
                Add(PelretecSwitchGrid.Experimental, AutomationList.Pro,
                    new PelretecSwitch(SwitchTypeEnum.Pro, "TakeOwnership") { Header = "Take ownership (context menu)", SwitchParameters = new SwitchParameters { ButtonNumber = 1 } },
                    new PelretecSwitch(SwitchTypeEnum.Pro, "InkingTypingPersonalization") { Header = "Inking & typing personalization", SwitchParameters = new SwitchParameters { ButtonNumber = 2 } });

            // Custom switches from Constructor.json/.ini join the advanced sections.
            var extensionFile = new HelperExtensionFile();
            extensionFile.ReadExtensionFile();
            foreach (var customSwitch in extensionFile.CustomSwitches)
            {
                var grid = customSwitch.Type == SwitchTypeEnum.Gp ? PelretecSwitchGrid.AdvancedGp
                    : customSwitch.Type == SwitchTypeEnum.Service ? PelretecSwitchGrid.AdvancedServices
                    : PelretecSwitchGrid.AdvancedMisc;
                Add(grid, AutomationList.Advanced,
                    new PelretecSwitch(customSwitch.Type, customSwitch.Id) { Header = customSwitch.Header, HelpText = customSwitch.Description, SwitchParameters = customSwitch.Params });
            }
        }

        #region Switch definitions

        private static SwitchParameters Gp(string path, string name, int valueOff, SectionEnum section = SectionEnum.Machine)
        {
            return new SwitchParameters { Section = section, Path = path, Name = name, ValueOff = valueOff };
        }

        private static SwitchParameters Service(string name, byte defaultStartup, bool defaultRun = false, bool nameWithSpace = false)
        {
            return new SwitchParameters { Name = name, DefaultStartup = defaultStartup, DefaultRun = defaultRun, NameWithSpace = nameWithSpace };
        }

        /// <summary>
        /// A task is headed by its name.
        /// </summary>
        private static PelretecSwitch SchedulerTask(string id, string path, string name, string warningText = null)
        {
            return new PelretecSwitch(SwitchTypeEnum.Scheduler, id) { Header = name, SwitchParameters = new SwitchParameters { Path = path, Name = name }, WarningText = warningText };
        }

        private static SwitchParameters Reg(string path, string name, int valueOn, int valueOff, bool forceCreation)
        {
            return new SwitchParameters { Section = SectionEnum.User, Path = path, Name = name, ValueOn = valueOn, ValueOff = valueOff, ValueKind = RegistryValueKind.DWord, ForceCreation = forceCreation };
        }

        private static PelretecSwitch AppPrivacy(string id, int build = 0)
        {
            return new PelretecSwitch(SwitchTypeEnum.Gp, id) { SwitchParameters = Gp(@"SOFTWARE\Policies\Microsoft\Windows\AppPrivacy", id, 2), OsSupport = WinVersionEnum.Win10, W10BuildSupport = build };
        }

        /// <summary>
        /// Sets the switches up in their panel and adds them to their automation list (none for
        /// Pro).
        /// </summary>
        private void Add(PelretecSwitchGrid grid, AutomationList list, params PelretecSwitch[] switches)
        {
            foreach (var pelretecSwitch in switches)
            {
                pelretecSwitch.SwitchGrid = grid;
                pelretecSwitch.AutomationList = list;
                pelretecSwitch.Popup = Popup;
                pelretecSwitch.Setup(Panel(grid));
                List(list)?.Add(pelretecSwitch);
            }
        }

        private StackPanel Panel(PelretecSwitchGrid grid)
        {
            switch (grid)
            {
                case PelretecSwitchGrid.BaseGp: return BaseGpStackPanel;
                case PelretecSwitchGrid.BaseMsOffice: return BaseMsOfficeStackPanel;
                case PelretecSwitchGrid.BaseMsEdge: return BaseMsEdgeStackPanel;
                case PelretecSwitchGrid.BaseServices: return BaseServicesStackPanel;
                case PelretecSwitchGrid.BaseScheduler: return BaseSchedulerStackPanel;
                case PelretecSwitchGrid.AdvancedGp: return AdvancedGpStackPanel;
                case PelretecSwitchGrid.AdvancedApps: return AdvancedAppsStackPanel;
                case PelretecSwitchGrid.AdvancedServices: return AdvancedServicesStackPanel;
                case PelretecSwitchGrid.AdvancedMisc: return AdvancedMiscStackPanel;
                case PelretecSwitchGrid.Experimental: return ExperimentalListStackPanel;
                default: return WindowsUpdateStackPanel;
            }
        }

        private List<PelretecSwitch> List(AutomationList list)
        {
            switch (list)
            {
                case AutomationList.Base: return RecommendedAutomationList;
                case AutomationList.Advanced: return AdvancedAutomationList;
                case AutomationList.WinUpdate: return WindowsUpdateAutomationList;
                default: return null;
            }
        }

        #endregion

        #region Switch all

        public void EnableAll_Click()
        {
            SwitchAll(RecommendedAutomationList, false, 1, Worker_CompletedBase);
        }

        public void DisableAll_Click()
        {
            SwitchAll(RecommendedAutomationList, true, 1, Worker_CompletedBase);
        }

        public void AdvancedEnableAllButton_Click(object sender, RoutedEventArgs e)
        {
            SwitchAll(AdvancedAutomationList, false, 2, Worker_Completed);
        }

        public void AdvancedDisableAllButton_Click(object sender, RoutedEventArgs e)
        {
            SwitchAll(AdvancedAutomationList, true, 2, Worker_Completed);
        }

        /// <summary>
        /// The panel has made its switch non-clickable; Worker_CompletedWinUpdate makes it
        /// clickable again.
        /// </summary>
        public void WinUpdate_Click(bool enable)
        {
            SwitchAll(WindowsUpdateAutomationList, !enable, 4, Worker_CompletedWinUpdate);
        }

        /// <summary>
        /// Switches, one by one on a background worker, the enabled switches of the list that are
        /// not yet in the wanted state. Header picks the progress title (1 base, 2 advanced, 4
        /// Windows Update).
        /// </summary>
        private void SwitchAll(List<PelretecSwitch> list, bool disable, byte header, RunWorkerCompletedEventHandler completed)
        {
            _disableAll = disable;
            _switchList = list.Where(pelretecSwitch => pelretecSwitch.SwitchButton.IsEnabled && pelretecSwitch.SwitchButton.IsChecked == disable).ToList();

            MainWindow.ProgressGrid.Show(header);

            var worker = new BackgroundWorker { WorkerReportsProgress = true };
            worker.DoWork += Worker_DoWork;
            worker.ProgressChanged += Worker_ProgressChanged;
            worker.RunWorkerCompleted += completed;
            worker.RunWorkerAsync(_switchList.Count);
        }

        private static void Worker_DoWork(object sender, DoWorkEventArgs e)
        {
            // The pause between switches lets the progress be drawn.
            for (var i = 0; i < (int) e.Argument; i++)
            {
                if (i != 0) Thread.Sleep(300);
                (sender as BackgroundWorker)?.ReportProgress(i + 1);
            }
        }

        /// <summary>
        /// ProgressPercentage is the 1-based index into _switchList.
        /// </summary>
        private void Worker_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            var pelretecSwitch = _switchList[e.ProgressPercentage - 1];
            pelretecSwitch.SwitchButton.IsChecked = !_disableAll;
            pelretecSwitch.ToggleSwitch_Click(null, null);
            pelretecSwitch.SwitchButton.IsHitTestVisible = true;
            MainWindow.ProgressGrid.Status(e.ProgressPercentage, _switchList.Count);
        }

        /// <summary>
        /// After disable all, telemetry goes to the security level when ticked; then the advanced
        /// list follows when "include advanced" is ticked.
        /// </summary>
        private void Worker_CompletedBase(object sender, RunWorkerCompletedEventArgs e)
        {
            if (_disableAll && Gp9SecurityChecker.IsChecked == true)
            {
                var telemetry = RecommendedAutomationList.FirstOrDefault(pelretecSwitch => pelretecSwitch.Id.Equals("AllowTelemetry"));
                if (telemetry != null && telemetry.SwitchButton.IsEnabled)
                {
                    telemetry.GP9_Security.IsChecked = true;
                    telemetry.GP9_Security_Click(null, null);
                }
            }

            MainWindow.ProgressGrid.Hide();

            if (AdvancedPrivacyChecker.IsChecked != true) return;
            if (_disableAll)
                AdvancedDisableAllButton_Click(null, null);
            else
                AdvancedEnableAllButton_Click(null, null);
        }

        private static void Worker_Completed(object sender, RunWorkerCompletedEventArgs e)
        {
            MainWindow.ProgressGrid.Hide();
        }

        private static void Worker_CompletedWinUpdate(object sender, RunWorkerCompletedEventArgs e)
        {
            MainWindow.ProgressGrid.Hide();
            MainWindow.PrivacyGrid.WuExpanderSwitch.IsHitTestVisible = true;
        }

        #endregion
    }
}
