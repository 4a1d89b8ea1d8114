/*
 * Drives the progress panel hosted in the main window's ProgressTabItem. Show remembers the
 * selected tab, switches to the progress tab, collapses the navigation bar rows, starts the ring
 * and sets a header from a numeric code. Hide restores the rows and the remembered tab and stops
 * the ring. The two Status overloads update the line beneath the header.
 */
namespace PELRETEC.Panels
{
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Media;

    /// <summary>
    ///     Interaction logic for Progress.xaml
    /// </summary>
    // ReSharper disable once RedundantExtendsListEntry Intellisense error
    public partial class Progress
    {
        /// <summary>
        /// Set by Show and read by Hide; it is 0 if Hide runs before any Show.
        /// </summary>
        private int _previousTabitem;

        public Progress()
        {
            InitializeComponent();
            GridDisableAll.Background = new SolidColorBrush(MainWindow.FrameColor);
            ProgressRing.IsEnabled = false;
            ProgressRing.Visibility = Visibility.Collapsed;
        }

        public void Show(byte header)
        {
            if(Application.Current.MainWindow != null)
            {
                _previousTabitem = ((MainWindow) Application.Current.MainWindow).MainTabControl.SelectedIndex;
                ((MainWindow)Application.Current.MainWindow).MainTabControl.SelectedItem =
                    ((MainWindow) Application.Current.MainWindow).ProgressTabItem;
            }

            ((MainWindow)Application.Current.MainWindow).NavBarRow.Height = new GridLength(0);
            ((MainWindow) Application.Current.MainWindow).NavBarLineRow.Height = new GridLength(0);
            ProgressRing.Visibility = Visibility.Visible;
            ProgressRing.IsEnabled = true;
            ProgressLabel.Content = "";
            try
            {
                // Codes 1 to 4 pick a localized header and any other code leaves it blank. If the
                // lookup throws, the header is also blank.
                switch (header)
                {
                    case 1:
                        ProgressHeaderLabel.Content = MainWindow.Localization.LocalizationElementsMap["recommended"];
                        break;
                    case 2:
                        ProgressHeaderLabel.Content = MainWindow.Localization.LocalizationElementsMap["advanced"];
                        break;
                    case 3:
                        ProgressHeaderLabel.Content = MainWindow.Localization.LocalizationElementsMap["progress_removing_apps"];
                        break;
                    case 4:
                        ProgressHeaderLabel.Content = MainWindow.Localization.LocalizationElementsMap["windows_update"];
                        break;
                    default:
                        ProgressHeaderLabel.Content = "";
                        break;
                }
            }
            catch
            {
                ProgressHeaderLabel.Content = "";
            }
        }

        public void Hide()
        {
            if(Application.Current.MainWindow != null)
            {
                ((MainWindow) Application.Current.MainWindow).NavBarRow.Height = new GridLength(52);
                ((MainWindow) Application.Current.MainWindow).NavBarLineRow.Height = new GridLength(1);
                ((MainWindow) Application.Current.MainWindow).MainTabControl.SelectedIndex = _previousTabitem;
            }

            ProgressRing.Visibility = Visibility.Collapsed;
            ProgressRing.IsEnabled = false;
        }

        public void Status(string text)
        {
            ProgressLabel.Content = text;
        }

        /// <summary>
        /// Status(3, 10) shows "3", the localized "out of" text, then "10", joined by single
        /// spaces.
        /// </summary>
        public void Status(int current, int amount)
        {
            ProgressLabel.Content = current + " " + MainWindow.Localization.LocalizationElementsMap["progress_out_of"] +
                " " + amount;
        }
    }
}
