/*
 * Static arm, disarm and idle state handling for the service, driven by two shared flags. OnStart
 * kills the touch-detection helper, unblocks registry tools, records the app version, snapshots
 * installed apps, connects the pipe and announces Service_Ready. OnReady clears isStarting. Until
 * then, GoTouchedMode and BackToIdle do nothing, and both also do nothing while disarmed.
 * GoTouchedMode sends Leave_Idle and blocks registry tools. BackToIdle sends Show_Idle, unblocks
 * registry tools, removes apps missing from the snapshot and deletes Edge data.
 */
using System;
using System.Diagnostics;
using System.Threading.Tasks;

namespace WindowsService1
{
    /// <summary>
    /// Derives from InstalledApps to reach the protected SecureInstalledApps method.
    /// </summary>
    class AppState : InstalledApps
    {
        public static bool isDisarmed = false;
        /// <summary>
        /// Starts true so that touch and idle events are ignored until OnReady runs.
        /// </summary>
        public static bool isStarting = true;

        public static readonly string DETECT_TOUCH_PROCESS_NAME = "DetectUserInteraction.exe";
        /// <summary>
        /// GetProcessesByName matches process names without the extension, which is the form this
        /// second constant provides.
        /// </summary>
        public static readonly string DETECT_TOUCH_PROCESS_ALT_NAME = "DetectUserInteraction";

        /// <summary>
        /// Re-snapshots installed apps before arming, so apps added while disarmed join the secured
        /// list and are not removed by a later BackToIdle.
        /// </summary>
        public static void WillArm ()
        {
            SecureInstalledApps(SecureType.Disarm);
            isDisarmed = false;
            RegistryAccess.SetArmed(1);
        }

        public static void OnUninstall ()
        {
            try
            {
                // The helper processes are stopped first, then the main task is deleted. Registry
                // tools are re-enabled before the service is stopped.
                StopProcess(DETECT_TOUCH_PROCESS_NAME);
                StopProcess(DETECT_TOUCH_PROCESS_ALT_NAME);
                Program.DeleteMainTask();
                RegistryAccess.EnableAccessForUser();
                Program.StopService();
            } catch (Exception e)
            {
                Log.Info("Couldnt finish uninstall duties: " + e.Message);
            }
        }

        /// <summary>
        /// Returns true when at least one matching process exists and all of them were killed.
        /// Returns false when none was found or when a Kill call throws, which also stops the loop.
        /// </summary>
        private static bool StopProcess(string processName)
        {
            try
            {
                Process[] processesByName = Process.GetProcessesByName(processName);

                if (processesByName.Length > 0)
                {
                    foreach (Process process in processesByName)
                    {
                        process.Kill();
                        Log.Info("Success Killing " + processName);
                    }
                    return true;
                }
                else
                {
                    Log.Info("No processes with the name '" + processName + "' found.");
                }
            }
            catch (Exception ex)
            {
                Log.Info("Error stopping process '" + processName + "': " + ex.Message);
            }

            return false;
        }

        public static void WillDisarm()
        {
            isDisarmed = true;
            RegistryAccess.SetArmed(0);
            RegistryAccess.EnableAccessForUser();
        }

        public static void BackToIdle()
        {
            if (!isDisarmed && !isStarting)
            {
                WinUtils.PipeClient.Send(WinUtils.PipeClient.Cmd.Show_Idle);
                RegistryAccess.EnableAccessForUser();
                InstalledApps.DeleteNewInstalled();
                InstalledApps.DeleteEdgeData();
            }
        }

        /// <summary>
        /// This is async void. The flags are reset before the await, so events that arrive during
        /// startup are already gated by isStarting.
        /// </summary>
        public static async void OnStart ()
        {
            StopProcess(DETECT_TOUCH_PROCESS_NAME);
            StopProcess(DETECT_TOUCH_PROCESS_ALT_NAME);
            isDisarmed = false;
            isStarting = true;
            RegistryAccess.EnableAccessForUser();
            RegistryAccess.SetAppVersion();
            // Records the current uninstall keys as the baseline that DeleteNewInstalled compares
            // against later.
            SecureInstalledApps(SecureType.AppInitialization);
            await WinUtils.PipeClient.Start();
            // Runs after Start completes. If that connection failed, Send tries to reconnect once
            // more.
            WinUtils.PipeClient.Send(WinUtils.PipeClient.Cmd.Service_Ready);
        }

        public static void OnReady ()
        {
            isStarting = false;
        }

        public static void OnElectronAppExit ()
        {
            Log.Info("Electron app was closed...");
            isDisarmed = false;
            RegistryAccess.EnableAccessForUser();
        }

        public static void GoTouchedMode ()
        {
            if (!isDisarmed && !isStarting)
            {
                WinUtils.PipeClient.Send(WinUtils.PipeClient.Cmd.Leave_Idle);
                RegistryAccess.BlockAccessForUser();
            }
        }

        /// <summary>
        /// Returns true regardless of whether HourCheckup itself succeeded.
        /// </summary>
        public static async Task<bool> EveryHourCheckup ()
        {
            await UninstallQueue.HourCheckup();
            return true;
        }
    }
}
