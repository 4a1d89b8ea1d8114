using System;
using System.IO;
using System.Threading;
using System.Net.NetworkInformation;
using System.Management;
using System.Windows;
using Microsoft.Win32;
using System.Reflection;
using System.ComponentModel;
using System.Collections.Generic;
using System.Security.Cryptography.X509Certificates;
using System.Security.Cryptography;
using System.Security.Cryptography.Xml;
using System.Security.Principal;
using System.ServiceProcess;
using System.Text;
using System.Xml;
using System.Net.Sockets;
using System.Linq;
using IWshRuntimeLibrary;
using PELRETEC.Helpers;
using System.Diagnostics;
using System.Globalization;
using System.Security.AccessControl;

namespace PELRETEC
{
    //A set of management helper functions
    public class Helper
    {
        // PELRETEC Version
        public string PELRETEC_Version;

        // PELRETEC Update Status
        public byte PELRETEC_UpdateStatus;

        // Windows 7 or Windows 8.1 or Windows 10
        public WinVersionEnum WinVersion;

        // Professional or Enterprise
        public string WinEditionID;

        // Is it a supported OS
        public bool SupportedOS = false;
        
        // 0 - Supported, 1 - Unsupported Reason: Windows 10 Insider, 2 - Unsupported Reason: Windows 10 Preview, 3 - ProductName not found
        public byte UnsupportedReason = 0;

        // Windows 10 release id, e.g. 1607 - Anniversary Update, 1703 - Creators Update, 1709 - Fall Creators Update
        public int ReleaseId;

        // Windows UI culture name
        public string CurrentCulture;

        // StartArgs in string
        public string ArgsString;

        /// <summary>
        /// "-nosplash" when false
        /// default is true
        /// </summary>
        public bool splash = true;

        /// <summary>
        /// "-nowarnOS" when false
        /// default is true
        /// </summary>
        public bool OSWarning = true;

        /// <summary>
        /// "-reg4gp" when true
        /// default is false
        /// </summary>
        public bool reg4gp = false;

        /// <summary>
        /// "-noappx" when true
        /// default is false
        /// </summary>
        public bool NoAppx = false;

        /// <summary>
        /// "-nofw" when true
        /// default is false
        /// </summary>
        public bool NoFw = false;

        /// <summary>
        /// "-default" when true
        /// default is false
        /// </summary>
        public bool bDefault = false;

        /// <summary>
        /// "-privacyAll" when true
        /// default is false
        /// </summary>
        public bool privacyAll = false;

        /// <summary>
        /// "-includeAdv" when true
        /// default is false
        /// </summary>
        public bool IncludeAdv = false;

        /// <summary>
        /// "-security" when true
        /// default is false
        /// </summary>
        public bool security = false;

        /// <summary>
        /// "-close" when true
        /// default is false
        /// </summary>
        public bool close = false;

        /// <summary>
        /// "-privacy" when not null
        /// default is null
        /// </summary>
        public string privacylist = null;

        /// <summary>
        /// "-revert" when not null
        /// default is null
        /// </summary>
        public string revertlist = null;

        /// <summary>
        /// "-proxy" when not null
        /// default is null
        /// </summary>
        public string Proxy = null;

        /// <summary>
        /// Header text taken from the signed message file
        /// </summary>
        public string Header = "";

        /// <summary>
        /// Release phase of this build; a beta compares the server's version with CurrentStable.
        /// </summary>
        public bool IsBeta = false;
        public bool IsRc = false;
        public string CurrentStable = "4.0.0";

        /// <summary>
        /// "-locale", or a Config.cfg language other than the system's, forces the culture
        /// </summary>
        public bool LocaleForced = false;

        /// <summary>
        /// "-help", "-install" ["all"], "-multipleInstances", "-restorePoint", "-saveState",
        /// "-recommended", "-pro", "-showAppxErrors", "-noMOcheck", "-wfpOnly"
        /// </summary>
        public bool MakeReadMe = false;
        public string Install = null;
        public bool MultipleInstances = false;
        public bool RestorePoint = false;
        public bool SaveState = false;
        public bool Recommended = false;
        public bool proMode = false;
        public bool showAppxErrors = false;
        public bool NoMOcheck = false;
        public bool WfpOnly = false;

