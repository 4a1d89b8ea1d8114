/*
 * Lists the current user's installed main packages and removes the ones the user picks. Setup
 * builds the list through GetAppList, which filters the packages and reads each AppxManifest.xml
 * for a logo and display name. Display names that are resource references are looked up in the
 * package's resources.pri through a shell call. Both delete entry points start a BackgroundWorker
 * whose loop only paces progress reports. Each report runs on the UI thread, removes the first
 * selected item's package and updates the list, with _waiter and _appCount shared between loop and
 * handler. The controls must be assigned before Setup runs.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Security.Principal;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Xml.Linq;
using Windows.Management.Deployment;
using PELRETEC.Controls;

namespace PELRETEC.Panels
{
    public class AppxFunc
    {
        /// <summary>
        /// GetAppList skips any package whose Id name exactly matches an entry here; the list
        /// starts empty.
        /// </summary>
        public List<string> AppxBlacklist = new List<string>();

        public ListBox AppxListbox;
        public TextBlock AppxRestoreLabel;
        public TextBlock AppxErrorLabel;

        public Button DeleteSelectedBtn;
        public Button DeleteAllBtn;

        /// <summary>
        /// _appCount is the number of removal steps, fixed before the worker starts. _waiter is set
        /// while a step is in progress, so the worker loop waits before reporting the next step.
        /// </summary>
        private int _appCount;
        private bool _waiter;

        public void Setup()
        {
            // GetAppList shows its own errors and returns null. A null here leaves the list empty
            // and falls through to the empty-list handling below.
            IEnumerable<App> apps = null;
            try
            {
                apps = GetAppList();
            }
            catch (Exception e)
            {
                AppxRestoreLabel.Visibility = Visibility.Collapsed;
                AppxErrorLabel.Visibility = Visibility.Visible;
                AppxErrorLabel.Text = e.Message;
            }

            if (apps != null)
            {
                foreach (var app in apps)
                {
                    try
                    {
                        // Each package is added on its own, so one that fails to become a list
                        // item is reported and skipped without stopping the rest.
                        var listItem = new AppxItem(app.Logo, app.Name, app.FullName, app.DisplayName);
                        AppxListbox.Items.Add(listItem);
                        // The items view is sorted ascending by the items' Tag property.
                        AppxListbox.Items.SortDescriptions.Add(new SortDescription("Tag", ListSortDirection.Ascending));
                    }
                    catch (Exception e)
                    {
                        MainWindow.Helper.ExceptionDialog(e, "SetupAppx failed to setup package for " + app.Name, PELRETEC.Helpers.ExceptionType.Error, false);
                    }
                }
            }
            
            // A non-empty list enables Delete All and stops here; Delete Selected keeps the state
            // the selection handler gives it.
            if (AppxListbox.Items.Count > 0)
            {
                DeleteAllBtn.IsEnabled = true;
                return;
            }

            DeleteSelectedBtn.Visibility = Visibility.Collapsed;
            DeleteAllBtn.Visibility = Visibility.Collapsed;
            // An error text written by GetAppList is kept and not replaced by the not-found
            // message.
            if (AppxErrorLabel.Visibility == Visibility.Visible)
                return;

            AppxErrorLabel.Visibility = Visibility.Visible;
            AppxErrorLabel.Text = MainWindow.Localization.LocalizationElementsMap["message_store_apps_not_found"];
        }

        private IEnumerable<App> GetAppList()
        {
            PackageManager packageManager;
            string currentUserSID;

            // Each of these three setup steps, on failure, writes the exception message into the
            // error label and returns null rather than an empty list.
            try
            {
                packageManager = new PackageManager();
            }
            catch (Exception e)
            {
                AppxRestoreLabel.Visibility = Visibility.Collapsed;
                AppxErrorLabel.Visibility = Visibility.Visible;
                AppxErrorLabel.Text = e.Message;
                return null;   
            }

            try
            {
                // User can be null; then no query is made and the method returns an empty list.
                currentUserSID = WindowsIdentity.GetCurrent().User?.Value;
            }
            catch (Exception e)
            {
                AppxRestoreLabel.Visibility = Visibility.Collapsed;
                AppxErrorLabel.Visibility = Visibility.Visible;
                AppxErrorLabel.Text = e.Message;
                return null;
            }

            IEnumerable<Windows.ApplicationModel.Package> packages = null;

            try
            {
                if (currentUserSID != null)
                {
                    // Only packages of the Main type are queried, for this user's SID.
                    packages = packageManager.FindPackagesForUserWithPackageTypes(currentUserSID, PackageTypes.Main);
                }
            }
            catch (Exception e)
            {
                AppxRestoreLabel.Visibility = Visibility.Collapsed;
                AppxErrorLabel.Visibility = Visibility.Visible;
                AppxErrorLabel.Text = e.Message;
                return null;
            }
            
            var appx = new List<App>();
            if (packages == null)
                return appx;

            // The first three checks skip the package when a property cannot be read, with a
            // warning only when showAppxErrors is set. The later steps keep going with empty or
            // null values.
            foreach (var p in packages)
            {
                string package = null;
                try
                {
                    package = p.Id.Name;

                    if (AppxBlacklist.Contains(p.Id.Name))
                        continue;
                }
                catch
                {
                    if (MainWindow.Helper.showAppxErrors)
                        MessageBox.Show("Failed to get package id for " + package + "\n", "Warning", MessageBoxButton.OK, MessageBoxImage.Warning);
                    continue;
                }

                try
                {
                    if (p.IsFramework)
                        continue;
                }
                catch
                {
                    if (MainWindow.Helper.showAppxErrors)
                        MessageBox.Show("Failed to retrieve Framework property for " + package + "\n", "Warning", MessageBoxButton.OK, MessageBoxImage.Warning);
                    continue;
                }

                try
                {
                    // Packages installed outside a WindowsApps folder are skipped; this is a plain
                    // substring test on the install path.
                    if (!p.InstalledLocation.Path.Contains("\\WindowsApps\\"))
                        continue;
                }
                catch
                {
                    if (MainWindow.Helper.showAppxErrors)
                        MessageBox.Show("Failed to retrieve install location for " + package + "\n", "Warning", MessageBoxButton.OK, MessageBoxImage.Warning);
                    continue;
                }

                var manifestLoc = string.Empty;

                try
                {
                    manifestLoc = Path.Combine(p.InstalledLocation.Path, "AppxManifest.xml");
                }
                catch
                {
                    if (MainWindow.Helper.showAppxErrors)
                        MessageBox.Show("Failed to combine " + p.InstalledLocation.Path + " for " + package + "\n", "Warning", MessageBoxButton.OK, MessageBoxImage.Warning);
                }

                // A missing manifest is announced whatever showAppxErrors says. Processing
                // continues, and the read below then leaves manifest empty.
                try
                {
                    if (!File.Exists(manifestLoc))
                        MessageBox.Show(manifestLoc + " not exists for " + package + "\n", "Warning", MessageBoxButton.OK, MessageBoxImage.Warning);
                }
                catch
                {
                    if (!File.Exists(manifestLoc))
                        MessageBox.Show(manifestLoc + " not exists for " + package + "\n", "Warning", MessageBoxButton.OK, MessageBoxImage.Warning);
                }

                var manifest = string.Empty;

                try
                {
                    manifest = File.ReadAllText(manifestLoc);
                }
                catch
                {
                    if (MainWindow.Helper.showAppxErrors)
                        MessageBox.Show("Can't read " + manifestLoc + " for " + package + "\n", "Warning", MessageBoxButton.OK, MessageBoxImage.Warning);
                }

                XElement xml = null;
                try
                {
                    // Only the Properties element is cut out and parsed, with the uap, desktop6,
                    // uap10 and virtualization prefixes removed so the fragment parses without
                    // their namespace declarations. The 13 is the length of "</Properties>", so
                    // the substring ends right after the closing tag. If either tag is missing,
                    // IndexOf gives -1 and Substring throws, leaving xml null.
                    var i0 = manifest.IndexOf("<Properties>", StringComparison.Ordinal);
                    var i1 = manifest.IndexOf("</Properties>", StringComparison.Ordinal);
                    xml = XElement.Parse(manifest.Substring(i0, i1 - i0 + 13).Replace("uap:", string.Empty).Replace("desktop6:", string.Empty)
                        .Replace("uap10:", string.Empty).Replace("virtualization:", string.Empty));
                }
                catch
                {
                    if (MainWindow.Helper.showAppxErrors)
                        MessageBox.Show("Failed to parse " + manifestLoc + " for " + package + "\n", "Warning", MessageBoxButton.OK, MessageBoxImage.Warning);
                }

                string logoPath = null;
                try
                {
                    // Logo and DisplayName stay null when the manifest could not be parsed or
                    // lacks that element.
                    logoPath = xml?.Element("Logo")?.Value;
                }
                catch
                {
                }
                string displayName = null;
                try
                {
                    displayName = xml?.Element("DisplayName")?.Value;
                }
                catch
                {
                }

                try
                {
                    // ExtractDisplayName swaps a resource URI for its localized string. If it
                    // throws, displayName keeps the manifest value. A null or blank result is
                    // replaced by the package name just below.
                    displayName = ExtractDisplayName(p.InstalledLocation.Path, p.Id.Name, displayName);
                }
                catch
                {
                }

                var app = new App
                {
                    Name = p.Id.Name,
                    FullName = p.Id.FullName,
                    DisplayName = string.IsNullOrWhiteSpace(displayName) ? p.Id.Name : displayName,
                    Logo = ExtractLogo(p.InstalledLocation.Path, logoPath)
                };
                appx.Add(app);
            }

            return appx;
        }

        /// <summary>
        /// Tries the logo path as given, then a scale-100.png variant, then that variant under an
        /// en-us folder, and returns the first file that exists, or null. Example: Assets\Logo.png
        /// is tried second as Assets\Logo.scale-100.png, because ChangeExtension replaces .png with
        /// .scale-100.png.
        /// </summary>
        private static string ExtractLogo(string appPath, string logoPath)
        {
            if (string.IsNullOrWhiteSpace(appPath) || string.IsNullOrWhiteSpace(logoPath))
            {
                return null;
            }

            var simpleLogoFilename = Path.Combine(appPath, logoPath);
            if (File.Exists(simpleLogoFilename))
            {
                return simpleLogoFilename;
            }

            simpleLogoFilename = Path.Combine(appPath, Path.ChangeExtension(simpleLogoFilename, "scale-100.png"));
            if (File.Exists(simpleLogoFilename))
            {
                return simpleLogoFilename;
            }

            var langLogoFilename = Path.Combine(Path.Combine(appPath, "en-us"), logoPath);
            langLogoFilename = Path.Combine(appPath, Path.ChangeExtension(langLogoFilename, "scale-100.png"));
            if (File.Exists(langLogoFilename))
            {
                return langLogoFilename;
            }

            return null;
        }

        /// <summary>
        /// Any blank input gives null, which the caller turns into the package name. A name that is
        /// an absolute URI is looked up in the package's resources.pri, first under a /resources/
        /// key built from the URI's last segment, then under a key built from all segments after
        /// the first.
        /// </summary>
        private static string ExtractDisplayName(string appPath, string packageName, string displayName)
        {
            if (string.IsNullOrWhiteSpace(appPath) || string.IsNullOrWhiteSpace(packageName) || string.IsNullOrWhiteSpace(displayName))
            {
                return null;
            }

            // Plain text names are not absolute URIs and are returned unchanged.
            if (!Uri.TryCreate(displayName, UriKind.Absolute, out var resourceUri)) return displayName;

            var fullPriPath = Path.Combine(appPath, "resources.pri");
            var resourceKeyName = "ms-resource://" + packageName + "/resources/" + resourceUri.Segments.Last();
            var stringFromPriFile = NativeMethods.ExtractStringFromPriFile(fullPriPath, resourceKeyName);
            // If the first key yields only whitespace, the second lookup runs, and its result is
            // returned as it is, even when empty.
            if (!string.IsNullOrEmpty(stringFromPriFile.Trim())) return stringFromPriFile;
            var resourceFilename = string.Concat(resourceUri.Segments.Skip(1));
            resourceKeyName = "ms-resource://" + packageName + "/" + resourceFilename;
            return NativeMethods.ExtractStringFromPriFile(fullPriPath, resourceKeyName);

        }

        public void AppxDeleteSelected_Click()
        {
            MainWindow.ProgressGrid.Show(3);
            MainWindow.ProgressGrid.Status("");

            var worker = new BackgroundWorker { WorkerReportsProgress = true };
            worker.DoWork += Worker_DoWorkAppx;
            worker.ProgressChanged += Worker_ProgressChangedAppx;
            worker.RunWorkerCompleted += Worker_CompletedAppx;

            // The count is taken before the worker starts. Each progress step removes one item
            // from either the list or the selection, so the count equals the number of steps.
            _appCount = AppxListbox.SelectedItems.Count;
            worker.RunWorkerAsync();
        }

        public void AppxDeleteAll_Click()
        {
            // Selecting every item lets Delete All use the same worker path as Delete Selected,
            // which works through the selection from its first item.
            AppxListbox.SelectAll();
            _appCount = AppxListbox.SelectedItems.Count;

            var windowsStoreWarning = false;
            foreach (var item in AppxListbox.SelectedItems)
            {
                if (!(item is AppxItem i))
                    continue;

                // An item whose short name contains either substring adds the extra warning part
                // to the confirmation text.
                if (i.ShortName.Contains("WindowsStore") || i.ShortName.Contains("StorePurchaseApp"))
                    windowsStoreWarning = true;
            }

            string message;
            if (windowsStoreWarning)
                message = MainWindow.Localization.LocalizationElementsMap["message_delete_all_1_1"] + " " + MainWindow.Localization.LocalizationElementsMap["message_delete_all_1_2"] + " " + MainWindow.Localization.LocalizationElementsMap["message_delete_all_1_3"] + " " + MainWindow.Localization.LocalizationElementsMap["do_you_want_to_proceed"];
            else
                message = MainWindow.Localization.LocalizationElementsMap["message_delete_all_1_1"] + " " + MainWindow.Localization.LocalizationElementsMap["message_delete_all_1_3"] + " " + MainWindow.Localization.LocalizationElementsMap["do_you_want_to_proceed"];

            var result = MessageBox.Show(message, MainWindow.Localization.LocalizationElementsMap["attention"],
                MessageBoxButton.YesNo, MessageBoxImage.Warning);

            // Answering No clears the selection, so a later Delete Selected does not act on every
            // item.
            if (result == MessageBoxResult.No)
            {
                AppxListbox.UnselectAll();
                return;
            }

            MainWindow.ProgressGrid.Show(3);
            MainWindow.ProgressGrid.Status("");

            var worker = new BackgroundWorker { WorkerReportsProgress = true };
            worker.DoWork += Worker_DoWorkAppx;
            worker.ProgressChanged += Worker_ProgressChangedAppx;
            worker.RunWorkerCompleted += Worker_CompletedAppx;
            worker.RunWorkerAsync();

            // The buttons are hidden as soon as the worker starts, before any package has been
            // removed.
            DeleteSelectedBtn.Visibility = Visibility.Collapsed;
            DeleteAllBtn.Visibility = Visibility.Collapsed;
            DeleteAllBtn.IsEnabled = false;
            if (AppxErrorLabel.Visibility == Visibility.Visible)
                return;

            AppxErrorLabel.Visibility = Visibility.Visible;
            AppxErrorLabel.Text = MainWindow.Localization.LocalizationElementsMap["message_store_apps_not_found"];
        }

        private void Worker_DoWorkAppx(object sender, DoWorkEventArgs e)
        {
            // This loop runs on the worker thread and only paces removals. After the first report
            // it checks _waiter once a second until the UI-thread handler has finished, then sets
            // it and reports the next step. Steps are numbered from 1.
            for (var i = 0; i < _appCount; i++)
            {
                if (i != 0)
                {
                    while (_waiter)
                    {
                        Thread.Sleep(1000);
                    }
                }

                _waiter = true;
                (sender as BackgroundWorker)?.ReportProgress(i + 1);
            }
        }

        private void Worker_ProgressChangedAppx(object sender, ProgressChangedEventArgs e)
        {
            // Each step takes the first selected item. Removing it from the list or from the
            // selection brings the next one to the front.
            var i = AppxListbox.SelectedItems[0] as AppxItem;

            _waiter = true;
            // This blocks the UI thread until the removal has finished. An app that was not
            // removed stays in the list, unselected, so the next step takes the next app.
            var removed = RemovePackageAsync(i?.FullName).Result;
            _waiter = false;

            if (i != null && removed)
                AppxListbox.Items.Remove(i);
            else if (i != null)
                AppxListbox.SelectedItems.Remove(i);

            // Progress shows the 1-based step number against the total count taken at start.
            MainWindow.ProgressGrid.Status(e.ProgressPercentage, _appCount);
        }

        private static void Worker_CompletedAppx(object sender, RunWorkerCompletedEventArgs e)
        {
            // Runs on the UI thread after the loop ends and hides the progress overlay whether or
            // not every removal succeeded.
            MainWindow.ProgressGrid.Hide();
        }

        #region Helpers
        /// <summary>
        /// Runs the removal on a thread-pool thread and turns any exception into false, so callers
        /// get only a success flag. The caller here passes the list item's package full name.
        /// </summary>
        public Task<bool> RemovePackageAsync(string packageFamilyName)
        {
            return Task.Run(async () =>
            {
                try
                {
                    var packageManager = new PackageManager();
                    await packageManager.RemovePackageAsync(packageFamilyName);
                    return true;
                }
                catch
                {
                    return false;
                }
            });
        }
        #endregion

        #region NativeMethods

        private static class NativeMethods
        {
            [DllImport("shlwapi.dll", CharSet = CharSet.Unicode, BestFitMapping = false, ThrowOnUnmappableChar = true,
                ExactSpelling = true)]
            private static extern int SHLoadIndirectString(string pszSource, System.Text.StringBuilder pszOutBuf,
                int cchOutBuf, nint ppvReserved);

            internal static string ExtractStringFromPriFile(string pathToPri, string resourceKey)
            {
                // Builds the shell's indirect-string form @{path? key}, which SHLoadIndirectString
                // resolves from the .pri file.
                var indirectString = $"@{{{pathToPri}? {resourceKey}}}";
                var stringBuilder = new System.Text.StringBuilder(1024);
                // The return code is not read. The result is whatever the call wrote into the
                // 1024-character buffer, or an empty string if it wrote nothing.
                SHLoadIndirectString(indirectString, stringBuilder, stringBuilder.Capacity, IntPtr.Zero);
                return stringBuilder.ToString();
            }
        }
        #endregion

        #region Nested type: App

        /// <summary>
        /// Carries one package's data from GetAppList to Setup, where it becomes an AppxItem; Logo
        /// is a file path or null.
        /// </summary>
        private struct App
        {
            public string Name;
            public string FullName;
            public string DisplayName;
            public string Logo;
        }

        #endregion
    }
}
