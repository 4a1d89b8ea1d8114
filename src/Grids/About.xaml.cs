/*
 * Fills the about panel. It switches to white-on-black text when the system window color is black.
 * It shows the release version, the build time read from an embedded resource and a beta badge
 * that appears only for beta builds. It then swaps in localized labels. Two handlers open web
 * pages in the default browser through the shell.
 */
using System.IO;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using Label = System.Windows.Controls.Label;
using MessageBox = System.Windows.MessageBox;
using UserControl = System.Windows.Controls.UserControl;

namespace PELRETEC.Grids;

/// <summary>
///     Логика взаимодействия для About.xaml
/// </summary>
public partial class About
{
    public About()
    {
        InitializeComponent();
        // A black system window color is treated as a dark or high-contrast theme, so the grid
        // turns black and each listed text element turns white to stay readable.
        if (SystemColors.WindowColor == Colors.Black)
        {
            GridAbout.Background = new SolidColorBrush(Colors.Black);
            AboutTabTitle.Foreground = new SolidColorBrush(Colors.White);
            Beta.Foreground = new SolidColorBrush(Colors.White);
            AboutVersionLabel.Foreground = new SolidColorBrush(Colors.White);
            TimeStampLabel.Foreground = new SolidColorBrush(Colors.White);
            CreatedLabel.Foreground = new SolidColorBrush(Colors.White);
            HomePageLabel.Foreground = new SolidColorBrush(Colors.White);
            TranslationByLabel.Foreground = new SolidColorBrush(Colors.White);
            TranslationVersion.Foreground = new SolidColorBrush(Colors.White);
            Translators.Foreground = new SolidColorBrush(Colors.White);
            CopyrightLabel.Foreground = new SolidColorBrush(Colors.White);
            AboutNote.Foreground = new SolidColorBrush(Colors.White);
        }

        AboutVersionLabel.Content = "Release " + MainWindow.Helper.PELRETEC_Version;
        var timeStamp = string.Empty;
        // The build time is the first line of this embedded resource. If the resource is absent,
        // the timestamp stays empty and the label shows only its localized prefix followed by "
        // UTC".
        var stream = GetType().Module.Assembly.GetManifestResourceStream("PELRETEC.Resources.BuildTime");
        if (stream != null)
        {
            // The true argument lets the reader detect a byte order mark and use it in place of
            // the default encoding.
            StreamReader reader = new(stream, Encoding.Default, true);
            timeStamp = reader.ReadLine();
            reader.Close();
        }

        TimeStampLabel.Content = MainWindow.Localization.PrivateLocalizationElementsMap["TimeStampLabel"] + timeStamp + " UTC";
        // The beta badge stays visible only when the helper reports a beta build.
        if (!MainWindow.Helper.IsBeta) Beta.Visibility = Visibility.Collapsed;
        Localization();
    }

    private void WWW_Label_MouseDown(object sender, MouseButtonEventArgs e)
    {
        // UseShellExecute hands the address to the shell, which opens it in the default browser;
        // without it Process.Start would try to run the string as an executable.
        System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo("https://dashboard.example") { UseShellExecute = true });
    }

    private void FeedbackButton_Click(object? sender, RoutedEventArgs e)
    {
        System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo("https://dashboard.example/contact") { UseShellExecute = true });
    }

    private void Localization()
    {
        // For each label, an empty localized value keeps the text set in XAML. The created-by line
        // appends a fixed list of names after its localized prefix.
        CreatedLabel.Content = MainWindow.Localization.PrivateLocalizationElementsMap["CreatedLabel"] == ""
            ? CreatedLabel.Content
            : MainWindow.Localization.PrivateLocalizationElementsMap["CreatedLabel"] + "Jane Doe, John Roe";
        HomePageLabel.Content = MainWindow.Localization.PrivateLocalizationElementsMap["HomePageLabel"] == ""
            ? HomePageLabel.Content
            : MainWindow.Localization.PrivateLocalizationElementsMap["HomePageLabel"];
        AboutNote.Text = MainWindow.Localization.PrivateLocalizationElementsMap["AboutNote"] == "" ? AboutNote.Text : MainWindow.Localization.PrivateLocalizationElementsMap["AboutNote"];
        FeedbackButton.Content = MainWindow.Localization.PrivateLocalizationElementsMap["FeedbackButton"] == ""
            ? FeedbackButton.Content
            : MainWindow.Localization.PrivateLocalizationElementsMap["FeedbackButton"];
        TranslationByLabel.Content = MainWindow.Localization.PrivateLocalizationElementsMap["TranslationByLabel"] == ""
            ? TranslationByLabel.Content
            : MainWindow.Localization.PrivateLocalizationElementsMap["TranslationByLabel"];
        TranslationVersion.Content = MainWindow.Localization.PrivateLocalizationElementsMap["TranslationVersion"] == ""
            ? TranslationVersion.Content
            : MainWindow.Localization.PrivateLocalizationElementsMap["TranslationVersion"];
        // The translator and translation-version rows are hidden in pairs when the public map has
        // no author or version, so an untranslated build shows neither a label nor its value.
        if (MainWindow.Localization.LocalizationElementsMap["LocAuthor"] == "")
        {
            TranslationByLabel.Visibility = Visibility.Collapsed;
            Translators.Visibility = Visibility.Collapsed;
        }
        else
        {
            Translators.Text = MainWindow.Localization.LocalizationElementsMap["LocAuthor"];
        }

        if (MainWindow.Localization.LocalizationElementsMap["LocVersion"] == "")
        {
            TranslationVersion.Visibility = Visibility.Collapsed;
            TranslationDate.Visibility = Visibility.Collapsed;
        }
        else
        {
            TranslationDate.Text = MainWindow.Localization.LocalizationElementsMap["LocVersion"];
        }
    }
}
