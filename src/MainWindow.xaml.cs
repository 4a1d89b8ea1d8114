/*
 * Builds the main window in one constructor pass. It derives a frame color from the user's accent
 * setting and publishes brushes into the window resources, then composes the title. It asks an
 * update service for the latest version and shows the result on the main panel. Finally it creates
 * each tab panel, hiding the Blocker and Appx tabs when their flags or the Windows version rule
 * them out. Most panels are kept in static fields so other code can reach them. After loading,
 * every tab is selected once so its content is laid out, and a navigation bar that is hidden on
 * the main tab switches between the other tabs.
 */
using System;
using System.Linq;
using System.Net;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Xml;
using System.Xml.Linq;
using System.Xml.XPath;
using PELRETEC.Localization;
using System.IO;
using System.Runtime.Serialization.Json;
using PELRETEC.Helpers;
using PELRETEC.Panels;
using ContextMenu = System.Windows.Controls.ContextMenu;
using MenuItem = System.Windows.Controls.MenuItem;
using Point = System.Windows.Point;
using Rectangle = System.Windows.Shapes.Rectangle;
using PELRETEC.Controls;
using Path = System.IO.Path;

namespace PELRETEC
{
    public partial class MainWindow
    {
        /// <summary>
        /// Default title is "PELRETEC" until the constructor builds the full one from version, phase and
        /// header.
        /// </summary>
        public static readonly DependencyProperty MyTitleProperty = DependencyProperty.Register("MyTitle", typeof(string), typeof(MainWindow), new UIPropertyMetadata("PELRETEC"));
        public string MyTitle
        {
            get => (string)GetValue(MyTitleProperty);
            set => SetValue(MyTitleProperty, value);
        }

        /// <summary>
        /// Shared helper for version, flags, registry, proxy and error dialogs; it must be assigned
        /// before this window is constructed, since the constructor reads it from its first steps,
        /// including inside its catch blocks.
        /// </summary>
        public static Helper Helper;
        #region Splash Screen Instances
        public static SplashWindow SplashBase;
        public static SplashWindow SplashProgress;
        #endregion
        public static Localization.Localization Localization;
        public static Color FrameColor;
        /// <summary>
        /// Raw body of the update response; it stays null if the request fails before the body is
        /// read, and it keeps the text even when parsing later fails.
        /// </summary>
        public static string Json;
        #region Panel Instances
        public static Main MainGrid;
        /// <summary>
        /// Created before InitializeComponent because the accent step already reports splash
        /// progress through it.
        /// </summary>
        private readonly MainWindowFunc _mainWindowFunc;
        public static Privacy PrivacyGrid;
        public static Blocker BlockerGrid;
        /// <summary>
        /// Unlike the static panels this is an instance field; it stays null when the Appx tab is
        /// skipped, which the visibility check after panel creation relies on.
        /// </summary>
        private readonly Appx AppxGrid;
        public static Settings SettingsGrid;
        private readonly About AboutGrid;
        public static Progress ProgressGrid;
        #endregion

