using System.Linq;
using NetFwTypeLib;
using PELRETEC.Firewalls;
using Xunit;

namespace PELRETEC.Tests
{
    /// <summary>
    /// Defender's firewall rules for the IP lists (0 telemetry, 1 extra, 2 update), against the
    /// firewall stand-in. Each test starts with none of the lists' rules.
    /// </summary>
    public class BlockerTests
    {
        private const string Telemetry = "Blocker MicrosoftTelemetry V";
        private const string Extra = "Blocker MicrosoftExtra V";
        private readonly Defender _defender = new Defender();

        public BlockerTests()
        {
            _defender.RemoveRule("Blocker Microsoft");
            _defender.RemoveRule("PELRETEC MS");
        }

        private (bool exist, bool entered, bool third) Check(int idx, ushort ver)
        {
            _defender.CheckRule(idx, ver, out var exist, out var entered, out var third);
            return (exist, entered, third);
        }

        /// <summary>
        /// Single fails on no match or on duplicates, so this also checks that CreateRule adds
        /// exactly one rule of that name.
        /// </summary>
        private static INetFwRule Rule(string name) => new NetFwPolicy2().Rules.Cast<INetFwRule>().Single(r => r.Name == name);

        [Fact]
        public void CreatedRuleBlocksTheListOutboundAndIsCurrent()
        {
            Assert.True(_defender.CreateRule(Telemetry, 52, "Blocker MicrosoftTelemetry", "192.0.2.1,198.51.100.0-198.51.100.255"));

            // The rule's name is the prefix followed by the version number.
            var rule = Rule("Blocker MicrosoftTelemetry V52");
            Assert.Equal(NET_FW_RULE_DIRECTION_.NET_FW_RULE_DIR_OUT, rule.Direction);
            Assert.Equal(NET_FW_ACTION_.NET_FW_ACTION_BLOCK, rule.Action);
            Assert.Equal("192.0.2.1,198.51.100.0-198.51.100.255", rule.RemoteAddresses);
            Assert.True(rule.Enabled);
            Assert.Equal((true, false, false), Check(0, 52));
            Assert.Equal((false, false, false), Check(1, 52));

            // Disabled by hand.
            rule.Enabled = false;
            // A disabled rule still counts as existing and current; only the third flag changes.
            Assert.Equal((true, false, true), Check(0, 52));
        }

        [Theory]
        [InlineData("Blocker MicrosoftExtra V", 51)]
        [InlineData("Blocker MicrosoftExtra V", 520)]
        [InlineData("PELRETEC MS Third party IP Block V", 7)]
        public void OlderVersionOrOldNameIsOutdated(string prefix, ushort ver)
        {
            _defender.CreateRule(prefix, ver, "old", "192.0.2.1");
            // V520 begins with V52, so this case shows that the version is compared whole, not as
            // a prefix.
            Assert.Equal((false, true, false), Check(1, 52));

            _defender.CreateRule(Extra, 52, "Blocker MicrosoftExtra", "192.0.2.1");
            Assert.Equal((true, true, false), Check(1, 52));
        }

        [Fact]
        public void RemoveRuleByPrefixLeavesTheOtherLists()
        {
            _defender.CreateRule(Telemetry, 51, "Blocker MicrosoftTelemetry", "192.0.2.1");
            _defender.CreateRule(Telemetry, 52, "Blocker MicrosoftTelemetry", "192.0.2.1");
            _defender.CreateRule(Extra, 52, "Blocker MicrosoftExtra", "192.0.2.2");
            _defender.CreateRule("PELRETEC MS Update IP Block V", 3, "PELRETEC MS Update IP Block", "192.0.2.3");

            // Removal by prefix takes both Telemetry versions but leaves the Extra rule.
            _defender.RemoveRule("Blocker MicrosoftTelemetry");
            _defender.RemoveRule("PELRETEC MS Update IP Block");

            Assert.Equal((false, false, false), Check(0, 52));
            Assert.Equal((true, false, false), Check(1, 52));
            Assert.Equal((false, false, false), Check(2, 52));
        }
    }
}
