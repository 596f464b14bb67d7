/*
 * Keeps a snapshot of the user's uninstall registry subkey names in the secured_apps setting, with
 * apps_secured recording whether the last snapshot succeeded. DeleteNewInstalled compares the
 * current keys to that snapshot and handles each new app's uninstall command. Quiet commands are
 * queued and run. Interactive commands are only recorded in pending_manual. DeleteEdgeData kills
 * Edge and deletes the user's Edge profile folder.
 */
using System;
using System.Diagnostics;
using WindowsService1.Properties;
using System.IO;

namespace WindowsService1
{
    class InstalledApps
    {
        protected enum SecureType
        {
            Disarm,
            AppInitialization
        }

        /// <summary>
        /// Only ever adds names, so an app once secured stays secured. Settings are saved in the
        /// finally block even on failure, which persists apps_secured as false.
        /// </summary>
        protected static void SecureInstalledApps(SecureType type)
        {
            try
            {
                string[] installedAppKeys = RegistryAccess.GetInstalledAppsKeys();

                if (installedAppKeys != null && installedAppKeys.Length != 0)
                {
                    // Iterar todos os subkeys e verificar se o nome deles já foi adicionado na lista de apps seguros
                    foreach (string subkeyName in installedAppKeys)
                    {
                        // Conferir se a apps seguros é null e se o app atual não foi seguro
                        var securedApps = Settings.Default.secured_apps;

                        // If secured_apps is null, nothing is added, yet apps_secured still
                        // becomes true.
                        if (securedApps != null && !securedApps.Contains(subkeyName))
                        {
                            securedApps.Add(subkeyName);

                            if (type == SecureType.Disarm)
                                Log.Info("New app installed by the user on disarm: " + subkeyName);
                            else
                                Log.Info("New app detected in initialization: " + subkeyName);
                        }
                    }

                    Settings.Default.apps_secured = true;
                }
                else
                {
                    // A null key list from a registry error and an empty list are both treated as
                    // a failed snapshot.
                    throw new Exception(String.Format("Could not get installed apps keys from  registry when trying to secure apps for type {0}", type));
                }
            }
            catch (Exception ex)
            {
                Settings.Default.apps_secured = false;
                Log.Info("Error securing apps" + ex.Message);
            }
            finally
            {
                Settings.Default.Save();
            }
        }

        /// <summary>
        /// This is async void, so BackToIdle continues without waiting for the uninstalls to
        /// finish.
        /// </summary>
        public static async void DeleteNewInstalled ()
        {
            try
            {
                // Refuses to act unless the last snapshot succeeded. This keeps a failed snapshot
                // from making every installed app look new.
                if (Settings.Default.apps_secured)
                {

                    string[] intalledAppKeys = RegistryAccess.GetInstalledAppsKeys();

                    if (intalledAppKeys != null && intalledAppKeys.Length != 0)
                    {
                        var securedApps = Settings.Default.secured_apps;

                        foreach (string appKey in intalledAppKeys)
                        {
                            if (securedApps != null && !securedApps.Contains(appKey))
                            {
                                uninstallCommand uninstallation = RegistryAccess.GetUninstallCommandByAppRegistryKey(appKey);

                                if (uninstallation != null)
                                {
                                    if (uninstallation.type == uninstallCommand.UninstallType.Quiet)
                                    {
                                        UninstallQueue.EnqueueCommand(uninstallation);
                                    } else if (!Settings.Default.pending_manual.Contains(uninstallation.command))
                                    {
                                        Settings.Default.pending_manual.Add(uninstallation.command);
                                    }
                                } else
                                {
                                    Log.Info("Could not found uninstall command for appkey: " + appKey);
                                }
                            }
                        }
                    }

                    // Drains whatever is queued, including when no new keys were found on this
                    // pass.
                    await UninstallQueue.ExecuteCommands();
                }
                else
                {
                    throw new Exception("Apps hasnt been secured since app startup...");
                }
            }
            catch (Exception ex)
            {
                Log.Info(ex.Message);
            }
        }

        /// <summary>
        /// Each Edge process is killed and awaited so its files are released before the delete. The
        /// first exception, such as a missing profile folder, stops the remaining steps and is
        /// logged.
        /// </summary>
        public static void DeleteEdgeData ()
        {
            Process[] processes = Process.GetProcesses();

            try
            {
                foreach (Process p in processes)
                {
                    if (p.ProcessName == "msedge")
                    {
                        p.Kill();
                        p.WaitForExit();
                    }
                }

                string dataPath = Path.Combine(@"C:\Users\" + Application.GetUser(),
                                    @"AppData\Local\Microsoft\Edge\User Data");

                Directory.Delete(dataPath, true);
            }
            catch (Exception ex)
            {
                Log.Info(ex.Source + ": " + ex.Message + ex.StackTrace);
            }
        }
    }

}
