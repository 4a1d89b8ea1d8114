/*
 * Drives one settings switch: Setup reads the current Windows state for the switch's kind (a
 * policy or registry value, a service, a scheduled task with related executables, or one of two
 * built-in checks), then sets the control's checked, enabled and visible states and its texts.
 * Click, Basic_Click and Security_Click write the chosen state back to the system. Setup must run
 * first, because it stores the parameters and, for services and tasks, the controller or task
 * object that the click handlers later act on. A switch that does not apply to the running Windows
 * version, or whose target is missing, is collapsed instead of shown; unhandled errors in Setup
 * hide the switch and raise a warning dialog, while errors in Click show a dialog and leave the
 * switch usable.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Resources;
using System.ServiceProcess;
using System.Windows;
using Microsoft.Win32;
using TaskScheduler;
using PELRETEC.Helpers;
using PELRETEC.Localization;
using PELRETEC.Panels;

namespace PELRETEC.Controls
{
    /// <summary>
    /// Pairs with one PelretecSwitch control and holds the per-switch state that Setup fills and
    /// the click handlers read; all system access goes through MainWindow.Helper.
    /// </summary>
    internal class PelretecSwitchFunc
    {
        /// <summary>
        /// The control whose button, header, help, warning and GP9 radio parts this class reads and
        /// sets.
        /// </summary>
        private readonly PelretecSwitch _switchRef;
        /// <summary>
        /// Set only in the service branch of Setup, and only when a matching service is found;
        /// Click and the two service helpers use it, so a service switch acts on the service
        /// resolved at setup time.
        /// </summary>
        private ServiceController _serviceController;
        /// <summary>
        /// Set only in the scheduler branch of Setup. Null means the task was not found, could not
        /// be read, or failed its locked-task check, and Click then returns right after the
        /// executable step.
        /// </summary>
        private IRegisteredTask _task;
        /// <summary>
        /// Stored by Setup; for services Setup rewrites Name to the full service name and may copy
        /// the configured name into ShortName.
        /// </summary>
        private SwitchParameters _switchParameters;
        private readonly SwitchTypeEnum _switchType;
        /// <summary>
        /// Built by Setup from OsSupport and ExcludeOs and never cleared, so a repeated Setup
        /// appends the entries again; duplicates do not change the Contains test.
        /// </summary>
        private List<WinVersionEnum> _excludeOsList = new List<WinVersionEnum>();

        /// <summary>
        /// The kind is fixed here and selects the branch taken in both Setup and Click.
        /// </summary>
        public PelretecSwitchFunc(PelretecSwitch switchRef, SwitchTypeEnum switchType)
        {
            _switchRef = switchRef;
            _switchType = switchType;
        }

        public void Setup(SwitchParameters switchParameters)
        {
            // The whole body sits in one try, so any exception not caught by an inner handler
            // reaches the outer catch, which hides the switch.
            try
            {
                _switchParameters = switchParameters;

                // Each case adds the versions that come before it in this list, e.g. Win8 adds
                // Vista and Win7, so running on Win7 collapses the switch. Vista adds nothing, and
                // any value not listed throws into the outer catch.
                switch (_switchRef.OsSupport)
                {
                    case WinVersionEnum.Win11:
                        _excludeOsList.Add(WinVersionEnum.Vista);
                        _excludeOsList.Add(WinVersionEnum.Win7);
                        _excludeOsList.Add(WinVersionEnum.Win8);
                        _excludeOsList.Add(WinVersionEnum.Win81);
                        _excludeOsList.Add(WinVersionEnum.Win10);
                        _excludeOsList.Add(WinVersionEnum.Win10_1809);
                        break;
                    case WinVersionEnum.Win10:
                        _excludeOsList.Add(WinVersionEnum.Vista);
                        _excludeOsList.Add(WinVersionEnum.Win7);
                        _excludeOsList.Add(WinVersionEnum.Win8);
                        _excludeOsList.Add(WinVersionEnum.Win81);
                        break;
                    case WinVersionEnum.Win81:
                        _excludeOsList.Add(WinVersionEnum.Vista);
                        _excludeOsList.Add(WinVersionEnum.Win7);
                        _excludeOsList.Add(WinVersionEnum.Win8);
                        break;
                    case WinVersionEnum.Win8:
                        _excludeOsList.Add(WinVersionEnum.Vista);
                        _excludeOsList.Add(WinVersionEnum.Win7);
                        break;
                    case WinVersionEnum.Win7:
                        _excludeOsList.Add(WinVersionEnum.Vista);
                        break;
                    default:
                        throw new ArgumentOutOfRangeException();
                    case WinVersionEnum.Vista:
                        break;
                }

                // Versions from ExcludeOs are appended to the ones derived from OsSupport.
                if (_switchRef.ExcludeOs != null)
                    foreach (var excludeOsEnum in _switchRef.ExcludeOs)
                        _excludeOsList.Add(excludeOsEnum);

                // A match returns before any state is read and before the shared header, help and
                // warning steps at the end.
                if (_excludeOsList != null && _excludeOsList.Contains(MainWindow.Helper.WinVersion))
                {
                    _switchRef.SwitchWrap.Visibility = System.Windows.Visibility.Collapsed;
                    return;
                }

                // The build gate applies only to values at or after Win10 in the enum's order.
                // With W10BuildSupport 1809 and ReleaseId 1709, the switch is collapsed; on older
                // versions ReleaseId is not consulted.
                if (MainWindow.Helper.WinVersion >= WinVersionEnum.Win10 && MainWindow.Helper.ReleaseId < _switchRef.W10BuildSupport)
                {
                    _switchRef.SwitchWrap.Visibility = System.Windows.Visibility.Collapsed;
                    return;
                }

                if (_switchType == SwitchTypeEnum.Gp)
                {
                    bool exists;
                    object value = null,
                        gp_value2 = null;

                    // reg4gp chooses between reading the raw registry and going through the policy
                    // helper; both paths fill value by ref and return whether the entry exists.
                    if (MainWindow.Helper.reg4gp)
                    {
                        exists = MainWindow.Helper.Reg.RegistryCheck(_switchParameters.Section, _switchParameters.Path,
                            _switchParameters.Name, ref value);
                        // When Name2 is set, its lookup overwrites exists, so exists then reflects
                        // only the second value while value still holds the first.
                        if (!string.IsNullOrEmpty(_switchParameters.Name2))
                            exists = MainWindow.Helper.Reg.RegistryCheck(_switchParameters.Section,
                                _switchParameters.Path, _switchParameters.Name2, ref gp_value2);
                    }
                    else
                    {
                        exists = MainWindow.Helper.Gpo.GPcheck(_switchParameters.Section, _switchParameters.Path, _switchParameters.Name, ref value);
                        if (!string.IsNullOrEmpty(_switchParameters.Name2))
                            exists = MainWindow.Helper.Gpo.GPcheck(_switchParameters.Section,
                                _switchParameters.Path, _switchParameters.Name2, ref gp_value2);
                    }

                    // A stored value of any type other than int, such as a string, counts as
                    // absent, which sends the switch to the no-key branch below.
                    if (value != null && value.GetType() != typeof(int))
                    {
                        exists = false;
                    }
                    if (gp_value2 != null && gp_value2.GetType() != typeof(int))
                    {
                        exists = false;
                    }

                    if (exists)
                    {
                        _switchRef.SwitchButton.IsEnabled = true;

                        // The switch is on when either value differs from ValueOff.
                        // Convert.ToInt32 turns a null value into 0, so with ValueOff 0 a missing
                        // first value reads as off; with ValueOff 0 and value 1, the switch is
                        // checked.
                        if (!Convert.ToInt32(value).Equals(Convert.ToInt32(_switchParameters.ValueOff))
                            || gp_value2 != null && !Convert.ToInt32(gp_value2).Equals(Convert.ToInt32(_switchParameters.ValueOff)))
                        {
                            _switchRef.SwitchButton.IsChecked = true;
                        }

                        // A nonzero ValueOff2 makes this a three-state policy shown with the GP9
                        // radios. With ValueOff 0 and ValueOff2 1: a stored 0 unchecks the switch
                        // and selects Security, and a stored 1 unchecks it and selects Basic. Any
                        // other number keeps the switch on from the test above, with no radio
                        // picked. The _gp9 flags mirror the selected radio.
                        if (_switchParameters.ValueOff2 != null && !_switchParameters.ValueOff2.Equals(0))
                        {
                            _switchRef.GP9_Basic.Visibility = System.Windows.Visibility.Visible;
                            _switchRef.GP9_Security.Visibility = System.Windows.Visibility.Visible;

                            if (Convert.ToInt32(value).Equals(Convert.ToInt32(_switchParameters.ValueOff)))
                            {
                                _switchRef.SwitchButton.IsChecked = false;
                                _switchRef.GP9_Security.IsChecked = true;
                                _switchRef._gp9SecurityChecked = true;
                            }
                            else if (Convert.ToInt32(value).Equals(Convert.ToInt32(_switchParameters.ValueOff2)))
                            {
                                _switchRef.SwitchButton.IsChecked = false;
                                _switchRef.GP9_Basic.IsChecked = true;
                                _switchRef._gp9BasicChecked = true;
                            }
                        }
                    }
                    else // No Reg key
                    {
                        // With no usable value, the policy is treated as not set and shown as on.
                        // The radios are shown but disabled, with Basic preselected, which matches
                        // what Click sets when the switch is turned on.
                        _switchRef.SwitchButton.IsEnabled = true;
                        _switchRef.SwitchButton.IsChecked = true;

                        if (_switchParameters.ValueOff2 != null && !_switchParameters.ValueOff2.Equals(0))
                        {
                            _switchRef.GP9_Basic.Visibility = System.Windows.Visibility.Visible;
                            _switchRef.GP9_Security.Visibility = System.Windows.Visibility.Visible;
                            _switchRef.GP9_Basic.IsEnabled = false;
                            _switchRef.GP9_Security.IsEnabled = false;
                            _switchRef.GP9_Basic.IsChecked = true;
                            _switchRef._gp9BasicChecked = true;
                        }
                    }

                    _switchRef.Localization();
                }
                else if (_switchType == SwitchTypeEnum.Service)
                {
                    var check = false;
                    // The display name is fetched with the configured name before the lookup; if
                    // this helper returns "Not found.", the search stops and the switch stays
                    // hidden.
                    var service = MainWindow.Helper.Service.GetServiceDisplayName(_switchParameters.Name);
                    try { 
                        var services = ServiceController.GetServices();
                        // The first installed service whose name starts with the configured name
                        // wins, e.g. "Abc" matches "Abc_12". Its full name replaces Name, so later
                        // calls address that exact service. With NameWithSpace, the configured
                        // name is kept in ShortName, which Click uses to build the registry path.
                        for (var i = 0; i < services.Length; i++)
                            if (services[i].ServiceName.StartsWith(_switchParameters.Name))
                            {
                                if (service.Equals("Not found.")) break;
                                check = true;
                                if (_switchParameters.NameWithSpace)
                                    _switchParameters.ShortName = _switchParameters.Name;
                                _switchParameters.Name = services[i].ServiceName;
                                break;
                            }
                    }
                    catch
                    {
                        // Any failure while listing services hides the switch, the same as when no
                        // service matches.
                        check = false;
                    }

                    if (check)
                    {
                        _switchRef.SwitchButton.IsEnabled = true;
                        // The controller is created after Name has been replaced, so it targets
                        // the full service name found above.
                        _serviceController = new ServiceController(_switchParameters.Name);

                        // The switch is on when the service is running or its startup type reads
                        // anything but "Disabled", so a stopped service that is not disabled still
                        // shows as on.
                        if (_serviceController.Status.Equals(ServiceControllerStatus.Running)
                            || MainWindow.Helper.Service.GetServiceStartupType(_switchParameters.Name) !=
                            "Disabled")
                            _switchRef.SwitchButton.IsChecked = true;

                        // With a forced locale, the localized texts take priority, and the
                        // service's own display name and description only fill empty ones.
                        if (MainWindow.Helper.LocaleForced)
                        {
                            _switchRef.Localization();
                            if (string.IsNullOrEmpty(_switchRef.Header))
                                _switchRef.Header = service;
                            if (string.IsNullOrEmpty(_switchRef.HelpText))
                                _switchRef.HelpText =
                                    MainWindow.Helper.Service.GetServiceDescription(_switchParameters.Name);
                        }
                        else
                        {
                            // Otherwise the header is the display name up to its first underscore,
                            // e.g. "Abc_12" gives "Abc", and the help is the service description.
                            // In a culture other than en-US, Localization runs when that header is
                            // listed in EngServices.
                            var serviceLocale = MainWindow.Helper.Service.GetServiceDisplayName(_switchParameters.Name).Split('_');
                            _switchRef.Header = serviceLocale[0];
                            _switchRef.HelpText =
                                MainWindow.Helper.Service.GetServiceDescription(_switchParameters.Name);
                            if (!MainWindow.Helper.CurrentCulture.Equals("en-US"))
                                if (MainWindow.Localization.EngServices.Contains(_switchRef.Header))
                                    _switchRef.Localization();
                        }
                    }
                    else
                    {
                        _switchRef.SwitchWrap.Visibility = Visibility.Collapsed;
                    }
                }
                else if (_switchType == SwitchTypeEnum.Scheduler)
                {
                    // The locked-task flags receive CheckLockedTask's out values and later become
                    // the checked state for their named tasks. consolidatorTask records that a
                    // watched executable passed CheckFileAccess, and canLockDown carries that
                    // call's out value.
                    var consolidatorTask = false;
                    var backgroundUploadTask = false;
                    var performRemediation = false;
                    var scheduleScanStaticTask = false;
                    var scheduleScan = false;
                    var scheduleWakeToWork = false;
                    var scheduleWork = false;
                    var canLockDown = false;
                    try
                    {
                        // The task lookup and the locked-task checks share one try, so any failure
                        // leaves _task null instead of aborting Setup.
                        var folder = MainWindow.Helper.Scheduler.GetFolder(_switchParameters.Path);
                        _task = folder.GetTask(_switchParameters.Name);

                        // Each name, matched by Contains or by exact Equals, maps to one
                        // LockedTaskEnum; when CheckLockedTask returns false, the task is dropped.
                        // The same name order repeats in the checked-state block and in both
                        // branches of Click, so adding a task means editing all four places.
                        if (_switchParameters.Name.Contains("BackgroundUploadTask"))
                        {
                            if (!MainWindow.Helper.Scheduler.CheckLockedTask(LockedTaskEnum.BackgroundUploadTask,
                                out backgroundUploadTask))
                                _task = null;
                        }
                        else if (_switchParameters.Name.Contains("PerformRemediation"))
                        {
                            if (!MainWindow.Helper.Scheduler.CheckLockedTask(LockedTaskEnum.PerformRemediation,
                                out performRemediation))
                                _task = null;
                        }
                        else if (_switchParameters.Name.Equals("Schedule Scan Static Task"))
                        {
                            if (!MainWindow.Helper.Scheduler.CheckLockedTask(
                                LockedTaskEnum.ScheduleScanStaticTask, out scheduleScanStaticTask))
                                _task = null;
                        }
                        else if (_switchParameters.Name.Equals("Schedule Scan"))
                        {
                            if (!MainWindow.Helper.Scheduler.CheckLockedTask(LockedTaskEnum.ScheduleScan,
                                out scheduleScan))
                                _task = null;
                        }
                        else if (_switchParameters.Name.Equals("Schedule Wake To Work"))
                        {
                            if (!MainWindow.Helper.Scheduler.CheckLockedTask(LockedTaskEnum.ScheduleWakeToWork,
                                out scheduleWakeToWork))
                                _task = null;
                        }
                        else if (_switchParameters.Name.Equals("Schedule Work"))
                        {
                            if (!MainWindow.Helper.Scheduler.CheckLockedTask(LockedTaskEnum.ScheduleWork,
                                out scheduleWork))
                                _task = null;
                        }
                    }
                    catch
                    {
                        _task = null;
                    }

                    // These names are tied to executables under System32; when CheckFileAccess
                    // returns true, the switch is shown even if _task is null.
                    if (_switchParameters.Name.Equals("Consolidator"))
                    {
                        if (MainWindow.Helper.CheckFileAccess(out canLockDown,
                            $@"{Environment.GetFolderPath(Environment.SpecialFolder.Windows)}\System32\",
                            "wsqmcons.exe"))
                            consolidatorTask = true;
                    }
                    else if (_switchParameters.Name.Equals("Microsoft Compatibility Appraiser"))
                    {
                        if (MainWindow.Helper.CheckFileAccess(out canLockDown,
                            $@"{Environment.GetFolderPath(Environment.SpecialFolder.Windows)}\System32\",
                            "compattelrunner.exe"))
                        {
                            consolidatorTask = true;
                        }

                        // Two executables back this task. If only the second passes, its flag is
                        // used; if both pass, canLockDown stays true only when both flags are
                        // true. For example, true and false give false, which shows the switch as
                        // on.
                        bool canLockDown2;
                        if (MainWindow.Helper.CheckFileAccess(out canLockDown2,
                            $@"{Environment.GetFolderPath(Environment.SpecialFolder.Windows)}\System32\compattel\",
                            "DiagTrackRunner.exe"))
                        {
                            if (!consolidatorTask)
                            {
                                canLockDown = canLockDown2;
                                consolidatorTask = true;
                            }
                            else if (!(canLockDown2 && canLockDown))
                                canLockDown = false;
                        }
                    }
                    else if (_switchParameters.Name.Equals("AitAgent"))
                    {
                        if (MainWindow.Helper.CheckFileAccess(out canLockDown,
                            $@"{Environment.GetFolderPath(Environment.SpecialFolder.Windows)}\System32\",
                            "aitagent.exe"))
                            consolidatorTask = true;
                    }
                    else if (_switchParameters.Name.Equals("Device"))
                    {
                        if (MainWindow.Helper.CheckFileAccess(out canLockDown,
                            $@"{Environment.GetFolderPath(Environment.SpecialFolder.Windows)}\System32\",
                            "devicecensus.exe"))
                            consolidatorTask = true;
                    }

                    // Warning text is kept only for switches backed by an executable that passed
                    // CheckFileAccess.
                    if (!consolidatorTask)
                        _switchRef.WarningText = null;

                    if (consolidatorTask || _task != null)
                    {
                        _switchRef.SwitchButton.IsEnabled = true;

                        // The switch is checked when a backing executable has canLockDown false or
                        // when the task is enabled. The named locked tasks below then override
                        // this with their own flags.
                        if (consolidatorTask && !canLockDown || _task != null && _task.Enabled)
                            _switchRef.SwitchButton.IsChecked = true;

                        if (_switchParameters.Name.Contains("BackgroundUploadTask"))
                            _switchRef.SwitchButton.IsChecked = backgroundUploadTask;
                        else if (_switchParameters.Name.Contains("PerformRemediation"))
                            _switchRef.SwitchButton.IsChecked = performRemediation;
                        else if (_switchParameters.Name.Equals("Schedule Scan Static Task"))
                            _switchRef.SwitchButton.IsChecked = scheduleScanStaticTask;
                        else if (_switchParameters.Name.Equals("Schedule Scan"))
                            _switchRef.SwitchButton.IsChecked = scheduleScan;
                        else if (_switchParameters.Name.Equals("Schedule Wake To Work"))
                            _switchRef.SwitchButton.IsChecked = scheduleWakeToWork;
                        else if (_switchParameters.Name.Equals("Schedule Work"))
                            _switchRef.SwitchButton.IsChecked = scheduleWork;

                        // Localization runs before the help text is taken from the task, so with a
                        // forced locale a localized text survives and the task description only
                        // fills an empty one.
                        _switchRef.Localization();
                        if (_task != null)
                        {
                            if (MainWindow.Helper.LocaleForced)
                            {
                                if (string.IsNullOrEmpty(_switchRef.HelpText))
                                    _switchRef.HelpText = _task.Definition.RegistrationInfo.Description;
                            }
                            else
                                _switchRef.HelpText = _task.Definition.RegistrationInfo.Description;
                        }

                        // Localization runs again when the help text is still empty or contains
                        // ".dll".
                        if (string.IsNullOrEmpty(_switchRef.HelpText) || _switchRef.HelpText.Contains(".dll"))
                            _switchRef.Localization();
                    }
                    else
                    {
                        _switchRef.SwitchWrap.Visibility = Visibility.Collapsed;
                    }
                }
                else if (_switchType == SwitchTypeEnum.Registry)
                {
                    object regValue = null;
                    if (MainWindow.Helper.Reg.RegistryCheck(_switchParameters.Section, _switchParameters.Path,
                        _switchParameters.Name, ref regValue))
                    {
                        _switchRef.SwitchButton.IsEnabled = true;
                        try
                        {
                            // ValueOn is converted to the stored value's type before comparing,
                            // e.g. a stored int 1 and a ValueOn of "1" compare equal and check the
                            // switch. A failed conversion or a null stored value throws into the
                            // empty catch and leaves the switch unchecked.
                            if (regValue.Equals(Convert.ChangeType(_switchParameters.ValueOn, regValue.GetType())))
                                _switchRef.SwitchButton.IsChecked = true;
                        }
                        catch { }
                    }
                    else if (_switchParameters.ForceCreation)
                    {
                        // With ForceCreation, a missing value is written as ValueOn and shown as
                        // on; without it, a missing value hides the switch.
                        MainWindow.Helper.Reg.RegistryCreate(_switchParameters.Section, _switchParameters.Path, _switchParameters.Name,
                            _switchParameters.ValueOn, _switchParameters.ValueKind);
                        _switchRef.SwitchButton.IsEnabled = true;
                        _switchRef.SwitchButton.IsChecked = true;
                    }
                    else
                    {
                        _switchRef.SwitchWrap.Visibility = Visibility.Collapsed;
                    }

                    _switchRef.Localization();
                }
                else if (_switchType == SwitchTypeEnum.Pro)
                {
                    _switchRef.SwitchButton.IsEnabled = true;
                    // ButtonNumber picks one of two built-in checks; any other number leaves the
                    // switch enabled and unchecked.
                    switch (_switchParameters.ButtonNumber)
                    {
                        case 1:
                            _switchRef.SwitchButton.IsChecked = MainWindow.Helper.CheckTakeOwnerShip();
                            break;
                        case 2:
                            _switchRef.SwitchButton.IsChecked =
                                MainWindow.Helper.CheckInkingTypingPersonalization();
                            break;
                    }
                }

                // This shared tail runs for every kind, but the early returns from the version
                // gates skip it. The header is copied last because the branches above may have set
                // or localized it.
                _switchRef.SwitchHeader.Text = _switchRef.Header;

                // The help icon needs both a popup and a non-empty help text.
                if (_switchRef.Popup == null || string.IsNullOrEmpty(_switchRef.HelpText))
                    _switchRef.Help.Visibility = Visibility.Collapsed;

                if (string.IsNullOrEmpty(_switchRef.WarningText))
                {
                    _switchRef.Warning.Visibility = Visibility.Collapsed;
                }
                else if (_switchRef.WarningBuilds != null && !_switchRef.WarningBuilds.Contains(MainWindow.Helper.ReleaseId))
                {
                    // With a WarningBuilds list, the warning shows only on the listed builds, e.g.
                    // a list holding 1809 hides it on 1903.
                    _switchRef.Warning.Visibility = Visibility.Collapsed;
                }
                else
                {
                    try
                    {
                        // A localized warning under the key Id plus "_warning" replaces the text
                        // unless that entry is an empty string; a failed lookup is swallowed and
                        // keeps the original text.
                        if (!_switchRef.SkipWarningLocalization)
                        {
                            var s = MainWindow.Localization
                                .LocalizationElementsMap[_switchRef.Id + "_warning"];
                            _switchRef.WarningText = s == "" ? _switchRef.WarningText : s;
                        }
                    }
                    catch {}
                }

                try
                {
                    // Only the AllowTelemetry switch relabels its GP9 radios. When AltHeaderWin
                    // equals the running version, the keys gain a suffix, e.g. Win10 gives
                    // "AllowTelemetry_basic_Win10"; otherwise v is null and the plain keys are
                    // used. Empty map entries keep the existing content.
                    if (_switchRef.Id != null && _switchRef.Id.Equals("AllowTelemetry"))
                    {
                        var v = _switchRef.AltHeaderWin != null && MainWindow.Helper.WinVersion == _switchRef.AltHeaderWin ? $"_{_switchRef.AltHeaderWin}" : null;
                        _switchRef.GP9_Basic.Content = MainWindow.Localization.LocalizationElementsMap[_switchRef.Id + "_basic" + v] == "" ? _switchRef.GP9_Basic.Content : MainWindow.Localization.LocalizationElementsMap[_switchRef.Id + "_basic" + v];
                        _switchRef.GP9_Security.Content = MainWindow.Localization.LocalizationElementsMap[_switchRef.Id + "_security" + v] == "" ? _switchRef.GP9_Security.Content : MainWindow.Localization.LocalizationElementsMap[_switchRef.Id + "_security" + v];
                    }
                }
                catch { }
            }
            catch (Exception ex)
            {
                // Any exception that reaches here leaves the switch unchecked, disabled and hidden
                // before the warning dialog is shown.
                _switchRef.SwitchButton.IsChecked = false;
                _switchRef.SwitchButton.IsEnabled = false;
                _switchRef.SwitchWrap.Visibility = Visibility.Collapsed;
                MainWindow.Helper.ExceptionDialog(ex, "Setup " + _switchRef.Id + " failed.", ExceptionType.Warning, false, true);
            }
        }

        public void Click()
        {
            try
            {
                MainWindow.PrivacyGrid.Notification_Base();
                MainWindow.PrivacyGrid.Notification_Advanced();

                // Hit testing is turned off while the change runs, so a click meanwhile is ignored.
                _switchRef.SwitchButton.IsHitTestVisible = false;

                // True here takes the switch to on: policy values are deleted, the service gets
                // DefaultStartup, SwitchFileAccess and the task receive true, and a registry
                // switch gets ValueOn. The else branch applies the off values instead.
                if (_switchRef.SwitchButton.IsChecked == true)
                {
                    if (_switchType == SwitchTypeEnum.Gp)
                    {
                        // When the radios are in use, turning the policy on disables them and
                        // resets the selection to Basic, which matches the no-key state Setup
                        // shows.
                        if (_switchRef.GP9_Basic.Visibility == System.Windows.Visibility.Visible || _switchRef.GP9_Security.Visibility == System.Windows.Visibility.Visible)
                        {
                            _switchRef.GP9_Basic.IsEnabled = false;
                            _switchRef.GP9_Security.IsEnabled = false;
                            _switchRef.GP9_Basic.IsChecked = true;
                            _switchRef._gp9BasicChecked = true;
                            _switchRef._gp9SecurityChecked = false;
                        }

                        if (MainWindow.Helper.reg4gp)
                        {
                            MainWindow.Helper.Reg.RegistryDelete((SectionEnum) _switchParameters.Section, _switchParameters.Path, _switchParameters.Name);
                            if (!string.IsNullOrEmpty(_switchParameters.Name2))
                                MainWindow.Helper.Reg.RegistryDelete((SectionEnum) _switchParameters.Section, _switchParameters.Path, _switchParameters.Name2);

                        }
                        else
                        {
                            MainWindow.Helper.Gpo.GPdelete((SectionEnum) _switchParameters.Section, _switchParameters.Path,
                                _switchParameters.Name);
                            if (!string.IsNullOrEmpty(_switchParameters.Name2))
                                MainWindow.Helper.Gpo.GPdelete((SectionEnum)_switchParameters.Section, _switchParameters.Path,
                                    _switchParameters.Name2);
                        }

                        // GpUpdate is raised after every Gp change, for on and off alike.
                        MainWindow.Helper.GpUpdate = true;
                    }
                    else if (_switchType == SwitchTypeEnum.Service)
                    {
                        // For NameWithSpace switches, DefaultStartup is written straight to the
                        // Start value under ShortName and the service is not started. Other
                        // services go through Service_Switch, which may also start them.
                        if (_switchParameters.NameWithSpace)
                            MainWindow.Helper.Reg.RegistryCreate(SectionEnum.Machine,
                                $@"SYSTEM\ControlSet001\Services\{_switchParameters.ShortName}", "Start", _switchParameters.DefaultStartup,
                                RegistryValueKind.DWord);
                        else
                            Service_Switch(_serviceController, _switchParameters.DefaultStartup);
                    }
                    else if (_switchType == SwitchTypeEnum.Scheduler)
                    {
                        // Executables are handled by name before the task check, so a switch
                        // backed only by an executable still works when _task is null.
                        if (_switchParameters.Name.Equals("Consolidator"))
                            MainWindow.Helper.SwitchFileAccess(true,
                                $@"{Environment.GetFolderPath(Environment.SpecialFolder.Windows)}\System32\",
                                "wsqmcons.exe");
                        else if (_switchParameters.Name.Equals("Microsoft Compatibility Appraiser"))
                        {
                            MainWindow.Helper.SwitchFileAccess(true,
                                $@"{Environment.GetFolderPath(Environment.SpecialFolder.Windows)}\System32\",
                                "compattelrunner.exe");
                            MainWindow.Helper.SwitchFileAccess(true,
                                $@"{Environment.GetFolderPath(Environment.SpecialFolder.Windows)}\System32\compattel\",
                                "DiagTrackRunner.exe");
                        }
                        else if (_switchParameters.Name.Equals("AitAgent"))
                            MainWindow.Helper.SwitchFileAccess(true,
                                $@"{Environment.GetFolderPath(Environment.SpecialFolder.Windows)}\System32\",
                                "aitagent.exe");
                        else if (_switchParameters.Name.Equals("Device"))
                            MainWindow.Helper.SwitchFileAccess(true,
                                $@"{Environment.GetFolderPath(Environment.SpecialFolder.Windows)}\System32\",
                                "devicecensus.exe");

                        // A return inside the try still runs the finally, so hit testing is
                        // restored; the executable step above has already run.
                        if (_task == null) return;

                        if (_switchParameters.Name.Contains("BackgroundUploadTask"))
                        {
                            MainWindow.Helper.Scheduler.SwitchLockedTask(LockedTaskEnum.BackgroundUploadTask, true);
                        }
                        else if (_switchParameters.Name.Contains("PerformRemediation"))
                        {
                            MainWindow.Helper.Scheduler.SwitchLockedTask(LockedTaskEnum.PerformRemediation, true);
                        }
                        else if (_switchParameters.Name.Equals("Schedule Scan Static Task"))
                        {
                            MainWindow.Helper.Scheduler.SwitchLockedTask(LockedTaskEnum.ScheduleScanStaticTask, true);
                        }
                        else if (_switchParameters.Name.Equals("Schedule Scan"))
                        {
                            MainWindow.Helper.Scheduler.SwitchLockedTask(LockedTaskEnum.ScheduleScan, true);
                        }
                        else if (_switchParameters.Name.Equals("Schedule Wake To Work"))
                        {
                            MainWindow.Helper.Scheduler.SwitchLockedTask(LockedTaskEnum.ScheduleWakeToWork, true);
                        }
                        else if (_switchParameters.Name.Equals("Schedule Work"))
                        {
                            MainWindow.Helper.Scheduler.SwitchLockedTask(LockedTaskEnum.ScheduleWork, true);
                        }
                        else
                        {
                            // Tasks without a locked-task entry are enabled through the task
                            // object, with schtasks as the fallback. The full name joins Path and
                            // Name, e.g. Path "\A" and Name "B" give /tn "\A\B".
                            try
                            {
                                _task.Enabled = true;
                            }
                            catch
                            {
                                MainWindow.Helper.RunCommand("schtasks", $"/change /tn \"{_switchParameters.Path}\\{_switchParameters.Name}\" /enable", true);
                            }
                        }

                    }
                    else if (_switchType == SwitchTypeEnum.Registry)
                    {
                        // The value is written with the configured ValueKind, so it keeps the type
                        // that Setup later compares against.
                        MainWindow.Helper.Reg.RegistryCreate((SectionEnum) _switchParameters.Section, _switchParameters.Path, _switchParameters.Name,
                            _switchParameters.ValueOn, _switchParameters.ValueKind);
                    }
                    else if (_switchType == SwitchTypeEnum.Pro)
                    {
                        _switchRef.SwitchButton.IsEnabled = true;
                        switch (_switchParameters.ButtonNumber)
                        {
                            case 1:
                                MainWindow.Helper.SwitchTakeOwnerShip(true);
                                break;
                            case 2:
                                MainWindow.Helper.SwitchInkingTypingPersonalization(true);
                                break;
                        }
                    }
                }
                else
                {
                    if (_switchType == SwitchTypeEnum.Gp)
                    {
                        byte num;
                        // Off writes one byte-sized number: ValueOff2 when the radios are shown,
                        // which also selects Basic, otherwise ValueOff. Convert.ToByte throws for
                        // values above 255, which the outer catch reports. Name and Name2 both get
                        // the same number.
                        if (_switchRef.GP9_Basic.Visibility == System.Windows.Visibility.Visible || _switchRef.GP9_Security.Visibility == System.Windows.Visibility.Visible)
                        {
                            _switchRef.GP9_Security.IsEnabled = true;
                            _switchRef.GP9_Basic.IsChecked = true;
                            _switchRef.GP9_Basic.IsEnabled = true;
                            _switchRef._gp9BasicChecked = true;
                            _switchRef._gp9SecurityChecked = false;
                            num = Convert.ToByte(_switchParameters.ValueOff2);
                        }
                        else
                            num = Convert.ToByte(_switchParameters.ValueOff);

                            if (MainWindow.Helper.reg4gp)
                            {
                                MainWindow.Helper.Reg.RegistryCreate((SectionEnum) _switchParameters.Section, _switchParameters.Path,
                                    _switchParameters.Name, num,
                                    RegistryValueKind.DWord);
                                if (!string.IsNullOrEmpty(_switchParameters.Name2))
                                {
                                    MainWindow.Helper.Reg.RegistryCreate((SectionEnum) _switchParameters.Section, _switchParameters.Path,
                                        _switchParameters.Name2, num,
                                        RegistryValueKind.DWord);
                                }
                            }
                            else
                            {
                                MainWindow.Helper.Gpo.GPcreate((SectionEnum) _switchParameters.Section, _switchParameters.Path, _switchParameters.Name, num);
                                if (!string.IsNullOrEmpty(_switchParameters.Name2))
                                    MainWindow.Helper.Gpo.GPcreate((SectionEnum)_switchParameters.Section, _switchParameters.Path, _switchParameters.Name2, num);
                            }

                            MainWindow.Helper.GpUpdate = true;

                    }
                    else if (_switchType == SwitchTypeEnum.Service)
                    {
                        // The service is stopped and given startup 4 through the controller;
                        // NameWithSpace switches also write 4 to the Start value under ShortName.
                        Service_StopAndDisable(_serviceController, 4);
                            if (_switchParameters.NameWithSpace)
                                MainWindow.Helper.Reg.RegistryCreate(SectionEnum.Machine,
                                    $@"SYSTEM\ControlSet001\Services\{_switchParameters.ShortName}", "Start",
                                    Convert.ToInt32(4),
                                    RegistryValueKind.DWord);
                    }
                    else if (_switchType == SwitchTypeEnum.Scheduler)
                    {
                        if (_switchParameters.Name.Equals("Consolidator"))
                            MainWindow.Helper.SwitchFileAccess(false,
                                $@"{Environment.GetFolderPath(Environment.SpecialFolder.Windows)}\System32\",
                                "wsqmcons.exe");
                        else if (_switchParameters.Name.Equals("Microsoft Compatibility Appraiser"))
                        {
                            MainWindow.Helper.SwitchFileAccess(false,
                                $@"{Environment.GetFolderPath(Environment.SpecialFolder.Windows)}\System32\",
                                "compattelrunner.exe");
                            MainWindow.Helper.SwitchFileAccess(false,
                                $@"{Environment.GetFolderPath(Environment.SpecialFolder.Windows)}\System32\compattel\",
                                "DiagTrackRunner.exe");
                        }
                        else if (_switchParameters.Name.Equals("AitAgent"))
                            MainWindow.Helper.SwitchFileAccess(false,
                                $@"{Environment.GetFolderPath(Environment.SpecialFolder.Windows)}\System32\",
                                "aitagent.exe");
                        else if (_switchParameters.Name.Equals("Device"))
                            MainWindow.Helper.SwitchFileAccess(false,
                                $@"{Environment.GetFolderPath(Environment.SpecialFolder.Windows)}\System32\",
                                "devicecensus.exe");

                        if (_task == null) return;

                        if (_switchParameters.Name.Contains("BackgroundUploadTask"))
                        {
                            MainWindow.Helper.Scheduler.SwitchLockedTask(LockedTaskEnum.BackgroundUploadTask, false);
                        }
                        else if (_switchParameters.Name.Contains("PerformRemediation"))
                        {
                            MainWindow.Helper.Scheduler.SwitchLockedTask(LockedTaskEnum.PerformRemediation, false);
                        }
                        else if (_switchParameters.Name.Equals("Schedule Scan Static Task"))
                        {
                            MainWindow.Helper.Scheduler.SwitchLockedTask(LockedTaskEnum.ScheduleScanStaticTask, false);
                        }
                        else if (_switchParameters.Name.Equals("Schedule Scan"))
                        {
                            MainWindow.Helper.Scheduler.SwitchLockedTask(LockedTaskEnum.ScheduleScan, false);
                        }
                        else if (_switchParameters.Name.Equals("Schedule Wake To Work"))
                        {
                            MainWindow.Helper.Scheduler.SwitchLockedTask(LockedTaskEnum.ScheduleWakeToWork, false);
                        }
                        else if (_switchParameters.Name.Equals("Schedule Work"))
                        {
                            MainWindow.Helper.Scheduler.SwitchLockedTask(LockedTaskEnum.ScheduleWork, false);
                        }
                        else
                        {
                            // Tasks without a locked-task entry are disabled through the task
                            // object, with schtasks /disable and the same joined path as the
                            // fallback.
                            try
                            {
                                _task.Enabled = false;
                            }
                            catch
                            {
                                MainWindow.Helper.RunCommand("schtasks", $"/change /tn \"{_switchParameters.Path}\\{_switchParameters.Name}\" /disable", true);
                            }
                        }
                    }
                    else if (_switchType == SwitchTypeEnum.Registry)
                    {
                        // Off writes ValueOff with the configured kind; the value is not removed.
                        MainWindow.Helper.Reg.RegistryCreate((SectionEnum) _switchParameters.Section, _switchParameters.Path, _switchParameters.Name,
                            _switchParameters.ValueOff, _switchParameters.ValueKind);
                    }
                    else if (_switchType == SwitchTypeEnum.Pro)
                    {
                        _switchRef.SwitchButton.IsEnabled = true;
                        switch (_switchParameters.ButtonNumber)
                        {
                            case 1:
                                MainWindow.Helper.SwitchTakeOwnerShip(false);
                                break;
                            case 2:
                                MainWindow.Helper.SwitchInkingTypingPersonalization(false);
                                break;
                        }
                    }
                }
            }
            catch (Exception e)
            {
                MainWindow.Helper.ExceptionDialog(e, "Failed to switch " + _switchRef.Id, ExceptionType.Warning, false, false);
            }
            finally
            {
                _switchRef.SwitchButton.IsHitTestVisible = true;
            }
        }

        public void Basic_Click()
        {
            // The Basic radio writes ValueOff2 through the same registry-or-policy choice as the
            // switch, but only to Name; Name2 is not written here.
            if (MainWindow.Helper.reg4gp)
            {
                MainWindow.Helper.Reg.RegistryCreate((SectionEnum) _switchParameters.Section, _switchParameters.Path, _switchParameters.Name,
                    _switchParameters.ValueOff2,
                    RegistryValueKind.DWord);
            }
            else
            {
                MainWindow.Helper.Gpo.GPcreate((SectionEnum) _switchParameters.Section, _switchParameters.Path, _switchParameters.Name,
                    _switchParameters.ValueOff2);
            }

            // DisableAllButton is enabled only when it is currently disabled, EnableAllButton is
            // enabled, and the grid's Gp9SecurityCb is checked.
            if (!MainWindow.PrivacyGrid.DisableAllButton.IsEnabled && MainWindow.PrivacyGrid.EnableAllButton.IsEnabled)
                if (MainWindow.PrivacyGrid.Gp9SecurityCb.IsChecked == true)
                    MainWindow.PrivacyGrid.DisableAllButton.IsEnabled = true;
        }

        public void Security_Click()
        {
            // The Security radio writes ValueOff, the same value that turning the switch off
            // writes when the radios are hidden.
            if (MainWindow.Helper.reg4gp)
            {
                MainWindow.Helper.Reg.RegistryCreate((SectionEnum) _switchParameters.Section, _switchParameters.Path, _switchParameters.Name,
                    _switchParameters.ValueOff,
                    RegistryValueKind.DWord);
            }
            else
            {
                MainWindow.Helper.Gpo.GPcreate((SectionEnum) _switchParameters.Section, _switchParameters.Path, _switchParameters.Name,
                    _switchParameters.ValueOff);
            }

            // The grid notifications are refreshed only while both grid buttons are enabled.
            if (MainWindow.PrivacyGrid.DisableAllButton.IsEnabled && MainWindow.PrivacyGrid.EnableAllButton.IsEnabled)
            {
                MainWindow.PrivacyGrid.Notification_Base();
                MainWindow.PrivacyGrid.Notification_Advanced();
            }
        }

        private void Service_Switch(ServiceController sc, int startup)
        {
            // The startup type is set before any start attempt, so it stays in place even when the
            // start fails.
            MainWindow.Helper.Service.SetServiceStartupType(sc.ServiceName, startup);
            // A start is attempted only when DefaultRun is set and the service is exactly Stopped;
            // any other status is left as it is.
            if (_switchParameters.DefaultRun)
                if (sc.Status.Equals(ServiceControllerStatus.Stopped))
                    try
                    {
                        sc.Start();
                        // The wait is bounded, so a service that never reaches Running does not
                        // hang the window.
                        sc.WaitForStatus(ServiceControllerStatus.Running, TimeSpan.FromSeconds(30));
                    }
                    catch (Exception e)
                    {
                        // ServiceController.Start reports service errors as an
                        // InvalidOperationException wrapping a Win32Exception. A timeout from the
                        // wait has no Win32 inner exception, so it is ignored and the switch stays
                        // on. Any other Win32 error unchecks the switch and shows its code and
                        // message.
                        var ex = e.InnerException as Win32Exception;
                        if (ex == null || ex.NativeErrorCode != 1056) // An instance of the service is already running.
                        {
                            if (ex != null)
                            {
                                _switchRef.SwitchButton.IsChecked = false;
                                MessageBox.Show(
                                    $"Error Code: {ex.NativeErrorCode}\n{ex.Message}",
                                    MainWindow.Localization.LocalizationElementsMap["error"], MessageBoxButton.OK,
                                    MessageBoxImage.Warning);
                            }
                        }
                    }
        }

        private void Service_StopAndDisable(ServiceController sc, int startup = 4)
        {
            // Only a running service is stopped; the startup type is set at the end whether the
            // stop succeeded, timed out or failed.
            if (sc.Status.Equals(ServiceControllerStatus.Running))
                try
                {
                    sc.Stop();
                    sc.WaitForStatus(ServiceControllerStatus.Stopped, TimeSpan.FromSeconds(30));
                }
                catch (Exception e)
                {
                    // As in the start path, a timeout has no Win32 inner exception and is ignored.
                    // Other Win32 errors check the switch again, so it shows the service as on,
                    // and display the error code and message.
                    var ex = e.InnerException as Win32Exception;
                    if (ex == null || ex.NativeErrorCode != 1062) // The service has not been started.
                    {
                        if (ex != null)
                        {
                            _switchRef.SwitchButton.IsChecked = true;
                            MessageBox.Show(
                                $"Error Code: {ex.NativeErrorCode}\n{ex.Message}",
                                MainWindow.Localization.LocalizationElementsMap["error"], MessageBoxButton.OK,
                                MessageBoxImage.Warning);
                        }
                    }
                }
            MainWindow.Helper.Service.SetServiceStartupType(sc.ServiceName, startup);
        }
    }
}