        /// <summary>
        /// "-dumpRules" ["path"]: rules.txt in the working folder, or in DumpRulesPath
        /// </summary>
        public bool DumpRules = false;
        public string DumpRulesPath = "";

        /// <summary>
        /// "-defender" and "-wfp": 0 for "off", 1 for "on", -1 leaves the switch as it is
        /// </summary>
        public int DefenderArg = -1;
        public int WfpArg = -1;

        /// <summary>
        /// Set when a group policy changed, so the policy is refreshed on exit
        /// </summary>
        public bool GpUpdate = false;

        public HelperConfigFile ConfigFile = new HelperConfigFile();
        public HelperRegistry Reg = new HelperRegistry();
        public HelperGpo Gpo = new HelperGpo();
        public HelperService Service = new HelperService();
        public HelperScheduler Scheduler = new HelperScheduler();
        
        /// <summary>
        /// Matched against EditionID by substring, so "Pro" also accepts "Professional" and "Core"
        /// accepts "CoreSingleLanguage".
        /// </summary>
        List<string> OSList7 = new List<string> { "Home", "Pro", "Enterprise", "Ultimate" };
        List<string> OSList8 = new List<string> { "Core", "Pro", "Enterprise" };
        List<string> OSList10 = new List<string> { "Core", "Pro", "Enterprise", "Education" };

