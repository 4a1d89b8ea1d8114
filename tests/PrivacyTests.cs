using System;
using System.IO;
using System.Text;
using Microsoft.Win32;
using PELRETEC.Controls;
using PELRETEC.Helpers;
using Xunit;

namespace PELRETEC.Tests
{
    /// <summary>
    /// The Privacy tab's helpers that run without WPF. Both file tests read relative to the
    /// working folder, so they run in a temporary one.
    /// </summary>
    [Collection("WorkingFolder")]
    public class PrivacyTests
    {
        /// <summary>
        /// Environment.CurrentDirectory is process-wide. The WorkingFolder collection keeps xUnit
        /// from running these tests in parallel with the other tests of that collection.
        /// </summary>
        private static void InTempFolder(Action action)
        {
            var folder = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Path.GetRandomFileName())).FullName;
            var previous = Environment.CurrentDirectory;
            try
            {
                Environment.CurrentDirectory = folder;
                action();
            }
            finally
            {
                // Restored before the delete, because on Windows the current working folder cannot
                // be deleted.
                Environment.CurrentDirectory = previous;
                Directory.Delete(folder, true);
            }
        }

        [Fact]
        public void ExtensionFileKeepsCompleteSwitchesOnly()
        {
            InTempFolder(() =>
            {
                // Of the three switches only MyReg is kept: NoPath has no Path and Unknown has no
                // Params. The JSON escape "\\" becomes one backslash, giving Software\My.
                File.WriteAllText("Constructor.json", @"{ ""Switches"": [
                    { ""Id"": ""MyReg"", ""Header"": ""My setting"", ""Type"": ""Registry"", ""Params"": { ""Section"": ""User"", ""Path"": ""Software\\My"", ""Name"": ""Value"", ""ValueOn"": ""1"", ""ValueOff"": ""0"", ""ValueKind"": ""DWord"" } },
                    { ""Id"": ""NoPath"", ""Type"": ""Gp"", ""Params"": { ""Section"": ""Machine"", ""Name"": ""Value"", ""ValueOff"": ""1"" } },
                    { ""Id"": ""Unknown"", ""Type"": ""Firewall"" } ] }");
                var file = new HelperExtensionFile();
                file.ReadExtensionFile();

                var customSwitch = Assert.Single(file.CustomSwitches);
                Assert.Equal("MyReg", customSwitch.Id);
                Assert.Equal(SwitchTypeEnum.Registry, customSwitch.Type);
                Assert.Equal(SectionEnum.User, customSwitch.Params.Section);
                Assert.Equal(@"Software\My", customSwitch.Params.Path);
                Assert.Equal("1", customSwitch.Params.ValueOn);
                Assert.Equal(RegistryValueKind.DWord, customSwitch.Params.ValueKind);
            });
        }

        [Fact]
        public void LockedTaskStateComesFromItsTaskFile()
        {
            InTempFolder(() =>
            {
                // Mono has no Windows folder, so the task file's path is a name in the working folder.
                File.WriteAllText(@"\System32\Tasks\Microsoft\Windows\SettingSync\BackgroundUploadTask",
                    @"<?xml version=""1.0"" encoding=""UTF-16""?><Task xmlns=""http://schemas.microsoft.com/windows/2004/02/mit/task""><Settings><Enabled>false</Enabled></Settings></Task>", Encoding.Unicode);
                var scheduler = new HelperScheduler();

                Assert.True(scheduler.CheckLockedTask(LockedTaskEnum.BackgroundUploadTask, out var enabled));
                Assert.False(enabled);
                // ScheduleWork has no task file in this folder, so the check returns false.
                Assert.False(scheduler.CheckLockedTask(LockedTaskEnum.ScheduleWork, out _));
            });
        }

        [Fact]
        public void RegistryCreatesChecksAndDeletesValuesOfEachKind()
        {
            var reg = new HelperRegistry();
            // A new GUID per run keeps keys left by earlier runs from affecting the checks.
            var path = @"Software\PELRETEC.Tests\" + Guid.NewGuid();
            object value = null;

            // A key that does not exist yet reads as absent.
            Assert.False(reg.RegistryCheck(SectionEnum.User, path, "Start", ref value));

            reg.RegistryCreate(SectionEnum.User, path, "Start", 4, RegistryValueKind.DWord);
            reg.RegistryCreate(SectionEnum.User, path, "Text", "off", RegistryValueKind.String);
            reg.RegistryCreate(SectionEnum.User, path, "Bytes", new byte[] { 1, 2 }, RegistryValueKind.Binary);
            Assert.True(reg.RegistryCheck(SectionEnum.User, path, "Start", ref value));
            // A DWord value comes back boxed as an int.
            Assert.Equal(4, value);
            Assert.True(reg.RegistryCheck(SectionEnum.User, path, "Text", ref value));
            Assert.Equal("off", value);
            Assert.True(reg.RegistryCheck(SectionEnum.User, path, "Bytes", ref value));
            Assert.Equal(new byte[] { 1, 2 }, value);

            reg.RegistryDelete(SectionEnum.User, path, "Start");
            // Deleting a value that is already gone must not throw.
            reg.RegistryDelete(SectionEnum.User, path, "Start");
            // Reset so that the next assert shows a missing value leaves it null.
            value = null;
            Assert.False(reg.RegistryCheck(SectionEnum.User, path, "Start", ref value));
            Assert.Null(value);
        }

        [Fact]
        public void RegistryDwordReadsAlsoFromAHexString()
        {
            var path = @"Software\PELRETEC.Tests\" + Guid.NewGuid();
            // Stored as a String rather than a DWord; read as hex, 0000000a is 10.
            new HelperRegistry().RegistryCreate(SectionEnum.User, path, "Frequency", "0000000a", RegistryValueKind.String);
            var value = 0;

            Assert.True(new Helper().RegistryCheck("HCU", path, "Frequency", ref value));
            Assert.Equal(10, value);
            // The same path under HLM was never written, so the check fails.
            Assert.False(new Helper().RegistryCheck("HLM", path, "Frequency", ref value));
        }
    }
}
