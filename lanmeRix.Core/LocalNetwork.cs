using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;

namespace lanmeRix.Core
{
    /// <summary>
    /// Local IP addresses for the server (LAN). Pure logic, no file
    /// dialogs, so it is testable on its own.
    /// </summary>
    public static class LocalNetwork
    {
        /// <summary>
        /// Adapter names and descriptions hinting at virtual bridges (WSL, Hyper-V,
        /// VMware, VPN) that must not automatically win against the real LAN address.
        /// </summary>
        private static readonly string[] VirtualAdapterHints =
        {
            "virtual",
            "vmware",
            "virtualbox",
            "hyper-v",
            "vethernet",
            "tap",
            "vpn",
            "wireguard",
            "loopback",
            "hamachi",
            "zerotier",
            "radmin"
        };

        /// <summary>
        /// All usable IPv4 addresses for the picker, the recommendation first.
        /// </summary>
        public static List<AddressCandidate> ListAdapters()
        {
            // Link-local and loopback addresses are dropped before ranking, so they never reach
            // the picker. An empty list means no usable IPv4 address.
            var candidates = EnumerateCandidates().Where(c => IsUsable(c.Address)).ToList();
            var best = PickBest(candidates);
            // Only the recommendation moves to the front; the others keep adapter enumeration
            // order.
            if (best != null)
            {
                candidates.Remove(best);
                candidates.Insert(0, best);
            }
            return candidates;
        }

        /// <summary>
        /// Which of the currently usable addresses to preselect: the one saved earlier
        /// if it is still there, otherwise the best guess.
        /// </summary>
        public static AddressCandidate Choose(IEnumerable<AddressCandidate> adapters, string savedAddress)
        {
            var list = adapters.ToList();
            // The saved address is matched by its string form, so a null or vanished saved address
            // falls through to the best guess. An empty list yields null.
            return list.FirstOrDefault(a => a.Address.ToString() == savedAddress) ?? PickBest(list);
        }

        /// <summary>The directed broadcast address of the adapter, e.g. 192.168.1.255.</summary>
        public static IPAddress DirectedBroadcast(IPAddress address, IPAddress mask)
        {
            // Both addresses must be IPv4, because only the first four bytes are read.
            var ip = address.GetAddressBytes();
            var m = mask.GetAddressBytes();
            var result = new byte[4];
            for (var i = 0; i < 4; i++)
            {
                result[i] = (byte)(ip[i] | ~m[i]);
            }
            return new IPAddress(result);
        }

        /// <summary>
        /// The LAN address of the machine, or null if there is none. Ignores adapters
        /// without internet access (virtual bridges such as WSL or Hyper-V).
        /// </summary>
        public static string FindLanIPv4()
        {
            return PickBest(EnumerateCandidates())?.Address.ToString();
        }

        /// <summary>
        /// Address with internet access that looks like a real LAN address: gateway and
        /// private range clearly outweigh a virtual adapter even if the interface metric
        /// makes it count as the preferred route.
        /// </summary>
        public static AddressCandidate PickBest(IEnumerable<AddressCandidate> candidates)
        {
            AddressCandidate best = null;
            // Any score beats int.MinValue, so the first usable candidate is always taken. The
            // result is null only when no candidate is usable.
            var bestScore = int.MinValue;
            var bestSpeed = -1L;

            foreach (var candidate in candidates.Where(c => IsUsable(c.Address)))
            {
                var score = Score(candidate);
                // A tie in score goes to the faster adapter. On equal speed the earlier candidate
                // stays, since the comparison is strict.
                if (score > bestScore || (score == bestScore && candidate.Speed > bestSpeed))
                {
                    best = candidate;
                    bestScore = score;
                    bestSpeed = candidate.Speed;
                }
            }

            return best;
        }

        internal static int Score(AddressCandidate candidate)
        {
            // A real adapter with a gateway and a private address scores 6, and the same adapter
            // marked virtual scores 3. A real private adapter without a gateway scores 2, and a
            // public address with a gateway scores 4.
            return (candidate.HasGateway ? 4 : 0)
                 + (IsPrivate(candidate.Address) ? 2 : 0)
                 + (candidate.IsVirtual ? -3 : 0);
        }

        /// <summary>Link-local and loopback addresses are of no use to a LAN server.</summary>
        internal static bool IsUsable(IPAddress address)
        {
            var bytes = address.GetAddressBytes();
            return bytes[0] != 127 && !(bytes[0] == 169 && bytes[1] == 254);
        }

        internal static bool IsPrivate(IPAddress address)
        {
            var bytes = address.GetAddressBytes();
            return bytes[0] == 10
                || (bytes[0] == 172 && bytes[1] >= 16 && bytes[1] <= 31)
                || (bytes[0] == 192 && bytes[1] == 168);
        }

        internal static bool IsVirtualAdapter(string name, string description)
        {
            // Name and description are searched together, case-insensitively, as plain substrings,
            // so a hint anywhere in either one counts.
            var text = (name + " " + description).ToLowerInvariant();
            return VirtualAdapterHints.Any(hint => text.Contains(hint));
        }

        /// <summary>All IPv4 addresses of active adapters with such information.</summary>
        private static List<AddressCandidate> EnumerateCandidates()
        {
            var result = new List<AddressCandidate>();
            try
            {
                foreach (var adapter in NetworkInterface.GetAllNetworkInterfaces())
                {
                    // Adapters that are down and the loopback interface contribute no candidates.
                    if (adapter.OperationalStatus != OperationalStatus.Up
                        || adapter.NetworkInterfaceType == NetworkInterfaceType.Loopback)
                    {
                        continue;
                    }

                    var properties = adapter.GetIPProperties();
                    var hasGateway = properties.GatewayAddresses.Any(g =>
                        g.Address.AddressFamily == AddressFamily.InterNetwork
                        && !g.Address.Equals(IPAddress.Any));

                    // Tunnel interfaces count as virtual even when no name hint matches.
                    var isVirtual = IsVirtualAdapter(adapter.Name, adapter.Description)
                                    || adapter.NetworkInterfaceType == NetworkInterfaceType.Tunnel;

                    // An adapter with several IPv4 addresses yields one candidate per address, all
                    // sharing its gateway, virtual and speed values.
                    foreach (var unicast in properties.UnicastAddresses)
                    {
                        if (unicast.Address.AddressFamily != AddressFamily.InterNetwork)
                        {
                            continue;
                        }

                        result.Add(new AddressCandidate(
                            unicast.Address,
                            hasGateway,
                            isVirtual,
                            adapter.Speed,
                            adapter.Name,
                            adapter.Description,
                            unicast.IPv4Mask));
                    }
                }
            }
            catch (NetworkInformationException)
            {
                // no network information -> no suggestion, the field stays empty
            }
            // After a NetworkInformationException, the candidates gathered before it are still
            // returned, which may be none.
            return result;
        }
    }
}
