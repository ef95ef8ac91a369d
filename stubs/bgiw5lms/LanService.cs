// Stand-in for the LAN service (bgiw5lms.exe), a separate server that can't be had here: a small
// working version of the requests lanmeRix.Core sends it (HELLO, CHECK_ID, PUT, LIST, GET), with
// its state in a data folder: players.tsv lists the players logged in, files/ holds synced files.
using System;
using System.Globalization;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace bgiw5lms
{
    public sealed class LanService
    {
        public const int DefaultPort = 28961;
        public const string DefaultDataFolder = "bgiw5lms-data";

        private static readonly string[] SyncFolders = { "data", "public" };
        private readonly string dataFolder;
        private readonly object storeLock = new object();
        private TcpListener listener;

        public LanService(string dataFolder)
        {
            this.dataFolder = Path.GetFullPath(dataFolder);
        }

        public static int Main(string[] args)
        {
            int port = DefaultPort;
            if (args.Length > 0 && (!int.TryParse(args[0], out port) || port < 1 || port > 65535))
            {
                Console.Error.WriteLine("usage: bgiw5lms.exe [port] [data folder]");
                return 2;
            }
            var service = new LanService(args.Length > 1 ? args[1] : DefaultDataFolder);
            service.Start(IPAddress.Any, port);
            Console.WriteLine("bgiw5lms (LAN service stand-in) listening on port " + port
                + ", data in " + service.dataFolder);
            Thread.Sleep(Timeout.Infinite);
            return 0;
        }

        /// <summary>Starts listening and returns the port (a free one for port 0).</summary>
        public int Start(IPAddress address, int port)
        {
            Directory.CreateDirectory(dataFolder);
            listener = new TcpListener(address, port);
            listener.Start();
            Task.Run(AcceptLoop);
            return ((IPEndPoint)listener.LocalEndpoint).Port;
        }

        public void Stop()
        {
            listener.Stop();
        }

        private async Task AcceptLoop()
        {
            while (true)
            {
                TcpClient client;
                try
                {
                    client = await listener.AcceptTcpClientAsync().ConfigureAwait(false);
                }
                catch (Exception e) when (e is ObjectDisposedException || e is SocketException)
                {
                    return;
                }
                // Each connection gets a thread of its own and is answered in order.
                var thread = new Thread(() => Serve(client)) { IsBackground = true };
                thread.Start();
            }
        }

        private void Serve(TcpClient client)
        {
            using (client)
            {
                try
                {
                    NetworkStream stream = client.GetStream();
                    while (ServiceProtocol.TryReadFrame(stream, out string header, out byte[] body))
                    {
                        string reply = Answer(header.Split('\t'), body, out byte[] replyBody);
                        ServiceProtocol.WriteFrame(stream, reply, replyBody);
                    }
                }
                catch (Exception e) when (e is IOException || e is InvalidDataException
                    || e is SocketException || e is ObjectDisposedException)
                {
                    // the client went away or sent garbage: this connection ends
                }
            }
        }

        private string Answer(string[] fields, byte[] body, out byte[] replyBody)
        {
            replyBody = null;
            uint id = 0;
            bool hasId = fields.Length > 1 && uint.TryParse(fields[1], NumberStyles.None,
                CultureInfo.InvariantCulture, out id);
            string path = null, folder = null;
            switch (fields[0])
            {
                case "HELLO":
                    return "OK\tbgiw5lms\tcheck-id,sync";
                case "CHECK_ID" when hasId:
                    return CheckId(id);
                case "PUT" when hasId && fields.Length > 3:
                    if (!PlayerFiles.TryParseSyncPath(fields[2], id, ref path, ref folder))
                        return "ERROR\tthe path " + fields[2] + " is not a file of player " + id;
                    if (body == null || HostSync.Hash(body) != fields[3])
                        return "ERROR\tthe file doesn't match its hash";
                    lock (storeLock)
                    {
                        string target = Path.Combine(PlayerFolder(id), folder, path);
                        Directory.CreateDirectory(Path.GetDirectoryName(target));
                        File.WriteAllBytes(target, body);
                    }
                    return "ACCEPTED";
                case "LIST" when hasId:
                    replyBody = Encoding.UTF8.GetBytes(Listing(id));
                    return "FILES";
                case "GET" when hasId && fields.Length > 2:
                    if (!PlayerFiles.TryParseSyncPath(fields[2], id, ref path, ref folder))
                        return "ERROR\tthe path " + fields[2] + " is not a file of player " + id;
                    lock (storeLock)
                    {
                        string source = Path.Combine(PlayerFolder(id), folder, path);
                        if (!File.Exists(source))
                            return "ERROR\t" + fields[2] + " is not stored";
                        replyBody = File.ReadAllBytes(source);
                    }
                    return "FILE\t" + HostSync.Hash(replyBody);
                default:
                    return "ERROR\tunknown or incomplete request " + fields[0];
            }
        }

        /// <summary>IN_USE with nickname and address when players.tsv lists the ID.</summary>
        private string CheckId(uint id)
        {
            string players = Path.Combine(dataFolder, "players.tsv");
            if (File.Exists(players))
            {
                foreach (string line in File.ReadAllLines(players))
                {
                    string[] player = line.Split('\t');
                    if (player.Length >= 3 && player[0].Trim() == id.ToString(CultureInfo.InvariantCulture))
                        return "IN_USE\t" + player[1] + "\t" + player[2];
                }
            }
            return "AVAILABLE";
        }

        private string Listing(uint id)
        {
            var listing = new StringBuilder();
            lock (storeLock)
            {
                foreach (string folder in SyncFolders)
                {
                    string directory = Path.Combine(PlayerFolder(id), folder);
                    if (!Directory.Exists(directory))
                        continue;
                    foreach (string file in Directory.GetFiles(directory))
                    {
                        byte[] content = File.ReadAllBytes(file);
                        listing.Append(folder).Append('/').Append(Path.GetFileName(file)).Append('\t')
                            .Append(content.Length).Append('\t').Append(HostSync.Hash(content)).Append('\n');
                    }
                }
            }
            return listing.ToString();
        }

        private string PlayerFolder(uint id)
        {
            return Path.Combine(dataFolder, "files", id.ToString(CultureInfo.InvariantCulture));
        }
    }
}
