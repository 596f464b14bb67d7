using System;
using System.IO;
using System.ServiceProcess;
using Microsoft.Win32.TaskScheduler;
using Serilog;


namespace WindowsService1
{
    /// <summary>
    /// Entry point: prepares logging and the scheduled task, then hands control to the service
    /// runtime.
    /// </summary>
    static class Program
    {
        public static readonly string TASK_NAME = "SmartCircleCheckUp";
        static Service2 ServRef = null;

        /// <summary>
        /// The arguments are positional: user, script host, script path, app exe; any missing one
        /// is null. SetUser must run before SerilogSetup because the log path is built from the
        /// user.
        /// </summary>
        static void Main(string[] args)
        {
            string loggedUser = args.Length > 0 ? args[0] : null;
            string exePathVbs = args.Length > 1 ? args[1] : null;
            string exePath = args.Length > 2 ? args[2] : null;
            string appExe = args.Length > 3 ? args[3] : null;
            Application.SetUser(loggedUser);
            SerilogSetup();
            AppState.OnStart();
            // Errors are caught inside, so missing arguments leave no task but the service still
            // starts.
            CreateServiceTask(exePathVbs, exePath, appExe);
            try
            {
                Serilog.Log.Information("Starting the service");
                ServRef = new Service2();
                ServiceBase[] ServicesToRun = new ServiceBase[]
                {
                    ServRef
                };
                // Blocks until the service stops; the finally then flushes the file log.
                ServiceBase.Run(ServicesToRun);

            }
            catch (Exception ex)
            {
                Serilog.Log.Fatal(ex, "There was a problem starting the service");
            }
            finally
            {
                Serilog.Log.CloseAndFlush();
            }
        }
        /// <summary>
        /// Does nothing when no task of that name exists.
        /// </summary>
        public static void DeleteTaskByName(string taskName)
        {
            using (TaskService ts = new TaskService())
            {
                // Check if task already exists
                var existingTask = ts.GetTask(taskName);
                if (existingTask != null)
                {
                    ts.RootFolder.DeleteTask(taskName, false);
                    Serilog.Log.Information($"Existing task '{taskName}' has been deleted.");
                }
            }
        }
        public static void DeleteMainTask()
        {
            DeleteTaskByName(TASK_NAME);
        }
        public static void StopService()
        {
            try
            {
                // Null until Main has created the service; a failure here is only logged.
                ServRef?.Stop();
            }
            catch (Exception Ex)
            {
                Log.Info(Ex.Message);
            }
        }
        /// <summary>
        /// Both names are deleted first so a rerun replaces the task instead of failing on an
        /// existing one. The second name is only removed, never re-created.
        /// </summary>
        private static void CreateServiceTask(string exePathVbs, string exePath, string appExe)
        {
            try
            {
                // Validate input variables
                if (string.IsNullOrEmpty(exePathVbs) || string.IsNullOrEmpty(exePath) || string.IsNullOrEmpty(appExe))
                {
                    throw new Exception("Scheduled Task Executable Path is Null");
                }
                using (TaskService ts = new TaskService())
                {
                    string TASK_NAME_FORCE = "RestartSmartCircleDislay4";
                    string task_description = "This task will be executed when the user logs in and every 10 minutes, Also can be called by the electron app";

                    // Check if task already exists
                    DeleteTaskByName(TASK_NAME);
                    DeleteTaskByName(TASK_NAME_FORCE);

                    string elUserName = Application.GetUser();
                    if (string.IsNullOrEmpty(elUserName))
                    {
                        throw new Exception("Couldnt retrieve user to create task");
                    }

                    // Create a new task definition and assign properties
                    TaskDefinition td = ts.NewTask();
                    td.RegistrationInfo.Description = task_description;
                    td.RegistrationInfo.Author = "ValsaZo";
                    td.Settings.DisallowStartIfOnBatteries = false;
                    td.Settings.Hidden = true;
                    td.Principal.UserId = elUserName;
                    // The task runs as the given user at the highest run level.
                    td.Principal.RunLevel = TaskRunLevel.Highest;

                    LogonTrigger trigger = new LogonTrigger() { UserId = elUserName };
                    td.Triggers.Add(trigger);
                    // A zero duration makes the 10-minute repetition continue indefinitely.
                    TimeTrigger tt = new TimeTrigger() { Repetition = new RepetitionPattern(TimeSpan.FromMinutes(10), TimeSpan.FromMinutes(0)) };
                    td.Triggers.Add(tt);

                    // The script host is the program; the script path and app exe, joined by one
                    // space, are its arguments.
                    td.Actions.Add(new ExecAction(exePathVbs, exePath + " " + appExe, null));

                    // Register the task in the root folder
                    ts.RootFolder.RegisterTaskDefinition(TASK_NAME, td);
                    Serilog.Log.Information($"{TASK_NAME} task created successfully.");

                }
            }
            catch (Exception Ex)
            {
                Serilog.Log.Error(Ex.ToString());
            }
        }
        /// <summary>
        /// The log path is built from C:\Users plus the user name, not looked up from the profile.
        /// </summary>
        private static void SerilogSetup()
        {
            try
            {
                string userprofiledir = @"C:\Users\" + Application.GetUser();
                string logdir = Path.Combine(userprofiledir, "SmartCircleServiceLogger-.txt");
                // Rolls daily, adding the date after the hyphen. Each file is capped at 1000000
                // bytes; with size rolling off, later events that day are dropped. At most 14
                // files are kept.
                Serilog.Log.Logger = new LoggerConfiguration()
                      .MinimumLevel.Debug()
                      .MinimumLevel.Override("Microsoft", Serilog.Events.LogEventLevel.Warning)
                      .Enrich.FromLogContext()
                      .WriteTo.File(
                        logdir,
                        Serilog.Events.LogEventLevel.Verbose,
                          "{Timestamp:yyyy-MM-dd HH:mm:ss.fff zzz} [{Level:u3}] {Message:lj}{NewLine}{Exception}",
                        fileSizeLimitBytes: 1000000,
                        rollingInterval: Serilog.RollingInterval.Day,
                        retainedFileCountLimit: 14)
                      .CreateLogger();
            }
            catch (Exception Ex)
            {
                // If setup fails, Serilog keeps its default logger, which writes nothing.
                EventLogger.Error(Ex.Message);
            }
        }
    }
}
