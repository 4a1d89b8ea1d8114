using System;
using System.Windows;
using System.Windows.Controls;

namespace PELRETEC.Controls
{
    /// <summary>
    /// Interaction logic for SidePanelTab.xaml
    /// </summary>
    public partial class SidePanelTab : UserControl
    {
        public SidePanelTab()
        {
            InitializeComponent();
        }

        public string TabContent
        {
            get
            {
                return (string)GetValue(TabContentProperty);
            }
            set
            {
                SetValue(TabContentProperty, value);
            }
        }

        /// <summary>
        /// Bound by element name to the inner button's content, so setting this changes the visible
        /// caption.
        /// </summary>
        public static readonly DependencyProperty TabContentProperty = DependencyProperty.Register("TabContent", typeof(string), typeof(SidePanelTab), new PropertyMetadata());

        [System.ComponentModel.Category("Action")]
        [System.ComponentModel.Description("Invoked when user clicks SidePanelTab")]
        [System.ComponentModel.Browsable(true)]
        public event EventHandler Click;

        /// <summary>
        /// Re-raises the inner button's click with this control as sender, so subscribers see the
        /// tab itself. Nothing happens when no handler is attached.
        /// </summary>
        private void Button_Click(object sender, RoutedEventArgs e)
        {
            if (Click != null)
                Click(this, e);
        }
    }
}
