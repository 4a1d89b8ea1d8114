/*
 * Sets up the About panel when it is built. If the system window color is black, it uses a black
 * background with white text. It shows the release version and a build time stamp read from an
 * embedded resource. Two helper flags decide whether a release-state label is shown. It then swaps
 * built-in texts for localized strings where a translation exists, and hides the translator and
 * translation-version rows when the localization gives no value for them.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace PELRETEC.Panels
{
    public partial class About
    {
        public About()
        {
            InitializeComponent();

            // Only pure black counts here; any other dark window color keeps the colors set in the
            // XAML.
            if (SystemColors.WindowColor == Colors.Black)
            {
                GridAbout.Background = new SolidColorBrush(Colors.Black);
                AboutTabTitle.Foreground = new SolidColorBrush(Colors.White);
                ReleaseStateText.Foreground = new SolidColorBrush(Colors.White);
                AboutVersionText.Foreground = new SolidColorBrush(Colors.White);
                TimeStampText.Foreground = new SolidColorBrush(Colors.White);
                CreatedText.Foreground = new SolidColorBrush(Colors.White);
                HomePageText.Foreground = new SolidColorBrush(Colors.White);
                TranslationByText.Foreground = new SolidColorBrush(Colors.White);
                TranslationVersion.Foreground = new SolidColorBrush(Colors.White);
                Translators.Foreground = new SolidColorBrush(Colors.White);
                CopyrightText.Foreground = new SolidColorBrush(Colors.White);
                ThanksNoteText.Foreground = new SolidColorBrush(Colors.White);
            }

            var version = "Release ";
            AboutVersionText.Text = version + MainWindow.Helper.PELRETEC_Version;

            var date = string.Empty;
            // If the resource is missing, the date stays empty and the label shows the localized
            // prefix followed directly by " UTC".
            var stream = GetType().Module.Assembly.GetManifestResourceStream("PELRETEC.Resources.BuildTime");
            if (stream != null)
            {
                // Only the first line of the resource is used, and closing the reader also closes
                // the underlying resource stream.
                var reader = new StreamReader(stream, Encoding.Default, true);
                date = reader.ReadLine();
                reader.Close();
            }

            TimeStampText.Text = MainWindow.Localization.PrivateLocalizationElementsMap["build_time_stamp"] + date + " UTC";

            // Beta wins when both flags are set; with neither set the label is collapsed so it
            // takes no layout space.
            if (MainWindow.Helper.IsBeta)
            {
                ReleaseStateText.Visibility = Visibility.Visible;
                ReleaseStateText.Text = "Beta";
            }
            else if (MainWindow.Helper.IsRc)
            {
                ReleaseStateText.Visibility = Visibility.Visible;
                ReleaseStateText.Text = "RC 1";
            }
            else
            {
                ReleaseStateText.Visibility = Visibility.Collapsed;
            }

            Localization();
        }

        private void WWW_Label_MouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            Process.Start("https://pelretec.example");
        }

        private void FeedbackButton_Click(object sender, RoutedEventArgs e)
        {
            Process.Start("https://pelretec.example/contact");
        }

        #region Localization
        private void Localization()
        {
            // An empty map entry keeps the control's current XAML text as the fallback. Content is
            // passed as object and turned into text with ToString.
            string Loc(object obj, string str) => !(MainWindow.Localization.PrivateLocalizationElementsMap[str] == "") ? MainWindow.Localization.PrivateLocalizationElementsMap[str] : obj?.ToString();

            CreatedText.Text = Loc(CreatedText.Text, "created_by");
            HomePageText.Text = Loc(HomePageText.Text, "home_page");
            ThanksNoteText.Text = Loc(ThanksNoteText.Text, "thanks_note");
            FoundABugBtn.Content = Loc(FoundABugBtn.Content, "found_a_bug");
            TranslationByText.Text = Loc(TranslationByText.Text, "translation_by");
            TranslationVersion.Text = Loc(TranslationVersion.Text, "translation_version");

            // The fixed author string is appended only when the localized text does not already
            // contain it, so it is never shown twice.
            if (!CreatedText.Text.ToString().Contains("Barnacle, Vegetorius"))
                CreatedText.Text += "Barnacle, Vegetorius";

            // These two checks read the public map, unlike the lookups above; an empty value hides
            // both the label and its value.
            if (MainWindow.Localization.LocalizationElementsMap["loc_author"] == "")
            {
                TranslationByText.Visibility = Visibility.Collapsed;
                Translators.Visibility = Visibility.Collapsed;
            }
            else
                Translators.Text = MainWindow.Localization.LocalizationElementsMap["loc_author"];

            if (MainWindow.Localization.LocalizationElementsMap["loc_version"] == "")
            {
                TranslationVersion.Visibility = Visibility.Collapsed;
                TranslationDate.Visibility = Visibility.Collapsed;
            }
            else
                TranslationDate.Text = MainWindow.Localization.LocalizationElementsMap["loc_version"];
        }
        #endregion
    }
}
