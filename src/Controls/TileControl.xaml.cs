/*
 * A tile that shows a header, a counter with its description, and a primary and a secondary
 * button, and that can itself be clicked. Each of the three inner click handlers re-raises its own
 * event with the tile as sender, so host code subscribes to the tile rather than to its parts.
 * Texts and enabled flags are dependency properties that can be bound or set. OnApplyTemplate tags
 * the tile through its Uid, based on its Name.
 */
using System;
using System.Windows;
using System.Windows.Controls;


namespace PELRETEC.Controls
{
    /// <summary>
    /// Interaction logic for TileControl.xaml
    /// </summary>
    public partial class TileControl : UserControl
    {
        #region EventHandlers
        [System.ComponentModel.Category("Action")]
        [System.ComponentModel.Description("Invoked when user clicks PrimaryBtn")]
        [System.ComponentModel.Browsable(true)]
        public event EventHandler PrimaryClick;

        /// <summary>
        /// All three handlers pass this tile as sender, so one handler shared by several tiles can
        /// tell them apart.
        /// </summary>
        protected void PrimaryBtn_Click(object sender, EventArgs e)
        {
            PrimaryClick?.Invoke(this, e);
        }


        [System.ComponentModel.Category("Action")]
        [System.ComponentModel.Description("Invoked when user clicks SecondaryBtn")]
        [System.ComponentModel.Browsable(true)]
        public event EventHandler SecondaryClick;

        protected void SecondaryBtn_Click(object sender, EventArgs e)
        {
            SecondaryClick?.Invoke(this, e);
        }


        [System.ComponentModel.Category("Action")]
        [System.ComponentModel.Description("Invoked when user clicks TileBtn")]
        [System.ComponentModel.Browsable(true)]
        public event EventHandler Click;

        protected void TileBtn_Click(object sender, EventArgs e)
        {
            Click?.Invoke(this, e);
        }

        #endregion


        #region Custom Controls - Dependency Properties

        /// <summary>
        /// Registered on TileControl as a property of its own, apart from the inherited IsEnabled:
        /// a TileControl-typed reference reaches this one, a UIElement reference reaches the
        /// inherited one. It defaults to true.
        /// </summary>
        public bool IsEnabled
        {
            get { return (bool)GetValue(IsEnabledProperty); }
            set { SetValue(IsEnabledProperty, value); }
        }

        public static readonly DependencyProperty IsEnabledProperty =
            DependencyProperty.Register("IsEnabled", typeof(bool), typeof(TileControl), new PropertyMetadata(true));



        public string Header
        {
            get { return (string)GetValue(HeaderProperty); }
            set { SetValue(HeaderProperty, value); }
        }

        public static readonly DependencyProperty HeaderProperty =
            DependencyProperty.Register("Header", typeof(string), typeof(TileControl), new PropertyMetadata(null));



        public string CounterDescription
        {
            get { return (string)GetValue(CounterDescriptionProperty); }
            set { SetValue(CounterDescriptionProperty, value); }
        }

        public static readonly DependencyProperty CounterDescriptionProperty =
            DependencyProperty.Register("CounterDescription", typeof(string), typeof(TileControl), new PropertyMetadata(null));



        /// <summary>
        /// Counter is a string, so callers format any number themselves before setting it; both
        /// counter texts default to null.
        /// </summary>
        public string Counter
        {
            get { return (string)GetValue(CounterProperty); }
            set { SetValue(CounterProperty, value); }
        }

        public static readonly DependencyProperty CounterProperty =
            DependencyProperty.Register("Counter", typeof(string), typeof(TileControl), new PropertyMetadata(null));



        /// <summary>
        /// Both button captions default to null until set.
        /// </summary>
        public string PrimaryBtnContent
        {
            get { return (string)GetValue(PrimaryBtnContentProperty); }
            set { SetValue(PrimaryBtnContentProperty, value); }
        }

        public static readonly DependencyProperty PrimaryBtnContentProperty =
            DependencyProperty.Register("PrimaryBtnContent", typeof(string), typeof(TileControl), new PropertyMetadata(null));



        public string SecondaryBtnContent
        {
            get { return (string)GetValue(SecondaryBtnContentProperty); }
            set { SetValue(SecondaryBtnContentProperty, value); }
        }

        public static readonly DependencyProperty SecondaryBtnContentProperty =
            DependencyProperty.Register("SecondaryBtnContent", typeof(string), typeof(TileControl), new PropertyMetadata(null));



        /// <summary>
        /// Each button has its own flag, defaulting to true and kept separate from the other
        /// button's flag and from the tile-wide IsEnabled above.
        /// </summary>
        public bool PrimaryBtnIsEnabled
        {
            get { return (bool)GetValue(PrimaryBtnIsEnabledProperty); }
            set { SetValue(PrimaryBtnIsEnabledProperty, value); }
        }

        public static readonly DependencyProperty PrimaryBtnIsEnabledProperty =
            DependencyProperty.Register("PrimaryBtnIsEnabled", typeof(bool), typeof(TileControl), new PropertyMetadata(true));



        public bool SecondaryBtnIsEnabled
        {
            get { return (bool)GetValue(SecondaryBtnIsEnabledProperty); }
            set { SetValue(SecondaryBtnIsEnabledProperty, value); }
        }

        public static readonly DependencyProperty SecondaryBtnIsEnabledProperty =
            DependencyProperty.Register("SecondaryBtnIsEnabled", typeof(bool), typeof(TileControl), new PropertyMetadata(true));

        #endregion


        #region Constructors & Methods - Override

        /// <summary>
        /// Initializes a new instance of the <see cref="TileControl" /> class.
        /// </summary>
        public TileControl()
        {
            InitializeComponent();
        }

        /// <summary>
        ///  When overridden in a derived class, is invoked whenever application code or internal processes (such as a rebuilding layout pass) call
        /// System.Windows.Controls.Control.ApplyTemplate(). In simplest terms, this means the method is called just before a UI element displays
        /// in an application.
        /// </summary>
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            // The early return makes Privacy win when a Name contains both words; a Name with
            // neither leaves Uid as it was.
            if (this.Name.Contains("Privacy"))
            {
                this.Uid = "Privacy";
                return;
            }
            if (this.Name.Contains("Blocker"))
                this.Uid = "Blocker";
        }
        #endregion
    }
}
