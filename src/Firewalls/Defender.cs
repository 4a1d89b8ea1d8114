using System;
using System.Linq;
using System.ServiceProcess;
using NetFwTypeLib;
using PELRETEC.Helpers;

namespace PELRETEC.Firewalls
{
    /// <summary>
    /// Blocks the IP lists with Windows Defender Firewall rules, through the firewall's COM API.
    /// Lists 0, 1 and 2 are telemetry, extra and update; a rule is named by its list's prefix and
    /// the list version, e.g. "Blocker MicrosoftTelemetry V52".
    /// </summary>
    public class Defender
    {
        private static readonly string[] RulePrefixes = { "Blocker MicrosoftTelemetry V", "Blocker MicrosoftExtra V", "Blocker MicrosoftWindowsUpdate V" };
        // Rules of older program versions, all outdated.
        private static readonly string[] OldRulePrefixes = { "PELRETEC MS Telemetry IP Block", "PELRETEC MS Third party IP Block", "PELRETEC MS Update IP Block" };
        private static readonly NET_FW_PROFILE_TYPE2_[] Profiles = { NET_FW_PROFILE_TYPE2_.NET_FW_PROFILE2_DOMAIN, NET_FW_PROFILE_TYPE2_.NET_FW_PROFILE2_PRIVATE, NET_FW_PROFILE_TYPE2_.NET_FW_PROFILE2_PUBLIC };

        private readonly INetFwPolicy2 _policy = new NetFwPolicy2();
        private readonly ServiceController _service;

        public Defender()
        {
            // Where the services cannot be listed, the firewall service counts as missing.
            try
            {
                _service = ServiceController.GetServices().FirstOrDefault(s => s.ServiceName.Equals("MpsSvc", StringComparison.OrdinalIgnoreCase));
            }
            catch
            {
                _service = null;
            }
        }

        public bool FireWallServiceExist => _service != null;

        public bool FireWallServiceRunning
        {
            get
            {
                if (_service == null) return false;
                _service.Refresh();
                return _service.Status == ServiceControllerStatus.Running;
            }
        }

        /// <summary>
        /// On in every profile of the networks the machine is on now.
        /// </summary>
        public bool FireWallEnabled => Profiles.Where(p => (_policy.CurrentProfileTypes & (int)p) != 0).All(p => _policy.get_FirewallEnabled(p));

        /// <summary>
        /// Starts the service, set to start automatically, if it is not running, and turns the
        /// firewall on for the private and public profiles; the domain profile is left to the
        /// domain. False if the service does not start or the firewall is still off.
        /// </summary>
        public bool Enable()
        {
            if (!FireWallServiceRunning)
            {
                try
                {
                    new HelperService().SetServiceStartupType(_service.ServiceName, 2);
                    _service.Start();
                    _service.WaitForStatus(ServiceControllerStatus.Running, TimeSpan.FromSeconds(30));
                }
                catch
                {
                    return false;
                }
            }

            _policy.set_FirewallEnabled(NET_FW_PROFILE_TYPE2_.NET_FW_PROFILE2_PRIVATE, true);
            _policy.set_FirewallEnabled(NET_FW_PROFILE_TYPE2_.NET_FW_PROFILE2_PUBLIC, true);
            return FireWallEnabled;
        }

        /// <summary>
        /// Turns off the profiles that Enable turns on. The policy cannot be changed while the
        /// service is stopped.
        /// </summary>
        public void Disable()
        {
            if (!FireWallServiceRunning) return;

            _policy.set_FirewallEnabled(NET_FW_PROFILE_TYPE2_.NET_FW_PROFILE2_PRIVATE, false);
            _policy.set_FirewallEnabled(NET_FW_PROFILE_TYPE2_.NET_FW_PROFILE2_PUBLIC, false);
        }

        /// <summary>
        /// Looks at the rules of list idx. exist: the rule of version ver is there. entered: an
        /// outdated rule is there (another version, or an old name), which adding the list replaces.
        /// third: one of the list's rules was disabled by hand.
        /// </summary>
        public void CheckRule(int idx, ushort ver, out bool exist, out bool entered, out bool third)
        {
            var rules = _policy.Rules.Cast<INetFwRule>().Where(r => r.Name.StartsWith(RulePrefixes[idx], StringComparison.Ordinal) || r.Name.StartsWith(OldRulePrefixes[idx], StringComparison.Ordinal)).ToList();

            exist = rules.Any(r => r.Name == RulePrefixes[idx] + ver);
            entered = rules.Any(r => r.Name != RulePrefixes[idx] + ver);
            third = rules.Any(r => !r.Enabled);
        }

        /// <summary>
        /// Removes every rule whose name starts with prefix, e.g. "Blocker MicrosoftTelemetry" for
        /// all versions of the telemetry rule.
        /// </summary>
        public void RemoveRule(string prefix)
        {
            foreach (var name in _policy.Rules.Cast<INetFwRule>().Select(r => r.Name).Where(n => n.StartsWith(prefix, StringComparison.Ordinal)).ToList())
                _policy.Rules.Remove(name);
        }

        /// <summary>
        /// Adds an enabled rule named prefix + ver that blocks outbound traffic to the
        /// comma-separated addresses (single addresses or "a-b" ranges). False if the firewall
        /// refuses it, e.g. without administrator rights.
        /// </summary>
        public bool CreateRule(string prefix, ushort ver, string desc, string addresses)
        {
            try
            {
                INetFwRule rule = new NetFwRule
                {
                    Name = prefix + ver,
                    Description = desc,
                    Direction = NET_FW_RULE_DIRECTION_.NET_FW_RULE_DIR_OUT,
                    Action = NET_FW_ACTION_.NET_FW_ACTION_BLOCK,
                    RemoteAddresses = addresses,
                    Enabled = true
                };
                _policy.Rules.Add(rule);
                return true;
            }
            catch
            {
                return false;
            }
        }
    }
}
