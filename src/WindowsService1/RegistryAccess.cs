/*
 * Reads and writes per-user registry data under HKEY_USERS for the configured user's SID. Each
 * method resolves the SID and user name, opens a subkey and either lists uninstall entries, reads
 * an app's uninstall strings, or writes a value. Keys are only opened and never created, so a
 * missing key is logged and nothing is written. Every failure becomes a logged exception, with
 * null returned where a result is expected.
 */
using System;
using Microsoft.Win32;


namespace WindowsService1
{
    class RegistryAccess
    {
        /// <summary>
        /// Resolved under HKEY_USERS for the user's SID, so only per-user install entries are
        /// listed, not the machine-wide ones in HKEY_LOCAL_MACHINE.
        /// </summary>
        private static readonly string APPS_INSTALLED_KEY = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall";
        /// <summary>
        /// Windows policy key where DisableRegistryTools set to 1 blocks the registry editor for
        /// that user and 0 allows it.
        /// </summary>
        private static readonly string REGISTRY_INFO = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Policies\System";
        /// <summary>
        /// The app's own per-user key, holding the IsArmed and AppVersion values written below.
        /// </summary>
        private static readonly string REGISTRY_APP = @"SOFTWARE\ValsaZo\IxlaTiaDisplay4";

        /// <summary>
        /// Returns the subkey names, or null on any failure. An empty key is treated as an error,
        /// so callers never receive an empty array.
        /// </summary>
        public static string[] GetInstalledAppsKeys()
        {
            try
            {
                string sid = Application.GetUserSid();
                string user = Application.GetUser();

                if (!String.IsNullOrEmpty(sid) && !String.IsNullOrEmpty(user))
                {
                    // The path is the SID, a backslash, then the relative path, opened read-only.
                    using (RegistryKey key = Registry.Users.OpenSubKey(sid + @"\" + APPS_INSTALLED_KEY))
                    {
                        if (key != null)
                        {
                            string[] subKeyNames = key.GetSubKeyNames();
                            if (subKeyNames.Length > 0)
                            {
                                return subKeyNames;
                            }
                            else
                            {
                                throw new Exception("No subkeys found under the specified registry path.");
                            }
                        }
                        else
                        {
                            throw new Exception("Registry key not found for the user '" + user + "'.");
                        }
                    }
                }
                else
                {
                    throw new Exception("User '" + user + "' sid not found.");
                }

            }
            catch (Exception ex)
            {
                Log.Info(ex.Message);
                return null;
            }
        }

        /// <summary>
        /// Opens the policy key writable and stores 1 as a DWORD. It has no effect when the key
        /// does not already exist for that user.
        /// </summary>
        public static void BlockAccessForUser ()
        {         
            try
            {
                string sid = Application.GetUserSid();
                string user = Application.GetUser();

                if (!String.IsNullOrEmpty(sid) && !String.IsNullOrEmpty(user))
                {
                    using (RegistryKey key = Registry.Users.OpenSubKey(sid + @"\" + REGISTRY_INFO, true))
                    {
                        if (key != null)
                        {
                            key.SetValue("DisableRegistryTools", 1);
                            Log.Info("Registry Disabled Succesfully");
                        }
                        else
                        {
                            throw new Exception("Registry key not found for the user '" + user + "'.");
                        }
                    }
                } else
                {
                    throw new Exception("User '" + user + "' sid not found.");
                }
            }
            catch (Exception ex)
            {
                Log.Info(ex.Message);
            }
        }

        /// <summary>
        /// Mirrors BlockAccessForUser by writing 0. AppState calls it on start, disarm, idle,
        /// Electron app exit and uninstall.
        /// </summary>
        public static void EnableAccessForUser ()
        {
            try
            {
                string sid = Application.GetUserSid();
                string user = Application.GetUser();

                if (!String.IsNullOrEmpty(sid) && !String.IsNullOrEmpty(user))
                {
                    using (RegistryKey key = Registry.Users.OpenSubKey(sid + @"\" + REGISTRY_INFO, true))
                    {
                        if (key != null)
                        {
                            key.SetValue("DisableRegistryTools", 0);
                            Log.Info("Registry Enabled Succesfully");
                        }
                        else
                        {
                            throw new Exception("Registry key not found for the user '" + user + "'.");
                        }
                    }
                }
                else
                {
                    throw new Exception("User '" + user + "' sid not found.");
                }
            }
            catch (Exception ex)
            {
                Log.Info(ex.Message);
            }
        }

        /// <summary>
        /// The value is stored unchanged. AppState passes 1 when arming and 0 when disarming.
        /// </summary>
        public static void SetArmed (int isArmed)
        {
            try
            {
                string sid = Application.GetUserSid();
                string user = Application.GetUser();

                if (!String.IsNullOrEmpty(sid) && !String.IsNullOrEmpty(user))
                {
                    using (RegistryKey key = Registry.Users.OpenSubKey(sid + @"\" + REGISTRY_APP, true))
                    {
                        if (key != null)
                        {
                            key.SetValue("IsArmed", isArmed);
                        }
                        else
                        {
                            throw new Exception("Registry key not found for the user '" + user + "'.");
                        }
                    }
                }
                else
                {
                    throw new Exception("User '" + user + "' sid not found.");
                }
            }
            catch (Exception ex)
            {
                Log.Info(ex.Message);
            }
        }

        /// <summary>
        /// The configuration is validated before the SID is checked, so a missing config file, App
        /// section or version stops here. The version is stored as a string value.
        /// </summary>
        public static void SetAppVersion ()
        {
            try
            {
                string user = Application.GetUser();
                string sid = Application.GetUserSid();
                // GetJson has already logged its own error, so a missing file produces two log
                // lines.
                var json = GetJson.GetClientConfiguration() ?? throw new Exception("Set App Version in Registry: Client configuration is null");
                var configApp = json.App ?? throw new Exception("Set App Version in Registry: Client App Configuration is null");

                if (String.IsNullOrEmpty(json.App.Version))
                {
                    throw new Exception("Set App Version in Registry: Client App Version is null");
                }

                if (!String.IsNullOrEmpty(sid) && !String.IsNullOrEmpty(user))
                {
                    using (RegistryKey key = Registry.Users.OpenSubKey(sid + @"\" + REGISTRY_APP, true))
                    {
                        if (key != null)
                        {
                            key.SetValue("AppVersion", json.App.Version);
                            Log.Info("App Version Configured Succesfully on Registry");
                        }
                        else
                        {
                            throw new Exception("Registry key not found for the user '" + user + "'.");
                        }
                    }
                }
                else
                {
                    throw new Exception("User '" + user + "' sid not found.");
                }
            }
            catch (Exception ex)
            {
                Log.Info(ex.Message);
            }
        }

        /// <summary>
        /// Prefers QuietUninstallString and returns it as Quiet. Otherwise it falls back to
        /// UninstallString as RequiredInteraction. With neither, or with a missing key, it logs and
        /// returns null. appName is null when DisplayName is absent.
        /// </summary>
        public static uninstallCommand GetUninstallCommandByAppRegistryKey (string appKey)
        {
            try
            {
                string sid = Application.GetUserSid();
                string user = Application.GetUser();

                if (!String.IsNullOrEmpty(sid) && !String.IsNullOrEmpty(user))
                {
                    // appKey is appended as a subkey name under the uninstall path, so it must be
                    // one of the names from GetInstalledAppsKeys.
                    using (RegistryKey key = Registry.Users.OpenSubKey(sid + @"\" + APPS_INSTALLED_KEY + @"\" + appKey))
                    {
                        if (key != null)
                        {
                            string quiet = key.GetValue("QuietUninstallString")?.ToString();
                            string app = key.GetValue("DisplayName")?.ToString();

                            if (!string.IsNullOrEmpty(quiet))
                            {
                                return new uninstallCommand(quiet, uninstallCommand.UninstallType.Quiet, app);
                            }
                            else
                            {
                                string uninstall = key.GetValue("UninstallString")?.ToString();

                                if (string.IsNullOrEmpty(uninstall))
                                {
                                    throw new Exception("No explicit uninstall command found in registry");
                                }

                                return new uninstallCommand(uninstall, uninstallCommand.UninstallType.RequiredInteraction, app);
                            }
                        }
                        else
                        {
                            throw new Exception("Registry key not found for the user '" + user + "'.");
                        }
                    }
                }
                else
                {
                    throw new Exception("User '" + user + "' sid not found.");
                }
            } 
            catch (Exception ex)
            {
                Log.Info(ex.Message);
                return null;
            }

            
        }

    }
}
