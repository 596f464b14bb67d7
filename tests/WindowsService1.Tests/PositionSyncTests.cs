/*
 * Tests position sync in two parts. The first runs the PositionServer stub in-process on a free
 * loopback port, serving positions.json from the stubs folder, and points the position_info_url
 * setting at it before calling smApi.PositionInfoAsync. The second calls DnsConfig.Update and
 * checks the log and netsh-state.txt, which the tests expect only a netsh run to create.
 */
using System.IO;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Threading.Tasks;
using WindowsService1.Properties;
using Xunit;

namespace WindowsService1.Tests
{
    /// <summary>
    /// The ten-minute sync: position info from the position-info server (its stand-in on
    /// 127.0.0.1, with the positions of its data file), then the DNS update through netsh.
    /// </summary>
    public class PositionSyncTests
    {
        /// <summary>
        /// Relative, so it lies in the working folder that Machine sets to Root.
        /// </summary>
        private const string NetshState = "netsh-state.txt";

        public PositionSyncTests()
        {
            Machine.Reset();
            // Deleted before each test, so a file left by an earlier test cannot satisfy a check
            // or break the check for its absence.
            File.Delete(NetshState);
        }

        [Fact]
        public async Task Position_info_gives_display_dns_only_for_the_right_key()
        {
            // Port 0 makes the OS pick a free port. The port is released again before HttpListener
            // binds it.
            var port = new TcpListener(IPAddress.Loopback, 0);
            port.Start();
            string prefix = "http://127.0.0.1:" + ((IPEndPoint)port.LocalEndpoint).Port + "/";
            port.Stop();
            HttpListener server = PositionServer.Program.Start(prefix, Path.Combine(Machine.Stubs, "PositionServer", "positions.json"));
            Settings.Default["position_info_url"] = prefix + "vendor/api/?_op=position_info";
            try
            {
                // The two calls differ only in the key. The stub's hash of key, location and
                // position matches only for the key that positions.json holds for P100.
                ClientPositionConfiguration good = await new smApi().PositionInfoAsync("L100", "location-key-100", "P100");
                ClientPositionConfiguration wrong = await new smApi().PositionInfoAsync("L100", "wrong-key", "P100");

                // The expected values are the DisplayDs of P100 in positions.json, its fourth
                // entry included.
                Assert.Equal(new[] { "192.0.2.53", "192.0.2.54", "fd00::53", "" },
                    new[] { good.Display.Ssiddns1, good.Display.Ssiddns2, good.Display.Ssiddns3, good.Display.Ssiddns4 });
                // The stub answers the wrong hash with SUCCESS false, which is expected to give
                // null and the logged line.
                Assert.Null(wrong);
                Assert.True(Machine.Logged("op was not successfull"));
            }
            finally
            {
                // Closing the listener makes its thread's GetContext throw, and the thread
                // returns.
                server.Close();
            }
        }

        [Fact]
        public void Dns_update_sets_the_sent_servers_through_netsh()
        {
            // Two IPv4 servers and one IPv6 server. The IPv4 pair is expected on one line,
            // comma-joined, and the IPv6 server on its own line.
            DnsConfig.Update(new DisplayDs { Ssiddns1 = "192.0.2.153", Ssiddns2 = "192.0.2.154", Ssiddns3 = "fd00::153" });

            Machine.WaitFor(() => Machine.Logged("Dns Updated Succesfully."), "the DNS update");
            string[] state = File.ReadAllLines(NetshState);
            Assert.Contains(state, line => line.StartsWith("ipv4 ") && line.EndsWith(" 192.0.2.153,192.0.2.154"));
            Assert.Contains(state, line => line.StartsWith("ipv6 ") && line.EndsWith(" fd00::153"));
        }

        [Fact]
        public void Dns_update_runs_no_command_for_a_malformed_or_current_list()
        {
            // Needs a network interface that is up, is not loopback and has a DNS server.
            // Otherwise First throws before the update runs.
            string current = NetworkInterface.GetAllNetworkInterfaces()
                .First(n => n.OperationalStatus == OperationalStatus.Up && n.NetworkInterfaceType != NetworkInterfaceType.Loopback)
                .GetIPProperties().DnsAddresses.First().ToString();

            // 300 is outside the 0 to 255 range of an IPv4 octet.
            DnsConfig.Update(new DisplayDs { Ssiddns1 = "192.0.2.153", Ssiddns2 = "192.0.2.300" });
            DnsConfig.Update(new DisplayDs { Ssiddns1 = current });

            Machine.WaitFor(() => Machine.Logged("Invalid dns address: 192.0.2.300"), "the malformed address to be refused");
            Machine.WaitFor(() => Machine.Logged("DNS Config is uptodate"), "the current list to be kept");
            // Neither update may have run netsh.
            Assert.False(File.Exists(NetshState));
        }
    }
}
