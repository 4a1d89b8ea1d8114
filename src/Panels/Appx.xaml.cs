/*
 * Hosts the panel for removing installed store apps. The constructor gives the list box, labels
 * and buttons to an AppxFunc instance, which fills the list and carries out removals. This class
 * only reacts to selection changes and forwards both delete buttons to AppxFunc. A setup error is
 * reported through the exception dialog rather than stopping construction, and localization runs
 * afterwards, so button captions are set even when setup fails.
 */
using System;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using PELRETEC.Helpers;

namespace PELRETEC.Panels
{
    public partial class Appx
    {
        private readonly AppxFunc _appxFunc;

        public Appx()
        {
            InitializeComponent();

            // AppxFunc works directly on these controls, so it must have them before Setup is
            // called below.
            _appxFunc = new AppxFunc
            {
                AppxListbox = AppxListbox,
                AppxRestoreLabel = AppxRestoreLabel,
                AppxErrorLabel = AppsErrorMessageText,
                DeleteSelectedBtn = DeleteSelectedBtn,
                DeleteAllBtn = DeleteAllBtn
            };

            AppxRestoreLabel.Visibility = Visibility.Collapsed;

            if (SystemColors.WindowColor == Colors.Black)
            {
                GridAppx.Background = new SolidColorBrush(Colors.Black);
                UninstallDescriptionText.Foreground = new SolidColorBrush(Colors.White);
                AppsErrorMessageText.Foreground = new SolidColorBrush(Colors.White);
            }

            // The message is hidden before Setup, which may show it again with an error or an
            // empty-list text.
            AppsErrorMessageText.Visibility = Visibility.Collapsed;

            try
            {
                _appxFunc.Setup();
            }
            catch (Exception ex)
            {
                MainWindow.Helper.ExceptionDialog(ex, "SetupAppx failed.", ExceptionType.Error, false);
            }

            Localization();
        }

        #region Buttons
        private void AppxListbox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Delete Selected is enabled only while at least one item is selected.
            if (AppxListbox.SelectedItems.Count == 0)
                DeleteSelectedBtn.IsEnabled = false;
            else if (AppxListbox.SelectedItems.Count > 0)
                DeleteSelectedBtn.IsEnabled = true;

            // Once the list is empty, both buttons are hidden and the not-found message is shown.
            // If an error message is already visible, it stays in place instead.
            if (AppxListbox.Items.Count != 0)
                return;

            DeleteSelectedBtn.Visibility = Visibility.Collapsed;
            DeleteAllBtn.Visibility = Visibility.Collapsed;
            if (AppsErrorMessageText.Visibility == Visibility.Visible)
                return;

            AppsErrorMessageText.Visibility = Visibility.Visible;
            AppsErrorMessageText.Text = MainWindow.Localization.LocalizationElementsMap["message_store_apps_not_found"];
        }

        private void DeleteSelectedBtn_Click(object sender, RoutedEventArgs e)
        {
            _appxFunc.AppxDeleteSelected_Click();
        }

        private void DeleteAllBtn_Click(object sender, RoutedEventArgs e)
        {
            _appxFunc.AppxDeleteAll_Click();
        }
        #endregion

        #region Localization
        private void Localization()
        {
            // An empty map entry keeps the control's XAML text as the fallback.
            string Loc(object obj, string str) => MainWindow.Localization.LocalizationElementsMap[str] != "" ? MainWindow.Localization.LocalizationElementsMap[str] : obj?.ToString();
            DeleteSelectedBtn.Content = Loc(DeleteSelectedBtn.Content, "delete_selected");
            DeleteAllBtn.Content = Loc(DeleteAllBtn.Content, "delete_all");

            UninstallDescriptionText.Text = Loc(UninstallDescriptionText.Text, "uninstall_description");
        }
        #endregion

        #region Links
        private void AppxRestore_button_MouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            Process.Start("https://pelretec.example");
        }
        #endregion
    }
}
