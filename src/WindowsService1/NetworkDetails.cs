/*
 * Pairs a network interface with its DNS address strings. The constructor rejects a null
 * interface, and a null or empty DNS list, with ArgumentNullException.
 */
using System;
using System.Net.NetworkInformation;
using System.Collections.Generic;
using System.Linq;

namespace WindowsService1
{
    /// <summary>
    /// The checks run only in the constructor. The public setters can later assign any value.
    /// </summary>
    class NetworkDetails
    {
        public NetworkInterface NetworkInterface { get; set; }
        public List<string> DnsAddresses { get; set; }

        public NetworkDetails(NetworkInterface currInterface, List<string> dnsAddresses)
        {
            if (currInterface == null)
            {
                throw new ArgumentNullException(nameof(currInterface));
            }

            if (dnsAddresses == null || !dnsAddresses.Any())
            {
                throw new ArgumentNullException(nameof(dnsAddresses), "DNS addresses must not be null or empty.");
            }

            NetworkInterface = currInterface;
            DnsAddresses = dnsAddresses;
        }
    }
}
