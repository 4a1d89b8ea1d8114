/*
 * An About panel whose constructor does all the setup. It picks a dark background when the system
 * window color is black, shows the release version from a shared MainWindow helper, and reads a
 * build timestamp from an embedded resource. It then swaps in translated labels from the shared
 * MainWindow localization map. Two handlers open web pages when the user clicks.
 */
using Microsoft.Win32;
using System.IO;
using System.Windows.Input;
using System.Windows;
using System.Windows.Media;


namespace
PELRETEC
{
///<summary>
/// Interaction logic for About.xaml
///</summary>
    public partial
    class
    About : System.Windows.Controls.UserControl {
        public
        About()
        {
            InitializeComponent();

            // Only an exact match with black switches to the black background and white title. Any
            // other color keeps the colors set in XAML.
            if (
                System.Windows.SystemColors.WindowColor
                == System.Windows.Media.Colors
                .Black
            ) {
                Grid_About.Background = new System.Windows.Media.
                                        SolidColorBrush(System.Windows.
                                                        Media.Colors.Black);
                AboutTabTitle.Foreground = new System.Windows.Media.
                                           SolidColorBrush(System.Windows.
                                                           Media.Colors.White);
            }

            string
            about_detail = "Release ";

            About_version_label.Content = about_detail + MainWindow.helper.
                                          PELRETEC_Version;


            // Get assembly timestamp
            string
            timestamp = string.Empty;
            // The resource name joins the namespace, folder and file name. If no such resource
            // exists, stream is null and the timestamp stays empty, so the label reads "Build
            // timestamp:  UTC".
            System.IO.Stream
            stream = GetType().Module.Assembly.
                     GetManifestResourceStream("PELRETEC.Resources.BuildTime");

            if (stream != null) {
                // The reader uses the system default encoding and checks for a byte order mark.
                // Only the first line is read as the timestamp.
                System.IO.StreamReader
                reader = new System.IO.StreamReader(stream,
                                                    System.Text.Encoding.
                                                    Default,
                                                    true);

                timestamp = reader.ReadLine();
                // Closing the reader also closes the resource stream it wraps.
                reader.Close();
            }

            TimeStampLabel.Content = "Build timestamp: " + timestamp + " UTC";


            // This runs last, so translated strings replace the XAML defaults, while the version
            // and timestamp labels set above stay as they are.
            Localization();
        }


        //
        // Go to website
        //
        private void
        WWW_label_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // MouseDown fires for any mouse button, so any button pressed on the label opens the
            // site.
            System.Diagnostics.Process.Start("https://privacy-dashboard.example");
        }

        //
        // Go to feedback
        //
        private void
        Feedback_Button_Click(object sender, RoutedEventArgs e) {
            // Opens the contact page from the feedback button.
            System.Diagnostics.Process.Start("https://privacy-dashboard.example/contact");
        }


        //
        // Localization
        //
        private void
        Localization()
        {
            // Every element here follows the same rule: an empty map entry keeps the XAML content,
            // otherwise the translated text replaces it. For this label, the creators' names are
            // added after the translated prefix.
            Created_label.Content = MainWindow.
                                    localization.
                                    PrivateLocalizationElementsMap[
                "Created_label"
            ] ==
                                    "" ? Created_label.Content
                                                             : MainWindow.
                                    localization.
                                    PrivateLocalizationElementsMap[
                "Created_label"] +
                                    "Alex Sample, Sam Example";
            HomePageLabel.Content = MainWindow.localization.
                                    PrivateLocalizationElementsMap[
                "HomePageLabel"
            ] ==
                                    "" ? HomePageLabel.Content : MainWindow.
                                    localization.
                                    PrivateLocalizationElementsMap[
                "HomePageLabel"];
            // This element takes the translation through Text, while the others take it through
            // Content.
            About_note.Text = MainWindow.localization.
                              PrivateLocalizationElementsMap[
                "About_note"] == "" ? About_note.Text : MainWindow.
                              localization.
                              PrivateLocalizationElementsMap["About_note"];
                              Feedback_Button.Content = MainWindow.localization.
                              PrivateLocalizationElementsMap["Feedback_Button"] == "" ? Feedback_Button.Content : MainWindow.localization.PrivateLocalizationElementsMap["Feedback_Button"];
        }
    }
}
