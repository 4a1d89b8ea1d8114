using System;
using System.IO;
using System.Xml.Linq;

namespace PELRETEC.Helpers
{
    /// <summary>
    /// Task Scheduler access. Locked tasks are protected Windows tasks whose state is read from
    /// and switched through their task files.
    /// </summary>
    public class HelperScheduler
    {
        private TaskScheduler.TaskScheduler _scheduler;

        private static string TaskPath(LockedTaskEnum task)
        {
            switch (task)
            {
                case LockedTaskEnum.BackgroundUploadTask:
                    return @"\Microsoft\Windows\SettingSync\BackgroundUploadTask";
                case LockedTaskEnum.PerformRemediation:
                    return @"\Microsoft\Windows\WaaSMedic\PerformRemediation";
                case LockedTaskEnum.ScheduleScanStaticTask:
                    return @"\Microsoft\Windows\UpdateOrchestrator\Schedule Scan Static Task";
                case LockedTaskEnum.ScheduleScan:
                    return @"\Microsoft\Windows\UpdateOrchestrator\Schedule Scan";
                case LockedTaskEnum.ScheduleWakeToWork:
                    return @"\Microsoft\Windows\UpdateOrchestrator\Schedule Wake To Work";
                default:
                    return @"\Microsoft\Windows\UpdateOrchestrator\Schedule Work";
            }
        }

        private static string TaskFile(LockedTaskEnum task) => $@"{Environment.GetFolderPath(Environment.SpecialFolder.Windows)}\System32\Tasks{TaskPath(task)}";

        /// <summary>
        /// Connects to the Task Scheduler on first use. An unknown folder throws.
        /// </summary>
        public TaskScheduler.ITaskFolder GetFolder(string path)
        {
            if (_scheduler == null)
            {
                _scheduler = new TaskScheduler.TaskScheduler();
                _scheduler.Connect();
            }
            return _scheduler.GetFolder(path);
        }

        /// <summary>
        /// False when the task file can't be read. A task without Settings/Enabled is enabled.
        /// </summary>
        public bool CheckLockedTask(LockedTaskEnum task, out bool enabled)
        {
            enabled = false;
            try
            {
                XNamespace ns = "http://schemas.microsoft.com/windows/2004/02/mit/task";
                enabled = XDocument.Parse(File.ReadAllText(TaskFile(task))).Root?.Element(ns + "Settings")?.Element(ns + "Enabled")?.Value != "false";
                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// The task file is taken over by the administrators first, then schtasks switches it.
        /// </summary>
        public void SwitchLockedTask(LockedTaskEnum task, bool enable)
        {
            MainWindow.Helper.RunCommand("takeown", $"/f \"{TaskFile(task)}\" /a", true);
            MainWindow.Helper.RunCommand("icacls", $"\"{TaskFile(task)}\" /grant *S-1-5-32-544:F", true);
            MainWindow.Helper.RunCommand("schtasks", $"/change /tn \"{TaskPath(task)}\" /{(enable ? "enable" : "disable")}", true);
        }
    }
}
