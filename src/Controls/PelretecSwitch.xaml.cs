/*
 * Implements a toggle switch row and hands its switching logic to a PelretecSwitchFunc created in
 * the constructor. Callers fill the public fields and then call Setup, which adds the control to a
 * panel, resets it and passes SwitchParameters to that helper. Mouse clicks and Space/Return keys
 * on the switch and the Basic/Security radio buttons are forwarded to the helper. The help and
 * warning icons share the one Popup to show HelpText or WarningText, so Popup must be assigned
 * before either icon is used. Localization picks Header and HelpText from MainWindow.Localization
 * based on the release id and the Windows version.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using PELRETEC.Helpers;

namespace PELRETEC.Controls
{
    /// <summary>
    /// Interaction logic for PelretecSwitch.xaml
    /// </summary>
    public partial class PelretecSwitch
    {
        /// <summary>
        /// Created once per control with this control and its type, and every click is forwarded to
        /// it.
        /// </summary>
        private readonly PelretecSwitchFunc _pelretecSwitchFunc;

        // For the Basic / Security radio buttons to prevent an infinite loop
        public bool _gp9BasicChecked;
        /// <summary>
        /// Each radio handler returns early when its own flag is already set, so clicking the
        /// option that is already selected does nothing.
        /// </summary>
        public bool _gp9SecurityChecked;

        public string Id;
        public string Header;
        /// <summary>
        /// When set and equal to the current WinVersion, Localization replaces both Header and
        /// HelpText with version-specific keys.
        /// </summary>
        public WinVersionEnum? AltHeaderWin;
        /// <summary>
        /// These are release thresholds; Localization uses the last entry, in list order, that
        /// ReleaseId reaches.
        /// </summary>
        public List<int> AltHeaderBuild;
        public string HelpText;
        public List<int> AltHelpBuild;
        public string WarningText;
        public bool SkipWarningLocalization;
        public List<int> WarningBuilds;
        public SwitchParameters SwitchParameters;
        public WinVersionEnum OsSupport;
        public int W10BuildSupport;
        public List<WinVersionEnum> ExcludeOs;
        public PelretecPopup Popup;
        public PelretecSwitchGrid SwitchGrid;
        public AutomationList AutomationList;

        public PelretecSwitch(SwitchTypeEnum type, string id)
        {
            // Needed to work
            InitializeComponent();

            this.Id = id;
            _pelretecSwitchFunc = new PelretecSwitchFunc(this, type);

            // Dark mode colors
            if (System.Windows.SystemColors.WindowColor == Colors.Black)
            {
                this.GP9_Basic.Foreground = new SolidColorBrush(Colors.White);
                this.GP9_Security.Foreground = new SolidColorBrush(Colors.White);
                this.SwitchHeader.Foreground = new SolidColorBrush(Colors.White);
            }

            // For the switch to speak 'on' / 'off'
            SwitchButton.OnLabel = MainWindow.Localization.LocalizationElementsMap["on_btn"];
            // The toggle's on/off labels come from the localization map, so it reads them in the
            // current language.
            SwitchButton.OffLabel = MainWindow.Localization.LocalizationElementsMap["off_btn"];
        }

        /// <summary>
        /// A null panel skips adding the switch, but the reset still runs. The switch stays
        /// disabled and the radio buttons stay hidden until _pelretecSwitchFunc.Setup changes them.
        /// </summary>
        public void Setup(StackPanel targetPanel)
        {
            // Add the switch to the interface
            targetPanel?.Children.Add(this);

            // Reset switch
            SwitchButton.IsChecked = false;
            // The switch starts unchecked and disabled, and the radio buttons start collapsed,
            // every time Setup runs.
            SwitchButton.IsEnabled = false;
            GP9_Basic.Visibility = Visibility.Collapsed;
            GP9_Security.Visibility = Visibility.Collapsed;

            // Setup switch
            _pelretecSwitchFunc.Setup(SwitchParameters);
        }

        public void ToggleSwitch_Click(object sender, RoutedEventArgs e)
        {
            // While the switch cannot be hit-tested, both mouse and keyboard toggles are ignored.
            if (!SwitchButton.IsHitTestVisible) return;

            _pelretecSwitchFunc.Click();
        }

        private void ToggleSwitch_KeyDown(object sender, KeyEventArgs e)
        {
            // We don't want to react to every key the user enters, we just want the mouse and the return key
            if (e.ToString() == "System.Windows.Input.KeyEventArgs" && e.Key.ToString() != "Space" && e.Key.ToString() != "Return") return;
            if (!SwitchButton.IsHitTestVisible) return;

            // The keyboard path flips the state itself, so Click sees the new value just as after
            // a mouse click. A value of null or false becomes true.
            SwitchButton.IsChecked = SwitchButton.IsChecked != true;

            ToggleSwitch_Click(sender, e);
        }

        private void GP9_Basic_Click(object sender, RoutedEventArgs e)
        {
            if (_gp9BasicChecked) return;
            
            // Toggle variables to prevent an infinite loop.
            _gp9BasicChecked = true;
            _gp9SecurityChecked = false;

            // Runs only when Basic was not already the active choice.
            _pelretecSwitchFunc.Basic_Click();
        }

        public void GP9_Security_Click(object sender, RoutedEventArgs e)
        {
            if (_gp9SecurityChecked) return;
            
            // Toggle variables to prevent an infinite loop.
            _gp9BasicChecked = false;
            _gp9SecurityChecked = true;
            
            // Runs only when Security was not already the active choice.
            _pelretecSwitchFunc.Security_Click();
        }

        private void Help_MouseEnter(object sender, MouseEventArgs e)
        {
            // The opacity rises on hover and is set back to 0.5 in Help_MouseLeave.
            Help.Opacity = 0.9;
        }

        private void Help_KeyDown(object sender, KeyEventArgs e)
        {
            // We don't want to react to every key the user enters, we just want the mouse and the return key
            if (e != null && e.ToString() == "System.Windows.Input.KeyEventArgs")
            {
                if (e.Key.ToString() != "Space" && e.Key.ToString() != "Return") return;

                // Return also copies the help to the clipboard, while Space only opens the popup.
                if (e.Key.ToString() == "Return")
                {
                    MainWindow.Helper.Copy2Buffer(Id + " - " + Header + Environment.NewLine + HelpText);
                }
            }

            // Passing null as e skips the right-button copy in Help_MouseDown, so Return copies
            // only once.
            Help_MouseDown(sender, null);
        }

        private void Help_MouseDown(object sender, MouseEventArgs e)
        {
            // A right-button press copies "Id - Header", a newline and then HelpText; any press
            // opens the popup in the normal style.
            if (e != null && (e.ToString() == "System.Windows.Input.MouseButtonEventArgs" && e.RightButton == MouseButtonState.Pressed))
            {
                MainWindow.Helper.Copy2Buffer(Id + " - " + Header + Environment.NewLine + HelpText);
            }

            Popup.SetText(HelpText, false);
            Popup.Popup.IsOpen = true;
        }

        private void Help_MouseLeave(object sender, MouseEventArgs e)
        {
            Help.Opacity = 0.5;
            // Leaving the icon closes the shared popup, whichever icon opened it.
            Popup.Popup.IsOpen = false;
        }
        private void Warning_MouseEnter(object sender, MouseEventArgs e)
        {
            Warning.Opacity = 0.9;
        }

        private void Warning_KeyDown(object sender, KeyEventArgs e)
        {
            // We don't want to react to every key the user enters, we just want the mouse and the return key
            if (e.ToString() == "System.Windows.Input.KeyEventArgs" && e.Key.ToString() != "Space" && e.Key.ToString() != "Return") return;

            Warning_MouseDown(sender, null);
        }

        private void Warning_MouseDown(object sender, MouseEventArgs e)
        {
            // true selects the popup's warning colors.
            Popup.SetText(WarningText, true);
            Popup.Popup.IsOpen = true;
        }

        private void Warning_MouseLeave(object sender, MouseEventArgs e)
        {
            // The resting opacity here is 1, not 0.5 as for the help icon.
            Warning.Opacity = 1;
            Popup.Popup.IsOpen = false;
        }

        public void Localization()
        {
            // Get the right Header/AltHeader title
            if (AltHeaderBuild != null)
            {
                var headerBuild = 0;

                // The last match in list order wins, not the largest. For example, {19041, 22000}
                // with ReleaseId 22000 gives the key Id_22000, and ReleaseId 18363 matches
                // nothing, which leaves 0 and uses the default.
                foreach (var build in AltHeaderBuild)
                {
                    if (MainWindow.Helper.ReleaseId >= build)
                    {
                        headerBuild = build;
                    }
                }

                if (headerBuild > 0)
                {
                    try
                    {
                        // If the map lookup throws, the catch falls back to the plain Id header.
                        Header = MainWindow.Localization.LocalizationElementsMap[Id + "_" + headerBuild];
                    }
                    catch
                    {
                        Localization_default(true);
                    }
                }
                else
                {
                    Localization_default(true);
                }
            }
            else
            {
                Localization_default(true);
            }

            // Get the right HelpText/AltHelpText tooltip
            if (AltHelpBuild != null)
            {
                var helpBuild = 0;

                foreach (var build in AltHelpBuild)
                {
                    if (MainWindow.Helper.ReleaseId >= build)
                    {
                        helpBuild = build;
                    }
                }

                if (helpBuild > 0)
                {
                    try
                    {
                        // The help key takes the form Id_build_help, and it falls back in the same
                        // way as the header.
                        HelpText = MainWindow.Localization.LocalizationElementsMap[Id + "_" + helpBuild + "_help"];
                    }
                    catch
                    {
                        Localization_default(false);
                    }
                }
                else
                {
                    Localization_default(false);
                }
            }
            else
            {
                Localization_default(false);
            }

            // Extra strings for a specific Windows version
            if (AltHeaderWin.HasValue)
            {
                try
                {
                    // This runs after the build-based choice, so a matching Windows version
                    // overrides it. The keys are Id_version and Id_help_version.
                    if (AltHeaderWin == MainWindow.Helper.WinVersion)
                    {
                        Header = MainWindow.Localization.LocalizationElementsMap[string.Format("{0}_{1}", Id, AltHeaderWin)];
                        HelpText = MainWindow.Localization.LocalizationElementsMap[string.Format("{0}_help_{1}", Id, AltHeaderWin)];
                    }
                }
                catch
                {
                    // Only HelpText falls back here; Header keeps whatever value it had when the
                    // lookup failed.
                    Localization_default(false);
                }
            }
        }

        /// <summary>
        /// true sets Header from the key Id, and false sets HelpText from Id_help. A missing key
        /// leaves the current value as it is.
        /// </summary>
        private void Localization_default(bool header)
        {
            if (header)
            {
                // Get the right header title
                if (!MainWindow.Localization.LocalizationElementsMap.ContainsKey(Id)) return;
                // An empty entry keeps the current Header, but the help branch has no such check,
                // so an empty help entry clears HelpText.
                Header = MainWindow.Localization.LocalizationElementsMap[Id] == "" ? Header : MainWindow.Localization.LocalizationElementsMap[Id];
            }
            else
            {
                // Get the right help tooltip
                if (!MainWindow.Localization.LocalizationElementsMap.ContainsKey(Id + "_help")) return;
                HelpText = MainWindow.Localization.LocalizationElementsMap[Id + "_help"];
            }
        }
    }
}