        /// <summary>
        /// System Management helper functions
        /// Set of functions used to manage the applicaition or just provide information
        /// </summary>
        public Helper()
        {
            // If the loader cannot be built it stays null and the header load below is skipped,
            // leaving header as "".
            SXML XDocumentLoader = null;
            try
            {
                XDocumentLoader = new SXML();
            }
            catch
            {

            }

            try
            {
                PELRETEC_Version = Assembly.GetExecutingAssembly().GetName().Version.ToString();
                PELRETEC_Version = PELRETEC_Version.Remove(PELRETEC_Version.Length - 2);
            }
            catch
            {
                PELRETEC_Version = "ERROR";
            }

            try
            {
                string OSStr = WindowsVersion("ProductName");
                WinEditionID = WindowsVersion("EditionID");

                // Vista shares the Windows 7 edition list.
                if (OSStr.StartsWith("Windows Vista"))
                {
                    WinVersion = WinVersionEnum.Vista;
                    foreach (string s in OSList7)
                        if (WinEditionID.Contains(s))
                            SupportedOS = true;
                }
                else if (OSStr.StartsWith("Windows 7"))
                {
                    WinVersion = WinVersionEnum.Win7;
                    foreach (string s in OSList7)
                        if (WinEditionID.Contains(s))
                            SupportedOS = true;
                }
                else if (OSStr.StartsWith("Windows 8.1"))
                {
                    WinVersion = WinVersionEnum.Win81;
                    foreach (string s in OSList8)
                        if (WinEditionID.Contains(s))
                            SupportedOS = true;
                }
                else if (OSStr.StartsWith("Windows 8"))
                {
                    WinVersion = WinVersionEnum.Win8;
                    foreach (string s in OSList8)
                        if (WinEditionID.Contains(s))
                            SupportedOS = true;
                }
                else if (OSStr.StartsWith("Windows 10"))
                {
                    WinVersion = WinVersionEnum.Win10;
                    foreach (string s in OSList10)
                        if (WinEditionID.Contains(s))
                            SupportedOS = true;

                    // Insider Builds carry "prerelease" in the BuildLab value
                    if (WindowsVersion("BuildLab").Contains("prerelease"))
                    {
                        SupportedOS = false;
                        UnsupportedReason = 1;
                    }
                    // Extra verification for Windows 10 Insider Builds done through the registry
                    if (OSStr.Contains("Insider"))  // Windows 10 Insider Preview
                    {
                        SupportedOS = false;
                        UnsupportedReason = 2;
                    }
                }
            }
            catch
            {
                // Reached when a registry value is missing or null. Any support result set before
                // the failure is kept. If ProductName matches no prefix, WinVersion stays null and
                // SupportedOS false.
                WinVersion = WinVersionEnum.Win7;
                UnsupportedReason = 3;
            }

            try
            {
                CurrentCulture = System.Threading.Thread.CurrentThread.CurrentCulture.Name;
            }
            catch
            {
                CurrentCulture = "en-US";
            }

            try
            {
                // A missing ReleaseId converts to 0. A non-numeric value throws and also gives 0.
                ReleaseId = Convert.ToInt32(WindowsVersion("ReleaseId"), 10);
                // Windows 11 still names itself Windows 10 in ProductName; its builds start at 22000.
                if (WinVersion == WinVersionEnum.Win10 && Convert.ToInt32(WindowsVersion("CurrentBuild"), 10) >= 22000)
                    WinVersion = WinVersionEnum.Win11;
                else if (WinVersion == WinVersionEnum.Win10 && ReleaseId >= 1809)
                    WinVersion = WinVersionEnum.Win10_1809;
            }
            catch
            {
                ReleaseId = 0;
            }

            try
            {
                List<string> StartArgs = new List<string>(Environment.GetCommandLineArgs());
                // Index 0 is the executable path and is left out. With no arguments, GetRange(1,
                // 0) is empty and ArgsString is "".
                ArgsString = string.Join(" ", StartArgs.GetRange(1, StartArgs.Count - 1).ToArray());

                // Handle Splash Screen argument
                if (StartArgs.Contains("-nosplash"))
                {
                    splash = false;
                }

                // Handle OS Warning argument
                if (StartArgs.Contains("-nowarnOS"))
                {
                    OSWarning = false;
                }

                // Handle Registery engine for Windows Group Policy argument
                if (StartArgs.Contains("-reg4gp"))
                {
                    reg4gp = true;
                }

                // Handle don't backup Appx packages argument
                if (StartArgs.Contains("-noappx"))
                {
                    NoAppx = true;
                }

                // Handle don't create firewall backup
                if (StartArgs.Contains("-nofw"))
                {
                    NoFw = true;
                }

                // Handle settings in -privacy over the default list
                if (StartArgs.Contains("-default"))
                {
                    bDefault = true;
                }

                // Do not differentiate between -privacy and -default
                // Yield a list that includes all elements
                if (StartArgs.Contains("-privacyAll"))
                {
                    privacyAll = true;
                }

                // Include additional services and tasks in the list
                if (StartArgs.Contains("-includeAdv"))
                {
                    IncludeAdv = true;
                }

                // The applicaiton shall apply other anti-telemetry protection
                if (StartArgs.Contains("-security"))
                {
                    security = true;
                }

                // Close the applicaiton after applying
                if (StartArgs.Contains(@"-close"))
                {
                    close = true;
                }

                // Overwrite privacy tweaks
                // Note - These tweaks may include registry, service, firewall, task, hosts related tweaks
                if (StartArgs.Contains(@"-privacy"))
                {
                    // Whole-element match, so "-privacyAll" does not trigger this. If "-privacy"
                    // is the last argument, indexing past the end throws, and the catch below also
                    // skips the checks after it. Flags parsed earlier stay set.
                    privacylist = StartArgs[StartArgs.IndexOf(@"-privacy") + 1];
                }

                // Revert privacy tweaks
                if (StartArgs.Contains(@"-revert"))
                {
                    revertlist = StartArgs[StartArgs.IndexOf(@"-revert") + 1];
                }

                // Configure proxy server altenatives:
                //   -proxy "" (offline)
                //   -proxy "user:pass@SERVER_IP:SERVER_PORT"
                //   -proxy "SERVER_IP:SERVER_PORT"
                if (StartArgs.Contains(@"-proxy"))
                {
                    Proxy = StartArgs[StartArgs.IndexOf(@"-proxy") + 1];
                }

                MakeReadMe = StartArgs.Contains("-help");
                MultipleInstances = StartArgs.Contains("-multipleInstances");
                RestorePoint = StartArgs.Contains("-restorePoint");
                SaveState = StartArgs.Contains("-saveState");
                Recommended = StartArgs.Contains("-recommended");
                proMode = StartArgs.Contains("-pro");
                showAppxErrors = StartArgs.Contains("-showAppxErrors");
                NoMOcheck = StartArgs.Contains("-noMOcheck");
                WfpOnly = StartArgs.Contains("-wfpOnly");

                // Arguments whose value may be left out: -install ["all"], -dumpRules ["path"]
                string OptionalValue(string arg) => StartArgs.IndexOf(arg) + 1 < StartArgs.Count && !StartArgs[StartArgs.IndexOf(arg) + 1].StartsWith("-") ? StartArgs[StartArgs.IndexOf(arg) + 1] : "";

                if (StartArgs.Contains("-install"))
                {
                    Install = OptionalValue("-install");
                }

                if (StartArgs.Contains("-dumpRules"))
                {
                    DumpRules = true;
                    DumpRulesPath = OptionalValue("-dumpRules");
                }

                if (StartArgs.Contains("-defender"))
                {
                    DefenderArg = OptionalValue("-defender") == "on" ? 1 : OptionalValue("-defender") == "off" ? 0 : -1;
                }

                if (StartArgs.Contains("-wfp"))
                {
                    WfpArg = OptionalValue("-wfp") == "on" ? 1 : OptionalValue("-wfp") == "off" ? 0 : -1;
                }

                // Forces the culture of the texts, e.g. -locale "en-US"
                if (StartArgs.Contains("-locale"))
                {
                    CurrentCulture = new CultureInfo(OptionalValue("-locale")).Name;
                    ConfigFile.LocaleArg = true;
                    LocaleForced = true;
                }
            }
            catch
            {
            }
            
            // Load the signed message file if supported
            if (XDocumentLoader != null)
            {
                try
                {
                    // Load returns "" rather than throwing when the file is absent, undecryptable
                    // or unsigned.
                    Header = XDocumentLoader.Load();
                    XDocumentLoader = null;
                }
                catch
                {
                    try
                    {
                        XDocumentLoader = null;
                    }
                    catch
                    {
                    }
                }
            }


        }
        public void CallException() // Generate Runtime Crash for Testing Purposes
        {
            throw new IndexOutOfRangeException();
        }
        public void CreateShortcut(string shortcutName, string shortcutDescription, string shortcutHotkey, string shortcutTargetPath, string shortcutArguments)
        {
            try
            {
                object shDesktop = "Desktop";
                WshShell shell = new WshShell();
                string shortcutAddress = (string)shell.SpecialFolders.Item(ref shDesktop) + @"\" + shortcutName + ".lnk";
                IWshShortcut shortcut = shell.CreateShortcut(shortcutAddress) as IWshShortcut;
                shortcut.Description = shortcutDescription;
                shortcut.Hotkey = shortcutHotkey;
                shortcut.TargetPath = shortcutTargetPath;
                shortcut.Arguments = shortcutArguments;
                shortcut.Save();
            }
            catch
            {
                // Failures are shown as a localized warning, and nothing is thrown to the caller.
                MessageBox.Show(MainWindow.Localization.LocalizationElementsMap["CPS_failed"], "", MessageBoxButton.OK, MessageBoxImage.Warning);
            }
        }
        /// <summary>
        /// Config codes are "HCR", "HCU", "HLM", "HU", "HCC". Any other code, a missing key or a
        /// missing value returns false and leaves value unchanged. Keys open read-only.
        /// </summary>
        public bool RegistryCheck(string config, string path, string name, ref int value) // e.g. "HLM", "SYSTEM\CurrentControlSet\Services\DiagTrack", "Start"
        {
            RegistryKey rKey = null;
            if (config == "HCR")
            {
                rKey = Registry.ClassesRoot.OpenSubKey(path);
            }
            else if (config == "HCU")
            {
                rKey = Registry.CurrentUser.OpenSubKey(path);
            }
            else if (config == "HLM")
            {
                rKey = Registry.LocalMachine.OpenSubKey(path);
            }
            else if (config == "HU")
            {
                rKey = Registry.Users.OpenSubKey(path);
            }
            else if (config == "HCC")
            {
                rKey = Registry.CurrentConfig.OpenSubKey(path);
            }

            if ((rKey != null) && (rKey.GetValue(name) != null))
            {
                try
                {
                    // A DWORD unboxes directly. Other types fall through to hex parsing, e.g.
                    // "0000000a" gives 10. A non-string value gives null, which converts to 0.
                    // Text that is not hex throws to the caller.
                    value = (int)rKey.GetValue(name);
                }
                catch // Support registry Entry = "dword:00000000"
                {
                    string hexRegistryEntry = rKey.GetValue(name) as string;
                    value = Convert.ToInt32(hexRegistryEntry, 16);
                }

                rKey.Close();
                return true;
            }

            rKey?.Close();
            return false;
        }
        public bool RegistryCheck(string config, string path, string name, ref string value) // e.g. "HLM", "ProductName"
        {
            RegistryKey rKey = null;
            if (config == "HCR")
            {
                rKey = Registry.ClassesRoot.OpenSubKey(path);
            }
            else if (config == "HCU")
            {
                rKey = Registry.CurrentUser.OpenSubKey(path);
            }
            else if (config == "HLM")
            {
                rKey = Registry.LocalMachine.OpenSubKey(path);
            }
            else if (config == "HU")
            {
                rKey = Registry.Users.OpenSubKey(path);
            }
            else if (config == "HCC")
            {
                rKey = Registry.CurrentConfig.OpenSubKey(path);
            }

            if ((rKey != null) && (rKey.GetValue(name) != null))
            {
                // A non-string value such as a DWORD throws InvalidCastException to the caller.
                value = (string)rKey.GetValue(name);

                rKey.Close();
                return true;
            }

            rKey?.Close();
            return false;
        }
        public string WindowsVersion(string Parameter)
        {
            // Returns null when the value is missing, which callers above rely on catching.
            return (string)Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\Windows NT\CurrentVersion").GetValue(Parameter);
        }
        public void ExceptionDialog(Exception ex, string Text, ExceptionType Type = ExceptionType.Error, bool TerminateApp = true, bool StartupError = true)
        {
            string Caption = Type.ToString();
            ExceptionWindow exceptionWindow = new ExceptionWindow(ex, PELRETEC_UpdateStatus);
            // Exits with code 0 only when the dialog returns OK. Otherwise control returns to the
            // caller.
            if (exceptionWindow.Open(Text, Caption, TerminateApp, StartupError) == MessageBoxResult.OK)
            {
                Environment.Exit(0);
            }
        }
        public void CreateRestorePoint(string description)
        {
            // See https://support.microsoft.com/en-us/help/940517/recommended-settings-for-restore-points-and-shadow-copies-for-system
            // According to Microsoft, setting SystemRestorePointCreationFrequency registry value to zero is recommended.
            if (WinVersion >= WinVersionEnum.Win8)
            {
                int regValue = 0;
                // Written only when absent, so an existing value, even non-zero, is left as it is.
                // Writing under HKLM needs elevation.
                if (!RegistryCheck("HLM", @"Software\Microsoft\Windows NT\CurrentVersion\SystemRestore", "SystemRestorePointCreationFrequency", ref regValue))
                {
                    using RegistryKey subKey = Registry.LocalMachine.OpenSubKey(@"Software\Microsoft\Windows NT\CurrentVersion\SystemRestore", RegistryKeyPermissionCheck.ReadWriteSubTree);
                    subKey?.SetValue("SystemRestorePointCreationFrequency", 0, RegistryValueKind.DWord);
                }
            }

            ManagementScope msc = new ManagementScope(@"\\localhost\root\default");

            ManagementPath path = new ManagementPath(@"SystemRestore");
            ObjectGetOptions opt = new ObjectGetOptions();
            ManagementClass sr = new ManagementClass(msc, path, opt);

            // according to MSDN, type of RestorePointType is DWORD and value should be one of next Constants
            // BEGIN_SYSTEM_CHANGE               100
            // END_SYSTEM_CHANGE                 101
            // BEGIN_NESTED_SYSTEM_CHANGE        102
            // END_NESTED_SYSTEM_CHANGE          103
            // APPLICATION_INSTALL               0
            // APPLICATION_UNINSTALL             1
            // DEVICE_DRIVER_INSTALL             10
            // MODIFY_SETTINGS                   12
            // CANCELLED_OPERATION               13
            ManagementBaseObject getMethodParamSR = sr.GetMethodParameters("CreateRestorePoint");

            // Setting Description, RestoreType and EventType query values
            getMethodParamSR["Description"] = description;   // description of the restore point
            getMethodParamSR["RestorePointType"] = 12;       // MODIFY_SETTING
            // Restore type 12 with event 100 marks the start of a settings change.
            getMethodParamSR["EventType"] = 100;             // BEGIN_SYSTEM_CHANGE

            // Calling CreateRestorePoint WMI function
            // Done getting environment ready.  Make function call CreateRestorePoint
            ManagementBaseObject outPara = sr.InvokeMethod("CreateRestorePoint", getMethodParamSR, null);
        }
        public string GetLastRestorePointDate(string description)
        {
            try
            {
                ManagementScope msc = new ManagementScope(@"\\localhost\root\default");
                ManagementPath path = new ManagementPath(@"SystemRestore");
                ObjectGetOptions opt = new ObjectGetOptions();
                ManagementClass sr = new ManagementClass(msc, path, opt);

                // The default DateTime, compared as a string, marks that no match has been found
                // yet.
                DateTime lastRestorePoint = new DateTime(); // 1/1/0001 12:00:00 AM
                string emptyValue = lastRestorePoint.ToString();

                ManagementObjectCollection SRcoll = sr.GetInstances();

                foreach (ManagementObject mo in SRcoll)
                {
                    // Only exact, case-sensitive description matches count. The newest
                    // CreationTime among them wins.
                    if (string.Compare(mo["Description"].ToString(), description) == 0)
                    {
                        try
                        {
                            string CreationTime = mo["CreationTime"] as string;
                            if (lastRestorePoint.ToString() == emptyValue)
                            {
                                lastRestorePoint = ManagementDateTimeConverter.ToDateTime(CreationTime);
                            }
                            else if (lastRestorePoint.CompareTo(ManagementDateTimeConverter.ToDateTime(CreationTime)) < 0)
                            {
                                lastRestorePoint = ManagementDateTimeConverter.ToDateTime(CreationTime);
                            }
                        }
                        catch
                        {
                        }
                    }
                }

                if (lastRestorePoint.ToString() != emptyValue)
                {
                    // Formatted with the current culture. "" means no matching restore point or a
                    // WMI failure.
                    return lastRestorePoint.ToString();
                }
                else
                {
                    return "";
                }
            }
            catch
            {
                return "";
            }
        }
        /// <summary>
        /// Starts a program; with wait it runs hidden and is waited for.
        /// </summary>
        public void RunCommand(string fileName, string arguments, bool wait)
        {
            var process = Process.Start(new ProcessStartInfo(fileName, arguments) { UseShellExecute = !wait, CreateNoWindow = wait });
            if (wait) process?.WaitForExit();
        }

