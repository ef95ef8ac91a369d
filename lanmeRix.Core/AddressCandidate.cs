using System.Net;

namespace lanmeRix.Core
{
    /// <summary>
    /// One IPv4 address of an active adapter, with what the ranking in LocalNetwork weighs.
    /// </summary>
    public sealed class AddressCandidate
    {
        public AddressCandidate(IPAddress address, bool hasGateway, bool isVirtual, long speed,
            string name, string description, IPAddress mask)
        {
            Address = address;
            HasGateway = hasGateway;
            IsVirtual = isVirtual;
            Speed = speed;
            Name = name;
            Description = description;
            Mask = mask;
        }

        public IPAddress Address { get; }

        /// <summary>The adapter has an IPv4 default gateway.</summary>
        public bool HasGateway { get; }

        /// <summary>The adapter looks like a virtual bridge, tunnel or VPN.</summary>
        public bool IsVirtual { get; }

        /// <summary>Adapter speed in bits per second.</summary>
        public long Speed { get; }

        public string Name { get; }

        public string Description { get; }

        /// <summary>The IPv4 subnet mask of the address.</summary>
        public IPAddress Mask { get; }
    }
}
