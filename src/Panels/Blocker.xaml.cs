/*
 * Code-behind for the blocking panel. The constructor hands the panel's XAML controls to a
 * BlockerFunc instance and runs its Setup. It then applies dark colours when the system window
 * colour is black, and copies the rules at once if DumpRules is set. The click and key handlers
 * filter out unwanted keys and pass the rest to the same BlockerFunc. When the grid loads, the
 * panel's texts are swapped for localized entries where the map has them.
 */
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using PELRETEC.Controls;

// ReSharper disable CommentTypo

namespace PELRETEC.Panels
{
    public partial class Blocker
    {
        /// <summary>
        /// Shared by every rule, mode and copy handler; it is created once in the constructor and
        /// never replaced.
        /// </summary>
        private readonly BlockerFunc _blockerFunc;

        public Blocker()
        {
            InitializeComponent();

            // Set in the constructor rather than in Localization, so this message is translated
            // before the panel loads; Setup may replace it.
            BlockingMethodMessage.Text = MainWindow.Localization.LocalizationElementsMap["message_blocker_1"];

            // The controls are passed in before Setup runs, because Setup works through these
            // properties.
            _blockerFunc = new BlockerFunc
            {
                DefenderButton = WdfMode,
                WfpButton = WfpMode,
                TelemetryControl = Telemetry,
                ExtraControl = Extra,
                UpdateControl = Update,
                IpListVersionText = IpListVersionText,
                TelemetryDeleteControl = TelemetryDelete,
                ExtraDeleteControl = ExtraDelete,
                UpdateDeleteControl = UpdateDelete,
                FwOffNoteWrap = FwOffNoteWrap,
                BlockingMethodMessage = BlockingMethodMessage
            };
            _blockerFunc.Setup();


            // Black theme
            if (SystemColors.WindowColor == Colors.Black)
            {
                // Only these named elements are recoloured; anything else keeps its XAML colours
                // on a black system theme.
                GridFirewall.Background = new SolidColorBrush(Colors.Black);
                BlockingMethodText.Foreground = new SolidColorBrush(Colors.White);
                BlockingMethodMessage.Foreground = new SolidColorBrush(Colors.White);
                IpListVersionText.Foreground = new SolidColorBrush(Colors.White);
                IpListByText.Foreground = new SolidColorBrush(Colors.White);
                IssuesText.Foreground = new SolidColorBrush(Colors.White);
                IssuesDescriptionText.Foreground = new SolidColorBrush(Colors.White);
                FwNoteHeader.Foreground = new SolidColorBrush(Colors.White);
                FwNoteDescription.Foreground = new SolidColorBrush(Colors.White);
            }

            // Hidden at start; only a successful copy in Copy2Buffer_Button_Click shows it.
            IpListCopiedText.Visibility = Visibility.Hidden;

            // With e null, e?.ToString() is null, so the key filter is skipped and the copy goes
            // ahead without a click.
            if (MainWindow.Helper.DumpRules) Copy2Buffer_Button_Click(null, null);
        }

        // defender & wfp on/off handler
        // ReSharper disable once UnusedMember.Local
        private void DefenderButton_Click(object sender, RoutedEventArgs e) => _blockerFunc.Defender_Click();
        // ReSharper disable once UnusedMember.Local
        private void WfpButton_Click(object sender, RoutedEventArgs e) => _blockerFunc.Wfp_Click();

        // rules handler
        // ReSharper disable once MemberCanBePrivate.Global
        public void RuleButton_Click(object sender, MouseButtonEventArgs e) =>
            _blockerFunc.Firewall_rule_button_Click(sender, e);

        // ReSharper disable once UnusedMember.Local
        private void RuleButton_KeyDown(object sender, KeyEventArgs e)
        {
            // Starts as "skip". Only Space or Return in a plain KeyEventArgs clears it. A null e,
            // any args whose ToString differs from that type name, or an exception during the
            // check all let the event through.
            var skipFlag = true;

            try
            {
                if (e?.ToString() == "System.Windows.Input.KeyEventArgs")
                {
                    if (e is KeyEventArgs keyEventArgs)
                        if (keyEventArgs.Key.ToString() == "Space" || keyEventArgs.Key.ToString() == "Return")
                            skipFlag = false;
                }
                else
                    skipFlag = false;
            }
            catch { skipFlag = false; }

            if (skipFlag) return;

            _blockerFunc.Firewall_rule_button_Click(sender, e);
        }

        // rules delete handler
        // ReSharper disable once MemberCanBePrivate.Global
        public void DeleteRuleButton_MouseDown(object sender, RoutedEventArgs e)
        {
            // process if click or space key down
            try
            {
                // Unlike RuleButton_KeyDown, only Space passes here; Return is ignored. Mouse
                // events never match the KeyEventArgs name, so they always reach
                // DeleteRuleButton_Click.
                if (e?.ToString() == "System.Windows.Input.KeyEventArgs")
                {
                    if (e is KeyEventArgs keyEventArgs)
                        if (keyEventArgs.Key.ToString() != "Space") return;
                }
            }
            catch{ /* ignored */ }

            _blockerFunc.DeleteRuleButton_Click(sender, e);
        }

