/*
 * Stand-in for the Windows Task Scheduler 2.0 COM service, which doesn't exist here. It holds only
 * the types and members that TaskCreator calls, in the namespace TaskCreator sees. Folders and
 * registered tasks live in this process; GetFolder and GetTask throw FileNotFoundException, as the
 * service does, when nothing is found; Run starts the exec action's program with its arguments,
 * and State is Running while that process runs.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;

namespace LordaRix.ScheduleTask
{
    public enum TaskRunLevel { LUA = 0, Highest = 1 }
    public enum TaskActionType { Execute = 0 }
    public enum TaskTriggerType { Time = 1, Logon = 9 }
    public enum TaskCreation { CreateOrUpdate = 6 }
    public enum TaskLogonType { InteractiveToken = 3, Group = 4 }
    public enum TaskState { Unknown = 0, Disabled = 1, Queued = 2, Ready = 3, Running = 4 }

    public interface IExecAction
    {
        string Id { get; set; }
        string Path { get; set; }
        string Arguments { get; set; }
    }

    public interface ITrigger
    {
        string Id { get; set; }
        string StartBoundary { get; set; }
        string EndBoundary { get; set; }
    }

    public interface ILogonTrigger : ITrigger { }

    public interface ITimeTrigger : ITrigger { }

    public interface IRegisteredTask
    {
        TaskState State { get; }
        void Run(object parameters);
    }

    public interface ITaskDefinition
    {
        RegistrationInfo RegistrationInfo { get; }
        Principal Principal { get; }
        TaskSettings Settings { get; }
        ActionCollection Actions { get; }
        TriggerCollection Triggers { get; }
    }

    public interface ITaskFolder
    {
        ITaskFolder CreateFolder(string subFolderName, object sddl);
        IRegisteredTask RegisterTaskDefinition(string path, ITaskDefinition definition, int flags, object userId, object password, TaskLogonType logonType, object sddl);
        IRegisteredTask GetTask(string path);
        void DeleteTask(string name, int flags);
    }

    public class RegistrationInfo
    {
        public string Author { get; set; }
        public string Description { get; set; }
    }

    public class Principal
    {
        public TaskRunLevel RunLevel { get; set; }
    }

    public class IdleSettings
    {
        public bool RestartOnIdle { get; set; }
        public bool StopOnIdleEnd { get; set; }
        public string WaitTimeout { get; set; }
    }

    public class TaskSettings
    {
        private readonly IdleSettings idleSettings = new IdleSettings();
        public bool AllowDemandStart { get; set; }
        public bool StartWhenAvailable { get; set; }
        public bool DisallowStartIfOnBatteries { get; set; }
        public bool StopIfGoingOnBatteries { get; set; }
        public bool RunOnlyIfIdle { get; set; }
        public IdleSettings IdleSettings { get { return idleSettings; } }
        public bool AllowHardTerminate { get; set; }
        public string ExecutionTimeLimit { get; set; }
        public bool Enabled { get; set; }
    }

    public class ActionCollection
    {
        internal readonly List<IExecAction> Items = new List<IExecAction>();

        public object Create(TaskActionType type)
        {
            ExecAction action = new ExecAction();
            Items.Add(action);
            return action;
        }

        private class ExecAction : IExecAction
        {
            public string Id { get; set; }
            public string Path { get; set; }
            public string Arguments { get; set; }
        }
    }

    public class TriggerCollection
    {
        public object Create(TaskTriggerType type)
        {
            return new Trigger();
        }

        private class Trigger : ILogonTrigger, ITimeTrigger
        {
            public string Id { get; set; }
            public string StartBoundary { get; set; }
            public string EndBoundary { get; set; }
        }
    }

    public class TaskSchedulerClass
    {
        private static readonly Dictionary<string, TaskFolder> folders = new Dictionary<string, TaskFolder>(StringComparer.OrdinalIgnoreCase) { { @"\", new TaskFolder(@"\") } };

        public void Connect(object serverName, object user, object domain, object password)
        {
        }

        public ITaskDefinition NewTask(int flags)
        {
            return new TaskDefinition();
        }

        public ITaskFolder GetFolder(string path)
        {
            lock (folders)
            {
                TaskFolder folder;
                if (!folders.TryGetValue(path, out folder))
                {
                    throw new FileNotFoundException("The system cannot find the file specified.", path);
                }
                return folder;
            }
        }

        private class TaskDefinition : ITaskDefinition
        {
            private readonly RegistrationInfo registrationInfo = new RegistrationInfo();
            private readonly Principal principal = new Principal();
            private readonly TaskSettings settings = new TaskSettings();
            private readonly ActionCollection actions = new ActionCollection();
            private readonly TriggerCollection triggers = new TriggerCollection();
            public RegistrationInfo RegistrationInfo { get { return registrationInfo; } }
            public Principal Principal { get { return principal; } }
            public TaskSettings Settings { get { return settings; } }
            public ActionCollection Actions { get { return actions; } }
            public TriggerCollection Triggers { get { return triggers; } }
        }

        private class TaskFolder : ITaskFolder
        {
            private readonly string path;
            private readonly Dictionary<string, RegisteredTask> tasks = new Dictionary<string, RegisteredTask>(StringComparer.OrdinalIgnoreCase);

            public TaskFolder(string path)
            {
                this.path = path;
            }

            public ITaskFolder CreateFolder(string subFolderName, object sddl)
            {
                string subPath = path.TrimEnd('\\') + @"\" + subFolderName;
                lock (folders)
                {
                    TaskFolder folder;
                    if (!folders.TryGetValue(subPath, out folder))
                    {
                        folder = new TaskFolder(subPath);
                        folders.Add(subPath, folder);
                    }
                    return folder;
                }
            }

            public IRegisteredTask RegisterTaskDefinition(string name, ITaskDefinition definition, int flags, object userId, object password, TaskLogonType logonType, object sddl)
            {
                RegisteredTask task = new RegisteredTask(definition);
                lock (tasks)
                {
                    tasks[name] = task;
                }
                return task;
            }

            public IRegisteredTask GetTask(string name)
            {
                lock (tasks)
                {
                    RegisteredTask task;
                    if (!tasks.TryGetValue(name, out task))
                    {
                        throw new FileNotFoundException("The system cannot find the file specified.", name);
                    }
                    return task;
                }
            }

            public void DeleteTask(string name, int flags)
            {
                lock (tasks)
                {
                    if (!tasks.Remove(name))
                    {
                        throw new FileNotFoundException("The system cannot find the file specified.", name);
                    }
                }
            }
        }

        private class RegisteredTask : IRegisteredTask
        {
            private readonly ITaskDefinition definition;
            private Process process;

            public RegisteredTask(ITaskDefinition definition)
            {
                this.definition = definition;
            }

            public TaskState State
            {
                get { return process != null && !process.HasExited ? TaskState.Running : TaskState.Ready; }
            }

            public void Run(object parameters)
            {
                IExecAction action = definition.Actions.Items[0];
                process = Process.Start(new ProcessStartInfo(action.Path, action.Arguments ?? string.Empty) { UseShellExecute = false });
            }
        }
    }
}
