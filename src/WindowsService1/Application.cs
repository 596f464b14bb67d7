/*
 * Resolves the user account the service acts for. GetUser reads the saved setting, and GetUserSid
 * converts that name into the SID used for HKEY_USERS paths elsewhere. SetUser fills the setting
 * only once, taking the name from a machine registry value first and from the service argument
 * second.
 */
using System;
using System.Security.Principal;
using Microsoft.Win32;
using WindowsService1.Properties;

namespace WindowsService1
{
    static class Application
    {
        public static string GetUser()
        {
            return Settings.Default.username;
        }

        /// <summary>
        /// Returns null when the name is empty or cannot be translated. Callers treat null as the
        /// SID not being found.
        /// </summary>
        public static string GetUserSid()
        {
            try
            {
                var userName = GetUser();

                if (String.IsNullOrEmpty(userName))
                {
                    throw new Exception("UserName is empty when requesting user sid");
                }

                NTAccount ntAccount = new NTAccount(userName);
                // Translate throws IdentityNotMappedException for an unknown account, which is
                // caught and returns null.
                SecurityIdentifier securityIdentifier = (SecurityIdentifier)ntAccount.Translate(typeof(SecurityIdentifier));
                return securityIdentifier.Value;
            }
            catch (Exception ex)
            {
                Log.Info(ex.Message);
                return null;
            }
        }

        /// <summary>
        /// Precedence is the saved setting, then the registry SCUser value, then the argument. For
        /// example, with no saved name and no registry value, an argument "kiosk" is saved and
        /// used. Failures go to the Windows event log, not Serilog.
        /// </summary>
        public static void SetUser(string usernameArg)
        {
            try
            {
                string saved_username = Settings.Default.username; // Correctly accessing app settings

                if (!String.IsNullOrEmpty(saved_username))
                {
                    return;
                }

                string script_username = GetUserConfiguredByScript();

                if (!String.IsNullOrEmpty(script_username))
                {
                    Settings.Default.username = script_username;
                    Settings.Default.Save();
                    return;
                }

                if (!String.IsNullOrEmpty(usernameArg))
                {
                    Settings.Default.username = usernameArg;
                    Settings.Default.Save();
                    return;
                }

                throw new Exception("Cannot find user in registry nor as service argument");
            }
            catch (Exception ex)
            {
                EventLogger.Error(ex.Message);
            }
        }

        private static string GetUserConfiguredByScript()
        {
            try
            {
                string registryPath = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall\SC";

                // Opened read-only from HKEY_LOCAL_MACHINE, so the value is shared by all users on
                // the machine.
                using (RegistryKey key = Registry.LocalMachine.OpenSubKey(registryPath))
                {
                    if (key != null)
                    {
                        // If the key exists but has no SCUser value, GetValue returns null and
                        // ToString throws. The catch then logs the error and returns "".
                        return key.GetValue("SCUser").ToString();
                    }
                    else
                    {
                        EventLogger.Info("Security script installation username not found on registry key");
                        return "";
                    }
                }
            }
            catch (Exception ex)
            {
                EventLogger.Error(ex.Message);
                return "";
            }
        }
    }
}
