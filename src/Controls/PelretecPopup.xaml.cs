/*
 * Shows a popup whose border background is the main window's frame color scaled to 80%. SetText
 * switches the text and colors between a warning style and the normal style.
 */
using System.Windows.Media;

namespace PELRETEC.Controls
{
    /// <summary>
    /// Interaction logic for PelretecPopup.xaml
    /// </summary>
    public partial class PelretecPopup
    {
        /// <summary>
        /// Computed once in the constructor so SetText can restore the normal background after a
        /// warning; for example, a frame R of 200 becomes 160.
        /// </summary>
        private readonly Color _popupColor;

        public PelretecPopup()
        {
            // Needed to work
            InitializeComponent();

            Popup.HorizontalOffset = 0;
            Popup.VerticalOffset = 0;

            // To bind colors of background / pop-up border
            _popupColor = Color.FromRgb(
                (byte)(MainWindow.FrameColor.R * 0.8f),
                (byte)(MainWindow.FrameColor.G * 0.8f),
                (byte)(MainWindow.FrameColor.B * 0.8f));
            // The resource entry is replaced with a new brush, and SetText replaces the same key
            // again when the style changes.
            Resources["PopupBorderBackgroundBrush"] = new SolidColorBrush(_popupColor);
        }

        public void SetText(string text, bool warning)
        {
            PopupText.Text = text;

            // Each branch sets both the foreground and the border brush, so no color from an
            // earlier call is left behind.
            if (warning)
            {
                PopupText.Foreground = new SolidColorBrush(Color.FromArgb(255, 133, 100, 4));
                Resources["PopupBorderBackgroundBrush"] = new SolidColorBrush(Color.FromArgb(255, 255, 243, 205));
            }
            else
            {
                // Going back to _popupColor undoes the warning background that a previous call may
                // have set.
                Resources["PopupBorderBackgroundBrush"] = new SolidColorBrush(_popupColor);
                PopupText.Foreground = new SolidColorBrush(Colors.White);
            }
        }
    }
}
