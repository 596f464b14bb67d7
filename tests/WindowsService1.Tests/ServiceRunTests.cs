/*
 * Runs WindowsService1.exe as a child mono process under the ServiceHost stub, with a folder and
 * registry of its own, and checks its output, exit code, log file and the task file written by the
 * TaskScheduler stub. IClassFixture makes xUnit build one StoppedRun, fed stop, for all tests of
 * the class. The uninstall test makes a second run, fed 200. The installer test runs in-process
 * without any run.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Configuration.Install;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.ServiceProcess;
using Xunit;

namespace WindowsService1.Tests
{
    /// <summary>
    /// The service exe as its SCM stand-in starts it: one run fed `stop`, shared by the tests of
    /// start, scheduled task and stop.
    /// </summary>
    public class ServiceRunTests : IClassFixture<ServiceRunTests.StoppedRun>
    {
        private readonly StoppedRun run;

        public ServiceRunTests(StoppedRun run)
        {
            this.run = run;
        }

        [Fact]
        public void Start_sets_up_the_user_log_and_starts_the_service()
        {
            // ServiceHost prints this line before it calls OnStart for a service with that
            // ServiceName.
            Assert.Contains("starting Service1", run.Output);
            Assert.Contains("Starting the service", run.Log);
            Assert.Contains("App Version Configured Succesfully on Registry", run.Log);
        }

        [Fact]
        public void Start_registers_the_checkup_task_for_the_user()
        {
            // The TaskScheduler stub writes each task as a text file under the run folder's
            // working directory.
            string task = File.ReadAllText(Path.Combine(run.Folder, "C:", "Windows", "System32", "Tasks", "SmartCircleCheckUp"));

            Assert.Contains("User: Everyone", task);
            Assert.Contains("RunLevel: Highest", task);
            Assert.Contains("LogonTrigger", task);
            // "00:10:00" is how the stub's Trigger text shows a ten-minute repetition interval.
            Assert.Contains("TimeTrigger every 00:10:00", task);
            // The arguments come from the host's command line after "Everyone" and "wscript.exe".
            // There the backslashes are doubled, and they are expected here single.
            Assert.Contains("Action: \"wscript.exe\" C:\\display\\start.vbs C:\\display\\app.exe", task);
        }

        [Fact]
        public void Stop_ends_the_service_cleanly()
        {
            // The exit code is what ExecuteAssembly returns from the service's Main in
            // ServiceHost.
            Assert.Equal(0, run.ExitCode);
            Assert.Contains("Will stop the Windows Service", run.Log);
            Assert.Contains("stopped", run.Output);
        }

        [Fact]
        public void Uninstall_code_deletes_the_task_and_stops_the_service()
        {
            // ServiceHost hands a number to OnCustomCommand. Since no stop line follows and
            // standard input stays open, the run ends only if the service stops itself.
            var uninstall = new StoppedRun("200");

            Assert.Equal(0, uninstall.ExitCode);
            Assert.Contains("Existing task 'SmartCircleCheckUp' has been deleted.", uninstall.Log);
            Assert.False(File.Exists(Path.Combine(uninstall.Folder, "C:", "Windows", "System32", "Tasks", "SmartCircleCheckUp")));
            Assert.Contains("Will stop the Windows Service", uninstall.Log);
        }

        [Fact]
        public void Installer_registers_an_automatic_local_system_service()
        {
            // As installutil does: every [RunInstaller(true)] type of the exe is installed.
            Type type = typeof(Service2).Assembly.GetTypes().Single(t => t.GetCustomAttributes(typeof(RunInstallerAttribute), false).Length > 0);
            var installer = (Installer)Activator.CreateInstance(type);
            var state = new Hashtable();

            // Install and Commit share one state table. The checks below read only the configured
            // properties of the child installers.
            installer.Install(state);
            installer.Commit(state);

            ServiceInstaller service = installer.Installers.OfType<ServiceInstaller>().Single();
            Assert.Equal("SmartCircleService", service.ServiceName);
            Assert.Equal(ServiceStartMode.Automatic, service.StartType);
            Assert.Equal(ServiceAccount.LocalSystem, installer.Installers.OfType<ServiceProcessInstaller>().Single().Account);
        }

        /// <summary>
        /// ServiceHost running the service exe in a folder and registry of its own, fed the given
        /// control lines; standard input stays open, so only the service ends the run.
        /// </summary>
        public class StoppedRun
        {
            /// <summary>
            /// Each run gets its own folder under Root, so the fixture's run and the uninstall run
            /// do not share a registry, log or task files.
            /// </summary>
            public readonly string Folder = Path.Combine(Machine.Root, "run-" + Guid.NewGuid().ToString("N"));
            public readonly string Output;
            public readonly string Log;
            public readonly int ExitCode;

            public StoppedRun() : this("stop")
            {
            }

            internal StoppedRun(string control)
            {
                // Creates, as folders of Mono's file-backed registry, the app key that the display
                // app's installer makes, so the service finds it already present.
                string registry = Path.Combine(Folder, "registry", "Users", "s-1-1-0", "software");
                Directory.CreateDirectory(Path.Combine(registry, "valsazo", "ixlatiadisplay4"));
                Directory.CreateDirectory(Path.Combine(Folder, "C:", "Users", "Everyone", "AppData", "Roaming", "IxlaTiaDisplay4"));
                // A config.json holding only the app version, 4.2.0.
                File.WriteAllText(Path.Combine(Folder, "C:", "Users", "Everyone", "AppData", "Roaming", "IxlaTiaDisplay4", "config.json"), "{\"App\":{\"Version\":\"4.2.0\"}}");
                string bin = AppDomain.CurrentDomain.BaseDirectory;
                // ServiceHost gets the service exe. Then follow "Everyone" and the checkup task's
                // command line, which the task file is expected to show.
                var start = new ProcessStartInfo("mono", $"\"{Path.Combine(bin, "ServiceHost.exe")}\" \"{Path.Combine(bin, "WindowsService1.exe")}\" Everyone wscript.exe C:\\\\display\\\\start.vbs C:\\\\display\\\\app.exe")
                {
                    WorkingDirectory = Folder,
                    UseShellExecute = false,
                    RedirectStandardInput = true,
                    RedirectStandardOutput = true
                };
                // Registry and data point into the run folder, not into Machine's Root.
                start.EnvironmentVariables["MONO_REGISTRY_PATH"] = Path.Combine(Folder, "registry");
                start.EnvironmentVariables["XDG_DATA_HOME"] = Path.Combine(Folder, "data");
                using (Process host = Process.Start(start))
                {
                    // Writes one control line and never closes input. So "stop" ends the run
                    // through ServiceHost, while any other line leaves it to the service.
                    host.StandardInput.WriteLine(control);
                    // Reading output starts before the wait, so a full output pipe cannot stall
                    // the child while WaitForExit waits.
                    var output = host.StandardOutput.ReadToEndAsync();
                    // Fails the fixture if the host has not exited within 60 seconds.
                    Assert.True(host.WaitForExit(60000), "the service did not stop");
                    Output = output.Result;
                    ExitCode = host.ExitCode;
                }
                // Single requires exactly one log file matching the pattern in the run's profile
                // folder.
                Log = File.ReadAllText(Directory.GetFiles(Path.Combine(Folder, "C:", "Users", "Everyone"), "SmartCircleServiceLogger-*.txt").Single());
            }
        }
    }
}
