using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace PELRETEC.Controls
{
    /// <summary>
    /// Interaction logic for TileButtonControl.xaml
    /// </summary>
    public partial class TileButtonControl : UserControl
    {
        public TileButtonControl()
        {
            InitializeComponent();
        }

        public string HeaderContent
        {
            get
            {
                return (string)GetValue(HeaderContentProperty);
            }
            set
            {
                SetValue(HeaderContentProperty, value);
            }
        }

        public static readonly DependencyProperty HeaderContentProperty = DependencyProperty.Register("HeaderContent", typeof(string), typeof(TileButtonControl), new PropertyMetadata());

        public string DescriptionContent
        {
            get
            {
                return (string)GetValue(DescriptionContentProperty);
            }
            set
            {
                SetValue(DescriptionContentProperty, value);
            }
        }

        public static readonly DependencyProperty DescriptionContentProperty = DependencyProperty.Register("DescriptionContent", typeof(string), typeof(TileButtonControl), new PropertyMetadata());

        public string PopupContent
        {
            get
            {
                return (string)GetValue(PopupContentProperty);
            }
            set
            {
                SetValue(PopupContentProperty, value);
            }
        }

        public static readonly DependencyProperty PopupContentProperty = DependencyProperty.Register("PopupContent", typeof(string), typeof(TileButtonControl), new PropertyMetadata());

        public string PopupCounter
        {
            get
            {
                return (string)GetValue(PopupCounterProperty);
            }
            set
            {
                SetValue(PopupCounterProperty, value);
            }
        }

        public static readonly DependencyProperty PopupCounterProperty = DependencyProperty.Register("PopupCounter", typeof(string), typeof(TileButtonControl), new PropertyMetadata());

        public string NotificationCounter
        {
            get
            {
                return (string)GetValue(NotificationCounterProperty);
            }
            set
            {
                SetValue(NotificationCounterProperty, value);
            }
        }

        public static readonly DependencyProperty NotificationCounterProperty = DependencyProperty.Register("NotificationCounter", typeof(string), typeof(TileButtonControl), new PropertyMetadata());

        public Visibility NotificationCounterVisibility
        {
            get
            {
                return (Visibility)GetValue(NotificationCounterVisibilityProperty);
            }
            set
            {
                SetValue(NotificationCounterVisibilityProperty, value);
            }
        }

        /// <summary>
        /// Hidden rather than Collapsed, so the counter text keeps its layout space inside the
        /// badge while unseen.
        /// </summary>
        public static readonly DependencyProperty NotificationCounterVisibilityProperty = DependencyProperty.Register("NotificationCounterVisibility", typeof(Visibility), typeof(TileButtonControl), new PropertyMetadata(Visibility.Hidden
        ));

        public Visibility NotificationAreaVisibility
        {
            get
            {
                return (Visibility)GetValue(NotificationAreaVisibilityProperty);
            }
            set
            {
                SetValue(NotificationAreaVisibilityProperty, value);
            }
        }

        /// <summary>
        /// Collapsing this hides the whole badge and with it the hover popup.
        /// </summary>
        public static readonly DependencyProperty NotificationAreaVisibilityProperty = DependencyProperty.Register("NotificationAreaVisibility", typeof(Visibility), typeof(TileButtonControl), new PropertyMetadata(Visibility.Visible
        ));

        public bool PopupIsOpen
        {
            get
            {
                return (bool)GetValue(PopupIsOpenProperty);
            }
            set
            {
                SetValue(PopupIsOpenProperty, value);
            }
        }

        /// <summary>
        /// Starts false, so the popup stays closed until the badge is hovered.
        /// </summary>
        public static readonly DependencyProperty PopupIsOpenProperty = DependencyProperty.Register("PopupIsOpen", typeof(bool), typeof(TileButtonControl), new PropertyMetadata(false
        ));

        [System.ComponentModel.Category("Action")]
        [System.ComponentModel.Description("Invoked when user clicks TileButton")]
        [System.ComponentModel.Browsable(true)]
        public event EventHandler Click;

        /// <summary>
        /// Re-raises the template button's click with this control as sender; nothing happens when
        /// no handler is attached.
        /// </summary>
        private void Button_Click(object sender, RoutedEventArgs e)
        {
            if (Click != null)
                Click(this, e);
        }

        /// <summary>
        /// Uid doubles as the badge state key. The template's DataTriggers match "Red", "RedEmpty",
        /// "Green", "Update" and "Empty"; any other value leaves the badge gray. Red also shows the
        /// counter.
        /// </summary>
        public void NotificationRed()
        {
            Uid = "Red";
            NotificationCounterVisibility = Visibility.Visible;
        }

        /// <summary>
        /// Green hides the counter, so a later RedEmpty gives a red badge without a number.
        /// </summary>
        public void NotificationGreen()
        {
            Uid = "Green";
            NotificationCounterVisibility = Visibility.Hidden;
        }

        /// <summary>
        /// Empty, Update and RedEmpty leave counter visibility as the previous call set it. Empty
        /// only makes the badge background transparent, so a visible counter can remain.
        /// </summary>
        public void NotificationEmpty()
        {
            Uid = "Empty";
        }

        public void NotificationUpdate()
        {
            Uid = "Update";
        }

        public void NotificationRedEmpty()
        {
            Uid = "RedEmpty";
        }

        /// <summary>
        /// The popup is shown only while the pointer is over the badge area; leaving that area
        /// closes it again.
        /// </summary>
        private void NotificationGrid_MouseEnter(object sender, MouseEventArgs e)
        {
            PopupIsOpen = true;
        }

        private void NotificationGrid_MouseLeave(object sender, MouseEventArgs e)
        {
            PopupIsOpen = false;
        }
    }
}
