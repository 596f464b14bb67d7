using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.Win32;
using WindowsService1.Properties;
using Xunit;

namespace WindowsService1.Tests
{
    /// <summary>
    /// The control codes 128 to 170 and the hourly checkup, as Service2.OnCustomCommand and its
    /// timer hand them to AppState.
    /// </summary>
    public class AppStateTests
    {
        /// <summary>
        /// Browser data under the test profile. Reset creates it with a Default subfolder, so when
        /// the folder is gone the idle cleanup has run.
        /// </summary>
        private static readonly string EdgeData = Path.Combine(Machine.Profile, "AppData", "Local", "Microsoft", "Edge", "User Data");

        /// <summary>
        /// xUnit builds a new instance for each test, so every test starts from Reset: fresh
        /// registry keys, cleared settings, the standard config.json, the EdgeData folder, and
        /// empty log and pipe text.
        /// </summary>
        public AppStateTests()
        {
            Machine.Reset();
        }

        [Fact]
        public void AppStart_unlocks_writes_version_secures_apps_and_reports_ready()
        {
            // Blocks first, so the 0 asserted below shows that OnStart undid the block.
            RegistryAccess.BlockAccessForUser();

            AppState.OnStart();

            // "4.2.0" and "1234" are the App.Version and Position.Manager.Pin that Reset writes
            // into config.json.
            Assert.Equal("4.2.0", Machine.Value(Machine.AppKey, "AppVersion"));
            Assert.Equal("1234", GetJson.GetClientConfiguration().Position.Manager.Pin);
            Assert.Equal(0, Machine.Value(Machine.PolicyKey, "DisableRegistryTools"));
            // Reset registers the one app "Preinstalled". Lower-casing keeps the check independent
            // of the case in which secured_apps stores names.
            Assert.Contains("preinstalled", Settings.Default.secured_apps.Cast<string>().Select(app => app.ToLower()));
            // The pipe text is filled by the listener's own threads, so the message can arrive
            // after OnStart returns. WaitFor polls for it.
            Machine.WaitFor(() => Machine.Piped("Service_Ready"), "Service_Ready on the pipe");
        }

        [Fact]
        public void Disarm_clears_armed_and_unlocks()
        {
            RegistryAccess.SetArmed(1);
            RegistryAccess.BlockAccessForUser();

            AppState.WillDisarm();

            Assert.Equal(0, Machine.Value(Machine.AppKey, "IsArmed"));
            Assert.Equal(0, Machine.Value(Machine.PolicyKey, "DisableRegistryTools"));
        }

        /// <summary>
        /// Secured at arm, the app added while disarmed must survive the idle cleanup that removes
        /// apps added while armed.
        /// </summary>
        [Fact]
        public void Arm_secures_apps_added_while_disarmed_so_idle_keeps_them()
        {
            AppState.OnStart();
            AppState.WillDisarm();
            // Its quiet uninstall would create the marker file, so the file's absence below shows
            // the app was never uninstalled.
            Machine.AddApp("AddedWhileDisarmed", "echo removed > disarmed-app-removed.txt", null);

            AppState.WillArm();
            AppState.OnReady();
            AppState.BackToIdle();

            Assert.Equal(1, Machine.Value(Machine.AppKey, "IsArmed"));
            Assert.True(Machine.Logged("New app installed by the user on disarm"));
            // Waits for the EdgeData wipe as the sign that BackToIdle's cleanup has finished
            // before the marker file is checked.
            Machine.WaitFor(() => !Directory.Exists(EdgeData), "the idle cleanup");
            Assert.False(File.Exists("disarmed-app-removed.txt"));
            Assert.Empty(Settings.Default.pending_quiet);
        }

        [Fact]
        public void Touch_after_ready_leaves_idle_and_locks()
        {
            // OnReady comes first, because, as the next test shows, a touch before OnReady does
            // not lock.
            AppState.OnReady();

            AppState.GoTouchedMode();

            Assert.Equal(1, Machine.Value(Machine.PolicyKey, "DisableRegistryTools"));
            Machine.WaitFor(() => Machine.Piped("Leave_Idle"), "Leave_Idle on the pipe");
        }

