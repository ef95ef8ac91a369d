using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;
using bgiw5lms;
using lanmeRix.Core;
using Xunit;

namespace lanmeRix.Tests
{
    /// <summary>The core's player check and profile sync against the LAN service stand-in.</summary>
    public class LanServiceTests : IDisposable
    {
        private const int Id = 2012345678;
        /// <summary>
        /// Timeout given to every PlayerCheck and ProfileSync call.
        /// </summary>
        private static readonly TimeSpan Timeout = TimeSpan.FromSeconds(5);
        /// <summary>
        /// The service keeps its data in the "service" subfolder, so a test can write
        /// service/players.tsv before it asks.
        /// </summary>
        private readonly TestFolder folder = new TestFolder();
        private readonly LanService service;
        private readonly int port;

        public LanServiceTests()
        {
            service = new LanService(Path.Combine(folder.Path, "service"));
            // Port 0 lets the OS pick a free port, and Start returns the one actually bound, so
            // tests running in parallel don't clash.
            port = service.Start(IPAddress.Loopback, 0);
        }

        public void Dispose()
        {
            service.Stop();
            folder.Dispose();
        }

        [Fact]
        public async Task PlayerCheckAsksTheService()
        {
            // Each line is ID, nickname and address separated by tabs. Id is on the second line,
            // so the lookup has to read past Bob. 2012345670 is not listed and comes back
            // Available.
            folder.File("service/players.tsv", "2012345679\tBob\t192.0.2.7\n" + Id + "\tAlice\t192.0.2.8\n");

            PlayerCheckResult inUse = await PlayerCheck.CheckAsync("127.0.0.1", port, Id, Timeout);
            PlayerCheckResult available = await PlayerCheck.CheckAsync("localhost", port, 2012345670, Timeout);
            // FreePort's probe has already stopped, so nothing listens there. The failed
            // connection gives Unknown, not an exception.
            PlayerCheckResult unknown = await PlayerCheck.CheckAsync("127.0.0.1", UpdateCheckTests.FreePort(), Id, Timeout);

            Assert.Equal(PlayerCheckStatus.InUse, inUse.Status);
            Assert.Equal("Alice", inUse.OwnerNickname);
            Assert.Equal("192.0.2.8", inUse.OwnerAddress);
            Assert.Equal(PlayerCheckStatus.Available, available.Status);
            Assert.Equal(PlayerCheckStatus.Unknown, unknown.Status);
        }

        [Fact]
        public async Task ASecondStorePullsThePushedFilesAndBacksUpWhatItOverwrites()
        {
            var first = new ProfileStore(Path.Combine(folder.Path, "first"));
            var second = new ProfileStore(Path.Combine(folder.Path, "second"));
            string firstProfile = first.GetProfileDirectory(Id);
            string secondProfile = second.GetProfileDirectory(Id);
            // stats_2012345678 uses the decimal ID, which the sync path rule refuses (see
            // SyncPathTests), so only the key stats file and the public file are sent.
            folder.File(Path.Combine(firstProfile, "data", "stats_0110000177F1F54E"), "kills 12");
            folder.File(Path.Combine(firstProfile, "public", Id + "_1"), "card");
            folder.File(Path.Combine(firstProfile, "data", "stats_2012345678"), "not synced");
            // The second store already has different content under the same name. The pull
            // overwrites it and must keep the old copy under backups.
            folder.File(Path.Combine(secondProfile, "data", "stats_0110000177F1F54E"), "kills 3");

            SyncReport pushed = await ProfileSync.PushAndPullAsync("127.0.0.1", port, first, Id, Timeout);
            SyncReport pulled = await ProfileSync.PullAsync("127.0.0.1", port, second, Id, Timeout);

            Assert.True(pushed.Succeeded, pushed.Error);
            Assert.Equal(2, pushed.Sent);
            // Pushing and then pulling the same store receives nothing, because the service holds
            // only the two files just pushed.
            Assert.Equal(0, pushed.Received);
            Assert.Equal(2, pulled.Received);
            Assert.Equal("kills 12", File.ReadAllText(Path.Combine(secondProfile, "data", "stats_0110000177F1F54E")));
            Assert.Equal("card", File.ReadAllText(Path.Combine(secondProfile, "public", Id + "_1")));
            // The backup folder name isn't fixed by the test, so it takes the first folder under
            // backups.
            string backup = Directory.GetDirectories(Path.Combine(secondProfile, "backups"))[0];
            Assert.Equal("kills 3", File.ReadAllText(Path.Combine(backup, "data", "stats_0110000177F1F54E")));
        }

        [Fact]
        public async Task AHostWithoutSyncGivesAnUnavailableReport()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            Task host = Task.Run(() =>
            {
                using (TcpClient client = listener.AcceptTcpClient())
                {
                    ServiceProtocol.TryReadFrame(client.GetStream(), out _, out _);
                    ServiceProtocol.WriteFrame(client.GetStream(), "OK\tolder host\tcheck-id", null);
                }
            });

            SyncReport report = await ProfileSync.PushAndPullAsync("127.0.0.1", ((IPEndPoint)listener.LocalEndpoint).Port,
                new ProfileStore(folder.Path), Id, Timeout);
            // Awaiting the host task surfaces any exception thrown inside it before the listener
            // is stopped.
            await host;
            listener.Stop();

            Assert.False(report.Available);
            Assert.False(report.Succeeded);
        }
    }
}