        /// <summary>
        /// The clipboard can be held by another process, so setting it is tried up to 5 times
        /// with 100 ms pauses; false when every try failed.
        /// </summary>
        public bool Copy2Buffer(string text)
        {
            for (int retries = 0; retries < 5; retries++)
            {
                try
                {
                    Clipboard.SetDataObject(text);
                    return true;
                }
                catch
                {
                    Thread.Sleep(100);
                }
            }
            return false;
        }

        /// <summary>
        /// False when the file is absent. lockedDown tells whether everyone is denied running it.
        /// </summary>
        public bool CheckFileAccess(out bool lockedDown, string path, string file)
        {
            lockedDown = false;
            if (!System.IO.File.Exists(path + file)) return false;
            foreach (FileSystemAccessRule rule in System.IO.File.GetAccessControl(path + file).GetAccessRules(true, false, typeof(SecurityIdentifier)))
                if (rule.AccessControlType == AccessControlType.Deny && rule.IdentityReference.Value == "S-1-1-0" && (rule.FileSystemRights & FileSystemRights.ExecuteFile) != 0)
                    lockedDown = true;
            return true;
        }

        /// <summary>
        /// Takes the file from TrustedInstaller, then denies or allows everyone to run it again.
        /// </summary>
        public void SwitchFileAccess(bool allow, string path, string file)
        {
            if (!System.IO.File.Exists(path + file)) return;
            RunCommand("takeown", $"/f \"{path + file}\" /a", true);
            RunCommand("icacls", allow ? $"\"{path + file}\" /remove:d *S-1-1-0" : $"\"{path + file}\" /deny *S-1-1-0:(RX)", true);
        }