        public MainWindow()
        {
            _mainWindowFunc = new MainWindowFunc();
            InitializeComponent();

            #region Window Setup
            try
            {
                #region Accent Color

                _mainWindowFunc.SplashStatusUpdate("Accent Color");
                // Starting value, which remains whenever the registry value is missing, zero or
                // not an int.
                FrameColor = SystemColors.HighlightColor;

                try
                {
                    if (Helper.WinVersion >= WinVersionEnum.Win10)
                    {
                        object colorPrev = null;
                        var colorCheck = Helper.Reg.RegistryCheck(SectionEnum.User, @"SOFTWARE\Microsoft\Windows\CurrentVersion\Explorer\Accent", "AccentColorMenu", ref colorPrev);
                        if (colorCheck)
                        {
                            if (colorPrev is int && Convert.ToInt32(colorPrev) != 0)
                            {
                                // The DWORD is formatted as hex and the character pairs at
                                // positions 2-3 and 6-7 are swapped, e.g. 0xFF112233 gives
                                // "FF112233" and then "#FF332211". A string shorter than eight
                                // characters makes the indexing throw, and the inner catch then
                                // falls back to the highlight color.
                                var value = Convert.ToInt32(colorPrev).ToString("X");

                                var rgbValue = value.ToArray();
                                var rgbBluePrev = value.ToArray();

                                rgbValue[2] = rgbBluePrev[6];
                                rgbValue[3] = rgbBluePrev[7];

                                rgbValue[6] = rgbBluePrev[2];
                                rgbValue[7] = rgbBluePrev[3];

                                value = new string(rgbValue);
                                value = "#" + value;

                                var newValue = ColorConverter.ConvertFromString(value);

                                if (newValue != null)
                                {
                                    FrameColor = (Color)newValue;
                                }
                            }
                        }
                    }
                }
                catch
                {
                    FrameColor = SystemColors.HighlightColor;
                }

                // Near-white frames are avoided: when all three channels are at least 235 the
                // color becomes RGB 51, 153, 255. Otherwise each pair of channels that are both at
                // least 235 is pulled down to 235, e.g. (240, 250, 100) becomes (235, 235, 100).
                if (FrameColor.R >= 235 && FrameColor.G >= 235 && FrameColor.B >= 235)
                {
                    FrameColor.R = 51;
                    FrameColor.G = 153;
                    FrameColor.B = 255;
                }
                else
                {
                    if (FrameColor.R >= 235 && FrameColor.G >= 235)
                    {
                        FrameColor.R = 235;
                        FrameColor.G = 235;
                    }
                    if (FrameColor.R >= 235 && FrameColor.B >= 235)
                    {
                        FrameColor.R = 235;
                        FrameColor.B = 235;
                    }
                    if (FrameColor.B >= 235 && FrameColor.G >= 235)
                    {
                        FrameColor.B = 235;
                        FrameColor.G = 235;
                    }
                }


                Resources["FrameColorBrush"] = new SolidColorBrush(FrameColor);

                // Color is a value type, so this copy can change alpha without affecting
                // FrameColor; alpha 187 is used for pressed brushes and 153 for hover brushes.
                var newFrameColor = FrameColor;

                newFrameColor.A = 187;
                Resources["NavButtonPressedBackgroundBrush"] = new SolidColorBrush(newFrameColor);
                Resources["NavButtonCheckedPressedBackgroundBrush"] = new SolidColorBrush(newFrameColor);

                newFrameColor.A = 153;
                Resources["NavButtonHoverBackgroundBrush"] = new SolidColorBrush(newFrameColor);
                Resources["NavButtonCheckedHoverBackgroundBrush"] = new SolidColorBrush(newFrameColor);

                Resources["NavButtonCheckedBackgroundBrush"] = new SolidColorBrush(FrameColor);

                // On a black window background the help icon brush is switched to white.
                if (SystemColors.WindowColor == Colors.Black)
                {
                    Resources["HelpIconBrush"] = new SolidColorBrush(Colors.White);
                }

                // newFrameColor has alpha 153 (0x99) here, so this matches only a black frame
                // color; combined with a black active caption, the hover and checked brushes are
                // replaced by fixed ARGB values.
                if (newFrameColor.ToString() == "#99000000")
                {
                    if (SystemColors.ActiveCaptionColor.ToString() == "#FF000000")
                    {
                        Resources["NavButtonHoverBackgroundBrush"] = new SolidColorBrush(Color.FromArgb(255, 0, 80, 0));
                        Resources["NavButtonCheckedHoverBackgroundBrush"] = new SolidColorBrush(Color.FromArgb(255, 0, 200, 0));
                        Resources["NavButtonCheckedBackgroundBrush"] = new SolidColorBrush(Color.FromArgb(255, 0, 128, 0));
                    }
                }

                #endregion
            }
            catch (Exception ex)
            {
                // Accent failures are reported with the Warning type, while title failures below
                // use Error.
                Helper.ExceptionDialog(ex, "\"Accent Color\" failed.", ExceptionType.Warning, false, true);
            }

            #region Title

            try
            {
                // An empty header shows as "Freeware". The title reads "PELRETEC <version>[ Beta| RC 1]
                // - <header>".
                var header = Helper.Header == "" ? "Freeware" : Helper.Header;

                var phase = "";

                if (Helper.IsBeta)
                    phase = " Beta";
                else if (Helper.IsRc)
                    phase = " RC 1";

                MyTitle = $"PELRETEC {Helper.PELRETEC_Version}{phase} - {header}";
            }
            catch (Exception ex)
            {
                Helper.ExceptionDialog(ex, "Failed to setup window.", ExceptionType.Error, true, true);
            }
            #endregion
            #endregion

            #region Main Setup

            // Main must exist before the update step, which writes its text and colors into
            // MainGrid.UpdateText.
            MainGrid = new Main();
            MainTabItem.Content = MainGrid;

            #endregion

            #region Updating

            try
            {
                _mainWindowFunc.SplashStatusUpdate("Getting updates");
                // Sets the process-wide ServicePointManager protocols to TLS 1.0, 1.1 and 1.2
                // before any request is made.
                ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls | SecurityProtocolType.Tls11 | SecurityProtocolType.Tls12;
                var request = WebRequest.Create("https://updates.example/get/update");
                request.ContentType = "application/json; charset=utf-8";
                // No proxy is used unless Helper.Proxy is set. The 5000 ms timeout bounds how long
                // the splash waits when the service is unreachable.
                request.Proxy = null;
                request.Timeout = 5000;

                if (Helper.Proxy != null)
                {
                    var newProxy = new WebProxy(Helper.Proxy);
                    request.Proxy = newProxy;
                }

                using (StreamReader sr = new StreamReader(((HttpWebResponse) request.GetResponse()).GetResponseStream()))
                {
                    Json = sr.ReadToEnd();
                    sr.Close();
                }

                // JsonReaderWriterFactory turns the JSON into an XML tree so XPath can be used;
                // //PELRETEC_version matches that key at any depth, and a missing key yields null.
                var doc = XElement.Load(JsonReaderWriterFactory.CreateJsonReader(Encoding.UTF8.GetBytes(Json), new XmlDictionaryReaderQuotas()));

                var pelretecVersion = doc.XPathSelectElement("//PELRETEC_version")?.Value;

                // A null or different server version, or any beta build, takes this branch. A beta
                // build whose server version equals CurrentStable gets the beta label and
                // background; every other case here gets the new-version label.
                if (Helper.PELRETEC_Version != pelretecVersion || Helper.IsBeta)
                {
                    if (Helper.IsBeta && pelretecVersion == Helper.CurrentStable)
                    {
                        MainGrid.UpdateText.Text = Localization.LocalizationElementsMap["UpdateLabel_Beta"];
                        MainGrid.UpdateText.Background = new SolidColorBrush(Color.FromArgb(255, 252, 76, 79));
                    }
                    else
                    {
                        MainGrid.UpdateText.Text = Localization.LocalizationElementsMap["UpdateLabel_NewVersion"];
                        MainGrid.UpdateText.Background = new SolidColorBrush(Color.FromArgb(255, 255, 204, 34));
                    }

                    MainGrid.UpdateText.Foreground = new SolidColorBrush(Color.FromArgb(255, 255, 255, 255));
                    // PELRETEC_UpdateStatus is 2 when the server differs or the build is beta, 1 when
                    // it matches, and 0 when the check failed.
                    Helper.PELRETEC_UpdateStatus = 2;
                }
                else
                {
                    // Non-beta build whose version matches the server: plain label with the
                    // default colors.
                    MainGrid.UpdateText.Text = Localization.LocalizationElementsMap["UpdateLabel"];
                    Helper.PELRETEC_UpdateStatus = 1;
                }
            }
            catch
            {
                // Any failure in the request, the read or the parse lands here, including the
                // timeout. Non-beta builds show the offline label, while beta builds keep the beta
                // label and colors.
                if (!Helper.IsBeta)
                {
                    MainGrid.UpdateText.Text = Localization.LocalizationElementsMap["UpdateLabel_Offline"];
                }
                else
                {
                    MainGrid.UpdateText.Text = Localization.LocalizationElementsMap["UpdateLabel_Beta"];
                    MainGrid.UpdateText.Background = new SolidColorBrush(Color.FromArgb(255, 252, 76, 79));
                    MainGrid.UpdateText.Foreground = new SolidColorBrush(Color.FromArgb(255, 255, 255, 255));
                }

                Helper.PELRETEC_UpdateStatus = 0;
            }

            #endregion

            #region Normal Panel Setup

            _mainWindowFunc.SplashStatusUpdate("Privacy");
            
            PrivacyGrid = new Privacy();
            PrivacyTabItem.Content = PrivacyGrid;

            // With NoFw set the Blocker panel is never created, so BlockerGrid stays null unless
            // it was set elsewhere.
            if (!Helper.NoFw)
            {
                _mainWindowFunc.SplashStatusUpdate("Blocker");

                BlockerGrid = new Blocker();
                BlockerTabItem.Content = BlockerGrid;
            }

            // Appx requires both the flag to be unset and Windows 8 or later.
            if (!Helper.NoAppx && Helper.WinVersion >= WinVersionEnum.Win8)
            {
                _mainWindowFunc.SplashStatusUpdate("Appx");
                AppxGrid = new Appx();
                AppxTabItem.Content = AppxGrid;
            }

            // Collapses the tabs whose panels were not created; for Appx it also hides the nav-bar
            // item and the Apps button on the main panel.
            if (BlockerGrid == null || AppxGrid == null)
            {
                if (BlockerGrid == null)
                {
                    BlockerTabItem.Visibility = Visibility.Collapsed;
                }

                if (AppxGrid == null)
                {
                    AppxTabItem.Visibility = Visibility.Collapsed;
                    AppsNavBarItem.Visibility = Visibility.Collapsed;
                    MainGrid.AppsMenuBtn.Visibility = Visibility.Collapsed;
                }
            }

            SettingsGrid = new Settings();
            SettingsTabItem.Content = SettingsGrid;

            AboutGrid = new About();
            AboutTabItem.Content = AboutGrid;

            ProgressGrid = new Progress();
            ProgressTabItem.Content = ProgressGrid;
            
            // Only the three nav-bar labels are localized here, after every panel has been
            // created.
            Localize();

            #endregion
            _mainWindowFunc.PostSetup();
        }

