using System;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;

namespace lanmeRix.Core
{
    /// <summary>
    /// Name resolution of a server host for the IPv4-only connections to it.
    /// </summary>
    internal static class HostCheck
    {
        internal sealed class ResolvedHost
        {
            public ResolvedHost(IPAddress address)
            {
                Address = address;
            }

            /// <summary>The IPv4 address to connect to, or null when there is none.</summary>
            public IPAddress Address { get; }
        }

        /// <summary>The host itself when it is an IPv4 literal, else the first IPv4 address of
        /// a DNS look-up; a null Address when there is none or the look-up fails.</summary>
        public static async Task<ResolvedHost> ResolveAsync(string host)
        {
            if (IPAddress.TryParse(host, out IPAddress literal) && literal.AddressFamily == AddressFamily.InterNetwork)
                return new ResolvedHost(literal);
            try
            {
                IPAddress[] addresses = await Dns.GetHostAddressesAsync(host).ConfigureAwait(false);
                return new ResolvedHost(addresses.FirstOrDefault(a => a.AddressFamily == AddressFamily.InterNetwork));
            }
            catch (Exception e) when (e is SocketException || e is ArgumentException)
            {
                return new ResolvedHost(null);
            }
        }
    }
}
