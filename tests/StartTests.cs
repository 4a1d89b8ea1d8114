using System;
using System.IO;
using PELRETEC.Helpers;
using Xunit;

namespace PELRETEC.Tests
{
    /// <summary>
    /// What the start reads from the working folder: Config.cfg and Localization.json.
    /// </summary>
    [Collection("WorkingFolder")]
    public class StartTests : IDisposable
    {
        private readonly string _previous = Environment.CurrentDirectory;

        public StartTests()
        {
            // A fresh empty temp folder per test keeps earlier Config.cfg or Localization files
            // out; the working folder is process-wide, hence the shared collection.
            Environment.CurrentDirectory = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString())).FullName;
        }

        public void Dispose() => Environment.CurrentDirectory = _previous;

        [Fact]
        public void ConfigFileKeepsTheLanguageAndForcesAnotherOne()
        {
            var saved = new HelperConfigFile();
            saved.Config.Lang = "xx-YY";
            saved.CreateNewConfig();

            var config = new HelperConfigFile();
            var localeForced = false;
            config.Init(ref localeForced);

            Assert.False(config.ConfigIsNull);
            Assert.Equal("xx-YY", config.CurrentCultureConfig);
            Assert.True(localeForced);
        }

        [Fact]
        public void ConfigFileIsIgnoredWhenBrokenOrOverriddenByLocale()
        {
            File.WriteAllText("Config.cfg", "{ \"Lang\": ");
            var broken = new HelperConfigFile();
            var localeForced = false;
            broken.Init(ref localeForced);
            Assert.True(broken.ConfigIsNull);

            File.WriteAllText("Config.cfg", "{ \"Lang\": \"xx-YY\" }");
            var byArgument = new HelperConfigFile { LocaleArg = true };
            // LocaleArg makes Init skip the file's language even though it parses, and
            // localeForced stays false.
            byArgument.Init(ref localeForced);
            Assert.Null(byArgument.CurrentCultureConfig);
            Assert.False(localeForced);
        }

        [Fact]
        public void LocalizationFileIsFoundAsJsonOrIni()
        {
            Assert.False(new Localization.Localization().FileExist);

            File.WriteAllText("Localization.ini", "{ \"de\": { \"privacy\": \"Datenschutz\" } }");
            Assert.True(new Localization.Localization().FileExist);

            // With both files present, the broken json makes FileExist false despite a valid ini,
            // so the json takes precedence.
            File.WriteAllText("Localization.json", "not json");
            Assert.False(new Localization.Localization().FileExist);
        }
    }
}