        private const string TakeOwnershipCommand = "cmd.exe /c takeown /f \"%1\" && icacls \"%1\" /grant administrators:F";

        /// <summary>
        /// The "Take ownership" entry of the files' context menu.
        /// </summary>
        public bool CheckTakeOwnerShip()
        {
            object value = null;
            return Reg.RegistryCheck(SectionEnum.Root, @"*\shell\runas\command", "", ref value) && TakeOwnershipCommand.Equals(value);
        }

        public void SwitchTakeOwnerShip(bool on)
        {
            if (on)
            {
                Reg.RegistryCreate(SectionEnum.Root, @"*\shell\runas", "", "Take ownership", Microsoft.Win32.RegistryValueKind.String);
                Reg.RegistryCreate(SectionEnum.Root, @"*\shell\runas\command", "", TakeOwnershipCommand, Microsoft.Win32.RegistryValueKind.String);
                Reg.RegistryCreate(SectionEnum.Root, @"*\shell\runas\command", "IsolatedCommand", TakeOwnershipCommand, Microsoft.Win32.RegistryValueKind.String);
            }
            else
                Registry.ClassesRoot.DeleteSubKeyTree(@"*\shell\runas", false);
        }

        /// <summary>
        /// Settings, Privacy, Inking and typing personalization: the learning of ink, text and
        /// contacts for the user's dictionary.
        /// </summary>
        public bool CheckInkingTypingPersonalization()
        {
            object value = null;
            return Reg.RegistryCheck(SectionEnum.User, @"Software\Microsoft\InputPersonalization", "RestrictImplicitTextCollection", ref value) && value is int i && i == 0;
        }

