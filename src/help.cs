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
        public string WinVersion;

        // Professional or Enterprise
        public string WinEditionID;

        // Is it a supported OS
        public bool SupportedOS = false;
        
        // 0 - Supported, 1 - Unsupported Reason: Windows 10 Insider, 2 - Unsupported Reason: Windows 10 Preview
        public byte UnsupportedReason = 0;

        // Windows 10 release id, e.g. 1607 - Anniversary Update, 1703 - Creators Update, 1709 - Fall Creators Update
        public int W10Build;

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
        public bool noappx = false;

        /// <summary>
        /// "-nofw" when true
        /// default is false
        /// </summary>
        public bool nofw = false;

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
        /// "-includeAdd" when true
        /// default is false
        /// </summary>
        public bool includeAdd = false;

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
        public string proxy = null;

        /// <summary>
        /// Header text taken from the signed message file
        /// </summary>
        public string header = "";
        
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
                    WinVersion = "Windows Vista";
                    foreach (string s in OSList7)
                        if (WinEditionID.Contains(s))
                            SupportedOS = true;
                }
                else if (OSStr.StartsWith("Windows 7"))
                {
                    WinVersion = "Windows 7";
                    foreach (string s in OSList7)
                        if (WinEditionID.Contains(s))
                            SupportedOS = true;
                }
                else if (OSStr.StartsWith("Windows 8.1"))
                {
                    WinVersion = "Windows 8.1";
                    foreach (string s in OSList8)
                        if (WinEditionID.Contains(s))
                            SupportedOS = true;
                }
                else if (OSStr.StartsWith("Windows 8"))
                {
                    WinVersion = "Windows 8";
                    foreach (string s in OSList8)
                        if (WinEditionID.Contains(s))
                            SupportedOS = true;
                }
                else if (OSStr.StartsWith("Windows 10"))
                {
                    WinVersion = "Windows 10";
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
                WinVersion = "Windows 7";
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
                W10Build = Convert.ToInt32(WindowsVersion("ReleaseId"), 10);
            }
            catch
            {
                W10Build = 0;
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
                    noappx = true;
                }

                // Handle don't create firewall backup
                if (StartArgs.Contains("-nofw"))
                {
                    nofw = true;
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
                if (StartArgs.Contains("-includeAdd"))
                {
                    includeAdd = true;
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
                    // skips the "-revert" and "-proxy" checks. Flags parsed earlier stay set.
                    privacylist = StartArgs[StartArgs.IndexOf(@"-privacy") + 1];
                }

                // Revert privacy tweaks
                if (StartArgs.Contains(@"-revert"))
                {
                    revertlist = StartArgs[StartArgs.IndexOf(@"-revert") + 1];
                }

                // Configure proxy server altenatives:
                //   -proxy "none"
                //   -proxy "user:pass@SERVER_IP:SERVER_PORT"
                //   -proxy "SERVER_IP:SERVER_PORT"
                if (StartArgs.Contains(@"-proxy"))
                {
                    proxy = StartArgs[StartArgs.IndexOf(@"-proxy") + 1];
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
                    header = XDocumentLoader.Load();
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
                MessageBox.Show(MainWindow.localization.LocalizationElementsMap["CPS_failed"], "", MessageBoxButton.OK, MessageBoxImage.Warning);
            }
        }
        public void SetServiceStartupType(string serviceName, string startupType)
        {
            // No catch here, so WMI errors such as an unknown service reach the caller.
            using (ManagementObject wmiService = new ManagementObject(string.Format("Win32_Service.Name=\"{0}\"", serviceName)))
            {
                // Set StartMode Parameter
                wmiService.InvokeMethod("ChangeStartMode", new object[] { startupType });
            }
        }
        public string GetServiceStartupType(string serviceName)
        {
            // Escapes backslashes and single quotes for the WQL string literal, e.g. a'b becomes
            // a\'b. Null is queried as an empty name.
            string escapedName = (serviceName ?? "").Replace("\\", "\\\\").Replace("'", "\\'");
            ManagementObjectSearcher service = new ManagementObjectSearcher(String.Format("SELECT * FROM Win32_Service WHERE Name = '{0}'", escapedName));
            if (service == null) return "<null>";
            try
            {
                // Returns the first match's StartMode. With no matching service the loop is empty
                // and "<null>" is returned.
                foreach (var s in service.Get()) return ((ManagementObject)s).GetPropertyValue("StartMode").ToString();
            }
            catch
            {
                return "<null>";
            }
            return "<null>";
        }
        public string GetServiceDisplayName(string serviceName)
        {
            try
            {
                // Any failure, such as an unknown service or an empty property, gives "Not
                // found.".
                using (ManagementObject managementObject = new ManagementObject(new ManagementPath(string.Format("Win32_Service.Name='{0}'", serviceName))))
                {
                    return managementObject["DisplayName"].ToString();
                }
            }
            catch
            {
                return "Not found.";
            }
        }
        public string GetServiceDescription(string serviceName)
        {
            try
            {
                using (ManagementObject managementObject = new ManagementObject(new ManagementPath(string.Format("Win32_Service.Name='{0}'", serviceName))))
                {
                    return managementObject["Description"].ToString();
                }
            }
            catch
            {
                return "Not found.";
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

                return true;
            }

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

                return true;
            }

            return false;
        }
        public string WindowsVersion(string Parameter)
        {
            // Returns null when the value is missing, which callers above rely on catching.
            return (string)Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\Windows NT\CurrentVersion").GetValue(Parameter);
        }
        public void ExceptionDialog(Exception ex, string Text, string Caption, bool TerminateApp, bool StartupError)
        {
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
            if ((WinVersion.StartsWith("Windows 8")) || (WinVersion.Equals("Windows 10")))
            {
                int regValue = 0;
                // Written only when absent, so an existing value, even non-zero, is left as it is.
                // Writing under HKLM needs elevation.
                if (!RegistryCheck("HLM", @"Software\Microsoft\Windows NT\CurrentVersion\SystemRestore", "SystemRestorePointCreationFrequency", ref regValue))
                {
                    RegistryKey subKey = Registry.LocalMachine.OpenSubKey(@"Software\Microsoft\Windows NT\CurrentVersion\SystemRestore", RegistryKeyPermissionCheck.ReadWriteSubTree);
                    subKey.SetValue("SystemRestorePointCreationFrequency", 0, RegistryValueKind.DWord);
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
