/*
 * Lists the current user's installed packaged apps and uninstalls the ones the user picks. The
 * constructor calls SetupAppxButtons, which gets App records from QueryApps and turns each into a
 * CheckBox in AppxListbox, with the package full name stored in Uid. QueryApps keeps only main,
 * non-framework packages under a WindowsApps folder whose names are not in AppxBlacklist, and it
 * resolves their names from each manifest through ExtractDisplayName and the shlwapi resource
 * lookup. Both delete buttons copy the selection into SelectedItems and start a BackgroundWorker.
 * Its DoWork only paces the work and reports a 1-based index, while ProgressChanged on the UI
 * thread removes the package and its list entry. Failures are shown in AppxErrorLabel or through
 * MainWindow.helper dialogs.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Security.Principal;
using System.Text;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Media;
using System.Xml.Linq;
using Windows.ApplicationModel;
using Windows.Management.Deployment;


namespace PELRETEC
{
    /// <summary>
    /// Interaction logic for Appx.xaml
    /// </summary>
    public partial class Appx : UserControl
    {
        /// <summary>
        /// Copy of the selected CheckBoxes taken when a delete starts. The worker's progress values
        /// index into it, so it must not change while a worker runs.
        /// </summary>
        private List<object> SelectedItems;

        /// <summary>
        /// Immutable record of one package. FullName becomes the CheckBox Uid and is later passed
        /// to RemovePackageAsync; DisplayName becomes the visible CheckBox text.
        /// </summary>
        public sealed class App
        {
            public App(string packageName, string fullName, string displayName,
                string publisherDisplayName, string installedLocation)
            {
                Name = packageName;
                FullName = fullName;
                DisplayName = displayName;
                PublisherDisplayName = publisherDisplayName;
                InstalledLocation = installedLocation;
            }

            public string Name { get; }

            public string FullName { get; }

            public string DisplayName { get; }

            public string PublisherDisplayName { get; }

            public string InstalledLocation { get; }
        }

        private static class NativeMethods
        {
            [System.Runtime.InteropServices.DllImport("shlwapi.dll",
                EntryPoint = "SHLoadIndirectString",
                ExactSpelling = true,
                CharSet = System.Runtime.InteropServices.CharSet.Unicode,
                BestFitMapping = false,
                ThrowOnUnmappableChar = true)]
            private static extern int SHLoadIndirectString(
                string pszSource,
                System.Text.StringBuilder pszOutBuf,
                int cchOutBuf,
                IntPtr ppvReserved);

            internal static string ExtractStringFromPriFile(string pathToPri, string resourceKey)
            {
                string source = $"@{{{pathToPri}? {resourceKey}}}";

                // The capacity passed as cchOutBuf limits how many characters the native call may
                // write into the buffer.
                StringBuilder sb = new StringBuilder(1024);
                SHLoadIndirectString(source, sb, sb.Capacity, IntPtr.Zero);
                return sb.ToString();
            }
        }

        /// <summary>
        /// Package Id.Name values that QueryApps leaves out. When QueryApps runs from the
        /// constructor, the list still holds only what the field initializer put there, which is
        /// nothing.
        /// </summary>
        public List<string> AppxBlacklist = new List<string>();


        public Appx()
        {
            // Must run first, because every named element used below is created here.
            InitializeComponent();


            // When the system window color is black, as in a dark high-contrast theme, the grid
            // background is matched to it.
            if (SystemColors.WindowColor == Colors.Black)
            {
                Grid_Appx.Background = new SolidColorBrush(Colors.Black);
            }


            // Stays hidden unless a query step fails and writes its message here.
            AppxErrorLabel.Visibility = Visibility.Hidden;


            try
            {
                // SetupAppxButtons handles most errors itself, so this catch sees only exceptions
                // that escape it.
                SetupAppxButtons();
            }
            catch (Exception exc)
            {
                MainWindow.helper.ExceptionDialog(exc, "SetupAppx failed.", "Error", false, true);
            }


            // Runs after the list is built and changes only button and label texts.
            Localization();
        }

        /// <summary>
        /// Fills AppxListbox from QueryApps and sets the delete buttons to match whether any
        /// entries were added.
        /// </summary>
        public void SetupAppxButtons()
        {
            // Get a list of all the packages
            IEnumerable<App> apps = null;
            try
            {
                // QueryApps returns null after writing its own localized message, and then no
                // items are added. An exception thrown here shows its message in the same label
                // instead.
                apps = QueryApps();
            }
            catch (Exception exc)
            {
                AppxErrorLabel.Visibility = Visibility.Visible;
                AppxErrorLabel.Content = exc.Message;
            }
            // Build buttons for each package

            if (apps != null)
            {
                foreach (var app in apps)
                {
                    try
                    {
                        // Only packages under a WindowsApps folder get a CheckBox.
                        if (app.InstalledLocation.Contains(@"\WindowsApps\"))
                        {
                            // IsChecked binds TwoWay by default, so the check box and its
                            // ListBoxItem's IsSelected stay in step. Ticking a box selects the
                            // item, and SelectAll ticks every box. The delete handlers read
                            // AppxListbox.SelectedItems.
                            Binding SelectedBinding = new Binding
                            {
                                // Get the CheckBox's containing ListBoxItem.
                                RelativeSource = new RelativeSource(RelativeSourceMode.FindAncestor,
                                    typeof(ListBoxItem), 1),

                                // Bind to the ListBoxItem's IsSelected property
                                Path = new PropertyPath("IsSelected")
                            };
                            // Uid carries the full package name used for removal. Content is the
                            // text that the sort below orders by.
                            CheckBox newApp = new CheckBox
                            {
                                Uid = app.FullName,
                                Content = app.DisplayName
                            };
                            newApp.SetBinding(ToggleButton.IsCheckedProperty, SelectedBinding);

                            AppxListbox.Items.Add(newApp);
                            AppxListbox.Items.SortDescriptions.Add(new SortDescription("Content", ListSortDirection.Ascending));
                        }
                    }
                    catch (Exception exc)
                    {
                        // A failure for one package skips only that package; the loop goes on.
                        MainWindow.helper.ExceptionDialog(exc, "SetupAppx failed to setup package. " + app.Name + " will be ignored. Try to reinstall it or delete it manually.", "Error", false, true);
                    }
                }
            }

            // Delete All is enabled only when there is at least one entry. With none, both buttons
            // are hidden.
            if (AppxListbox.Items.Count > 0)
            {
                Appx_DeleteAll_button.IsEnabled = true;
            }
            else
            {
                Appx_DeleteSelected_button.Visibility = Visibility.Hidden;

                Appx_DeleteAll_button.Visibility = Visibility.Hidden;
            }
        }

        /// <summary>
        /// Returns null if the package manager, the user SID or the package query fails, after
        /// showing the matching localized error. Otherwise each package that fails a later step is
        /// skipped with continue, some with a dialog and some silently.
        /// </summary>
        public IEnumerable<App> QueryApps()
        {
            PackageManager packageManager = null;
            string sid = null;
            IEnumerable<Package> packages = null;

            try
            {
                packageManager = new PackageManager();
            }
            catch
            {
                AppxErrorLabel.Visibility = Visibility.Visible;
                AppxErrorLabel.Content =
                    MainWindow.localization.LocalizationElementsMap["Appx_error1"];

                return null;
            }

            try
            {
                sid = WindowsIdentity.GetCurrent()?.User?.Value;
            }
            catch
            {
                AppxErrorLabel.Visibility = Visibility.Visible;
                AppxErrorLabel.Content =
                    MainWindow.localization.LocalizationElementsMap["Appx_error2"];

                return null;
            }

            try
            {
                // PackageTypes.Main limits the query to main packages of the current user's SID.
                packages = packageManager.FindPackagesForUserWithPackageTypes(sid, PackageTypes.Main);
            }
            catch
            {
                AppxErrorLabel.Visibility = Visibility.Visible;
                AppxErrorLabel.Content =
                    MainWindow.localization.LocalizationElementsMap["Appx_error3"];

                return null;
            }

            List<App> apps = new List<App>();

            foreach (var package in packages)
            {
                string packageId = "";
                try
                {
                    // packageId is used in later error messages and as the fallback name.
                    packageId = package.Id.Name;
                }
                catch (Exception exc)
                {
                    MainWindow.helper.ExceptionDialog(exc, "SetupAppx failed to get package id. " + packageId + " will be ignored. Try to reinstall it or delete it manually.", "Error", false, true);
                    continue;
                }

                string installPath = "";
                try
                {
                    // Packages whose install location cannot be read are skipped without a dialog.
                    installPath = package.InstalledLocation.Path;
                }
                catch
                {
                    continue;
                }

                bool isFramework = false;
                try
                {
                    // These are frameworks - do not touch them! Deleting them will break everything.
                    isFramework = package.IsFramework;
                }
                catch (Exception exc)
                {
                    MainWindow.helper.ExceptionDialog(exc, "SetupAppx failed to retrive property. " + packageId + " will be ignored. Try to reinstall it or delete it manually.", "Error", false, true);
                    continue;
                }

                // core isn't supposed to be deleted. Deleting core apps breaks everything
                if (!isFramework && installPath.Contains(@"\WindowsApps\") && !AppxBlacklist.Contains(package.Id.Name))
                {
                    string appxManifest = null;
                    try
                    {
                        // AppxManifest.xml in the install folder is the source of the display and
                        // publisher names.
                        appxManifest = Path.Combine(package.InstalledLocation.Path, "AppxManifest.xml");
                    }
                    catch
                    {
                        continue;
                    }

                    bool AppxManifestExists;
                    try
                    {
                        AppxManifestExists = File.Exists(appxManifest);
                    }
                    catch (Exception exc)
                    {
                        MainWindow.helper.ExceptionDialog(exc, "SetupAppx failed to find file. " + packageId + " will be ignored. Try to reinstall it or delete it manually.", "Error", false, true);
                        continue;
                    }

                    if (AppxManifestExists)
                    {
                        string appxManifestRead = null;
                        try
                        {
                            appxManifestRead = File.ReadAllText(appxManifest);
                        }
                        catch (Exception exc)
                        {
                            MainWindow.helper.ExceptionDialog(exc, "SetupAppx failed to read " + appxManifest + " " + packageId + " will be ignored. Try to reinstall it or delete it manually.", "Error", false, true);
                            continue;
                        }


                        XElement xml = null;
                        try
                        {
                            // The default encoding of non-ASCII xml is UTF-16, which cannot be used by
                            // XDocument. Hence we strip away the XML declaration.
                            int startIndex = appxManifestRead.IndexOf("<Properties>", StringComparison.Ordinal);
                            int stopIndex = appxManifestRead.IndexOf("</Properties>", StringComparison.Ordinal);
                            // Removing "uap:" lets prefixed child elements parse without their
                            // namespace declaration and be found by plain name.
                            xml = XElement.Parse(
                                    // remove namespace
                                    appxManifestRead.Substring(
                                            startIndex,
                                            stopIndex - startIndex + 13
                                        ).Replace("uap:", string.Empty)
                                );
                        }
                        catch (Exception exc)
                        {
                            MainWindow.helper.ExceptionDialog(exc, "SetupAppx failed to parse " + appxManifest + " " + packageId + " will be ignored. Try to reinstall it or delete it manually.", "Error", false, true);
                            continue;
                        }

                        string appInstallPath = null;
                        try
                        {
                            appInstallPath = package.InstalledLocation.Path;
                        }
                        catch (Exception exc)
                        {
                            MainWindow.helper.ExceptionDialog(exc, "SetupAppx failed to get InstallPath. " + packageId + " will be ignored. Try to reinstall it or delete it manually.", "Error", false, true);
                            continue;
                        }

                        string displayName = packageId;
                        try
                        {
                            // If DisplayName is missing, ?.Value gives null and overwrites the
                            // packageId default. ExtractDisplayName then returns null, because
                            // Uri.TryCreate fails on null, and the App constructor call falls back
                            // to package.Id.Name.
                            displayName = xml.Element("DisplayName")?.Value;
                        }
                        catch { }

                        string realDisplayName = packageId;
                        try
                        {
                            // If the lookup throws, realDisplayName keeps packageId.
                            realDisplayName = ExtractDisplayName(appInstallPath, package.Id.Name, displayName);
                        }
                        catch { };

                        string publisherDisplayName = packageId;
                        try
                        {
                            // As with DisplayName, a missing element leaves null, and no later
                            // fallback replaces it.
                            publisherDisplayName = xml.Element("PublisherDisplayName")?.Value;
                        }
                        catch { }

                        string realPublisherDisplayName = packageId;
                        try
                        {
                            realPublisherDisplayName = ExtractDisplayName(appInstallPath, package.Id.Name, publisherDisplayName);
                        }
                        catch { };

                        App newApp = null;
                        try
                        {
                            // A blank resolved name, such as an empty resource lookup result,
                            // falls back to package.Id.Name for the display text.
                            newApp = new App(package.Id.Name,
                                            package.Id.FullName,
                                            string.IsNullOrWhiteSpace(realDisplayName) ? package.Id.Name : realDisplayName,
                                            realPublisherDisplayName,
                                            appInstallPath);
                        }
                        catch (Exception exc)
                        {
                            MainWindow.helper.ExceptionDialog(exc, "SetupAppx failed to create app. " + packageId + " will be ignored. Try to reinstall it or delete it manually.", "Error", false, true);
                            continue;
                        }

                        apps.Add(newApp);
                    }
                }
            }

            return apps;
        }

        private static string ExtractDisplayName(string appDir, string packageName, string displayName)
        {
            Uri displayNameUri;
            if (!Uri.TryCreate(displayName, UriKind.Absolute, out displayNameUri))
            {
                return displayName;
            }

            var pathToPri = Path.Combine(appDir, "resources.pri");
            var resourceString = $"ms-resource://{packageName}/resources/{displayNameUri.Segments.Last()}";
            var displayNameString = NativeMethods.ExtractStringFromPriFile(pathToPri, resourceString);
            // A blank result means the first key did not resolve, so the fallback key is tried.
            if (!String.IsNullOrEmpty(displayNameString.Trim()))
            {
                return displayNameString;
            }

            var fallbackResourceString = String.Concat(displayNameUri.Segments.Skip(1));
            resourceString = $"ms-resource://{packageName}/{fallbackResourceString}";
            // The fallback result is returned even when blank; the caller then uses the package
            // name for the display text.
            return NativeMethods.ExtractStringFromPriFile(pathToPri, resourceString);
        }

        public Task<bool> RemovePackageAsync(string packageFamilyName)
        {
            // Task.Run with an async lambda yields a Task<bool> that completes only after the
            // removal finishes. The await resumes on a pool thread, so the UI thread blocking on
            // Result does not hold up this continuation. Any exception becomes false.
            return Task.Run(async () =>
            {
                var result = false;

                try
                {
                    var packageManager = new PackageManager();
                    await packageManager.RemovePackageAsync(packageFamilyName);
                    result = true;
                }
                catch
                {
                    result = false;
                }

                return result;
            });
        }

        /// <summary>
        /// Delete Selected is enabled only while at least one item is selected. Once removals empty
        /// the list, both buttons are hidden.
        /// </summary>
        private void AppxListbox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (AppxListbox.SelectedItems.Count == 0)
            {
                Appx_DeleteSelected_button.IsEnabled = false;
            }
            else if (AppxListbox.SelectedItems.Count > 0)
            {
                Appx_DeleteSelected_button.IsEnabled = true;
            }

            if (AppxListbox.Items.Count == 0)
            {
                Appx_DeleteSelected_button.Visibility = Visibility.Hidden;

                Appx_DeleteAll_button.Visibility = Visibility.Hidden;
            }
        }


        /// <summary>
        /// No confirmation is asked here, unlike Delete All. The selection is copied before
        /// RunWorkerAsync because the worker and progress handler index into that copy.
        /// </summary>
        private void Appx_DeleteSelected_button_Click(object sender, RoutedEventArgs e)
        {
            MainWindow.ProgressGrid.Show(3);
            MainWindow.ProgressGrid.Status("");

            BackgroundWorker Worker = new BackgroundWorker
            {
                WorkerReportsProgress = true,
            };
            Worker.DoWork += Worker_DoWorkAppx;
            Worker.ProgressChanged += Worker_ProgressChangedAppx;
            Worker.RunWorkerCompleted += Worker_CompletedAppx;
            SelectedItems = AppxListbox.SelectedItems.Cast<object>().ToList();
            Worker.RunWorkerAsync();
        }

        private void Appx_DeleteAll_button_Click(object sender, RoutedEventArgs e)
        {
            // Only an explicit No cancels the deletion.
            if (MessageBox.Show(MainWindow.localization.LocalizationElementsMap["Appx_question"], "", MessageBoxButton.YesNo, MessageBoxImage.Warning) == MessageBoxResult.No)
            {
                return;
            }

            MainWindow.ProgressGrid.Show(3);
            MainWindow.ProgressGrid.Status("");

            BackgroundWorker Worker = new BackgroundWorker
            {
                WorkerReportsProgress = true,
            };
            Worker.DoWork += Worker_DoWorkAppx;
            Worker.ProgressChanged += Worker_ProgressChangedAppx;
            Worker.RunWorkerCompleted += Worker_CompletedAppx;
            // Selecting every item also ticks every CheckBox through the binding, so the copy
            // holds the whole list.
            AppxListbox.SelectAll();
            SelectedItems = AppxListbox.SelectedItems.Cast<object>().ToList();
            Worker.RunWorkerAsync();

            // The buttons are turned off right after the worker starts, because the list is being
            // emptied.
            Appx_DeleteAll_button.IsEnabled = false;

            Appx_DeleteSelected_button.Visibility = Visibility.Hidden;

            Appx_DeleteAll_button.Visibility = Visibility.Hidden;
        }

        /// <summary>
        /// Removes nothing itself. It reports i + 1 as ProgressPercentage, so the value is a
        /// 1-based index, not a percent. Three items give reports 1, 2 and 3, with one-second
        /// pauses before the second and third.
        /// </summary>
        private void Worker_DoWorkAppx(object sender, DoWorkEventArgs e)
        {
            for (int i = 0; i < SelectedItems.Count; i++)
            {
                // We run into weird problems where it tries to uninstall something in the process of unistalling
                // (removePackage must be checking too fast...?)
                // So I added the Sleep to wait.
                // The Task does not work either.
                if (i != 0)
                {
                    System.Threading.Thread.Sleep(1000);
                }
                (sender as BackgroundWorker).ReportProgress(i + 1);
            }
        }

        private void Worker_ProgressChangedAppx(object sender, ProgressChangedEventArgs e)
        {
            // Converts the 1-based report back to an index: a report of 2 reads SelectedItems[1].
            // Result blocks the UI thread until that removal ends.
            CheckBox item = (CheckBox)SelectedItems[e.ProgressPercentage - 1];

            // The removal and the list update run in this handler because ProgressChanged is
            // raised on the thread that started the worker, which is the UI thread that owns the
            // ListBox.
            // An app that was not removed stays in the list.
            if (RemovePackageAsync(item.Uid).Result)
                AppxListbox.Items.Remove(item);
            // Shows the position, e.g. 2 of 5.
            MainWindow.ProgressGrid.Status(e.ProgressPercentage, SelectedItems.Count);
        }

        private void Worker_CompletedAppx(object sender, RunWorkerCompletedEventArgs e)
        {
            // Runs once DoWork returns and clears the progress overlay shown by the delete
            // handlers.
            MainWindow.ProgressGrid.Hide();
        }

        /// <summary>
        /// This function localizes the UI elements.
        /// </summary>
        private void Localization()
        {
            // localization of elements with null values causes error 
            Appx_DeleteSelected_button.Content =
                MainWindow.localization.LocalizationElementsMap["ButtonDeleteSelected"] == "" ?
                Appx_DeleteSelected_button.Content :
                MainWindow.localization.LocalizationElementsMap["ButtonDeleteSelected"];
            // Each text is replaced only when its map entry is non-empty; an empty entry keeps the
            // text set in XAML. The buttons, the tab title and the note all follow this rule.
            Appx_DeleteAll_button.Content =
                MainWindow.localization.LocalizationElementsMap["ButtonDeleteAll"] == "" ?
                Appx_DeleteAll_button.Content :
                MainWindow.localization.LocalizationElementsMap["ButtonDeleteAll"];
            AppsTabTitle.Content =
                MainWindow.localization.LocalizationElementsMap["AppsTabTitle"] == "" ?
                AppsTabTitle.Content :
                MainWindow.localization.LocalizationElementsMap["AppsTabTitle"];
            Appx_note.Content =
                MainWindow.localization.LocalizationElementsMap["Appx_note"] == "" ?
                Appx_note.Content :
                MainWindow.localization.LocalizationElementsMap["Appx_note"];
        }

    }
}
