// Stand-in for Windows' Task Scheduler service (the TaskScheduler package only talks to it over
// COM, which is not here): the members the installer calls. Each registered task is recorded as a
// text file <name>.task in TaskService.TasksFolder and deleted from there on request. It adds to
// the installer's own part of this namespace (src/Microsoft/Win32/TaskScheduler) only what that
// lacks.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace Microsoft.Win32.TaskScheduler
{
    public enum TaskLogonType { None, Password, S4U, InteractiveToken, Group, ServiceAccount, InteractiveTokenOrPassword }
    public enum TaskRunLevel { LUA, Highest }
    public enum TaskProcessTokenSidType { None, Unrestricted, Default }
    public enum TaskSessionStateChangeType { ConsoleConnect = 1, ConsoleDisconnect, RemoteConnect, RemoteDisconnect, SessionLock = 7, SessionUnlock }

    public sealed class TaskService : IDisposable
    {
        /// <summary>Where the recorded tasks are kept: the user's local application data, "TaskScheduler".</summary>
        public static string TasksFolder => Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "TaskScheduler");

        public static TaskService Instance => new TaskService();

        public TaskFolder RootFolder { get; } = new TaskFolder();

        public TaskDefinition NewTask() => new TaskDefinition();

        /// <summary>Returns the recorded task, or null when none has that name.</summary>
        public Task GetTask(string name) => File.Exists(TaskFolder.FileOf(name)) ? new Task(name, File.ReadAllText(TaskFolder.FileOf(name))) : null;

        public void Dispose() { }
    }

    public sealed class TaskFolder
    {
        internal static string FileOf(string name) => Path.Combine(TaskService.TasksFolder, name + ".task");

        public Task RegisterTaskDefinition(string path, TaskDefinition definition, TaskCreation createType, string userId, string password, TaskLogonType logonType, string sddl)
        {
            var text = new StringBuilder();
            text.AppendLine("UserId=" + userId);
            text.AppendLine("LogonType=" + logonType);
            text.AppendLine("RunLevel=" + definition.Principal.RunLevel);
            foreach (var trigger in definition.Triggers) text.AppendLine("Trigger=" + trigger);
            foreach (var action in definition.Actions) text.AppendLine("Action=" + action);
            text.AppendLine("MultipleInstances=" + definition.Settings.MultipleInstances);
            text.AppendLine("ExecutionTimeLimit=" + definition.Settings.ExecutionTimeLimit);
            if (createType == TaskCreation.Update && !File.Exists(FileOf(path)))
                throw new FileNotFoundException("The task does not exist.", path);
            Directory.CreateDirectory(TaskService.TasksFolder);
            File.WriteAllText(FileOf(path), text.ToString());
            return new Task(path, text.ToString());
        }

        public void DeleteTask(string name, bool exceptionOnNotExists = true)
        {
            if (File.Exists(FileOf(name))) File.Delete(FileOf(name));
            else if (exceptionOnNotExists) throw new FileNotFoundException("The task does not exist.", name);
        }
    }

    public sealed class Task : IDisposable
    {
        internal Task(string name, string definition) { Name = name; Definition = definition; }
        public string Name { get; }
        /// <summary>The recorded definition, one "Key=value" line each.</summary>
        public string Definition { get; }
        public void Dispose() { }
    }

    public sealed class TaskDefinition : IDisposable
    {
        public TaskPrincipal Principal { get; } = new TaskPrincipal();
        public List<Trigger> Triggers { get; } = new List<Trigger>();
        public List<ExecAction> Actions { get; } = new List<ExecAction>();
        public TaskSettings Settings { get; } = new TaskSettings();
        public void Dispose() { }
    }

    public sealed class TaskPrincipal
    {
        public string UserId { get; set; }
        public string GroupId { get; set; }
        public TaskLogonType LogonType { get; set; }
        public TaskRunLevel RunLevel { get; set; }
        public TaskProcessTokenSidType ProcessTokenSidType { get; set; }
    }

    public sealed class TaskSettings
    {
        public bool DisallowStartIfOnBatteries { get; set; } = true;
        public bool StopIfGoingOnBatteries { get; set; } = true;
        public TimeSpan DeleteExpiredTaskAfter { get; set; }
        public TimeSpan ExecutionTimeLimit { get; set; } = TimeSpan.FromDays(3);
        public TaskInstancesPolicy MultipleInstances { get; set; } = TaskInstancesPolicy.IgnoreNew;
        public IdleSettings IdleSettings { get; } = new IdleSettings();
    }

    public sealed class IdleSettings
    {
        public bool StopOnIdleEnd { get; set; } = true;
    }

    public abstract class Trigger
    {
        public string UserId { get; set; }
    }

    public sealed class LogonTrigger : Trigger, ITriggerUserId
    {
        public override string ToString() => "Logon " + UserId;
    }

    public sealed class SessionStateChangeTrigger : Trigger, ITriggerUserId
    {
        public TaskSessionStateChangeType StateChange { get; set; }
        public override string ToString() => StateChange + " " + UserId;
    }

    public sealed class ExecAction
    {
        public ExecAction(string path, string arguments = null, string workingDirectory = null) { Path = path; Arguments = arguments; WorkingDirectory = workingDirectory; }
        public string Path { get; set; }
        public string Arguments { get; set; }
        public string WorkingDirectory { get; set; }
        public override string ToString() => Path + " " + Arguments;
    }
}
