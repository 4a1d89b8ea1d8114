/*
 * Lists the current user's main Appx packages installed under a WindowsApps folder and removes the
 * selected ones. The constructor calls SetupAppxButtons, which takes App records from GetAppList
 * and turns them into list items. GetAppList reads each package's manifest for its logo and
 * display name, and resolves resource-style names through resources.pri. Removal runs through a
 * BackgroundWorker whose DoWork loop shares _waiter and _appCount with the UI-thread progress
 * handler, so each progress step removes one package. A failure while listing packages shows its
 * message in the error label instead of the list.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Security.Principal;
using System.Text;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Xml.Linq;
using PELRETEC.Controls;
using Application = Windows.ApplicationModel.Package;
using CheckBox = System.Windows.Controls.CheckBox;
using Color = System.Windows.Media.Color;
using Colors = System.Windows.Media.Colors;
using Label = System.Windows.Controls.Label;
using ListBox = System.Windows.Controls.ListBox;
using MessageBox = System.Windows.MessageBox;
using PackageManager = Windows.Management.Deployment.PackageManager;
using PackageTypes = Windows.Management.Deployment.PackageTypes;
using UserControl = System.Windows.Controls.UserControl;

namespace PELRETEC.Grids;

/// <summary>
///     Логика взаимодействия для Appx.xaml
/// </summary>
public partial class Appx
{
    /// <summary>
    /// Suffix for each package skip message, appended after the package name.
    /// </summary>
    private const string ManualDelete = " will be ignored. Try to reinstall it or delete it manually.";
    /// <summary>
    /// Number of removal steps the worker runs. It must be set before RunWorkerAsync because DoWork
    /// reads it.
    /// </summary>
    private int _appCount;
    /// <summary>
    /// Handshake flag between the worker thread and the progress handler. The worker sets it before
    /// each report and, from the second step on, waits until the handler clears it after a removal
    /// returns.
    /// </summary>
    private bool _waiter;

    /// <summary>
    /// Package names (Id.Name) that GetAppList skips; the list starts empty.
    /// </summary>
    public List<string> AppxBlacklist = new();

    public Appx()
    {
        InitializeComponent();
        AppxRestoreLabel.Visibility = Visibility.Collapsed;
        // Same dark-theme switch as the about panel: a black system window color gives a black
        // grid with white text.
        if (SystemColors.WindowColor == Colors.Black)
        {
            GridAppx.Background = new SolidColorBrush(Colors.Black);
            AppsTabTitle.Foreground = new SolidColorBrush(Colors.White);
            AppxNote.Foreground = new SolidColorBrush(Colors.White);
            AppxErrorLabel.Foreground = new SolidColorBrush(Colors.White);
        }

        AppxErrorLabel.Visibility = Visibility.Collapsed;
        // A failure here is shown in an exception dialog, but the constructor still goes on to
        // localize the labels.
        try
        {
            SetupAppxButtons();
        }
        catch (Exception ex)
        {
            MainWindow.Helper.ExceptionDialog(ex, "SetupAppx failed.", Helpers.ExceptionType.Error, false, true);
        }

        Localization();
    }

    public void SetupAppxButtons()
    {
        IEnumerable<App>? list = null;
        try
        {
            list = GetAppList();
        }
        catch (Exception ex)
        {
            AppxRestoreLabel.Visibility = Visibility.Collapsed;
            AppxErrorLabel.Visibility = Visibility.Visible;
            AppxErrorLabel.Text = ex.Message;
        }

        if (list != null)
            foreach (var app in list)
                try
                {
                    // Only packages whose install path lies inside a WindowsApps folder get an
                    // item; GetAppList applies the same filter.
                    if (!app.InstalledLocation.Contains(@"\WindowsApps\")) continue;
                    var item = new AppxItem(app.Logo, app.Name, app.FullName, app.DisplayName);
                    AppxListbox.Items.Add(item);
                    // Items are ordered ascending by their Tag property.
                    AppxListbox.Items.SortDescriptions.Add(new SortDescription("Tag", ListSortDirection.Ascending));
                }
                catch (Exception ex)
                {
                    MainWindow.Helper.ExceptionDialog(ex, "SetupAppx failed to setup package. " + app.Name + ManualDelete, Helpers.ExceptionType.Error, false, true);
                }

        // With at least one item, the delete-all button is enabled and the method stops; otherwise
        // both delete buttons are hidden.
        if (AppxListbox.Items.Count > 0)
        {
            AppxDeleteAllButton.IsEnabled = true;
            return;
        }

        AppxDeleteSelectedButton.Visibility = Visibility.Collapsed;
        AppxDeleteAllButton.Visibility = Visibility.Collapsed;
        // An error text already shown by a failed listing is kept instead of being replaced by the
        // not-found message.
        if (AppxErrorLabel.Visibility == Visibility.Visible) return;
        AppxErrorLabel.Visibility = Visibility.Visible;
        AppxErrorLabel.Text = MainWindow.Localization.LocalizationElementsMap["AppxNotFound"];
    }

    /// <summary>
    /// Returns null after writing the error into the error label when the package manager, the user
    /// SID or the package query fails. A failure on a single package only skips that package, with
    /// a warning box when showAppxErrors is set. A null SID yields an empty list.
    /// </summary>
    private IEnumerable<App>? GetAppList()
    {
        PackageManager packageManager;
        try
        {
            packageManager = new PackageManager();
        }
        catch (Exception ex)
        {
            AppxRestoreLabel.Visibility = Visibility.Collapsed;
            AppxErrorLabel.Visibility = Visibility.Visible;
            AppxErrorLabel.Text = ex.Message;
            return null;
        }

        string? sid;
        try
        {
            sid = WindowsIdentity.GetCurrent().User?.Value;
        }
        catch (Exception ex)
        {
            AppxRestoreLabel.Visibility = Visibility.Collapsed;
            AppxErrorLabel.Visibility = Visibility.Visible;
            AppxErrorLabel.Text = ex.Message;
            return null;
        }

        IEnumerable<Application>? list = null;
        try
        {
            // Only main packages registered for the current user's SID are queried; framework
            // packages are also filtered out below.
            if (sid != null) list = packageManager.FindPackagesForUserWithPackageTypes(sid, PackageTypes.Main);
        }
        catch (Exception ex)
        {
            AppxRestoreLabel.Visibility = Visibility.Collapsed;
            AppxErrorLabel.Visibility = Visibility.Visible;
            AppxErrorLabel.Text = ex.Message;
            return null;
        }

        var ret = new List<App>();
        if (list == null) return ret;
        foreach (var package in list)
        {
            string? name = null;
            try
            {
                name = package.Id.Name;
            }
            catch (Exception)
            {
                if (MainWindow.Helper.showAppxErrors)
                    MessageBox.Show("Failed to get package id. " + name + ManualDelete, "Warning", MessageBoxButton.OK, MessageBoxImage.Warning);
                continue;
            }

            try
            {
                if (package.IsFramework) continue;
            }
            catch (Exception)
            {
                if (MainWindow.Helper.showAppxErrors)
                    MessageBox.Show("Failed to retrive Framework property. " + name + ManualDelete, "Warning", MessageBoxButton.OK, MessageBoxImage.Warning);
                continue;
            }

            string path;
            try
            {
                path = package.InstalledLocation.Path;
                if (!path.Contains(@"\WindowsApps\")) continue;
            }
            catch (Exception)
            {
                if (MainWindow.Helper.showAppxErrors)
                    MessageBox.Show("Failed to retrive installed location. " + name + ManualDelete, "Warning", MessageBoxButton.OK, MessageBoxImage.Warning);
                continue;
            }

            // Blacklisted names are dropped before any manifest file is touched.
            if (AppxBlacklist.Contains(package.Id.Name)) continue;
            string xmlFilePath;
            try
            {
                xmlFilePath = Path.Combine(package.InstalledLocation.Path, "AppxManifest.xml");
            }
            catch (Exception)
            {
                if (MainWindow.Helper.showAppxErrors)
                    MessageBox.Show("Failed to create InstalledLocation path. " + name + ManualDelete, "Warning", MessageBoxButton.OK, MessageBoxImage.Warning);
                continue;
            }

            try
            {
                if (!File.Exists(xmlFilePath)) continue;
            }
            catch (Exception)
            {
                if (MainWindow.Helper.showAppxErrors)
                    MessageBox.Show("Failed to find AppxManifest.xml. " + name + ManualDelete, "Warning", MessageBoxButton.OK, MessageBoxImage.Warning);
                continue;
            }

            string xmlContent;
            try
            {
                xmlContent = File.ReadAllText(xmlFilePath);
            }
            catch (Exception)
            {
                if (MainWindow.Helper.showAppxErrors)
                    MessageBox.Show("Failed to read " + xmlFilePath + " " + name + ManualDelete, "Warning", MessageBoxButton.OK, MessageBoxImage.Warning);
                continue;
            }

            XElement properties;
            try
            {
                // Only the Properties element is parsed. The 13 added to the length is the length
                // of "</Properties>", so the substring runs through the closing tag: with start
                // 100 and end 500 it takes 413 characters, ending at index 512. Removing the
                // "uap:" prefix lets the fragment parse without the namespace declarations that
                // sit on the manifest root.
                var start = xmlContent.IndexOf("<Properties>", StringComparison.Ordinal);
                var end = xmlContent.IndexOf("</Properties>", StringComparison.Ordinal);
                properties = XElement.Parse(xmlContent.Substring(start, end - start + 13).Replace("uap:", string.Empty));
            }
            catch (Exception)
            {
                if (MainWindow.Helper.showAppxErrors)
                    MessageBox.Show("Failed to parse " + xmlFilePath + " " + name + ManualDelete, "Warning", MessageBoxButton.OK, MessageBoxImage.Warning);
                continue;
            }

            // Logo and display name are optional; a lookup failure leaves them null.
            string? logo = null;
            try
            {
                logo = properties.Element("Logo")?.Value;
            }
            catch
            {
            }

            string? displayName = null;
            try
            {
                displayName = properties.Element("DisplayName")?.Value;
            }
            catch
            {
            }

            // A display name that is a resource reference is replaced by its resolved text; if
            // resolution throws, the raw value stays.
            try
            {
                displayName = ExtractDisplayName(path, package.Id.Name, displayName);
            }
            catch
            {
            }

            // A blank display name falls back to the package name.
            var app = new App
            {
                Name = package.Id.Name,
                FullName = package.Id.FullName,
                DisplayName = string.IsNullOrWhiteSpace(displayName) ? package.Id.Name : displayName,
                Logo = ExtractLogo(path, logo),
                InstalledLocation = path
            };

            ret.Add(app);
        }

        return ret;
    }

    /// <summary>
    /// Tries three logo paths in order and returns the first that exists, or null. The first is the
    /// manifest path under the app folder, the second is the same path with "scale-100.png" as its
    /// extension, and the third is the scaled file under an en-us subfolder. For a logo
    /// "Assets\Logo.png", the second try is "Assets\Logo.scale-100.png" inside the app folder.
    /// </summary>
    private static string? ExtractLogo(string appPath, string? logoPath)
    {
        var combine = Path.Combine(appPath, logoPath);
        if (File.Exists(combine)) return combine;
        combine = Path.Combine(appPath, Path.ChangeExtension(combine, "scale-100.png"));
        if (File.Exists(combine)) return combine;
        logoPath = Path.Combine(Path.Combine(appPath, "en-us"), logoPath);
        logoPath = Path.Combine(appPath, Path.ChangeExtension(logoPath, "scale-100.png"));
        return !File.Exists(logoPath) ? null : logoPath;
    }

    /// <summary>
    /// Names that are not absolute URIs return unchanged. A resource reference is looked up in the
    /// package's resources.pri, first under the resources subtree by its last segment, then by all
    /// segments after the first. For segments "/", "Resources/", "AppName", the keys end in
    /// "/resources/AppName" and then "/Resources/AppName". The second result is returned even when
    /// empty, and the caller then uses the package name.
    /// </summary>
    private static string? ExtractDisplayName(string appPath, string packageName, string? displayName)
    {
        if (!Uri.TryCreate(displayName, UriKind.Absolute, out var uri)) return displayName;
        var pathToPri = Path.Combine(appPath, "resources.pri");
        var resourceKey = "ms-resource://" + packageName + "/resources/" + uri.Segments.Last();
        var resourceName = NativeMethods.ExtractStringFromPriFile(pathToPri, resourceKey);
        if (!string.IsNullOrEmpty(resourceName.Trim())) return resourceName;
        resourceKey = "ms-resource://" + packageName + "/" + string.Concat(uri.Segments.Skip(1));
        resourceName = NativeMethods.ExtractStringFromPriFile(pathToPri, resourceKey);
        return resourceName;
    }

    /// <summary>
    /// Per-package data handed from GetAppList to SetupAppxButtons. InstalledLocation keeps the
    /// path that the WindowsApps filter checks.
    /// </summary>
    private struct App
    {
        public string Name;
        public string FullName;
        public string DisplayName;
        public string? Logo;
        public string InstalledLocation;
    }

    private static class NativeMethods
    {
        [DllImport("shlwapi.dll", SetLastError = false, ExactSpelling = true, CharSet = CharSet.Unicode, BestFitMapping = false, ThrowOnUnmappableChar = true)]
        private static extern int SHLoadIndirectString(
            string pszSource,
            StringBuilder pszOutBuf,
            int cchOutBuf,
            nint ppvReserved);

        internal static string ExtractStringFromPriFile(string pathToPri, string resourceKey)
        {
            var outputBuilder = new StringBuilder(1024);
            // The "@{pri-path? resource-key}" form asks SHLoadIndirectString to resolve the key
            // inside that PRI file. The method returns whatever text the buffer holds, up to its
            // 1024-character capacity.
            SHLoadIndirectString("@{" + pathToPri + "? " + resourceKey + "}", outputBuilder, outputBuilder.Capacity, 0);
            return outputBuilder.ToString();
        }
    }

    /// <summary>
    /// Returns false when the removal fails or is refused. The value true means the app was
    /// removed.
    /// </summary>
    public Task<bool> RemovePackageAsync(string? packageFamilyName)
    {
        // The removal runs on a thread-pool task, and any exception becomes false. The argument is
        // the package full name taken from the list item.
        return Task.Run(async () =>
        {
            try
            {
                var packageManager = new PackageManager();
                await packageManager.RemovePackageAsync(packageFamilyName!);
                return true;
            }
            catch
            {
                return false;
            }
        });
    }

    private void AppxListbox_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
        // The delete-selected button follows whether anything is selected. When the list has
        // become empty, the delete buttons are hidden and the not-found message appears unless an
        // error is already shown.
        if (AppxListbox.SelectedItems.Count == 0)
            AppxDeleteSelectedButton.IsEnabled = false;
        else if (AppxListbox.SelectedItems.Count > 0)
            AppxDeleteSelectedButton.IsEnabled = true;
        if (AppxListbox.Items.Count != 0) return;
        AppxDeleteSelectedButton.Visibility = Visibility.Collapsed;
        AppxDeleteAllButton.Visibility = Visibility.Collapsed;
        if (AppxErrorLabel.Visibility == Visibility.Visible) return;
        AppxErrorLabel.Visibility = Visibility.Visible;
        AppxErrorLabel.Text = MainWindow.Localization.LocalizationElementsMap["AppxNotFound"];
    }

    private void AppxDeleteSelectedButton_Click(object sender, RoutedEventArgs e)
    {
        // The step count is fixed from the selection at click time.
        MainWindow.ProgressGrid.Show(3);
        MainWindow.ProgressGrid.Status("");
        BackgroundWorker worker = new()
        {
            WorkerReportsProgress = true
        };
        worker.DoWork += Worker_DoWorkAppx;
        worker.ProgressChanged += Worker_ProgressChangedAppx;
        worker.RunWorkerCompleted += Worker_CompletedAppx;
        _appCount = AppxListbox.SelectedItems.Count;
        worker.RunWorkerAsync();
    }

    private void AppxDeleteAllButton_Click(object sender, RoutedEventArgs e)
    {
        // Selecting every item lets the same worker loop, which always removes the first selected
        // item, delete them all.
        AppxListbox.SelectAll();
        _appCount = AppxListbox.SelectedItems.Count;
        var hasMainApps = false;
        // If any item's short name contains either store-related package name, the confirmation
        // adds an extra warning paragraph.
        foreach (var selectedItem in AppxListbox.SelectedItems)
            if (selectedItem is AppxItem item)
                if (item.ShortName!.Contains("WindowsStore") || item.ShortName.Contains("StorePurchaseApp"))
                    hasMainApps = true;

        var appxQuestion = hasMainApps
            ? MainWindow.Localization.LocalizationElementsMap["AppxQuestionP1"] + " " +
              MainWindow.Localization.LocalizationElementsMap["AppxQuestionP2"] + " " +
              MainWindow.Localization.LocalizationElementsMap["AppxQuestionP3"] + " " +
              MainWindow.Localization.LocalizationElementsMap["DisableAllQuestionP2"]
            : MainWindow.Localization.LocalizationElementsMap["AppxQuestionP1"] + " " +
              MainWindow.Localization.LocalizationElementsMap["AppxQuestionP3"] + " " +
              MainWindow.Localization.LocalizationElementsMap["DisableAllQuestionP2"];

        if (MessageBox.Show(appxQuestion, MainWindow.Localization.LocalizationElementsMap["AppxQuestionHeader"], MessageBoxButton.YesNo, MessageBoxImage.Warning) ==
            MessageBoxResult.No)
            return;
        MainWindow.ProgressGrid.Show(3);
        MainWindow.ProgressGrid.Status("");
        BackgroundWorker worker = new()
        {
            WorkerReportsProgress = true
        };
        worker.DoWork += Worker_DoWorkAppx;
        worker.ProgressChanged += Worker_ProgressChangedAppx;
        worker.RunWorkerCompleted += Worker_CompletedAppx;
        worker.RunWorkerAsync();
        // The buttons and the not-found message are set as soon as the worker starts, not after it
        // finishes.
        AppxDeleteSelectedButton.Visibility = Visibility.Collapsed;
        AppxDeleteAllButton.Visibility = Visibility.Collapsed;
        AppxDeleteAllButton.IsEnabled = false;
        if (AppxErrorLabel.Visibility == Visibility.Visible) return;
        AppxErrorLabel.Visibility = Visibility.Visible;
        AppxErrorLabel.Text = MainWindow.Localization.LocalizationElementsMap["AppxNotFound"];
    }

    /// <summary>
    /// Each step after the first polls once per second until the progress handler clears _waiter,
    /// then sets it again and reports step i + 1. With three apps the reports are 1, 2 and 3, each
    /// sent only after the previous removal has returned.
    /// </summary>
    private void Worker_DoWorkAppx(object? sender, DoWorkEventArgs e)
    {
        for (var i = 0; i < _appCount; i++)
        {
            if (i != 0)
                while (_waiter)
                    Task.Delay(1000).Wait();
            _waiter = true;
            (sender as BackgroundWorker)?.ReportProgress(i + 1);
        }
    }

    private void Worker_ProgressChangedAppx(object? sender, ProgressChangedEventArgs e)
    {
        // The handler always takes the first selected item. Removing it from the list moves the
        // next selected item to index 0 for the next step.
        // An app that was not removed stays in the list, unselected.
        var app = AppxListbox.SelectedItems[0] as AppxItem;
        // Blocking on Result keeps the UI thread inside this handler until the removal ends.
        // _waiter stays true meanwhile, and resetting it releases the worker for the next step.
        _waiter = true;
        var removed = RemovePackageAsync(app?.FullName).Result;
        _waiter = false;
        if (app != null && removed) AppxListbox.Items.Remove(app);
        else if (app != null) AppxListbox.SelectedItems.Remove(app);
        // Progress shows the step number out of _appCount.
        MainWindow.ProgressGrid.Status(e.ProgressPercentage, _appCount);
    }

    private static void Worker_CompletedAppx(object? sender, RunWorkerCompletedEventArgs e)
    {
        // Runs when the loop ends and hides the progress overlay.
        MainWindow.ProgressGrid.Hide();
    }

    private void Localization()
    {
        // An empty localized string keeps the XAML text.
        AppxDeleteSelectedButton.Content = MainWindow.Localization.LocalizationElementsMap["ButtonDeleteSelected"] == ""
            ? AppxDeleteSelectedButton.Content
            : MainWindow.Localization.LocalizationElementsMap["ButtonDeleteSelected"];
        AppxDeleteAllButton.Content = MainWindow.Localization.LocalizationElementsMap["ButtonDeleteAll"] == ""
            ? AppxDeleteAllButton.Content
            : MainWindow.Localization.LocalizationElementsMap["ButtonDeleteAll"];
        AppsTabTitle.Content = MainWindow.Localization.LocalizationElementsMap["AppsTabTitle"] == ""
            ? AppsTabTitle.Content
            : MainWindow.Localization.LocalizationElementsMap["AppsTabTitle"];
        AppxNote.Text = MainWindow.Localization.LocalizationElementsMap["AppxNote"] == "" ? AppxNote.Text : MainWindow.Localization.LocalizationElementsMap["AppxNote"];
        AppxRestoreLabel.Content = MainWindow.Localization.LocalizationElementsMap["AppxRestore"] == ""
            ? AppxRestoreLabel.Content
            : MainWindow.Localization.LocalizationElementsMap["AppxRestore"];
    }

    private void AppxRestore_button_MouseDown(object sender, MouseButtonEventArgs e)
    {
        // Opens the page in the default browser through the shell.
        System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo("https://dashboard.example") { UseShellExecute = true });
    }
}
