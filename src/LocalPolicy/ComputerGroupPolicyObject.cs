using System;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using Microsoft.Win32;
using Microsoft.Win32.SafeHandles;

namespace LocalPolicy
{
    /// <summary>
    /// The local group policy object of this computer (gpedit.dll), the store that gpedit.msc
    /// edits. Values written under GetRootRegistryKey reach the policy files only on Save.
    /// </summary>
    public class ComputerGroupPolicyObject
    {
        #region Fields
        private static readonly Guid RegistryExtension = new Guid("35378EAC-683F-11D2-A89A-00C04FBBCFA2");
        private static readonly Guid LocalGuid = new Guid("8FC0B734-A0E1-11d1-A7D3-0000F87571E3");
        private readonly IGroupPolicyObject _instance;
        #endregion
        #region Constructors
        /// <summary>
        /// Throws when the object can't be made or opened, e.g. on editions without gpedit.dll.
        /// </summary>
        public ComputerGroupPolicyObject(GroupPolicyObjectSettings options = null)
        {
            options = options ?? new GroupPolicyObjectSettings();
            try
            {
                _instance = (IGroupPolicyObject)new GroupPolicyObjectClass();
            }
            catch (InvalidCastException e) when (Thread.CurrentThread.GetApartmentState() != ApartmentState.STA)
            {
                throw new RequiresSingleThreadedApartmentException(e);
            }
            _instance.OpenLocalMachineGPO(options.Flag);
        }
        #endregion
        #region Methods
        /// <summary>
        /// The caller disposes the key it gets.
        /// </summary>
        public RegistryKey GetRootRegistryKey(GroupPolicySection section)
        {
            _instance.GetRegistryKey((uint)section, out var key);
            return RegistryKey.FromHandle(new SafeRegistryHandle(key, true));
        }

        /// <summary>
        /// Writes both the computer and the user part.
        /// </summary>
        public void Save()
        {
            _instance.Save(true, true, RegistryExtension, LocalGuid);
            _instance.Save(false, true, RegistryExtension, LocalGuid);
        }
        #endregion
    }

    [ComImport, Guid("EA502722-A23D-11d1-A7D3-0000F87571E3")]
    internal class GroupPolicyObjectClass
    {
    }

    /// <summary>
    /// The methods of gpedit.h in their order up to GetRegistryKey; a failed HRESULT throws.
    /// Section 0 is root, 1 user, 2 machine, as in GroupPolicySection.
    /// </summary>
    [ComImport, Guid("EA502723-A23D-11d1-A7D3-0000F87571E3"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    internal interface IGroupPolicyObject
    {
        void New([MarshalAs(UnmanagedType.LPWStr)] string domainName, [MarshalAs(UnmanagedType.LPWStr)] string displayName, uint flags);
        void OpenDSGPO([MarshalAs(UnmanagedType.LPWStr)] string path, uint flags);
        void OpenLocalMachineGPO(uint flags);
        void OpenRemoteMachineGPO([MarshalAs(UnmanagedType.LPWStr)] string computerName, uint flags);
        void Save([MarshalAs(UnmanagedType.Bool)] bool machine, [MarshalAs(UnmanagedType.Bool)] bool add, [MarshalAs(UnmanagedType.LPStruct)] Guid extension, [MarshalAs(UnmanagedType.LPStruct)] Guid app);
        void Delete();
        void GetName([MarshalAs(UnmanagedType.LPWStr)] StringBuilder name, int maxLength);
        void GetDisplayName([MarshalAs(UnmanagedType.LPWStr)] StringBuilder name, int maxLength);
        void SetDisplayName([MarshalAs(UnmanagedType.LPWStr)] string name);
        void GetPath([MarshalAs(UnmanagedType.LPWStr)] StringBuilder path, int maxPath);
        void GetDSPath(uint section, [MarshalAs(UnmanagedType.LPWStr)] StringBuilder path, int maxPath);
        void GetFileSysPath(uint section, [MarshalAs(UnmanagedType.LPWStr)] StringBuilder path, int maxPath);
        void GetRegistryKey(uint section, out IntPtr key);
    }
}
