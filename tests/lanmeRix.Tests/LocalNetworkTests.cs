/*
 * Tests LocalNetwork's choice of the machine's LAN address: PickBest ranks candidates, Choose
 * prefers a saved address while it is still present, and DirectedBroadcast derives a subnet's
 * broadcast address.
 */
using System.Net;
using lanmeRix.Core;
using Xunit;

namespace lanmeRix.Tests
{
    public class LocalNetworkTests
    {
        /// <summary>
        /// All candidates share a /24 mask, the same names and, unless given, a speed of 1000.
        /// </summary>
        private static AddressCandidate Candidate(string address, bool gateway, bool isVirtual, long speed = 1000)
        {
            return new AddressCandidate(IPAddress.Parse(address), gateway, isVirtual, speed, "eth", "adapter",
                IPAddress.Parse("255.255.255.0"));
        }

        [Fact]
        public void TheRealLanAddressWithAGatewayWins()
        {
            var linkLocal = Candidate("169.254.3.4", true, false, 10000);
            var bridge = Candidate("172.20.0.1", true, true, 10000);
            var noGateway = Candidate("10.0.0.5", false, false, 10000);
            var lan = Candidate("192.168.1.20", true, false);
            var fasterLan = Candidate("192.168.2.20", true, false, 2000);

            // Link-local, virtual and gateway-less candidates lose to the plain LAN address even
            // though each of them is ten times faster.
            Assert.Same(lan, LocalNetwork.PickBest(new[] { linkLocal, bridge, noGateway, lan }));
            // Between two equal LAN candidates, speed decides: 2000 beats 1000.
            Assert.Same(fasterLan, LocalNetwork.PickBest(new[] { lan, fasterLan }));
            // With only a link-local and a loopback address left, nothing qualifies and PickBest
            // returns null.
            Assert.Null(LocalNetwork.PickBest(new[] { linkLocal, Candidate("127.0.0.1", false, false) }));
        }

        [Fact]
        public void ChooseKeepsTheSavedAddressWhileItIsThere()
        {
            var bridge = Candidate("172.20.0.1", true, true);
            var lan = Candidate("192.168.1.20", true, false);

            // The saved address wins even though it is virtual. When the saved address is absent,
            // the normal pick is used, and an empty list gives null.
            Assert.Same(bridge, LocalNetwork.Choose(new[] { lan, bridge }, "172.20.0.1"));
            Assert.Same(lan, LocalNetwork.Choose(new[] { lan, bridge }, "10.9.9.9"));
            Assert.Null(LocalNetwork.Choose(new AddressCandidate[0], "172.20.0.1"));
        }

        [Fact]
        public void DirectedBroadcastSetsTheHostBits()
        {
            Assert.Equal(IPAddress.Parse("192.168.1.255"),
                LocalNetwork.DirectedBroadcast(IPAddress.Parse("192.168.1.20"), IPAddress.Parse("255.255.255.0")));
            Assert.Equal(IPAddress.Parse("10.3.255.255"),
                LocalNetwork.DirectedBroadcast(IPAddress.Parse("10.2.7.1"), IPAddress.Parse("255.254.0.0")));
        }
    }
}
