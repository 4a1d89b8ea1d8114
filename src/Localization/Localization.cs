/*
 * Loads translated UI texts and lays them over built-in English defaults held in two key-to-text
 * dictionaries. The constructor parses Localization.json, or else Localization.ini, through the
 * JSON-to-XML reader into a public tree. A second tree of culture-keyed texts is embedded in the
 * class. GetLocale finds the element for the current culture in one of the trees, falling back
 * from a full code such as "de-DE" to its first part, and copies each found text into the matching
 * dictionary entry. SetupLanguageSetting then fills the language combobox from the dictionary's
 * language names and writes the chosen culture code back to the shared helper. The working order
 * is constructor, GetLocale, SetupLanguageSetting, and CleanUp only after every lookup, since
 * CleanUp drops both trees.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.Serialization.Json;
using System.Text;
using System.Windows.Controls;
using System.Xml;
using System.Xml.Linq;
using System.Xml.XPath;

namespace PELRETEC.Localization
{
    /// <summary>
    /// GetLocale edits the dictionaries in place rather than replacing them, so any reference
    /// already taken to them sees the translated texts once a lookup has run.
    /// </summary>
    public class Localization
    {
        /// <summary>
        /// True only when one of the two files was found and parsed without an exception. It is
        /// false on a missing file, a read error or a parse error. GetLocale does not check it.
        /// </summary>
        public bool FileExist;

        /// <summary>
        /// Root of the tree built from the file. It stays null when no file loads and becomes null
        /// after CleanUp; in both cases public lookups in GetLocale end in its catch and return.
        /// </summary>
        private XElement _publicRoot;

        /// <summary>
        /// Maps culture code to display name and stays null until SetupLanguageSetting builds it;
        /// its codes are the values CurrentCulture takes after selection.
        /// </summary>
        public Dictionary<string, string> CultureList;

        /// <summary>
        /// Five English display names of Windows services, kept as fixed strings; nothing in this
        /// class changes or reads them.
        /// </summary>
        public List<string> EngServices = new List<string>
        {
            "Connected User Experiences and Telemetry",
            "Microsoft (R) Diagnostics Hub Standard Collector Service",
            "Device Management Wireless Application Protocol (WAP) Push message Routing Service",
            "DataCollectionPublishingService",
            "Windows Media Player Network Sharing Service"
        };

        /// <summary>
        /// Key to text for the public UI. The keys decide which elements GetLocale looks up, so
        /// file entries with other names are ignored. An empty value means there is no built-in
        /// text, and it stays empty unless the file supplies one. The language-name keys such as
        /// "english" must remain, because SetupLanguageSetting indexes them directly and a missing
        /// key throws there.
        /// </summary>
        public Dictionary<string, string> LocalizationElementsMap = new Dictionary<string, string>()
        {
            // Columns
            { "telemetry_ips", "" },

            // MainWindow
            { "advanced_settings_available", "" },
            { "disable", "" },
            { "revert", "" },
            { "block", "" },
            { "about", "" },
            { "reboot_required", "(Reboot required)" },
            { "restart_required", "" },
            { "on_btn", "On" },
            { "off_btn", "Off" },
            { "ButtonDisableAll", "" },
            { "ButtonDefault", "" },
            { "warning", "Warning" },
            { "error", "Error" },

            // UnsupportedOS
            { "UnsupportedOS", "This version of Windows is not supported. Are you sure you want to continue? DO IT AT YOUR OWN RISK!" },
            { "UOS_Reason", "Reason:" },
            { "UOS_Reason0", "Unsupported Edition" },
            { "UOS_Reason1", "Pre-release version" },
            { "UOS_Reason2", "Insider Preview" },
            { "UOS_Reason3", "ProductName not found" },
            { "UOS_Note", "Note: Use -nowarnOS argument to hide this warning." },

            // Lefthand menu
            { "privacy", "" },
            { "privacy_description", "" },
            { "blocker", "" },
            { "blocker_description", "" },
            { "apps", "" },
            { "apps_description", "" },

            // Update info
            { "UpdateLabel", "PELRETEC is up to date!" },
            { "UpdateLabel_NewVersion", "New version available!" },
            { "UpdateLabel_Offline", "Check for updates" },
            { "UpdateLabel_Beta", "Beta version!" },

            // Settings menu
            { "settings", "" },
            { "restore_point", "" },
            { "create_a_system_restore_point", "" },
            { "restore_point_creating", "Creating a restore point..." },
            { "restore_point_success", "The restore point was created successfully" },
            { "restore_point_failed", "Failed to create a restore point" },
            { "create", "" },
            { "restore", "" },
            { "language", "" },
            { "english", "English" },
            { "russian", "Russian" },
            { "chinese", "Chinese" },
            { "spanish", "Spanish" },
            { "polish", "Polish" },
            { "italian", "Italian" },
            { "japanese", "Japanese" },
            { "german", "German" },
            { "dutch", "Dutch" },
            { "turkish", "Turkish" },
            { "french", "French" },
            { "ukrainian", "Ukrainian" },

            // Advanced Privacy
            { "ExperimentalLabel", "" },
            { "AdvancedPrivacyNote", "Changing these settings is recommended for advanced users only." },
            { "AdvancedPrivacyNote2", "It may disrupt the work of programs and system features such as Windows Update, OneDrive, Night Light, Action center, etc. Please read the description for each setting carefully." },
            { "advanced", "Advanced" },
            { "windows_update", "Windows Update" },
            { "switch_message_1", "This setting is also may disrupt the work of the following programs and system features:" },
            { "switch_message_1_1", "Night Light" },
            { "switch_message_1_2", "Action Center, Network & Internet settings" },
            { "switch_message_2", "This setting is also controls \"Security Permission to execute\" of the following files:" },
            { "DisableAllQuestionP1", "checked." },
            { "do_you_want_to_proceed", "Do you want to proceed?" },
            { "local_group_policy", "" },
            { "services", "" },
            { "task_scheduler", "" },
            { "app_permissions", "" },
            { "miscellaneous", "" },
            { "set_telemetry_to_security_level", "" },
            { "set_telemetry_to_security_level_Win11", "Set Telemetry to \"Diagnostic data off\"" },

            // AdvancedPrivacyChecker
            { "AdvancedPrivacyChecker", "" },

            // Firewall Blocker
            { "blocking_method", "" },
            { "windows_defender_firewall", "" },
            { "windows_filtering_platform", "" },
            { "message_blocker_1", "Rules will not work if both options are disabled. Unless you copy the rules to your own firewall." },
            { "message_blocker_2", "Possible conflict may occurred. Either disable Windows Firewall or WFP to avoid this. Current rules are shown for Windows Firewall." },
            { "message_blocker_3", "Windows Defender Firewall is not available. Either Firewall failed to initialize, or App is running with -wfpOnly argument." },
            { "FwIssuesHeader", "" },
            { "FwIssuesDescription", "" },
            { "FwIssuesUrlLabel", "" },
            { "FwNoteHeader", "" },
            { "FwNoteDescription", "" },
            { "rule_sets", "" },
            { "telemetry", "" },
            { "telemetry_description", "" },
            { "extra", "" },
            { "extra_description", "" },
            { "update", "" },
            { "update_description", "" },
            { "delete_rule", "" },
            { "manually_disabled", "" },
            { "latest_available_rules", "Latest available rules:" },
            { "ip_list_by", "" },
            { "copy_rules", "" },
            { "message_ip_list_has_been_copied", "" },

            // MwdService
            { "cant_start_service", "Can't start service" },
            { "cant_stop_service", "Can't stop service" },
            { "access_denied", "Access Denied" },
            { "defender_EAD_message", "The operation was aborted due to permissions issues." },
            { "defender_EUA_message", "Unauthorized Access." },

            // Uninstall menu
            { "uninstall", "" },
            { "uninstall_description", "" },
            { "uninstall_note", "" },
            { "message_store_apps_not_found", "Store Apps not found." },
            { "delete_selected", "" },
            { "delete_all", "" },
            { "attention", "Attention!" },
            { "message_delete_all_1_1", "This action will delete ALL apps" },
            { "message_delete_all_1_2", "(INCLUDING MICROSOFT STORE)" },
            { "message_delete_all_1_3", "from the list. To delete only selected apps please press \"Delete Selected\" button." },
            { "system_app", "" },
            { "store_app", "" },
            { "hidden_app", "" },
            { "progress_removing_apps", "Removing Apps" },
            { "progress_out_of", "out of" },
            { "recommended", "Recommended" },

            // DataCollection
            { "CEIPEnable", "" },
            { "CEIPEnable_help", "This policy setting turns off the Windows Customer Experience Improvement Program. The Windows Customer Experience Improvement Program collects information about your hardware configuration and how you use our software and services to identify trends and usage patterns." },
            { "DisableCustomerImprovementProgram", "" },
            { "DisableCustomerImprovementProgram_help", "Participating in the Customer Experience Improvement Program (CEIP)." },
            { "CEIP", "" },
            { "CEIP_help", "This policy setting specifies whether Windows Messenger collects anonymous information about how Windows Messenger software and service is used." },
            { "AllowCortana", "" },
            { "AllowCortana_help", "This policy setting specifies whether Cortana is allowed on the device.\n\nIf you enable or don't configure this setting, Cortana will be allowed on the device. If you disable this setting, Cortana will be turned off.\n\nWhen Cortana is off, users will still be able to use search to find things on the device and on the Internet." },
            { "AllowSearchToUseLocation", "" },
            { "AllowSearchToUseLocation_help", "This policy setting specifies whether search and Cortana can provide location aware search and Cortana results.\n\nIf this is enabled, search and Cortana can access location information." },
            { "WindowsErrorReporting", "" },
            { "WindowsErrorReporting_help", "This policy setting turns off Windows Error Reporting, so that reports are not collected or sent to either Microsoft or internal servers within your organization when software unexpectedly stops working or fails.\n\nIf you disable this policy setting, Windows Error Reporting does not send any problem information to Microsoft. Additionally, solution information is not available in Security and Maintenance in Control Panel." },
            { "DisableUAR", "" },
            { "DisableUAR_help", "Steps Recorder keeps a record of steps taken by the user. The data generated by Steps Recorder can be used in feedback systems such as Windows Error Reporting to help developers understand and fix problems. The data includes user actions such as keyboard input and mouse input, user interface data, and screen shots. Steps Recorder includes an option to turn on and off data collection." },
            { "DisableInventory", "" },
            { "DisableInventory_help", "The Inventory Collector inventories applications, files, devices, and drivers on the system and sends the information to Microsoft. This information is used to help diagnose compatibility problems." },
            { "AllowTelemetry", "" },
            { "AllowTelemetry_Win11", "Allow Diagnostic Data" },
            { "AllowTelemetry_basic", "" },
            { "AllowTelemetry_basic_Win11", "Required diagnostic data" },
            { "AllowTelemetry_security", "" },
            { "AllowTelemetry_security_Win11", "Diagnostic data off" },
            { "AllowTelemetry_help", "This policy setting determines the amount of diagnostic and usage data reported to Microsoft. A value of 0 will send minimal data to Microsoft. This data includes Malicious Software Removal Tool (MSRT) and Windows Defender data, if enabled, and telemetry client settings. Setting a value of 0 applies to enterprise, EDU, IoT and server devices only. Setting a value of 0 for other devices is equivalent to choosing a value of 1. A value of 1 sends only a basic amount of diagnostic and usage data. Note that setting values of 0 or 1 will degrade certain experiences on the device.\n\nWindows 10 telemetry settings applies to the Windows operating system and some first party apps. This setting does not apply to third party apps running on Windows 10." },
            { "AllowTelemetry_help_Win11", "By configuring this policy setting you can adjust what diagnostic data is collected from Windows. This policy setting also restricts the user from increasing the amount of diagnostic data collection via the Settings app. The diagnostic data collected under this policy impacts the operating system and apps that are considered part of Windows and does not apply to any additional apps installed by your organization.\n\n-Diagnostic data off (not recommended by MS). Using this value, no diagnostic data is sent from the device. This value is only supported on Enterprise, Education, and Server editions.\n-Send required diagnostic data. This is the minimum diagnostic data necessary to keep Windows secure, up to date, and performing as expected.\u202FUsing this value disables the \"Optional diagnostic data\" control in the Settings app.\n\nIf you disable this policy setting, the device will send required diagnostic data and the end user can choose whether to send optional diagnostic data from the Settings app." },
            { "RestrictImplicitCollection", "" },
            { "RestrictImplicitCollection_help", "This policy setting turns off the automatic learning component of handwriting recognition personalization.\n\nText that is collected includes all outgoing messages in Windows Mail, and MAPI enabled email clients, as well as URLs from the Internet Explorer browser history. The information that is stored includes word frequency and new words not already known to the handwriting recognition engines (for example, proper names and acronyms). Deleting email content or the browser history does not delete the stored personalization data. Ink entered through Input Panel is collected and stored." },
            { "AllowInputPersonalization", "" },
            { "AllowInputPersonalization_help", "Automatic learning component of input personalization that includes speech, inking, and typing.\n\nAutomatic learning enables the collection of speech and handwriting patterns, typing history, contacts, and recent calendar information. It is required for the use of Cortana. Some of this collected information may be stored on the user's OneDrive, in the case of inking and typing; some of the information will be uploaded to Microsoft to personalize speech.\n\nAutomatic learning for speech may not be available for all languages, even when inking and typing is available." },
            { "AllowInputPersonalization_1809", "Allow users to enable online speech recognition services" },
            { "AllowInputPersonalization_1809_help", "This policy specifies whether users on the device have the option to enable online speech recognition services.\n\nIf this policy is enabled or not configured, control is deferred to users, and users may choose whether to enable speech services via settings.\n\nIf this policy is disabled, speech services will be disabled, and users cannot enable speech services via settings." },
            { "AllowLinguisticDataCollection", "" },
            { "AllowLinguisticDataCollection_help", "This policy setting controls the ability to send inking and typing data to Microsoft to improve the language recognition and suggestion capabilities of apps and services running on Windows." },
            { "ScenarioExecutionEnabled", "" },
            { "ScenarioExecutionEnabled_help", "This policy setting specifies whether to enable or disable tracking of responsiveness events.\n\nIf you enable this policy setting, responsiveness events are processed and aggregated. The aggregated data will be transmitted to Microsoft through SQM.\n\nIf you disable this policy setting, responsiveness events are not processed." },
            { "DisableQueryRemoteServer", "" },
            { "DisableQueryRemoteServer_help", "This policy setting configures Microsoft Support Diagnostic Tool (MSDT) interactive communication with the support provider. MSDT gathers diagnostic data for analysis by support professionals.\n\nIf you enable this policy setting, users can use MSDT to collect and send diagnostic data to a support professional to resolve a problem.\n\nBy default, the support provider is set to Microsoft Corporation.\n\nIf you disable this policy setting, MSDT cannot run in support mode, and no data can be collected or sent to the support provider." },
            { "AdvertisingInfo", "" },
            { "AdvertisingInfo_help", "This policy setting turns off the advertising ID, preventing apps from using the ID for experiences across apps." },
            { "DisableContentFileUpdates", "" },
            { "DisableContentFileUpdates_help", "This policy setting specifies whether Search Companion should automatically download content updates during local and Internet searches.\n\nWhen users search the local computer or the Internet, Search Companion occasionally connects to Microsoft to download an updated privacy policy and additional content files used to format and display results." },
            { "DisableWindowsConsumerFeatures", "" },
            { "DisableWindowsConsumerFeatures_help", "Personalized recommendations from Microsoft and notifications about Microsoft account.\n\nNote: This setting only applies to Enterprise and Education SKUs." },

            // Microsoft Office
            { "qmenable", "" },
            { "qmenable_help", "This policy setting controls whether users can participate in the Microsoft Office Customer Experience Improvement Program to help improve Microsoft Office." },
            { "sendtelemetry", "" },
            { "sendtelemetry_help", "This policy setting allows you to disable client software diagnostic data that is collected and sent to Microsoft about the Office client software running on the user's device." },
            { "sendcustomerdata", "" },
            { "sendcustomerdata_help", "This policy setting controls whether users can send personal information to Office. When users choose to send information Office applications automatically send information to Office." },

            // Microsoft Edge
            { "AddressBarMicrosoftSearchInBingProviderEnabled", "" },
            { "AddressBarMicrosoftSearchInBingProviderEnabled_help", "Enables the display of relevant Microsoft Search in Bing suggestions in the address bar's suggestion list when the user types a search string in the address bar." },
            { "AlternateErrorPagesEnabled", "" },
            { "AlternateErrorPagesEnabled_help", "Allow Microsoft Edge to issue a connection to a web service to generate URL and search suggestions for connectivity issues such as DNS errors.\n\nIf you disable this policy, no calls to the web service are made and a standard error page is shown." },
            { "AutofillAddressEnabled", "" },
            { "AutofillAddressEnabled_help", "Enables the AutoFill feature and allows users to auto-complete address information in web forms using previously stored information.\n\nIf you disable this policy, AutoFill never suggests or fills in address information, nor does it save additional address information that the user might submit while browsing the web." },
            { "AutofillCreditCardEnabled", "" },
            { "AutofillCreditCardEnabled_help", "Enables Microsoft Edge's AutoFill feature and lets users auto complete credit card information in web forms using previously stored information.\n\nIf you disable this policy, AutoFill never suggests or fills credit card information, nor will it save additional credit card information that users might submit while browsing the web." },
            { "NetworkPredictionOptions", "" },
            { "NetworkPredictionOptions_help", "This controls DNS prefetching, TCP and SSL preconnection, and prerendering of web pages." },
            { "PersonalizationReportingEnabled", "" },
            { "PersonalizationReportingEnabled_help", "This policy prevents Microsoft from collecting a user's Microsoft Edge browsing history to be used for personalizing advertising, search, news and other Microsoft services." },

            // Services
            { "DiagTrack", "" },
            { "DiagTrack_help", "" },
            { "dhscs", "" },
            { "dhscs_help", "" },
            { "dmwappushservice", "" },
            { "dmwappushservice_help", "" },
            { "DcpSvc", "" },
            { "DcpSvc_help", "" },
            { "WMPNetworkSvc", "" },
            { "WMPNetworkSvc_help", "" },

            // Task Scheduler
            { "Consolidator_help", "" },
            { "KernelCeipTask_help", "" },
            { "UsbCeip_help", "" },
            { "BthSQM_help", "" },
            { "SqmTasks_help", "" },
            { "BackgroundUploadTask_help", "" },
            { "Proxy_help", "" },
            { "MCA_help", "" },
            { "ProgramDataUpdater_help", "" },
            { "AitAgent_help", "" },
            { "DiskDiagnosticDataCollector_help", "" },
            { "GatherNetworkInfo_help", "" },
            { "DeviceCensus_help", "" },

            // App Permissions
            { "PublishUserActivities", "" },
            { "PublishUserActivities_help", "This policy setting determines whether User Activities can be published.\n\nIf you enable this policy setting, activities of type User Activity are allowed to be published.\n\nIf you disable this policy setting, activities of type User Activity are not allowed to be published.\n\nPolicy change takes effect immediately." },
            { "UploadUserActivities", "" },
            { "UploadUserActivities_help", "This policy setting determines whether published User Activities can be uploaded.\n\nIf you enable this policy setting, activities of type User Activity are allowed to be uploaded.\n\nIf you disable this policy setting, activities of type User Activity are not allowed to be uploaded.\n\nDeletion of activities of type User Activity are independent of this setting.\n\nPolicy change takes effect immediately." },
            { "EnableActivityFeed", "" },
            { "EnableActivityFeed_help", "This policy setting determines whether ActivityFeed is enabled.\n\nIf you enable this policy setting, all activity types (as applicable) are allowed to be published and ActivityFeed shall roam these activities across device graph of the user.\n\nIf you disable this policy setting, activities can't be published and ActivityFeed shall disable cloud sync.\n\nPolicy change takes effect immediately." },
            { "AllowCrossDeviceClipboard", "" },
            { "AllowCrossDeviceClipboard_help", "This policy setting determines whether Clipboard contents can be synchronized across devices.\n\nIf you disable this policy setting, Clipboard contents cannot be shared to other devices.\n\nPolicy change takes effect immediately." },
            { "AllowDeviceNameInTelemetry", "" },
            { "AllowDeviceNameInTelemetry_help", "This policy allows the device name to be sent to Microsoft as part of Windows diagnostic data." },
            { "DisableSettingSync", "" },
            { "DisableSettingSync_help", "Prevent syncing to and from this PC.\n\nThis turns off and disables the \"sync your settings\" switch on the \"sync your settings\" page in PC Settings." },
            { "DisableFileSyncNGSC", "" },
            { "DisableFileSyncNGSC_help", "This policy setting lets you prevent apps and features from working with files on OneDrive. If you disable this policy setting:\n\n* Users can't access OneDrive from the OneDrive app and file picker.\n* Windows Store apps can't access OneDrive using the WinRT API.\n* OneDrive doesn't appear in the navigation pane in File Explorer.\n* OneDrive files aren't kept in sync with the cloud.\n* Users can't automatically upload photos and videos from the camera roll folder." },
            { "DisableAntiSpyware", "" },
            { "DisableAntiSpyware_help", "This policy setting turns off Windows Defender Antivirus.\n\nIf you disable this policy setting, Windows Defender Antivirus does not run, and will not scan computers for malware or other potentially unwanted software.\n\nDisabling this policy may lead to unexpected or unsupported behavior. It is recommended that you leave this policy setting unconfigured." },
            { "AllowClipboardHistory", "" },
            { "AllowClipboardHistory_help", "This policy setting determines whether history of Clipboard contents can be stored in memory. If you enable this policy setting, history of Clipboard contents are allowed to be stored. If you disable this policy setting, history of Clipboard contents are not allowed to be stored. Policy change takes effect immediately." },
            { "EnableSmartScreen", "" },
            { "EnableSmartScreen_help", "This policy allows you to turn Windows Defender SmartScreen on or off. SmartScreen helps protect PCs by warning users before running potentially malicious programs downloaded from the Internet.\n\nSome information is sent to Microsoft about files and programs run on PCs with this feature enabled.\n\nIf you disable this policy, SmartScreen will be turned off for all users. Users will not be warned if they try to run suspicious apps from the Internet." },
            { "LetAppsAccessAccountInfo", "" },
            { "LetAppsAccessCalendar", "" },
            { "LetAppsAccessCallHistory", "" },
            { "LetAppsAccessCamera", "" },
            { "LetAppsAccessContacts", "" },
            { "LetAppsAccessEmail", "" },
            { "LetAppsAccessGazeInput", "" },
            { "LetAppsAccessLocation", "" },
            { "LetAppsAccessMessaging", "" },
            { "LetAppsAccessMicrophone", "" },
            { "LetAppsAccessMotion", "" },
            { "LetAppsAccessNotifications", "" },
            { "LetAppsAccessPhone", "" },
            { "LetAppsAccessRadios", "" },
            { "LetAppsAccessTasks", "" },
            { "LetAppsAccessTrustedDevices", "" },
            { "LetAppsGetDiagnosticInfo", "" },
            { "LetAppsRunInBackground", "" },
            { "LetAppsRunInBackground_warning", "" },
            { "LetAppsSyncWithDevices", "" },
            { "LetAppsSyncWithDevices_1709", "Let Windows apps communicate with unpaired devices" },
            { "LetAppsActivateWithVoice", "" },
            { "LetAppsActivateWithVoiceAboveLock", "" },
            { "LetAppsAccessBackgroundSpatialPerception", "" },

            // Misc
            { "CDPUserSvc", "" },
            { "CDPUserSvc_help", "" },
            { "OneSyncSvc", "" },
            { "OneSyncSvc_help", "" },
            { "PimIndexMaintenanceSvc", "" },
            { "PimIndexMaintenanceSvc_help", "" },
            { "UnistoreSvc", "" },
            { "UnistoreSvc_help", "" },
            { "UserDataSvc", "" },
            { "UserDataSvc_help", "" },
            { "MessagingService", "" },
            { "MessagingService_help", "" },
            { "WpnUserService", "" },
            { "WpnUserService_help", "" },
            { "ShowSyncProviderNotifications", "" },
            { "ShowSyncProviderNotifications_help", "Notifications in File Explorer in Windows 10" },
            { "TailoredExperiencesWithDiagnosticDataEnabled", "" },
            { "TailoredExperiencesWithDiagnosticDataEnabled_help", "Let Microsoft provide more tailored experiences with relevant tips and recommendations by using your diagnostic data" },
            { "StartTrackProgs", "" },
            { "StartTrackProgs_help", "Windows can personalize your Start menu based on the apps that you launch. This allows you to quickly have access to your list of Most used apps both in the Start menu and when you search your device." },
            { "HttpAcceptLanguageOptOut", "" },
            { "HttpAcceptLanguageOptOut_help", "Some websites may have their content available in different languages. Windows can share information about your preferred language list with websites so that they can have the opportunity to respect your language preferences without you having to independently set them for each site." },
            { "WUGP", "" },
            { "WUGP_help", "This policy setting allows you to remove access to Windows Update.\n\nThis includes blocking access to the Windows Update website at http://windowsupdate.microsoft.com, from the Windows Update hyperlink on the Start menu, and also on the Tools menu in Internet Explorer.\nWindows automatic updating is also disabled; you will neither be notified about nor will you receive critical updates from Windows Update.\nThis policy setting also prevents Device Manager from automatically installing driver updates from the Windows Update website." },
            { "wuauserv", "" },
            { "wuauserv_help", "" },
            { "WaaSMedicSvc", "" },
            { "WaaSMedicSvc_help", "" },
            { "UsoSvc", "" },
            { "UsoSvc_help", "" },
            { "WaaSMedicTask_help", "" },
            { "ScheduleScanStaticTask_help", "" },

            // Credits
            { "loc_author", "" },
            { "loc_version", "" }
        };

        /// <summary>
        /// Same scheme for texts read only from the embedded tree below, never from the file; a key
        /// that is missing for the chosen culture keeps its value here.
        /// </summary>
        public Dictionary<string, string> PrivateLocalizationElementsMap = new Dictionary<string, string>()
        {
            { "build_time_stamp", "Build timestamp: " },
            { "created_by", "" },
            { "home_page", "" },
            { "thanks_note", "" },
            { "found_a_bug", "" },
            { "translation_by", "" },
            { "translation_version", "" },
            { "exception_title", "" },
            { "Text1", "" },
            { "TextUnh", "" },
            { "Text2", "" },
            { "Upd", "" },
            { "close", "" },
            { "steam", "" }
        };

        /// <summary>
        /// Embedded texts shaped as Root, then a culture element, then one element per key, which
        /// is the shape the relative paths in GetLocale expect. Only ru-RU and de are present, and
        /// de supplies only steam, so for German every other private key keeps its default.
        /// </summary>
        private XElement _privateRoot = new XElement("Root",
            new XElement("ru-RU",
                new XElement("build_time_stamp", "Дата сборки: "),
                new XElement("created_by", "Создана и поддерживается: "),
                new XElement("home_page", "Домашняя страница:"),
                new XElement("thanks_note", "Огромная благодарность всем, кто поддерживает нас, оставляет отзывы и/или делает пожертвования."),
                new XElement("found_a_bug", "Нашли ошибку? Дайте знать!"),
                new XElement("translation_by", "Перевод осуществлён:"),
                new XElement("translation_version", "Версия перевода:"),
                new XElement("exception_title", "Ой, что-то пошло не так."),
                new XElement("Text1", "Пожалуйста, отправьте скриншот этого окна в наш Discord канал или на электронную почту: "),
                new XElement("TextUnh", "По возможности, пожалуйста, прикрепите файл PELRETEC.exe.xxxx.dmp из %localappdata%\\CrashDumps"),
                new XElement("Text2", "Мы изучим эту проблему максимально быстро. Спасибо!"),
                new XElement("Upd", "Скачать последнюю версию."),
                new XElement("close", "Закрыть"),
                new XElement("steam", "Доступно в Steam")
            ),
            new XElement("de",
                new XElement("steam", "Erhältlich im Steam")
            )
        );

        /// <summary>
        /// Only loads the public tree; no text is applied until GetLocale runs. The relative file
        /// names resolve against the process's current directory.
        /// </summary>
        public Localization()
        {
            // Any failure while reading or parsing ends in the catch, with FileExist false and
            // _publicRoot left null.
            try
            {
                // The JSON file is checked first, so it wins when both files are present.
                string pathToFileAsXml = "Localization.json";
                // The legacy file goes through the same JSON reader below. It loads only if its
                // content is JSON; otherwise parsing throws and FileExist ends false.
                string pathToFileAsIni = "Localization.ini";
                // Assigned in every branch that continues, so the read below always has a path.
                string realPath;

                // JSON is the current format
                if (File.Exists(pathToFileAsXml)) realPath = pathToFileAsXml;

                // Unless the user is not updated yet, then it'll be a legacy file
                else if (File.Exists(pathToFileAsIni)) realPath = pathToFileAsIni;

                // No files found?
                else
                {
                    // Returning here skips the parse; _publicRoot stays null, so a later
                    // GetLocale(false) returns without changing any text.
                    FileExist = false;
                    return;
                }

                // Reads the whole file as text, with the reader detecting a byte order mark. The
                // text is then encoded back to UTF-8 bytes because CreateJsonReader takes a byte
                // array.
                StreamReader sr = new StreamReader(realPath);
                string line = sr.ReadToEnd();
                sr.Close();
                // The JSON reader exposes the document as XML: the top object becomes an element
                // named root, and each member becomes a child element named after the member, so a
                // culture object holds one element per text key. New quotas carry default limits,
                // and a file that exceeds them throws and is caught.
                XmlDictionaryReader reader = JsonReaderWriterFactory.CreateJsonReader(Encoding.UTF8.GetBytes(line), new XmlDictionaryReaderQuotas());
                // The loaded element is the JSON root, so culture objects are its descendants and
                // the // searches in GetLocale reach them.
                _publicRoot = XElement.Load(reader);
                // Set last, so it becomes true only after the tree is in place.
                FileExist = true;
            }
            catch
            {
                // Covers both a read error and invalid JSON.
                FileExist = false;
            }
        }

        /// <summary>
        /// isPrivate picks the embedded tree and PrivateLocalizationElementsMap; otherwise it uses
        /// the file tree and LocalizationElementsMap. Each call writes only the texts it finds, so
        /// keys without a match keep what they held, whether a default or a text from an earlier
        /// call.
        /// </summary>
        public void GetLocale(bool isPrivate)
        {
            // Read once per call. Later steps compare this raw value, not the trimmed form, both
            // for the English rule and for the private fallback.
            string cultureString = MainWindow.Helper.CurrentCulture;
            // Stays null when neither the full code nor the short code has a non-empty element.
            string finalCultureString = null;

            // Only the culture selection is guarded here, so a failure aborts the whole call
            // before any key is touched.
            try
            {
                // Getting localization; the private texts are embedded, so they need no file
                var root = isPrivate ? _privateRoot : _publicRoot;
                // The leading // searches at any depth and takes the first element with that name
                // in document order; an element without content counts as not found.
                var localeRootElement = root.XPathSelectElement("//" + cultureString);
                // The short code is tried only when the full code gives no element or an empty
                // one. A full match wins even if the short code also exists.
                if (localeRootElement == null || localeRootElement.IsEmpty)
                {
                    // Trim to the first 2 characters
                    string culture2Chars = cultureString.Split('-').First();
                    // Example: "de-DE" gives "de", which exists in the embedded tree, so German
                    // lookups use "de". A code without '-' gives itself back, and the search
                    // repeats unchanged.
                    localeRootElement = root.XPathSelectElement("//" + culture2Chars);

                    // If we're having any matches with first 2 chars, we're setting it as the new selector
                    if (localeRootElement != null && !localeRootElement.IsEmpty)
                        finalCultureString = culture2Chars;
                }
                else finalCultureString = cultureString;
            }
            catch
            {
                // Reached when the tree is null, because no file loaded or CleanUp ran, or when
                // the culture string makes an invalid path; a null culture yields just "//". No
                // text is changed.
                return;
            }

            // Copies the keys to a list, so the loop can assign into the same dictionary without
            // iterating that dictionary.
            var collection = isPrivate ?
                // Private
                PrivateLocalizationElementsMap.Keys.ToList() :
                // Public
                LocalizationElementsMap.Keys.ToList();

            // Each key of the chosen dictionary is looked up once; nothing in the tree is read
            // except under these key names.
            foreach (var key in collection)
            {
                string value;
                // A lookup that throws only skips that key; the remaining keys are still
                // processed.
                try
                { 
                    // Private paths are relative to _privateRoot, so the culture element must be a
                    // direct child of Root, while public paths search at any depth. When
                    // finalCultureString is null, the private path is just "/" plus the key.
                    // Root's children are culture elements only, so nothing is found and the
                    // fallback below runs.
                    value = isPrivate ?
                    _privateRoot.XPathSelectElement(finalCultureString + "/" + key)?.Value :
                    _publicRoot.XPathSelectElement("//" + finalCultureString + "/" + key)?.Value;

                    // Fallback if language alternative not found
                    if (isPrivate && string.IsNullOrEmpty(value))
                    {
                        // Falls back to the part of the full culture before '-', even if the first
                        // lookup already used it. Example: for "de-DE" the key "steam" is found
                        // under de, but "close" is missing there too, so it keeps its empty
                        // default.
                        string culture2Chars = cultureString.Split('-').First();
                        value = _privateRoot.XPathSelectElement(culture2Chars + "/" + key)?.Value;
                    }
                }
                catch
                {
                    // Treated like a missing text, so the key keeps its value.
                    value = null;
                }

                // Empty strings never replace a value, so a blank entry in the file cannot wipe a
                // default.
                if (!string.IsNullOrEmpty(value))
                {
                    // Private texts always replace the current value.
                    if (isPrivate) PrivateLocalizationElementsMap[key] = value;
                    else
                    {
                        // Optimizing: in English only the texts with no built-in default are
                        // taken from the file (services and task scheduler when forced, else
                        // the help texts)
                        if (cultureString == "en-US")
                        {
                            // Worked cases for en-US: "warning" has the default "Warning", so the
                            // file is ignored. "DiagTrack_help" is empty and contains help, so it
                            // is taken. "disable" is empty without help and is taken only when
                            // LocaleForced is set. The help test is a case-sensitive substring
                            // match and the culture test is exact, so "en-GB" goes to the branch
                            // that overrides every value.
                            if (LocalizationElementsMap[key] == "" && (MainWindow.Helper.LocaleForced || key.Contains("help")))
                                LocalizationElementsMap[key] = value;
                        }

                        // Any other culture overrides every value
                        else LocalizationElementsMap[key] = value;
                    };
                }
            }
        }

        /// <summary>
        /// Drops both XML trees. After this call, GetLocale finds no texts: both lookups return
        /// early and leave the defaults unchanged.
        /// </summary>
        public void CleanUp()
        {
            // Nothing in the class reassigns the trees afterwards, so only a new instance brings
            // them back. Texts already copied into the dictionaries stay as they are.
            _publicRoot = null;
            _privateRoot = null;
        }

        /// <summary>
        /// Builds the language list and selects the entry for the current culture. Run it after
        /// GetLocale(false) so the names come out translated; before that, the built-in English
        /// names appear.
        /// </summary>
        public void SetupLanguageSetting()
        {
            // Key codes mix full forms and two-letter forms. None is a prefix of another, so the
            // StartsWith test below matches at most one entry.
            CultureList = new Dictionary<string, string>()
            {
                { "en-US", LocalizationElementsMap["english"] },
                { "ru-RU", LocalizationElementsMap["russian"] },
                { "de", LocalizationElementsMap["german"] },
                { "zh-CN", LocalizationElementsMap["chinese"] },
                { "es", LocalizationElementsMap["spanish"] },
                { "pl-PL", LocalizationElementsMap["polish"] },
                { "it", LocalizationElementsMap["italian"] },
                { "ja", LocalizationElementsMap["japanese"] },
                { "nl", LocalizationElementsMap["dutch"] },
                { "tr", LocalizationElementsMap["turkish"] },
                { "fr", LocalizationElementsMap["french"] },
                { "uk-UA", LocalizationElementsMap["ukrainian"] }
            };

            // Counts the items added in this loop, so SelectedIndex points at the item added in
            // the same pass.
            int index = 0;
            // The order of names in the combobox follows the enumeration of CultureList.
            foreach (var entry in CultureList)
            {
                // Uid carries the culture code so the selection can be mapped back to a code at
                // the end; Text shows the name.
                TextBlock item = new TextBlock { Text = entry.Value, Uid = entry.Key };
                MainWindow.SettingsGrid.LanguageCbox.Items.Add(item);

                // Prefix match: "de-AT" selects "de" and "ru-RU" selects only "ru-RU". "en-GB"
                // matches nothing, because the key is the full "en-US".
                if (MainWindow.Helper.CurrentCulture.StartsWith(entry.Key))
                {
                    // Setting the index here makes SelectedItem, read after the loop, the matched
                    // entry.
                    MainWindow.SettingsGrid.LanguageCbox.SelectedIndex = index;
                }
                index++;
            }

            // Now we're getting currently selected index from combobox
            TextBlock selectedItem = MainWindow.SettingsGrid.LanguageCbox.SelectedItem as TextBlock;
            // Writes back the code of the selected item, which normalizes the culture; for example
            // "de-AT" becomes "de". If no entry matched and nothing was selected before, the
            // result is null, and later GetLocale calls change no text.
            MainWindow.Helper.CurrentCulture = selectedItem?.Uid;
        }
    }
}
