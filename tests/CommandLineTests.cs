using System;
using System.Collections.Generic;
using Microsoft.Win32;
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
        public void InstallAddsTheFolderToTheUserPathOnceAndKeepsItsVariables()
        {
            var reg = new HelperRegistry();
            var folder = @"C:\Tools\" + Guid.NewGuid();
            using var environment = Registry.CurrentUser.CreateSubKey("Environment");
            var before = environment.GetValue("Path", null, RegistryValueOptions.DoNotExpandEnvironmentNames);
            var kind = before == null ? RegistryValueKind.ExpandString : environment.GetValueKind("Path");
            try
            {
                environment.SetValue("Path", @"%USERPROFILE%\bin", RegistryValueKind.ExpandString);

                MainWindowFunc.InstallPath(reg, SectionEnum.User, folder);
                MainWindowFunc.InstallPath(reg, SectionEnum.User, folder);

                Assert.Equal(@"%USERPROFILE%\bin;" + folder, environment.GetValue("Path", null, RegistryValueOptions.DoNotExpandEnvironmentNames));
            }
            finally
            {
                if (before == null)
                    environment.DeleteValue("Path", false);
                else
                    environment.SetValue("Path", before, kind);
            }
        }
    }
}