        /// <summary>
        /// e is nullable so the constructor can call this with null when dumping rules.
        /// </summary>
        private void Copy2Buffer_Button_Click(object sender, RoutedEventArgs? e)
        {
            // process if click or space key down
            if (e?.ToString() == "System.Windows.Input.KeyEventArgs")
                if (e is KeyEventArgs keyEventArgs)
                    if (keyEventArgs.Key.ToString() != "Space")
                        return;

            var ruleText = _blockerFunc.Copy2Buffer_Click();

            // If the clipboard write reports failure, the "copied" label keeps its current
            // visibility.
            if (!MainWindow.Helper.Copy2Buffer(ruleText)) return;

            // from label Copied to ip's
            IpListCopiedText.Visibility = Visibility.Hidden;
            // The label is shown only after a successful copy, and nothing here hides it again.
            IpListCopiedText.Visibility = Visibility.Visible;
        }

        // goto FW issues page
        // ReSharper disable once UnusedMember.Local
        private void FwIssuesUrlLabel_MouseDown(object sender, MouseButtonEventArgs e) =>
            Process.Start("https://iplist-source.example/issues/13#issuecomment-225113272");

        private void IpListAuthor_button_MouseDown(object sender, MouseButtonEventArgs e) =>
            Process.Start("https://iplist-source.example/");

        private void Localization()
        {
            // Returns the map entry when it is non-empty, otherwise the current value's ToString.
            // For example, if "on_btn" maps to "", OnLabel keeps its XAML text. A null current
            // value with an empty entry yields null.
            string? Loc(object? obj, string str) =>
                MainWindow.Localization.LocalizationElementsMap[str] != "" ? MainWindow.Localization.LocalizationElementsMap[str] : obj?.ToString();

            Telemetry.HeaderContent.Text = Loc(Telemetry.HeaderContent.Text, "telemetry");
            Telemetry.DescriptionContent.Text = Loc(Telemetry.DescriptionContent.Text, "telemetry_description");
            Extra.HeaderContent.Text = Loc(Extra.HeaderContent.Text, "extra");
            Extra.DescriptionContent.Text = Loc(Extra.DescriptionContent.Text, "extra_description");
            Update.HeaderContent.Text = Loc(Update.HeaderContent.Text, "update");
            Update.DescriptionContent.Text = Loc(Update.DescriptionContent.Text, "update_description");

            // All three statuses are overwritten by the "manually_disabled" entry whenever it is
            // non-empty, whatever text Setup put there earlier.
            Telemetry.RuleStatus.Text = Loc(Telemetry.RuleStatus.Text, "manually_disabled");
            Extra.RuleStatus.Text = Loc(Extra.RuleStatus.Text, "manually_disabled");
            Update.RuleStatus.Text = Loc(Update.RuleStatus.Text, "manually_disabled");

            TelemetryDelete.ToolTip = Loc(TelemetryDelete.ToolTip, "delete_rule");
            ExtraDelete.ToolTip = Loc(ExtraDelete.ToolTip, "delete_rule");
            UpdateDelete.ToolTip = Loc(UpdateDelete.ToolTip, "delete_rule");


            BlockingMethodText.Text = Loc(BlockingMethodText.Text, "blocking_method");

            // With OffLabel "NA", both on and off labels stay untranslated, but the header below
            // is still localized.
            if (WdfMode.OffLabel != "NA") // not compatible, display NA
            {
                WdfMode.OnLabel = Loc(WdfMode.OnLabel, "on_btn");
                WdfMode.OffLabel = Loc(WdfMode.OffLabel, "off_btn");
            }
            WdfMode.Header = Loc(WdfMode.Header, "windows_defender_firewall");

            WfpMode.OnLabel = Loc(WfpMode.OnLabel, "on_btn");
            WfpMode.OffLabel = Loc(WfpMode.OffLabel, "off_btn");
            WfpMode.Header = Loc(WfpMode.Header, "windows_filtering_platform");

            IpListByText.Text = Loc(IpListByText.Text, "ip_list_by");

            IssuesText.Text = Loc(IssuesText.Text, "FwIssuesHeader");
            IssuesDescriptionText.Text = Loc(IssuesDescriptionText.Text, "FwIssuesDescription");
            FwIssuesUrlText.Text = Loc(FwIssuesUrlText.Text, "FwIssuesUrlLabel");

            FwNoteHeader.Text = Loc(FwNoteHeader.Text, "FwNoteHeader");
            FwNoteDescription.Text = Loc(FwNoteDescription.Text, "FwNoteDescription");

            Copy2BufferBtnPopupText.Text = Loc(Copy2BufferBtnPopupText.Text, "copy_rules");

            IpListCopiedText.Content = Loc(IpListCopiedText.Content, "message_ip_list_has_been_copied");

           HeaderRuleSetsText.Text = Loc(HeaderRuleSetsText.Text, "rule_sets");
        }

        /// <summary>
        /// Runs on Loaded, after the constructor and Setup, so any text it sets wins over values
        /// assigned earlier.
        /// </summary>
        private void GridLoaded(object sender, RoutedEventArgs e) => Localization();
    }
}
