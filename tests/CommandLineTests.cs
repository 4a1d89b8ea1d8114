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
            // Ids starting with b pick Blocker lists by index, in input order (bExtra 1,
            // bTelemetry 0). Ids missing from the known list are dropped.
            MainWindowFunc.ParseIds("AllowTelemetry bExtra  Unknown DiagTrack bTelemetry", new List<string> { "AllowTelemetry", "DiagTrack", "CEIPEnable" }, out var switches, out var rules);

            Assert.Equal(new[] { "AllowTelemetry", "DiagTrack" }, switches);
            Assert.Equal(new[] { 1, 0 }, rules);
        }

        [Fact]
        public void InstallAddsTheFolderToTheUserPathOnceAndKeepsItsVariables()
        {
            var reg = new HelperRegistry();
            var folder = @"C:\Tools\" + Guid.NewGuid();
            // Opened anew for each use: under Mono, the program closing its own handle to the
            // key also ends one held open here.
            RegistryKey EnvironmentKey() => Registry.CurrentUser.CreateSubKey("Environment");
            object before;
            RegistryValueKind kind;
            using (var environment = EnvironmentKey())
            {
                // Read without expansion, so the finally block restores the %...% text itself
                // rather than the expanded path.
                before = environment.GetValue("Path", null, RegistryValueOptions.DoNotExpandEnvironmentNames);
                kind = before == null ? RegistryValueKind.ExpandString : environment.GetValueKind("Path");
                // Starts from a known value that holds an unexpanded variable, which must come
                // through as written.
                environment.SetValue("Path", @"%USERPROFILE%\bin", RegistryValueKind.ExpandString);
            }
            try
            {
                MainWindowFunc.InstallPath(reg, SectionEnum.User, folder);
                // The second call must not add the folder again.
                MainWindowFunc.InstallPath(reg, SectionEnum.User, folder);

                using var environment = EnvironmentKey();
                Assert.Equal(@"%USERPROFILE%\bin;" + folder, environment.GetValue("Path", null, RegistryValueOptions.DoNotExpandEnvironmentNames));
            }
            finally
            {
                using var environment = EnvironmentKey();
                if (before == null)
                    environment.DeleteValue("Path", false);
                else
                    environment.SetValue("Path", before, kind);
            }
        }
    }
}