        #region Event Handlers

        private void Main_Loaded(object sender, RoutedEventArgs e)
        {
            // Selecting each tab in turn and forcing UpdateLayout makes every tab's content get
            // built and laid out, since a TabControl otherwise does this only for the selected
            // tab. The main tab is then selected again.
            foreach (object _ in MainTabControl.Items)
            {
                MainTabControl.SelectedItem = _;
                MainTabControl.UpdateLayout();
            }

            MainTabControl.SelectedItem = MainTabItem;
        }

        private void Window_Closed(object sender, EventArgs e)
        {
            _mainWindowFunc.Exit();
        }

        #region Navigation Bar Handling
        /// <summary>
        /// Home is the only handler that unchecks nav items; each of the other handlers only calls
        /// Checked on its own item before switching tabs.
        /// </summary>
        private void NavBarHome_Click(object sender, RoutedEventArgs e)
        {
            MainTabControl.SelectedItem = MainTabItem;

            PrivacyNavBarItem.Unchecked();
            BlockerNavBarItem.Unchecked();
            AppsNavBarItem.Unchecked();
            SettingsNavBarItem.Unchecked();
            AboutNavBarItem.Unchecked();
        }

        public void PrivacyNavBarItem_Click(object sender, EventArgs e)
        {
            PrivacyNavBarItem.Checked();

            MainTabControl.SelectedItem = PrivacyTabItem;
        }