        public void SwitchInkingTypingPersonalization(bool on)
        {
            Reg.RegistryCreate(SectionEnum.User, @"Software\Microsoft\InputPersonalization", "RestrictImplicitInkCollection", on ? 0 : 1, Microsoft.Win32.RegistryValueKind.DWord);
            Reg.RegistryCreate(SectionEnum.User, @"Software\Microsoft\InputPersonalization", "RestrictImplicitTextCollection", on ? 0 : 1, Microsoft.Win32.RegistryValueKind.DWord);
            Reg.RegistryCreate(SectionEnum.User, @"Software\Microsoft\InputPersonalization\TrainedDataStore", "HarvestContacts", on ? 1 : 0, Microsoft.Win32.RegistryValueKind.DWord);
            Reg.RegistryCreate(SectionEnum.User, @"Software\Microsoft\Personalization\Settings", "AcceptedPrivacyPolicy", on ? 1 : 0, Microsoft.Win32.RegistryValueKind.DWord);
        }
    }

    // This is the XML Document loader for the signed message file
    class SXML
    {
        /// <summary>
        /// A relative path, resolved against the current working directory rather than the
        /// executable's folder.
        /// </summary>
        private string LicenseFile = "reward.pelretec";
        private string PublicKeyFile = "PubKey.xml";

