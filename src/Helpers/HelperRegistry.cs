/*
 * Reads, writes and deletes single registry values under a hive chosen by a SectionEnum value.
 * Each public call resolves the hive with RegistryKeySection, then opens or creates the subkey
 * through TryOpenOrCreateSubKey. On an access-denied error, that method calls GrantAccess to give
 * the current user full control and ownership of the key, then retries once. Write and delete
 * failures are swallowed, so callers cannot see them, while RegistryCheck reports a missing value
 * through its bool result.
 */
using System;
using System.Security.AccessControl;
using System.Security.Principal;
using System.Windows;
using Microsoft.Win32;

namespace PELRETEC.Helpers
{
    public class HelperRegistry
    {
        /// <summary>
        /// Returns one of the static hive root keys. A value the switch does not match gives null,
        /// and the null-conditional calls downstream turn that into a null key rather than an
        /// exception.
        /// </summary>
        private static RegistryKey RegistryKeySection(SectionEnum section)
        {
            RegistryKey regKey = null;
            switch (section)
            {
                case SectionEnum.Root:
                    regKey = Registry.ClassesRoot;
                    break;
                case SectionEnum.User:
                    regKey = Registry.CurrentUser;
                    break;
                case SectionEnum.Machine:
                    regKey = Registry.LocalMachine;
                    break;
                case SectionEnum.Users:
                    regKey = Registry.Users;
                    break;
                case SectionEnum.Config:
                    regKey = Registry.CurrentConfig;
                    break;
            }

            return regKey;
        }

        private enum RegistryAction
        {
            Open,
            Create
        }

        /// <summary>
        /// Create uses CreateSubKey, which makes any missing keys along the path and returns a
        /// writable handle. Open uses OpenSubKey, which returns a read-only handle, or null when
        /// the path does not exist.
        /// </summary>
        private RegistryKey TryOpenOrCreateSubKey(RegistryAction action, SectionEnum section, RegistryKey key, string path)
        {
            try
            {
                key = action == RegistryAction.Create ? key?.CreateSubKey(path, RegistryKeyPermissionCheck.ReadWriteSubTree) : key?.OpenSubKey(path);
            }
            catch (Exception e)
            {
                // The assignment never completed, so key still holds the parent that was passed
                // in. The retry and the warning below both work from that parent.
                switch (e.HResult)
                {
                    // If "Permission denied".
                    case -2147024891:
                        // Grant access and retry.
                        GrantAccess(section, path);
                        // An exception from this single retry is not caught here and reaches the
                        // caller.
                        key = action == RegistryAction.Create ? key?.CreateSubKey(path, RegistryKeyPermissionCheck.ReadWriteSubTree) : key?.OpenSubKey(path);
                        break;
                    // If "Requested registry access is not allowed".
                    case -2146233078:
                        // No key is returned, so callers do not act on the hive root instead.
                        Warn("Requested registry access is not allowed. Grant access to \"" + key?.Name + "/" + path + "\" manually.");
                        key = null;
                        break;
                    default:
                        Console.WriteLine(e);
                        throw;
                }
            }

            return key;
        }

        /// <summary>
        /// Kept apart, so the registry code also runs where WPF can't be loaded (the tests).
        /// </summary>
        private static void Warn(string text) => MessageBox.Show(text, "Warnging", MessageBoxButton.OK, MessageBoxImage.Warning);

        /// <summary>
        /// The handle is read-only, and it is null when the path is missing or access was refused.
        /// The caller owns it and must dispose it.
        /// </summary>
        public RegistryKey RegistryOpenSubKey(SectionEnum section, string path)
        {
            RegistryKey key = RegistryKeySection(section);
            key = TryOpenOrCreateSubKey(RegistryAction.Open, section, key, path);

            return key;
        }

        public bool RegistryCheck(SectionEnum section, string path, string name, ref object value)
        {
            using var key = RegistryOpenSubKey(section, path);
            // A missing key and a missing value both return false and leave value unchanged.
            if (key?.GetValue(name) == null)
            {
                return false;
            }

            try
            {
                // The value is read a second time. Its .NET type follows the stored kind, e.g. an
                // int for a DWORD.
                value = key.GetValue(name);
                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Returns nothing and ignores SetValue errors, so the caller cannot tell whether the write
        /// happened.
        /// </summary>
        public void RegistryCreate(SectionEnum section, string path, string name, object value, RegistryValueKind valueKind)
        {
            RegistryKey key = RegistryKeySection(section);
            key = TryOpenOrCreateSubKey(RegistryAction.Create, section, key, path);

            try
            {
                key?.SetValue(name, value, valueKind);
            }
            catch
            {
                // ignored
            }
            key?.Close();
        }

        public void RegistryDelete(SectionEnum section, string path, string name)
        {
            RegistryKey key = RegistryKeySection(section);
            // A path that does not exist holds no value to delete, and is not created.
            using (var existing = TryOpenOrCreateSubKey(RegistryAction.Open, section, key, path))
                if (existing == null) return;
            // OpenSubKey(path) would give a read-only handle, so CreateSubKey is used to get a
            // writable one, and the check above shows the path exists, so nothing new is created.
            // key still holds the hive root here because the check stored its handle in a separate
            // variable.
            key = TryOpenOrCreateSubKey(RegistryAction.Create, section, key, path);

            try
            {
                // Deleting a value name that is not present throws, and that case is swallowed
                // like any other failure.
                key?.DeleteValue(name);
            }
            catch
            {
                // ignored
            }
            key?.Close();
        }

        private void GrantAccess(SectionEnum section, string path)
        {
            RegistryKey regKey = RegistryKeySection(section);
            var securityUser = Environment.UserDomainName + "\\" + Environment.UserName;

            // This handle asks for ChangePermissions, which is enough to rewrite the access list
            // before the user has full control.
            var key = regKey?.OpenSubKey(path, RegistryKeyPermissionCheck.ReadWriteSubTree,
                RegistryRights.QueryValues | RegistryRights.EnumerateSubKeys | RegistryRights.Notify |
                RegistryRights.ReadPermissions | RegistryRights.ChangePermissions);

            // The full-control rule is added to the key's existing access list and covers the key
            // itself as well as its children.
            RegistrySecurity keySecurity = key?.GetAccessControl() ?? new RegistrySecurity();
            keySecurity.AddAccessRule(new RegistryAccessRule(securityUser, RegistryRights.FullControl,
                InheritanceFlags.ContainerInherit | InheritanceFlags.ObjectInherit, PropagationFlags.None, AccessControlType.Allow));
            key?.SetAccessControl(keySecurity);

            // This second handle is opened only after the new rule is applied, so its FullControl
            // request can be granted.
            var keySecure = regKey?.OpenSubKey(path, RegistryKeyPermissionCheck.ReadWriteSubTree,
                RegistryRights.FullControl);

            // Setting the owner needs TakeOwnership, which the first handle lacks and FullControl
            // includes. The same security object, still holding the new rule, is written again
            // with the current user as owner.
            keySecurity.SetOwner(new NTAccount(securityUser));
            keySecure?.SetAccessControl(keySecurity);
            key?.Close();
            keySecure?.Close();
        }
    }
}
