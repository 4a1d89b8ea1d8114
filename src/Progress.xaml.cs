/*
 * Code-behind for an overlay control that shows a busy ring with a header and a status line. The
 * constructor starts the control with the ring hidden and disabled and tints the covering grid
 * with MainWindow.FrameColor. Show and Hide switch the control and the ring together, while the
 * Status overloads update the line below. The header and the counted status read their texts from
 * MainWindow.localization.LocalizationElementsMap.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Media;

namespace PELRETEC
{
    /// <summary>
    /// Логика взаимодействия для Progress.xaml
    /// </summary>
    public partial class Progress : UserControl
    {

        public Progress()
        {
            InitializeComponent();
            // The color is read once here, so later changes to MainWindow.FrameColor do not reach
            // an existing instance.
            Grid_DisableAll.Background = new System.Windows.Media.SolidColorBrush(MainWindow.FrameColor);
            ProgressRing.IsEnabled = false;
            ProgressRing.Visibility = Visibility.Hidden;
        }

        public void Show(byte Header)
        {
            this.Visibility = Visibility.Visible;
            ProgressRing.Visibility = Visibility.Visible;
            ProgressRing.IsEnabled = true;
            // Clears the text left over from the previous run, so a reopened overlay does not show
            // stale progress.
            Progress_label.Content = "";
            try
            {
                // Headers 1, 2 and 3 select the Progress_Base, Progress_Add and Progress_appx
                // entries. Any other byte, including 0, leaves the header blank.
                switch (Header)
                {
                    case 1:
                        ProgressHeader_label.Content = MainWindow.localization.LocalizationElementsMap["Progress_Base"];
                        break;
                    case 2:
                        ProgressHeader_label.Content = MainWindow.localization.LocalizationElementsMap["Progress_Add"];
                        break;
                    case 3:
                        ProgressHeader_label.Content = MainWindow.localization.LocalizationElementsMap["Progress_appx"];
                        break;
                    default:
                        ProgressHeader_label.Content = "";
                        break;
                }
            }
			catch
			{
			    // A failed lookup, such as a missing key or an unset localization object, blanks
			    // the header instead of throwing out of Show.
			    ProgressHeader_label.Content = "";
			}
        }

        /// <summary>
        /// Hide leaves both label texts in place, and the next Show clears only the status line.
        /// </summary>
        public void Hide()
        {
            this.Visibility = Visibility.Hidden;
            ProgressRing.Visibility = Visibility.Hidden;
            ProgressRing.IsEnabled = false;
        }

        public void Status(string Text)
        {
            Progress_label.Content = Text;
        }

        /// <summary>
        /// Example: Status(3, 10) shows "3", the Progress_OutOf text and "10", separated by spaces.
        /// Unlike in Show, a failed lookup here is not caught.
        /// </summary>
        public void Status(int Current, int Ammount)
        {
            Progress_label.Content = Current + " " +
                                    MainWindow.localization.LocalizationElementsMap["Progress_OutOf"]+
                                    " " + Ammount;
        }
    }
}
