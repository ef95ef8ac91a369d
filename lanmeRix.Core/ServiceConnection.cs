using System;
using System.Linq;
using System.Net.Sockets;
using System.Threading.Tasks;
using bgiw5lms;

namespace lanmeRix.Core
{
    /// <summary>
    /// A TCP connection to a host service carrying tab-separated frames. OpenAsync
    /// exchanges "HELLO" once and records the features the host advertises;
    /// connection failures come back as null or an exception the caller
    /// attributes to the service.
    /// </summary>
    internal sealed class ServiceConnection : IDisposable
    {
        private readonly TcpClient client;
        private readonly NetworkStream stream;

        /// <summary>Only valid after a successful OpenAsync; a host that lists no
        /// features in its "HELLO" answer is taken to support "check-id" only.</summary>
        public string[] Features { get; private set; } = new string[0];

        private ServiceConnection(TcpClient client)
        {
            this.client = client;
            stream = client.GetStream();
        }

        public bool Supports(string feature)
        {
            return Features.Contains(feature);
        }

        public static async Task<ServiceConnection> OpenAsync(string host, int port, TimeSpan timeout)
        {
            host = host?.Trim();
            if (string.IsNullOrEmpty(host))
                return null;
            HostCheck.ResolvedHost resolved = await HostCheck.ResolveAsync(host).ConfigureAwait(false);
            // A name that can't be resolved gives null, not an exception.
            if (resolved.Address == null)
                return null;
            // The client is IPv4 only, which matches the resolved address passed to ConnectAsync.
            var client = new TcpClient(AddressFamily.InterNetwork);
            Task connect = client.ConnectAsync(resolved.Address, port);
            // The timeout bounds the connect itself. The connect task is not cancelled when the
            // timeout wins.
            if (await Task.WhenAny(connect, Task.Delay(timeout)).ConfigureAwait(false) != connect)
            {
                // This observes the abandoned connect's fault so it never surfaces as an
                // unobserved task exception.
                _ = connect.ContinueWith(
                    t => t.Exception,
                    TaskContinuationOptions.OnlyOnFaulted);
                client.Dispose();
                return null;
            }
            try
            {
                await connect.ConfigureAwait(false);
                // From here on the same timeout bounds every blocking read and write, including
                // Hello and each Request.
                client.ReceiveTimeout = (int)timeout.TotalMilliseconds;
                client.SendTimeout = (int)timeout.TotalMilliseconds;
                var connection = new ServiceConnection(client);
                // Hello blocks on the socket, so it runs on the thread pool.
                if (!await Task.Run(connection.Hello).ConfigureAwait(false))
                {
                    connection.Dispose();
                    return null;
                }
                return connection;
            }
            catch (Exception ex) when (IsConnectionError(ex))
            {
                client.Dispose();
                return null;
            }
        }

        /// <summary>Send one request frame and read back the peer's fields; the
        /// answer's binary body (empty for most) comes out separately.</summary>
        public string[] Request(string line, byte[] body, out byte[] replyBody)
        {
            ServiceProtocol.WriteFrame(stream, line, body);
            string header;
            // A clean end of stream becomes an IOException, so callers see either a reply or a
            // connection error.
            if (!ServiceProtocol.TryReadFrame(stream, out header, out replyBody))
                throw new System.IO.EndOfStreamException("The host closed the connection");
            return header.Split('\t');
        }

        public static bool IsConnectionError(Exception ex)
        {
            // EndOfStreamException derives from IOException, so a closed connection counts here.
            return ex is SocketException || ex is System.IO.IOException
                || ex is System.IO.InvalidDataException || ex is ObjectDisposedException;
        }

        private bool Hello()
        {
            string[] fields = Request("HELLO", null, out _);
            if (fields[0] != "OK")
                return false;
            // Features come from the third field, comma-separated; a missing or empty one means
            // "check-id". The second field is not used here.
            Features = fields.Length > 2 && fields[2].Length > 0
                ? fields[2].Split(',')
                : new[] { "check-id" };
            return true;
        }

        public void Dispose()
        {
            stream.Dispose();
            client.Dispose();
        }
    }
}
