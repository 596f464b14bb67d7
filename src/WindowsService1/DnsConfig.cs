using Microsoft.Win32.TaskScheduler;
using Newtonsoft.Json;
using System;
using System.Diagnostics;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using System.Collections.Generic;
using System.Net.NetworkInformation;

namespace WindowsService1
{
    /// <summary>
    /// Compares the active adapter's DNS servers with the ones sent by the server and rewrites them
    /// through netsh when any sent server is missing.
    /// </summary>
    class DnsConfig
    {
        /// <summary>
        /// Returns to the caller at the first await. Every failure ends in the catch below and is
        /// only logged, never rethrown.
        /// </summary>
        public static async void Update(DisplayDs displaySettings)
        {
            try
            {
                // GetCurrentDns gives null when no adapter is up, when the adapter has no DNS
                // servers, or on any error; each case stops the update here.
                NetworkDetails currentNetwork = GetCurrentDns() ?? throw new Exception("Could not get current Dns Configuration");

                List<string> dnsConfigFromServer = new List<string>();

                // Empty slots are skipped, so the comparison and the logged target list cover only
                // the servers actually sent.
                if (!string.IsNullOrEmpty(displaySettings.Ssiddns1)) dnsConfigFromServer.Add(displaySettings.Ssiddns1);
                if (!string.IsNullOrEmpty(displaySettings.Ssiddns2)) dnsConfigFromServer.Add(displaySettings.Ssiddns2);
                if (!string.IsNullOrEmpty(displaySettings.Ssiddns3)) dnsConfigFromServer.Add(displaySettings.Ssiddns3);
                if (!string.IsNullOrEmpty(displaySettings.Ssiddns4)) dnsConfigFromServer.Add(displaySettings.Ssiddns4);

                // This is a membership check only: order and extra current servers are ignored.
                // Current "a,b" against sent "b" counts as up to date, and an empty sent list
                // always does.
                bool upToDate = dnsConfigFromServer.All(s => currentNetwork.DnsAddresses.Contains(s));

                string oldDnsConfig = string.Join(",", currentNetwork.DnsAddresses);
                string newDnsConfig = string.Join(",", dnsConfigFromServer);

                if (!upToDate)
                {
                    Log.Info("Will Update DNS");
                    Log.Info("From " + oldDnsConfig);
                    Log.Info("To " + newDnsConfig);

                    // A false result becomes an exception, so the success line is logged only when
                    // validation passed.
                    bool success = await SetDnsAddresses(currentNetwork.NetworkInterface, displaySettings);

                    if (!success)
                    {
                        throw new Exception("Could not update dns..");
                    }

                    Log.Info("Dns Updated Succesfully.");
                }
                else
                {
                    Log.Info("DNS Config is uptodate: " + oldDnsConfig + "-" + newDnsConfig);
                }
            }
            catch (Exception ex)
            {
                Log.Info(ex.Message);
                return;
            }
        }
        /// <summary>
        /// All four entries are validated before any netsh call, so one malformed address leaves
        /// the adapter untouched. Failures return false instead of throwing.
        /// </summary>
        private static async Task<bool> SetDnsAddresses(NetworkInterface networkInterface, DisplayDs dnsAddresses)
        {
            try
            {
                // Other adapter types are rejected here; the catch turns this into a false result.
                if (networkInterface.NetworkInterfaceType != NetworkInterfaceType.Ethernet &&
                    networkInterface.NetworkInterfaceType != NetworkInterfaceType.Wireless80211)
                {
                    throw new Exception("Unsupported network interface type.");
                }

                foreach (string address in new[] { dnsAddresses.Ssiddns1, dnsAddresses.Ssiddns2, dnsAddresses.Ssiddns3, dnsAddresses.Ssiddns4 })
                {
                    // Empty entries are allowed; a non-empty entry must parse as an IP address
                    // literal.
                    if (!string.IsNullOrEmpty(address) && !IPAddress.TryParse(address, out IPAddress parsedAddress))
                    {
                        throw new Exception("Invalid dns address: " + address);
                    }
                }

                // "set ... source=static" replaces the server list and "add ... index=2" appends a
                // second entry, so each set must run before its add. A failed command only skips
                // its log line.
                if (!string.IsNullOrEmpty(dnsAddresses.Ssiddns1))
                {
                    bool success = await TerminalExecutor.ExecuteCommandAsync($"netsh interface ipv4 set dns name=\"{networkInterface.Name}\" source=static address={dnsAddresses.Ssiddns1}");
                    if (success) Log.Info($"ipv4 primary dns was successfully set to {dnsAddresses.Ssiddns1}");
                }

                if (!string.IsNullOrEmpty(dnsAddresses.Ssiddns2))
                {
                    bool success = await TerminalExecutor.ExecuteCommandAsync($"netsh interface ipv4 add dns name=\"{networkInterface.Name}\" addr={dnsAddresses.Ssiddns2} index=2");
                    if (success) Log.Info($"ipv4 secondary dns was successfully set to {dnsAddresses.Ssiddns2}");
                }

                if (!string.IsNullOrEmpty(dnsAddresses.Ssiddns3))
                {
                    bool success = await TerminalExecutor.ExecuteCommandAsync($"netsh interface ipv6 set dns name=\"{networkInterface.Name}\" source=static address={dnsAddresses.Ssiddns3}");
                    if (success) Log.Info($"ipv6 primary dns was successfully set to {dnsAddresses.Ssiddns3}");
                }

                if (!string.IsNullOrEmpty(dnsAddresses.Ssiddns4))
                {
                    bool success = await TerminalExecutor.ExecuteCommandAsync($"netsh interface ipv6 add dns name=\"{networkInterface.Name}\" addr={dnsAddresses.Ssiddns4} index=2");
                    if (success) Log.Info($"ipv6 secondary dns was successfully set to {dnsAddresses.Ssiddns4}");
                }

                // True means validation passed and the commands ran, not that each netsh call
                // succeeded.
                return true;
            }
            catch (Exception ex)
            {
                Log.Info(ex.Source + ": " + ex.Message + ex.StackTrace);
                return false;
            }
        }
        /// <summary>
        /// Resets the adapter's DNS servers through PowerShell, addressing it by its IPv4 interface
        /// index. Any stderr output becomes an exception.
        /// </summary>
        private static void ResetDns(NetworkInterface networkInterface)
        {
            Log.Info("ResetDns: Active network adapter: " + networkInterface.Name);

            Process process = new Process();
            ProcessStartInfo psi = new ProcessStartInfo()
            {
                FileName = "powershell.exe",
                Arguments = string.Format("Set-DnsClientServerAddress -InterfaceIndex {0} -ResetServerAddresses", networkInterface.GetIPProperties().GetIPv4Properties().Index),

                RedirectStandardOutput = false,
                UseShellExecute = false,
                RedirectStandardError = true,
                CreateNoWindow = true
            };

            process.StartInfo = psi;
            process.Start();
            // Reading stderr to the end blocks until the process closes it. Stdout is not
            // redirected.
            string errors = process.StandardError.ReadToEnd();
            if (!string.IsNullOrEmpty(errors))
            {
                Log.Info("Error while reseting DNS");
                throw new Exception(errors);
            };
        }
        /// <summary>
        /// Returns the active adapter with its DNS servers as strings, or null when it has none or
        /// anything throws.
        /// </summary>
        private static NetworkDetails GetCurrentDns()
        {
            try
            {
                NetworkInterface activeNetwork = GetActiveNetworkInterface() ?? throw new Exception("Could not find current network interface");
                IPInterfaceProperties ipInterfaceProperties = activeNetwork.GetIPProperties();

                if (ipInterfaceProperties.DnsAddresses.Count > 0)
                {
                    var ips = ipInterfaceProperties.DnsAddresses.ToList().Select(s => s.ToString()).ToList();
                    return new NetworkDetails(activeNetwork, ips);
                }
                return null;
            }
            catch
            {
                return null;
            }
        }
        /// <summary>
        /// Takes the first interface that is up and is neither loopback nor tunnel, in enumeration
        /// order. With several adapters up, that order decides which one is chosen. Null when none
        /// qualifies.
        /// </summary>
        private static NetworkInterface GetActiveNetworkInterface()
        {
            NetworkInterface[] interfaces = NetworkInterface.GetAllNetworkInterfaces();

            foreach (NetworkInterface networkInterface in interfaces)
            {
                if (networkInterface.OperationalStatus == OperationalStatus.Up &&
                    networkInterface.NetworkInterfaceType != NetworkInterfaceType.Loopback &&
                    networkInterface.NetworkInterfaceType != NetworkInterfaceType.Tunnel)
                {
                    return networkInterface;
                }
            }

            return null;
        }
    }
}