        public SXML()
        {
        }

        public string Load()
        {
            try
            {
                // Create a key container on target computer
                RSACryptoServiceProvider TARGETCSP = new RSACryptoServiceProvider(new CspParameters() { KeyContainerName = "XML_DSIG_RSA_KEY" });

                // Get the Public Key of RSACryptoServiceProvider and read it as string
                string publicOnlyKeyXML = string.Empty;
                // Manifest resource names are namespace plus folder plus file name, here
                // "PELRETEC.Resources.PubKey.xml". A missing resource gives null and an empty header.
                string resourceName = "PELRETEC.Resources." + PublicKeyFile;
                Stream stream = GetType().Module.Assembly.GetManifestResourceStream(resourceName);
                if (stream == null)
                    return "";

                StreamReader reader = new StreamReader(stream);
                publicOnlyKeyXML = reader.ReadToEnd();
                reader.Close();

                // Import the public key of RSACryptoServiceProvider ready for use
                TARGETCSP.FromXmlString(publicOnlyKeyXML);

                // Whitespace must be kept because the signature digest covers it; loading with
                // whitespace stripped makes valid files fail verification. A null resolver means
                // no external DTDs or entities are fetched.
                XmlDocument doc = new XmlDocument { PreserveWhitespace = true, XmlResolver = null };   //create a document object for the signed message (will store the key value pair)
                string SelectedElement;

                // Load the resource message file
                SelectedElement = new StreamReader(LicenseFile).ReadToEnd();

                reader.Close();

                // The AES key is derived from the same public-key XML text used for verification,
                // so changing the embedded key resource also changes what the message file must be
                // encrypted with.
                SelectedElement = Decrypt(SelectedElement, publicOnlyKeyXML);
                // An empty result from Decrypt makes LoadXml throw, which Load turns into "".
                doc.LoadXml(SelectedElement);

                //verifying signature
                if (VerifyXml(doc, TARGETCSP))
                {
                    // Build XML file to string
                    return doc.SelectSingleNode("//name").InnerXml;
                }
                return "";
            }
            catch
            {
                return "";
            }
        }