        [Fact]
        public void Ready_starts_touch_handling_that_app_start_stops()
        {
            AppState.OnStart();
            AppState.GoTouchedMode();
            // After OnStart alone, a touch leaves the registry tools unblocked.
            Assert.Equal(0, Machine.Value(Machine.PolicyKey, "DisableRegistryTools"));

            AppState.OnReady();
            AppState.GoTouchedMode();

            Assert.Equal(1, Machine.Value(Machine.PolicyKey, "DisableRegistryTools"));
        }

        [Fact]
        public void Touch_and_idle_do_nothing_while_disarmed()
        {
            AppState.OnReady();
            AppState.WillDisarm();
            Machine.AddApp("AddedWhileDisarmed", "echo removed > disarmed-app-removed.txt", null);

            AppState.GoTouchedMode();
            AppState.BackToIdle();

            // Each check is one of the effects a touch or an idle would have while armed: the
            // lock, the EdgeData wipe, queued uninstalls and pipe messages.
            Assert.Equal(0, Machine.Value(Machine.PolicyKey, "DisableRegistryTools"));
            Assert.True(Directory.Exists(EdgeData));
            Assert.Empty(Settings.Default.pending_quiet);
            Assert.False(Machine.Piped("Leave_Idle") || Machine.Piped("Show_Idle"));
        }

        [Fact]
        public void Idle_uninstalls_apps_added_while_armed_and_wipes_edge_data()
        {
            AppState.OnStart();
            AppState.OnReady();
            // The quiet uninstalls sleep first: Mono, unlike Windows, fails to name a process that
            // exits while the Edge wipe lists processes.
            Machine.AddApp("QuietApp", "sleep 1 && echo removed > quiet-app-removed.txt", "quiet-app-setup.exe /uninstall");
            // With only an UninstallString, the app is expected to be queued in pending_manual,
            // not run.
            Machine.AddApp("ManualApp", null, "manual-app-setup.exe /uninstall");
            // Has no uninstall string, so nothing is expected to run or be queued for it.
            Machine.AddApp("AppWithoutUninstall", null, null);
            Machine.AddApp("NamelessApp", "sleep 1 && echo removed > nameless-app-removed.txt", null);
            // Without DisplayName, the app's quiet uninstall is still expected to run, as the wait
            // for its marker file below shows.
            using (RegistryKey key = Registry.Users.OpenSubKey(Machine.AppsKey + @"\NamelessApp", true))
            {
                key.DeleteValue("DisplayName");
            }

            AppState.BackToIdle();

            Machine.WaitFor(() => Machine.Logged("QuietApp uninstalled successfully"), "the quiet uninstall");
            Assert.True(File.Exists("quiet-app-removed.txt"));
            Machine.WaitFor(() => File.Exists("nameless-app-removed.txt"), "the nameless app's uninstall");
            // Both quiet uninstalls succeed, so none of them is left pending.
            Assert.Empty(Settings.Default.pending_quiet);
            Assert.Equal(new[] { "manual-app-setup.exe /uninstall" }, Settings.Default.pending_manual.Cast<string>());
            Assert.False(Directory.Exists(EdgeData));
            Machine.WaitFor(() => Machine.Piped("Show_Idle"), "Show_Idle on the pipe");
        }

        [Fact]
        public void App_exit_rearms_and_unlocks()
        {
            AppState.WillDisarm();
            RegistryAccess.BlockAccessForUser();

            AppState.OnElectronAppExit();

            // isDisarmed is a static field of AppState, read here directly.
            Assert.False(AppState.isDisarmed);
            Assert.Equal(0, Machine.Value(Machine.PolicyKey, "DisableRegistryTools"));
        }

        [Fact]
        public async Task Hourly_checkup_keeps_only_failing_pending_uninstalls()
        {
            // Three outcomes. The echo succeeds, the ls exits nonzero, and the sleep outlasts the
            // timeout.
            Settings.Default.pending_quiet.Add("echo removed > hourly-removed.txt");
            Settings.Default.pending_quiet.Add("ls /no/such/uninstaller");
            // Outlasts the 30-second timeout of an uninstall.
            Settings.Default.pending_quiet.Add("sleep 40");

            await AppState.EveryHourCheckup();

            Assert.True(File.Exists("hourly-removed.txt"));
            // Only the succeeding command is removed. The two failures stay, in their original
            // order.
            Assert.Equal(new[] { "ls /no/such/uninstaller", "sleep 40" }, Settings.Default.pending_quiet.Cast<string>());
        }
    }
}
