/*
 * Tests UpdateCheck. Parse accepts only schema 1 feeds with a plain numeric version. IsDue allows
 * one check a day. FetchAsync is run against a local HttpListener whose Serve loop answers exactly
 * four requests, one for each fetch.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using lanmeRix.Core;
using Xunit;

namespace lanmeRix.Tests
{
    public class UpdateCheckTests
    {
        [Theory]
        [InlineData("{\"schema\":1,\"latest\":{\"version\":\"v1.3.0\"}}", "1.3.0")]
        [InlineData("{\"schema\":1}", "none")]
        [InlineData("{\"schema\":2,\"latest\":{\"version\":\"1.3\"}}", null)]
        [InlineData("{\"schema\":1,\"latest\":{\"version\":\"1.3-beta\"}}", null)]
        [InlineData("not json", null)]
        public void ParseReadsOnlyValidFeeds(string json, string expected)
        {
            UpdateFeed feed = UpdateCheck.Parse(Encoding.UTF8.GetBytes(json));

            // expected null means Parse returned null, while "none" marks a parsed feed with no
            // Latest.
            Assert.Equal(expected, feed == null ? null : feed.Latest?.ToString() ?? "none");
        }

        [Fact]
        public void IsDueOnceADay()
        {
            DateTime now = new DateTime(2026, 12, 16, 12, 0, 0, DateTimeKind.Utc);

            // No time and an unreadable time count as due. Two hours ago is not due, exactly one
            // day ago is due, and a time five minutes in the future is due as well.
            Assert.True(UpdateCheck.IsDue(null, now));
            Assert.True(UpdateCheck.IsDue("yesterday", now));
            Assert.False(UpdateCheck.IsDue(UpdateCheck.FormatTime(now.AddHours(-2)), now));
            Assert.True(UpdateCheck.IsDue(UpdateCheck.FormatTime(now.AddDays(-1)), now));
            Assert.True(UpdateCheck.IsDue(UpdateCheck.FormatTime(now.AddMinutes(5)), now));
        }

        [Fact]
        public async Task FetchTakesOnlyADirectSmallFeed()
        {
            int port = FreePort();
            string prefix = "http://127.0.0.1:" + port + "/";
            using (var listener = new HttpListener())
            {
                listener.Prefixes.Add(prefix);
                listener.Start();
                // Four requests match the four fetches below. If the /moved fetch followed its
                // redirect, that follow-up request would use up the count.
                Task server = Task.Run(() => Serve(listener, prefix, 4));

                UpdateFeed feed = await UpdateCheck.FetchAsync(prefix + "feed", new Version(1, 0), TimeSpan.FromSeconds(5));
                Assert.Equal(new Version(1, 4, 2), feed.Latest);
                // 1.4.2 is newer than 1.4.1.9.
                Assert.True(UpdateCheck.IsNewer(feed.Latest, new Version(1, 4, 1, 9)));
                // /big is the same valid feed padded with 64 KiB of spaces, yet the fetch returns
                // null, so an over-large body is refused even when it is valid.
                Assert.Null(await UpdateCheck.FetchAsync(prefix + "big", new Version(1, 0), TimeSpan.FromSeconds(5)));
                Assert.Null(await UpdateCheck.FetchAsync(prefix + "moved", new Version(1, 0), TimeSpan.FromSeconds(5)));
                Assert.Null(await UpdateCheck.FetchAsync(prefix + "missing", new Version(1, 0), TimeSpan.FromSeconds(5)));
                await server;
            }
        }

        /// <summary>
        /// Every path, even /moved and /missing, gets the valid feed body, so a fetch can only
        /// reject those responses by their status code.
        /// </summary>
        private static void Serve(HttpListener listener, string prefix, int requests)
        {
            for (int i = 0; i < requests; i++)
            {
                HttpListenerContext context = listener.GetContext();
                string path = context.Request.Url.AbsolutePath;
                byte[] body = Encoding.UTF8.GetBytes("{\"schema\":1,\"latest\":{\"version\":\"1.4.2\"}}");
                if (path == "/big")
                    body = Encoding.UTF8.GetBytes("{\"schema\":1,\"latest\":{\"version\":\"1.4.2\"}}" + new string(' ', 64 * 1024));
                else if (path == "/moved")
                {
                    context.Response.StatusCode = 302;
                    context.Response.RedirectLocation = prefix + "feed";
                }
                else if (path == "/missing")
                    context.Response.StatusCode = 404;
                // The length is set before the first write, since HttpListener sends the headers
                // with it.
                context.Response.ContentLength64 = body.Length;
                context.Response.OutputStream.Write(body, 0, body.Length);
                context.Response.Close();
            }
        }

        /// <summary>
        /// Binds port 0 on loopback, reads the port the OS assigned, and releases it. The port is
        /// free afterwards but not reserved, and LanServiceTests uses it as a port where nothing
        /// listens.
        /// </summary>
        internal static int FreePort()
        {
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            return port;
        }
    }
}