        public static bool VerifyXml(XmlDocument Doc, RSA Key)
        {
            try
            {
                // Check arguments.
                if (Doc == null)
                    return false;
                if (Key == null)
                    return false;

                // Create a new SignedXml object and pass it
                SignedXml signedXml = new SignedXml(Doc);

                // Find the "Signature" node and create a new XmlNodeList object.
                XmlNodeList nodeList = Doc.GetElementsByTagName("Signature");

                // Exactly one element named "Signature" is accepted. Zero or several give false. A
                // prefixed name such as "ds:Signature" does not match this lookup.
                if (nodeList.Count <= 0)
                    return false;

                if (nodeList.Count >= 2)
                    return false;

                // Load the signature node.
                signedXml.LoadXml((XmlElement)nodeList[0]);

                // Check the signature and return the result.
                return signedXml.CheckSignature(Key);
            }
            catch
            {
                return false;
            }
        }

        public static string Decrypt(string cipherText, string EncryptionKey)
        {
            try
            {
                // Restores '+' characters that arrived as spaces. Base64 text has no spaces of its
                // own, so this cannot corrupt valid input.
                cipherText = cipherText.Replace(" ", "+");

                byte[] cipherBytes = Convert.FromBase64String(cipherText);

                // Hex
                byte[] saltBytes = { 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00 };

                using (Aes encryptor = Aes.Create())
                {
                    // Key and IV come from one derived byte stream in order: the first 32 bytes
                    // are the AES-256 key and the next 16 are the IV. Swapping or resizing these
                    // calls changes both.
                    Rfc2898DeriveBytes pdb = new Rfc2898DeriveBytes(EncryptionKey, saltBytes);
                    encryptor.Key = pdb.GetBytes(32);
                    encryptor.IV = pdb.GetBytes(16);
                    using (MemoryStream ms = new MemoryStream())
                    {
                        // Closing the CryptoStream flushes the final padded block into ms, so it
                        // must happen before ms.ToArray(). A wrong key or corrupt input throws
                        // here and Decrypt returns "".
                        using (CryptoStream cs = new CryptoStream(ms, encryptor.CreateDecryptor(), CryptoStreamMode.Write))
                        {
                            cs.Write(cipherBytes, 0, cipherBytes.Length);
                            cs.Close();
                        }
                        // The plaintext is read as UTF-16LE, so the file must have been encrypted
                        // from UTF-16 text.
                        cipherText = Encoding.Unicode.GetString(ms.ToArray());
                    }
                }

                return cipherText;
            }
            catch
            {
                return "";
            }
        }
    }
}

namespace PELRETEC.Helpers
{
    public enum SectionEnum { Root, User, Machine, Users, Config }

    public enum ExceptionType { Warning, Error }

    /// <summary>
    /// Ordered, so a version compares with the ones before it; Win10_1809 is Windows 10 from
    /// release 1809 on.
    /// </summary>
    public enum WinVersionEnum { Vista, Win7, Win8, Win81, Win10, Win10_1809, Win11 }

    public enum LockedTaskEnum { BackgroundUploadTask, PerformRemediation, ScheduleScanStaticTask, ScheduleScan, ScheduleWakeToWork, ScheduleWork }
}
