/*
 * Drives a progress overlay: Show makes the control and its ring visible and picks a localized
 * header, Status updates the text under it while work runs, and Hide conceals and disables the
 * ring but leaves the label text in place.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;


namespace PELRETEC.Grids {
    public partial class Progress : UserControl {
        public Progress() {
            InitializeComponent();
            this.GridDisableAll.Background = new SolidColorBrush(MainWindow.FrameColor);
            // The ring starts hidden and disabled until Show is called.
            this.ProgressRing.IsEnabled = false;
            this.ProgressRing.Visibility = Visibility.Hidden;
        }

        public void Show(byte header) {
            this.Visibility = Visibility.Visible;
            this.ProgressRing.Visibility = Visibility.Visible;
            this.ProgressRing.IsEnabled = true;
            // Clears status text left from an earlier run.
            ProgressLabel.Content = "";
            try {
                // Codes 1, 2 and 3 select localized headers, and any other value, such as 0,
                // blanks it.
                switch (header) {
                    case 1:
                        ProgressHeaderLabel.Content = MainWindow.Localization.LocalizationElementsMap["BaseNotificationTextBlock"];
                        break;
                    case 2:
                        ProgressHeaderLabel.Content = MainWindow.Localization.LocalizationElementsMap["AdvancedNotificationTextBlock"];
                        break;
                    case 3:
                        ProgressHeaderLabel.Content = MainWindow.Localization.LocalizationElementsMap["ProgressAppx"];
                        break;
                    default:
                        ProgressHeaderLabel.Content = "";
                        break;
                }
            } catch {
                ProgressHeaderLabel.Content = "";
            }
        }

        public void Hide() {
            this.Visibility = Visibility.Hidden;
            this.ProgressRing.Visibility = Visibility.Hidden;
            this.ProgressRing.IsEnabled = false;
        }

        public void Status(string text) {
            ProgressLabel.Content = text;
        }

        public void Status(int current, int amount) {
            // Status(3, 10) shows 3, the localized word, then 10; unlike in Show, a failed lookup
            // here is not caught.
            ProgressLabel.Content = current + " " + MainWindow.Localization.LocalizationElementsMap["ProgressOutOf"] + " " + amount;
        }
    }
}
