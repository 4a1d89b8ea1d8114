using System;
using System.Collections.Generic;
using PELRETEC.Helpers;
using Xunit;

namespace PELRETEC.Tests
{
    public class CommandLineTests
    {
        [Fact]
        public void PrivacyListSplitsIntoSwitchesAndBlockerRules()
        {
            MainWindowFunc.ParseIds("AllowTelemetry bExtra  Unknown DiagTrack bTelemetry", new List<string> { "AllowTelemetry", "DiagTrack", "CEIPEnable" }, out var switches, out var rules);

            Assert.Equal(new[] { "AllowTelemetry", "DiagTrack" }, switches);
            Assert.Equal(new[] { 1, 0 }, rules);
        }

        [Fact]
        public void InstallAddsTheFolderToTheUserPathOnce()
        {
            var reg = new HelperRegistry();
            var folder = @"C:\Tools\" + Guid.NewGuid();
            object before = "";
            reg.RegistryCheck(SectionEnum.User, "Environment", "Path", ref before);

            MainWindowFunc.InstallPath(reg, SectionEnum.User, folder);
            MainWindowFunc.InstallPath(reg, SectionEnum.User, folder);

            object after = null;
            Assert.True(reg.RegistryCheck(SectionEnum.User, "Environment", "Path", ref after));
            Assert.Equal((string)before == "" ? folder : before + ";" + folder, after);
        }
    }
}
