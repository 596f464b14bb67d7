/*
 * Builds one shared fake display PC for the whole test process. Its static constructor makes a
 * fresh folder the working folder and points Mono's registry, event log and XDG data at it. It
 * puts the stubs folder ahead of PATH, sends Serilog output into LogLines, and runs
 * PipeServer.Listen on a background thread that appends to PipeText. Reset restores the per-test
 * state, and tests use AddApp, Value, Logged, Piped and WaitFor to arrange and check. The assembly
 * attribute turns off parallel test collections, because all tests share this static state and the
 * process's working folder.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using Microsoft.Win32;
using Serilog;
using Serilog.Core;
using Serilog.Events;
using WindowsService1.Properties;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace WindowsService1.Tests
{
    /// <summary>
    /// The display PC of the tests: a folder of its own as the working folder (C:\Users\Everyone
    /// lies below it under MONO_IOMAP=all), Mono's file-backed registry in it with the keys the
    /// display app's installer makes, the display app's end of the pipe, and the service's log.
    /// </summary>
    static class Machine
    {
        /// <summary>
        /// S-1-1-0 is the well-known SID of Everyone. All keys below live under HKEY_USERS for that
        /// SID.
        /// </summary>
        public const string Sid = "S-1-1-0";
        public const string AppsKey = Sid + @"\SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall";
        public const string PolicyKey = Sid + @"\SOFTWARE\Microsoft\Windows\CurrentVersion\Policies\System";
        public const string AppKey = Sid + @"\SOFTWARE\ValsaZo\IxlaTiaDisplay4";
        /// <summary>
        /// A new GUID for each test process, so two runs never share a registry or files.
        /// </summary>
        public static readonly string Root = Path.Combine(Path.GetTempPath(), "ws1-tests-" + Guid.NewGuid().ToString("N"));
        public static readonly string Stubs = FindStubs();
        /// <summary>
        /// On Unix this resolves to Root/C:/Users/Everyone, the folder that C:\Users\Everyone maps
        /// to under MONO_IOMAP=all.
        /// </summary>
        public static readonly string Profile = Path.Combine(Root, "C:", "Users", "Everyone");
        public static readonly ConcurrentQueue<string> LogLines = new ConcurrentQueue<string>();
        /// <summary>
        /// Guarded by a lock, since the listener's threads append while tests read it and Reset
        /// clears it.
        /// </summary>
        public static readonly StringBuilder PipeText = new StringBuilder();

        static Machine()
        {
            Directory.CreateDirectory(Root);
            // Relative file names used by the tests, such as the marker files and netsh-state.txt,
            // resolve inside Root.
            Environment.CurrentDirectory = Root;
            Environment.SetEnvironmentVariable("MONO_REGISTRY_PATH", Path.Combine(Root, "registry"));
            Environment.SetEnvironmentVariable("MONO_EVENTLOG_TYPE", "local:" + Path.Combine(Root, "eventlog"));
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", Path.Combine(Root, "data"));
            // Executables in the stubs folder are found ahead of the system's.
            Environment.SetEnvironmentVariable("PATH", Stubs + Path.PathSeparator + Environment.GetEnvironmentVariable("PATH"));
            Serilog.Log.Logger = new LoggerConfiguration().WriteTo.Sink(new ListSink()).CreateLogger();
            Application.SetUser("Everyone");
            // Listen never returns, so it runs on a background thread that does not keep the test
            // process alive.
            new Thread(() => PipeServer.Program.Listen(text =>
            {
                lock (PipeText)
                {
                    PipeText.Append(text);
                }
            })) { IsBackground = true }.Start();
        }

        /// <summary>
        /// Gives each test the registry, settings, config.json and Edge data of a freshly
        /// installed display app with one app installed, and the service's idle state.
        /// </summary>
        public static void Reset()
        {
            // The false argument means no exception when the key is absent, as on the first Reset.
            Registry.Users.DeleteSubKeyTree(Sid, false);
            // Creates the policy and app keys empty, so Value can open them even before the
            // service writes to them.
            Registry.Users.CreateSubKey(PolicyKey).Dispose();
            Registry.Users.CreateSubKey(AppKey).Dispose();
            // The single app of a fresh install. Its uninstall command only echoes.
            AddApp("Preinstalled", null, "echo preinstalled-removed");
            Settings.Default.secured_apps.Clear();
            Settings.Default.pending_quiet.Clear();
            Settings.Default.pending_manual.Clear();
            Settings.Default.apps_secured = false;
            // AppState's static flags outlive each test in this process, so they are put back to
            // the idle, not-yet-started state.
            AppState.isDisarmed = false;
            AppState.isStarting = true;
            Directory.CreateDirectory(Path.Combine(Profile, "AppData", "Roaming", "IxlaTiaDisplay4"));
            // Tests depend on these values: version 4.2.0, PIN 1234, and position P100 with
            // location L100 and key location-key-100, which PositionSyncTests also sends to the
            // position server stub.
            File.WriteAllText(Path.Combine(Profile, "AppData", "Roaming", "IxlaTiaDisplay4", "config.json"),
                "{\"App\":{\"Version\":\"4.2.0\"},\"Device\":{\"Position\":\"P100\",\"LocationID\":\"L100\",\"LocationKey\":\"location-key-100\"},\"Position\":{\"Manager\":{\"Pin\":\"1234\"}}}");
            Directory.CreateDirectory(Path.Combine(Profile, "AppData", "Local", "Microsoft", "Edge", "User Data", "Default"));
            // Drains the queue, so Logged sees only lines written during the current test.
            while (LogLines.TryDequeue(out _))
            {
            }
            lock (PipeText)
            {
                PipeText.Clear();
            }
        }

        /// <summary>
        /// A null command leaves that value out, while DisplayName is always set to name.
        /// </summary>
        public static void AddApp(string name, string quiet, string uninstall)
        {
            using (RegistryKey key = Registry.Users.CreateSubKey(AppsKey + @"\" + name))
            {
                key.SetValue("DisplayName", name);
                if (quiet != null) key.SetValue("QuietUninstallString", quiet);
                if (uninstall != null) key.SetValue("UninstallString", uninstall);
            }
        }

        /// <summary>
        /// Returns the value as stored, or null when the name is missing. The key itself must
        /// exist, or opened is null and GetValue throws.
        /// </summary>
        public static object Value(string key, string name)
        {
            using (RegistryKey opened = Registry.Users.OpenSubKey(key))
            {
                return opened.GetValue(name);
            }
        }

        public static bool Logged(string text)
        {
            // A substring match on the rendered message only, without level or timestamp.
            return LogLines.Any(line => line.Contains(text));
        }

        public static bool Piped(string text)
        {
            lock (PipeText)
            {
                return PipeText.ToString().Contains(text);
            }
        }

        /// <summary>
        /// Polls up to 150 times, 100 ms apart, so about 15 seconds. It then checks once more, and
        /// on failure the message carries the whole log.
        /// </summary>
        public static void WaitFor(Func<bool> condition, string what)
        {
            for (int i = 0; i < 150 && !condition(); i++)
            {
                Thread.Sleep(100);
            }
            Assert.True(condition(), "waited in vain for " + what + "; log: " + string.Join(" | ", LogLines));
        }

        /// <summary>
        /// Walks up from the test binaries folder to the first folder that has a stubs subfolder.
        /// If none exists, dir becomes null at the file-system root and Path.Combine throws.
        /// </summary>
        private static string FindStubs()
        {
            string dir = AppDomain.CurrentDomain.BaseDirectory;
            while (!Directory.Exists(Path.Combine(dir, "stubs")))
            {
                dir = Path.GetDirectoryName(dir);
            }
            return Path.Combine(dir, "stubs");
        }

        private class ListSink : ILogEventSink
        {
            /// <summary>
            /// RenderMessage fills the template's properties into the text, so Logged can match
            /// values such as app names.
            /// </summary>
            public void Emit(LogEvent logEvent)
            {
                LogLines.Enqueue(logEvent.RenderMessage());
            }
        }
    }
}
