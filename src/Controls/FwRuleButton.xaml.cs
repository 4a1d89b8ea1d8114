/*
 * Shows one rule as a card with a header, a description, a status label and a button, which host
 * code then drives. The constructor starts the card with the button disabled and the status label
 * hidden. It switches to white-on-black colors when the system window color is pure black.
 * OnApplyTemplate fills the texts from the control's Name, so it only works once Name is set.
 * Enable, Disable, HeaderStatus and ButtonStatus change the enabled state, the label's visibility
 * and the Uid tags, and never change colors directly.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using System.Windows.Controls;

namespace PELRETEC.Controls
{
    public partial class FwRuleButton : UserControl
    {

        #region Constructors

        public FwRuleButton()
        {
            InitializeComponent();

            RuleButton.IsEnabled = false;
            RuleStatus.Visibility = Visibility.Collapsed;

            // Compared once at construction; a later change of the system colors leaves the
            // brushes set here in place.
            if (System.Windows.SystemColors.WindowColor == Colors.Black)
            {
                RuleButton.Background = new SolidColorBrush(Colors.Black);
                HeaderContent.Foreground = new SolidColorBrush(Colors.White);
                RuleStatus.Foreground = new SolidColorBrush(Colors.White);
                DescriptionContent.Foreground = new SolidColorBrush(Colors.White);
            }
        }

        #endregion


        #region Methods - Override
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            // Checks run in this order with substring matching, so a Name containing both
            // "Telemetry" and "Update" gets the Telemetry text; a Name matching none keeps its
            // texts.
            if (this.Name.Contains("Telemetry"))
            {
                HeaderContent.Text = "Telemetry";
                DescriptionContent.Text = "Block Windows telemetry";
            }
            else if (this.Name.Contains("Extra"))
            {
                HeaderContent.Text = "Extra";
                DescriptionContent.Text = "Block third party applications like Skype, Bing, Live, Outlook, NCSI, Microsoft Office. ONLY use if you know what you do!";
            }
            else if (this.Name.Contains("Update"))
            {
                HeaderContent.Text = "Update";
                DescriptionContent.Text = "Block Windows Update";
            }
        }
        #endregion


        #region Methods - CustomControl
        public void Enable()
        {
            RuleButton.IsEnabled = true;
            this.IsEnabled = true;
        }

        /// <summary>
        /// Disabling the whole control as well as the inner button keeps every child of the card
        /// disabled, not just the button.
        /// </summary>
        public void Disable()
        {
            RuleButton.IsEnabled = false;
            this.IsEnabled = false;
        }

        public void HeaderStatus(bool ruleDisabled)
        {
            RuleStatus.Visibility = ruleDisabled ? Visibility.Visible : Visibility.Collapsed;
        }

        /// <summary>
        /// Maps 0 to OFF, 1 to ON and 2 to UPD; any other value leaves all three Uid tags as they
        /// were. With 2 the description keeps the ON tag while the button and icon get update tags.
        /// </summary>
        public void ButtonStatus(byte status)
        {
            if (status == 0)
            {
                RuleButton.Uid = "OFF";
                DescriptionContent.Uid = "OFF";
                UpdateIcon.Uid = this.Name.Contains("Telemetry") ? "RedEmpty" : "Empty";
            }
            else if (status == 1)
            {
                RuleButton.Uid = "ON";
                DescriptionContent.Uid = "ON";
                UpdateIcon.Uid = "Done";
            }
            else if (status == 2)
            {
                RuleButton.Uid = "UPD";
                DescriptionContent.Uid = "ON";
                UpdateIcon.Uid = "Update";
            }
        }
        #endregion
    }
}
