using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Threading;
using Microsoft.Win32;
using PELRETEC.Controls;
using PELRETEC.Helpers;
using PELRETEC.Panels;

namespace PELRETEC
{
    /// <summary>
    /// The main window's start-up steps around the panels: the splash status, what runs once every
    /// panel exists, and the exit.
    /// </summary>
    public class MainWindowFunc
    {
        /// <summary>
        /// Shows the step on the progress splash; the window is rendered at once, as the start
        /// still holds the UI thread.
        /// </summary>
        public void SplashStatusUpdate(string status)
        {
            if (MainWindow.SplashProgress == null) return;

            MainWindow.SplashProgress.Status_Label.Content = status;
            MainWindow.SplashProgress.Dispatcher.Invoke(DispatcherPriority.Render, new Action(() => { }));
        }

        public void PostSetup()
        {
            SplashStatusUpdate("Post setup");

            try
            {
                // The language list is built from the localized names, before the trees are dropped.
                MainWindow.Localization.SetupLanguageSetting();
                if (!File.Exists("Localization.json") && !File.Exists("Localization.ini"))
                    MainWindow.SettingsGrid.LanguageStack.Visibility = Visibility.Collapsed;
                MainWindow.Localization.CleanUp();
            }
            catch (Exception ex)
            {
                MainWindow.Helper.ExceptionDialog(ex, "Language setup failed.", ExceptionType.Warning, false, true);
            }

            MainWindow.SplashBase?.Close();
            MainWindow.SplashProgress?.Close();
            MainWindow.SplashProgress = null;

            if (!MainWindow.Helper.SupportedOS && MainWindow.Helper.OSWarning)
            {
                var map = MainWindow.Localization.LocalizationElementsMap;
                var message = map["UnsupportedOS"] + "\n\n" + map["UOS_Reason"] + " " + map["UOS_Reason" + MainWindow.Helper.UnsupportedReason] + "\n\n" + map["UOS_Note"];
                if (MessageBox.Show(message, map["warning"], MessageBoxButton.YesNo, MessageBoxImage.Warning) != MessageBoxResult.Yes)
                    Exit();
            }

            RunArguments();
        }

        /// <summary>
        /// The command-line actions of README.txt, once every panel exists: the app arguments, then
        /// the button arguments in their priority order, then -saveState and -close.
        /// </summary>
        private void RunArguments()
        {
            var helper = MainWindow.Helper;

            if (helper.Install != null)
                InstallPath(helper.Reg, helper.Install == "all" ? SectionEnum.Machine : SectionEnum.User, AppDomain.CurrentDomain.BaseDirectory.TrimEnd('\\'));

            if (helper.MakeReadMe)
                new HelperReadMe().MakeFile();

            if (helper.RestorePoint)
            {
                MainWindow.SettingsGrid.TileRestorePoint_Border_MouseDown(null, null);
                WaitFor(() => !Settings.Waiter || MainWindow.SettingsGrid.RestorePointCreateBtn.IsEnabled);
            }

            var privacy = MainWindow.PrivacyGrid;
            var switchIds = Switches.Select(s => s.Id);
            if (helper.bDefault)
            {
                privacy.AdvancedPrivacyCb.IsChecked = true;
                privacy.EnableAllButton_Click(null, null);
                WaitForProgress();
                SwitchRules(new List<int> { 0, 1, 2 }, false);
            }
            else if (helper.privacyAll)
            {
                privacy.AdvancedPrivacyCb.IsChecked = true;
                privacy.DisableAllButton_Click(null, null);
                WaitForProgress();
                SwitchRules(new List<int> { 0, 1, 2 }, true);
            }
            else if (helper.Recommended)
            {
                privacy.DisableAllButton_Click(null, null);
                WaitForProgress();
                SwitchRules(new List<int> { 0 }, true);
            }
            else
            {
                if (helper.privacylist != null)
                {
                    ParseIds(helper.privacylist, switchIds, out var switches, out var rules);
                    SwitchSwitches(switches, false);
                    SwitchRules(rules, true);
                }

                if (helper.revertlist != null)
                {
                    ParseIds(helper.revertlist, switchIds, out var switches, out var rules);
                    SwitchSwitches(switches, true);
                    SwitchRules(rules, false);
                }
            }

            if (helper.SaveState)
                SaveState();

            if (helper.close)
                Exit();
        }

        /// <summary>
        /// Splits an id list of -privacy or -revert into the switch Ids it names and the blocker
        /// rules bTelemetry, bExtra and bUpdate (0, 1, 2); an unknown id is skipped.
        /// </summary>
        public static void ParseIds(string list, IEnumerable<string> switchIds, out List<string> switches, out List<int> rules)
        {
            var ruleIds = new List<string> { "bTelemetry", "bExtra", "bUpdate" };
            var ids = list.Split(new[] { ' ', ',', ';' }, StringSplitOptions.RemoveEmptyEntries);
            switches = ids.Where(switchIds.Contains).ToList();
            rules = ids.Where(ruleIds.Contains).Select(id => ruleIds.IndexOf(id)).ToList();
        }

