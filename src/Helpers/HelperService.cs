using System;
using System.Management;

namespace PELRETEC.Helpers
{
    /// <summary>
    /// Reads and sets Windows services through WMI.
    /// </summary>
    public class HelperService
    {
        private static readonly string[] StartModes = { "Boot", "System", "Automatic", "Manual", "Disabled" };

        /// <summary>
        /// Start types 0 to 4 are Boot, System, Automatic, Manual and Disabled, as in the
        /// service's registry Start value.
        /// </summary>
        public void SetServiceStartupType(string serviceName, int startupType)
        {
            // No catch here, so WMI errors such as an unknown service reach the caller.
            using (ManagementObject wmiService = new ManagementObject(string.Format("Win32_Service.Name=\"{0}\"", serviceName)))
            {
                // Set StartMode Parameter
                wmiService.InvokeMethod("ChangeStartMode", new object[] { StartModes[startupType] });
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
    }
}
