// Stand-in for the Task Scheduler 2.0 object model (COM type library TaskScheduler, taskschd.dll):
// only the members that PELRETEC calls, with the folders and their tasks kept in memory. Like the
// real one, an unknown folder or task throws FileNotFoundException.
using System;
using System.Collections.Generic;
using System.IO;

namespace TaskScheduler
{
    public class TaskScheduler
    {
        /// <summary>
        /// The folders by path without the leading backslash, e.g. @"Microsoft\Windows\Autochk".
        /// </summary>
        public static readonly Dictionary<string, TaskFolder> Folders = new Dictionary<string, TaskFolder>(StringComparer.OrdinalIgnoreCase);

        public void Connect(object serverName = null, object user = null, object domain = null, object password = null)
        {
        }

        public ITaskFolder GetFolder(string path)
        {
            if (Folders.TryGetValue(path.TrimStart('\\'), out var folder)) return folder;
            throw new FileNotFoundException("The system cannot find the file specified.", path);
        }
    }

    public interface ITaskFolder
    {
        IRegisteredTask GetTask(string path);
    }

    public interface IRegisteredTask
    {
        bool Enabled { get; set; }
        ITaskDefinition Definition { get; }
    }

    public interface ITaskDefinition
    {
        IRegistrationInfo RegistrationInfo { get; }
    }

    public interface IRegistrationInfo
    {
        string Description { get; }
    }

    public class TaskFolder : ITaskFolder
    {
        /// <summary>
        /// The tasks by name.
        /// </summary>
        public readonly Dictionary<string, RegisteredTask> Tasks = new Dictionary<string, RegisteredTask>(StringComparer.OrdinalIgnoreCase);

        public IRegisteredTask GetTask(string path)
        {
            if (Tasks.TryGetValue(path, out var task)) return task;
            throw new FileNotFoundException("The system cannot find the file specified.", path);
        }
    }

    /// <summary>
    /// A task is its own definition and registration info: only Description is read through them.
    /// </summary>
    public class RegisteredTask : IRegisteredTask, ITaskDefinition, IRegistrationInfo
    {
        public bool Enabled { get; set; } = true;
        public string Description { get; set; }
        public ITaskDefinition Definition => this;
        public IRegistrationInfo RegistrationInfo => this;
    }
}