        /// <summary>
        /// Puts the folder on the user's or the machine's PATH, once.
        /// </summary>
        public static void InstallPath(HelperRegistry reg, SectionEnum section, string folder)
        {
            var key = section == SectionEnum.User ? "Environment" : @"SYSTEM\CurrentControlSet\Control\Session Manager\Environment";
            // Read unexpanded, so %variables% in PATH are written back as they were.
            var path = reg.RegistryOpenSubKey(section, key)?.GetValue("Path", "", RegistryValueOptions.DoNotExpandEnvironmentNames) ?? "";
            var folders = ((string)path).Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries).ToList();
            if (folders.Contains(folder)) return;
            folders.Add(folder);
            reg.RegistryCreate(section, key, "Path", string.Join(";", folders), RegistryValueKind.ExpandString);
        }

        /// <summary>
        /// The switches that -privacy and -revert name, as README.txt lists them.
        /// </summary>
        private static IEnumerable<PelretecSwitch> Switches => MainWindow.PrivacyGrid.PrivacyFunc.RecommendedAutomationList.Concat(MainWindow.PrivacyGrid.PrivacyFunc.AdvancedAutomationList);

        /// <summary>
        /// Sets the listed switches on (revert) or off (privacy) as a click would.
        /// </summary>
        private static void SwitchSwitches(List<string> ids, bool on)
        {
            foreach (var pelretecSwitch in Switches)
            {
                if (!ids.Contains(pelretecSwitch.Id) || !pelretecSwitch.SwitchButton.IsEnabled || pelretecSwitch.SwitchButton.IsChecked == on) continue;
                pelretecSwitch.SwitchButton.IsChecked = on;
                pelretecSwitch.ToggleSwitch_Click(null, null);
                pelretecSwitch.SwitchButton.IsHitTestVisible = true;
            }
        }

        /// <summary>
        /// Blocks (privacy) or deletes (revert) the blocker rules 0 Telemetry, 1 Extra, 2 Update.
        /// </summary>
        private static void SwitchRules(List<int> rules, bool block)
        {
            var blocker = MainWindow.BlockerGrid;
            if (blocker == null) return;
            foreach (var rule in rules)
            {
                if (block)
                    blocker.RuleButton_Click(new FwRuleButton[] { blocker.Telemetry, blocker.Extra, blocker.Update }[rule], null);
                else
                    blocker.DeleteRuleButton_MouseDown(new[] { blocker.TelemetryDelete, blocker.ExtraDelete, blocker.UpdateDelete }[rule], null);
            }
        }

        /// <summary>
        /// Writes a .bat file that sets every switch and blocker rule back to its current state.
        /// </summary>
        private static void SaveState()
        {
            var switches = Switches.Where(s => s.SwitchButton.IsEnabled).ToList();
            var privacyIds = switches.Where(s => s.SwitchButton.IsChecked != true).Select(s => s.Id).ToList();
            var revertIds = switches.Where(s => s.SwitchButton.IsChecked == true).Select(s => s.Id).ToList();

            var blocker = MainWindow.BlockerGrid;
            if (blocker != null)
            {
                var ruleIds = new[] { "bTelemetry", "bExtra", "bUpdate" };
                var controls = new[] { blocker.Telemetry, blocker.Extra, blocker.Update };
                for (var i = 0; i < 3; i++)
                    (controls[i].UpdateIcon.Uid == "Done" || controls[i].UpdateIcon.Uid == "Update" ? privacyIds : revertIds).Add(ruleIds[i]);
            }

            File.WriteAllText("PELRETEC_State.bat",
                $"\"{Process.GetCurrentProcess().MainModule?.FileName}\" -privacy \"{string.Join(" ", privacyIds)}\" -revert \"{string.Join(" ", revertIds)}\" -close\r\n");
        }

        /// <summary>
        /// Lets the UI thread run, as the bulk actions work through it, until the Progress panel
        /// is hidden again.
        /// </summary>
        private static void WaitForProgress() => WaitFor(() => !MainWindow.ProgressGrid.ProgressRing.IsEnabled);

        private static void WaitFor(Func<bool> done)
        {
            while (!done())
            {
                var frame = new DispatcherFrame();
                Dispatcher.CurrentDispatcher.BeginInvoke(DispatcherPriority.Background, new Action(() => frame.Continue = false));
                Dispatcher.PushFrame(frame);
                Thread.Sleep(20);
            }
        }

        public void Exit()
        {
            // Group policy changes are applied at once rather than at the next refresh.
            if (MainWindow.Helper.GpUpdate)
                MainWindow.Helper.RunCommand("gpupdate", "/force", true);

            Environment.Exit(0);
        }
    }
}