        public void BlockerNavBarItem_Click(object sender, EventArgs e)
        {
            BlockerNavBarItem.Checked();

            MainTabControl.SelectedItem = BlockerTabItem;
        }

        public void AppsNavBarItem_Click(object sender, EventArgs e)
        {
            AppsNavBarItem.Checked();

            MainTabControl.SelectedItem = AppxTabItem;
        }

        public void SettingsNavBarItem_Click(object sender, EventArgs e)
        {
            SettingsNavBarItem.Checked();

            MainTabControl.SelectedItem = SettingsTabItem;
        }

        public void AboutNavBarItem_Click(object sender, EventArgs e)
        {
            AboutNavBarItem.Checked();

            MainTabControl.SelectedItem = AboutTabItem;
        }
        #endregion

        private void MainTabControl_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // The nav bar (52 px) and its separator line (1 px) collapse to zero height only while
            // the main tab is selected; with no selection they stay visible.
            NavBarRow.Height = MainTabControl.SelectedItem != null && MainTabControl.SelectedItem.Equals(MainTabItem) ? new GridLength(0) : new GridLength(52);
            NavBarLineRow.Height = MainTabControl.SelectedItem != null && MainTabControl.SelectedItem.Equals(MainTabItem) ? new GridLength(0) : new GridLength(1);
        }

        #endregion
        public void Localize()
        {
            // Prefers a non-empty localized string; otherwise it keeps the item's current content
            // as text, e.g. an empty "apps" entry leaves the existing label in place.
            string loc(object str1, string str2)
            {
                if (Localization.LocalizationElementsMap[str2] != "")
                {
                    return Localization.LocalizationElementsMap[str2];
                }
                else
                {
                    return str1?.ToString();
                }
            }

            PrivacyNavBarItem.ItemContent = loc(PrivacyNavBarItem.ItemContent, "privacy");
            BlockerNavBarItem.ItemContent = loc(BlockerNavBarItem.ItemContent, "blocker");
            AppsNavBarItem.ItemContent = loc(AppsNavBarItem.ItemContent, "apps");
        }
    }
}
