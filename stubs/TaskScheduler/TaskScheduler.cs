// Stand-in for Windows' Task Scheduler, which is not on this machine: only the members of
// Microsoft.Win32.TaskScheduler that the service calls. Each registered task is one readable
// text file in the folder C:/Windows/System32/Tasks (on Unix, below the working folder).
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace Microsoft.Win32.TaskScheduler
{
    public enum TaskRunLevel
    {
        LUA,
        Highest
    }

    public class TaskService : IDisposable
    {
        internal static readonly string TasksFolder = Path.Combine("C:", "Windows", "System32", "Tasks");

        public TaskFolder RootFolder { get; } = new TaskFolder();

        public Task GetTask(string taskPath)
        {
            return File.Exists(Path.Combine(TasksFolder, taskPath)) ? new Task() : null;
        }

        public TaskDefinition NewTask()
        {
            return new TaskDefinition();
        }

        /// <summary>
        /// Does nothing in this stub, whereas the library's TaskService releases its connection to
        /// Task Scheduler.
        /// </summary>
        public void Dispose()
        {
        }
    }

    public class Task
    {
    }

    public class TaskFolder
    {
        public void DeleteTask(string name, bool exceptionOnNotExists = true)
        {
            string file = Path.Combine(TaskService.TasksFolder, name);
            if (exceptionOnNotExists && !File.Exists(file))
            {
                throw new FileNotFoundException("Task not found: " + name);
            }
            File.Delete(file);
        }

        /// <summary>
        /// Writes the definition as a text file and returns an empty Task. The library instead
        /// registers the task with Task Scheduler and returns it with its definition.
        /// </summary>
        public Task RegisterTaskDefinition(string path, TaskDefinition definition)
        {
            var text = new StringBuilder();
            text.AppendLine("Name: " + path);
            text.AppendLine("Author: " + definition.RegistrationInfo.Author);
            text.AppendLine("Description: " + definition.RegistrationInfo.Description);
            text.AppendLine("User: " + definition.Principal.UserId);
            text.AppendLine("RunLevel: " + definition.Principal.RunLevel);
            text.AppendLine("Hidden: " + definition.Settings.Hidden);
            text.AppendLine("DisallowStartIfOnBatteries: " + definition.Settings.DisallowStartIfOnBatteries);
            foreach (Trigger trigger in definition.Triggers)
            {
                text.AppendLine("Trigger: " + trigger);
            }
            foreach (Action action in definition.Actions)
            {
                text.AppendLine("Action: " + action);
            }
            Directory.CreateDirectory(TaskService.TasksFolder);
            File.WriteAllText(Path.Combine(TaskService.TasksFolder, path), text.ToString());
            return new Task();
        }
    }

    public class TaskDefinition
    {
        public RegistrationInfo RegistrationInfo { get; } = new RegistrationInfo();
        public TaskSettings Settings { get; } = new TaskSettings();
        public TaskPrincipal Principal { get; } = new TaskPrincipal();
        public List<Trigger> Triggers { get; } = new List<Trigger>();
        public List<Action> Actions { get; } = new List<Action>();
    }

    public class RegistrationInfo
    {
        public string Author { get; set; }
        public string Description { get; set; }
    }

    public class TaskSettings
    {
        public bool DisallowStartIfOnBatteries { get; set; } = true;
        public bool Hidden { get; set; }
    }

    public class TaskPrincipal
    {
        public string UserId { get; set; }
        public TaskRunLevel RunLevel { get; set; }
    }

    public abstract class Trigger
    {
        public RepetitionPattern Repetition { get; set; } = new RepetitionPattern(TimeSpan.Zero, TimeSpan.Zero);

        public override string ToString()
        {
            return GetType().Name + " every " + Repetition.Interval + " for " + Repetition.Duration;
        }
    }

    public class LogonTrigger : Trigger
    {
        public string UserId { get; set; }

        public override string ToString()
        {
            return base.ToString() + " user " + UserId;
        }
    }

    public class TimeTrigger : Trigger
    {
    }

    public class RepetitionPattern
    {
        public TimeSpan Interval { get; }
        public TimeSpan Duration { get; }

        public RepetitionPattern(TimeSpan interval, TimeSpan duration)
        {
            Interval = interval;
            Duration = duration;
        }
    }

    public abstract class Action
    {
    }

    public class ExecAction : Action
    {
        public string Path { get; }
        public string Arguments { get; }

        /// <summary>
        /// The stub ignores workingDirectory, unlike the library, which keeps it as the action's
        /// WorkingDirectory.
        /// </summary>
        public ExecAction(string path, string arguments = null, string workingDirectory = null)
        {
            Path = path;
            Arguments = arguments;
        }

        public override string ToString()
        {
            return "\"" + Path + "\" " + Arguments;
        }
    }
}
