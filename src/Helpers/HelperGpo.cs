/*
 * Reads, writes and deletes values in the local Group Policy registry through
 * ComputerGroupPolicyObject. Init must run first, because _gpo is null until then. GPcreate and
 * GPdelete call Save afterwards to commit their change.
 */
namespace PELRETEC.Helpers
{
    using LocalPolicy;
    using Microsoft.Win32;

    public class HelperGpo
    {
        private ComputerGroupPolicyObject _gpo;

        public void Init()
        {
            _gpo = new ComputerGroupPolicyObject();
        }

        /// <summary>
        /// Returns true and sets value only when the value exists. Users, Config and other sections
        /// return false without touching the policy, and value is left unchanged whenever the
        /// result is false.
        /// </summary>
        public bool GPcheck(SectionEnum section, string path, string name, ref object value)
        {
            GroupPolicySection section2;
            switch (section)
            {
                case SectionEnum.Machine:
                    section2 = GroupPolicySection.Machine;
                    break;

                case SectionEnum.User:
                    section2 = GroupPolicySection.User;
                    break;

                case SectionEnum.Root:
                    section2 = GroupPolicySection.Root;
                    break;

                default:
                    return false;
            }
            // A missing path gives a null key, so the ?. below yields null and the method returns
            // false.
            using var root = this._gpo.GetRootRegistryKey(section2);
            using var key = root.OpenSubKey(path);
            try
            {
                var property = key?.GetValue(name);
                if (property == null)
                {
                    return false;
                }
                value = property;
                return true;
            }
            catch
            {
                return false;
            }
        }

        public void GPcreate(SectionEnum section, string path, string name, object value)
        {
            // Sections other than Root, User and Machine fall back to Machine.
            var section2 = GroupPolicySection.Machine;
            switch (section)
            {
                case SectionEnum.Root:
                    section2 = GroupPolicySection.Root;
                    break;

                case SectionEnum.User:
                    section2 = GroupPolicySection.User;
                    break;

                case SectionEnum.Machine:
                    section2 = GroupPolicySection.Machine;
                    break;
            }
            using (var root = _gpo.GetRootRegistryKey(section2))
            {
                using var key = root.CreateSubKey(path);
                try
                {
                    // Every value is written as a DWord; if SetValue throws, the error is
                    // swallowed and Save still runs.
                    key?.SetValue(name, value, RegistryValueKind.DWord);
                }
                catch
                {
                    // ignored
                }
            }
            _gpo.Save();
        }

        public void GPdelete(SectionEnum section, string path, string name)
        {
            var section2 = GroupPolicySection.Machine;
            switch (section)
            {
                case SectionEnum.Root:
                    section2 = GroupPolicySection.Root;
                    break;

                case SectionEnum.User:
                    section2 = GroupPolicySection.User;
                    break;

                case SectionEnum.Machine:
                    section2 = GroupPolicySection.Machine;
                    break;
            }
            object local = null;
            // Whether to delete is decided by MainWindow.Helper.Reg.RegistryCheck with the same
            // section, path and name, not by GPcheck; if that reports nothing, neither the delete
            // nor the Save happens.
            if (MainWindow.Helper.Reg.RegistryCheck(section, path, name, ref local))
            {
                using (var root = _gpo.GetRootRegistryKey(section2))
                {
                    // The key is opened writable because DeleteValue needs write access.
                    using var key = root.OpenSubKey(path, true);
                    try
                    {
                        key?.DeleteValue(name);
                    }
                    catch
                    {
                        // ignored
                    }
                }
                _gpo.Save();
            }
        }
    }
}
