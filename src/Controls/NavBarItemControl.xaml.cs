/*
 * A navigation entry that forwards its inner radio button's click as its own Click event and
 * exposes ItemContent and IsChecked as dependency properties for binding. When the template is
 * applied, the element's Name chooses the label. Privacy, Blocker and Apps entries get an
 * upper-cased label, or a default one when none is given. Settings and About entries get a Uid tag
 * instead. Host code switches the checked state and visibility through the four small methods at
 * the end.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace PELRETEC.Controls
{
    public partial class NavBarItemControl : UserControl
    {
        #region Custom Controls - Events
        [System.ComponentModel.Category("Action")]
        [System.ComponentModel.Description("Invoked when user clicks NavBarItem")]
        [System.ComponentModel.Browsable(true)]
        public event EventHandler Click;

        protected void NavBarRadioButton_Click(object sender, EventArgs e)
        {
            // Passes this control, not the inner button, as sender, so handlers can compare it
            // with their named items.
            Click?.Invoke(this, e);
        }
        #endregion


        #region Custom Controls - Dependency Properties
        public string ItemContent
        {
            get { return (string)GetValue(ItemContentProperty); }
            set { SetValue(ItemContentProperty, value); }
        }

        public static readonly DependencyProperty ItemContentProperty =
            DependencyProperty.Register("ItemContent", typeof(string), typeof(NavBarItemControl), new PropertyMetadata(null));



        public bool IsChecked
        {
            get { return (bool)GetValue(IsCheckedProperty); }
            set { SetValue(IsCheckedProperty, value); }
        }

        public static readonly DependencyProperty IsCheckedProperty =
            DependencyProperty.Register("IsChecked", typeof(bool), typeof(NavBarItemControl), new PropertyMetadata(false));
        #endregion


        #region Constructors & Methods - Override

        public NavBarItemControl()
        {
            InitializeComponent();
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            // Tested in this order; for example a Name containing "Apps" turns ItemContent "My
            // apps" into "MY APPS", and an empty ItemContent into "APPS". Settings and About
            // entries keep their ItemContent unchanged.
            if (this.Name.Contains("Privacy"))
            { ItemContent = string.IsNullOrEmpty(ItemContent) ? "PRIVACY" : ItemContent.ToUpper(); }
            else if (this.Name.Contains("Blocker"))
            { ItemContent = string.IsNullOrEmpty(ItemContent) ? "BLOCKER" : ItemContent.ToUpper(); }
            else if (this.Name.Contains("Apps"))
            { ItemContent = string.IsNullOrEmpty(ItemContent) ? "APPS" : ItemContent.ToUpper(); }
            else if (this.Name.Contains("Settings"))
            { this.Uid = "Settings"; }
            else if (this.Name.Contains("About"))
            { this.Uid = "About"; }
        }
        #endregion


        #region Methods - CustomControl

        /// <summary>
        /// Only sets IsChecked; it does not raise Click.
        /// </summary>
        public void Checked()
        {
            IsChecked = true;
        }

        public void Unchecked()
        {
            IsChecked = false;
        }

        /// <summary>
        /// Collapsed removes the entry from layout entirely, while Visible restores it.
        /// </summary>
        public void Collapsed()
        {
            this.Visibility = Visibility.Collapsed;
        }

        public void Visible()
        {
            this.Visibility = Visibility.Visible;
        }
        #endregion
    }
}
