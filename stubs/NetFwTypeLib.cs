// Stand-in for the Windows Firewall with Advanced Security COM type library (NetFwTypeLib,
// FirewallAPI.dll): only the members that PELRETEC calls. Like the interop, the coclass interfaces
// NetFwPolicy2 (HNetCfg.FwPolicy2) and NetFwRule (HNetCfg.FWRule) can be created with new; the
// indexed property FirewallEnabled[profile] is reached through its accessors as on the interop.
// The firewall (profiles on or off, current profiles, rules) is static and kept in memory, so every
// policy object sees the same firewall.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace NetFwTypeLib
{
    public enum NET_FW_PROFILE_TYPE2_
    {
        NET_FW_PROFILE2_DOMAIN = 1,
        NET_FW_PROFILE2_PRIVATE = 2,
        NET_FW_PROFILE2_PUBLIC = 4,
        NET_FW_PROFILE2_ALL = 2147483647
    }

    public enum NET_FW_RULE_DIRECTION_
    {
        NET_FW_RULE_DIR_IN = 1,
        NET_FW_RULE_DIR_OUT = 2,
        NET_FW_RULE_DIR_MAX = 3
    }

    public enum NET_FW_ACTION_
    {
        NET_FW_ACTION_BLOCK = 0,
        NET_FW_ACTION_ALLOW = 1,
        NET_FW_ACTION_MAX = 2
    }

    public interface INetFwRule
    {
        string Name { get; set; }
        string Description { get; set; }
        string RemoteAddresses { get; set; }
        NET_FW_RULE_DIRECTION_ Direction { get; set; }
        bool Enabled { get; set; }
        NET_FW_ACTION_ Action { get; set; }
    }

    public interface INetFwRules : IEnumerable
    {
        void Add(INetFwRule rule);
        void Remove(string name);
    }

    public interface INetFwPolicy2
    {
        int CurrentProfileTypes { get; }
        bool get_FirewallEnabled(NET_FW_PROFILE_TYPE2_ profileType);
        void set_FirewallEnabled(NET_FW_PROFILE_TYPE2_ profileType, bool enabled);
        INetFwRules Rules { get; }
    }

    [ComImport, Guid("E2B3C97F-6AE1-41AC-817A-F6F92166D7DD"), CoClass(typeof(NetFwPolicy2Class))]
    public interface NetFwPolicy2 : INetFwPolicy2
    {
    }

    [ComImport, Guid("AF230D27-BABA-4E42-ACED-F524F22CFCE2"), CoClass(typeof(NetFwRuleClass))]
    public interface NetFwRule : INetFwRule
    {
    }

    public class NetFwPolicy2Class : NetFwPolicy2
    {
        /// <summary>
        /// The profiles of the networks the machine is on, as NET_FW_PROFILE_TYPE2_ flags.
        /// </summary>
        public static int CurrentProfiles = (int)NET_FW_PROFILE_TYPE2_.NET_FW_PROFILE2_PRIVATE;
        public static readonly HashSet<NET_FW_PROFILE_TYPE2_> EnabledProfiles = new HashSet<NET_FW_PROFILE_TYPE2_>();
        public static readonly NetFwRules AllRules = new NetFwRules();

        public int CurrentProfileTypes => CurrentProfiles;

        public bool get_FirewallEnabled(NET_FW_PROFILE_TYPE2_ profileType)
        {
            lock (EnabledProfiles) return EnabledProfiles.Contains(profileType);
        }

        public void set_FirewallEnabled(NET_FW_PROFILE_TYPE2_ profileType, bool enabled)
        {
            lock (EnabledProfiles)
                if (enabled) EnabledProfiles.Add(profileType);
                else EnabledProfiles.Remove(profileType);
        }

        public INetFwRules Rules => AllRules;
    }

    public class NetFwRuleClass : NetFwRule
    {
        public string Name { get; set; }
        public string Description { get; set; }
        public string RemoteAddresses { get; set; }
        public NET_FW_RULE_DIRECTION_ Direction { get; set; } = NET_FW_RULE_DIRECTION_.NET_FW_RULE_DIR_IN;
        public bool Enabled { get; set; }
        public NET_FW_ACTION_ Action { get; set; } = NET_FW_ACTION_.NET_FW_ACTION_ALLOW;
    }

    public class NetFwRules : INetFwRules
    {
        private readonly List<INetFwRule> _rules = new List<INetFwRule>();

        public void Add(INetFwRule rule)
        {
            lock (_rules) _rules.Add(rule);
        }

        /// <summary>
        /// A name that no rule has is no error.
        /// </summary>
        public void Remove(string name)
        {
            lock (_rules) _rules.RemoveAll(r => r.Name == name);
        }

        public IEnumerator GetEnumerator()
        {
            lock (_rules) return _rules.ToArray().GetEnumerator();
        }
    }
}
