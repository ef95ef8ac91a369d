/*
 * Exchanges a player's profile files with a host service over a ServiceConnection and reports the
 * counts in a SyncReport. RunAsync opens the connection and gives up quietly when the host is
 * unreachable or lacks the "sync" feature. Otherwise it runs the blocking exchange on a worker
 * thread. Run optionally pushes each eligible local file with PUT, then asks LIST for the host's
 * copies and uses GET to fetch each one whose hash differs locally. LocalFiles maps "folder/name"
 * sync paths into the profile directory and backs up any file a pull overwrites, pruning old
 * backup sets.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using bgiw5lms;

namespace lanmeRix.Core
{
    /// <summary>
    /// The outcome of a best-effort profile sync with a host: how many files were
    /// pushed and pulled, and the error if the exchange failed.
    /// </summary>
    public sealed class SyncReport
    {
        public bool Available { get; set; }
        public int Sent { get; set; }
        public int Received { get; set; }
        public string Error { get; set; }

        /// <summary>
        /// Available false means no exchange took place (no host, no connection or no "sync"
        /// feature), which counts as not succeeded even with Error null.
        /// </summary>
        public bool Succeeded
        {
            get { return Available && Error == null; }
        }
    }

    public static class ProfileSync
    {
        public static readonly TimeSpan DefaultTimeout = TimeSpan.FromSeconds(5);
        /// <summary>
        /// The number of backup folders left once a pull starts a new one; see PruneBackups.
        /// </summary>
        public const int BackupsKept = 30;

        public static Task<SyncReport> PushAndPullAsync(
            string host, int port, ProfileStore store, int playerId, TimeSpan timeout)
        {
            // Pushes first, then pulls, over the same connection.
            return RunAsync(host, port, store, playerId, true, timeout);
        }

        public static Task<SyncReport> PullAsync(
            string host, int port, ProfileStore store, int playerId, TimeSpan timeout)
        {
            // Pull only: nothing local is sent to the host.
            return RunAsync(host, port, store, playerId, false, timeout);
        }

        private static async Task<SyncReport> RunAsync(
            string host, int port, ProfileStore store, int playerId, bool push, TimeSpan timeout)
        {
            var report = new SyncReport();
            // OpenAsync reports open failures as null; any exception it does throw is outside the
            // try below and reaches the caller.
            using (ServiceConnection connection = await ServiceConnection.OpenAsync(host, port, timeout)
                        .ConfigureAwait(false))
            {
                if (connection == null || !connection.Supports("sync"))
                    return report;
                // Set before the exchange so that a failed sync reports Available with an Error,
                // distinguishable from an unreachable host.
                report.Available = true;
                try
                {
                    // Run blocks on socket reads and file IO, so it goes to the thread pool; Sent
                    // and Received may already be partly counted when an error stops it.
                    await Task.Run(() => Run(connection, new LocalFiles(store, (uint)playerId), push, report))
                        .ConfigureAwait(false);
                }
                catch (Exception ex) when (
                    ServiceConnection.IsConnectionError(ex) || ex is UnauthorizedAccessException || ex is SyncException)
                {
                    report.Error = ex.Message;
                }
            }
            return report;
        }

        private static void Run(
            ServiceConnection connection, LocalFiles local, bool push, SyncReport report)
        {
            string id = local.PlayerId.ToString(CultureInfo.InvariantCulture);
            if (push)
                foreach (string path in local.List())
                {
                    byte[] body = local.Read(path);
                    // The header carries player, path and content hash, tab-separated; the file
                    // bytes travel as the frame body.
                    string[] reply = connection.Request(
                        "PUT\t" + id + "\t" + path + "\t" + HostSync.Hash(body), body, out _);
                    // ACCEPTED counts; ERROR aborts the whole sync, including the pull; any other
                    // reply leaves the file uncounted and moves on.
                    if (reply[0] == "ACCEPTED")
                        report.Sent++;
                    else if (reply[0] == "ERROR")
                        throw new SyncException("The host refused " + path + ": "
                            + (reply.Length > 1 ? reply[1] : "error"));
                }

            string[] listed = connection.Request("LIST\t" + id, null, out byte[] listedBody);
            if (listed[0] != "FILES")
                throw new SyncException("The host can't list the player files: "
                    + (listed.Length > 1 ? listed[1] : listed[0]));
            // A missing body reads as an empty listing, so nothing is pulled.
            string listing = Encoding.UTF8.GetString(listedBody ?? new byte[0]);
            foreach (string line in listing.Split(new[] { '\n' }, StringSplitOptions.RemoveEmptyEntries))
            {
                // Each line holds path, a second field not read here, and the host's hash; an
                // entry whose hash equals the local file's hash is skipped.
                string[] entry = line.Split('\t');
                string path = null, folder = null;
                // Only paths TryParseSyncPath accepts for this player are requested; a missing
                // local file gives a null hash, so it always differs and is fetched.
                if (entry.Length < 3 || !PlayerFiles.TryParseSyncPath(entry[0], local.PlayerId, ref path, ref folder)
                    || local.Hash(entry[0]) == entry[2])
                    continue;
                string[] reply = connection.Request("GET\t" + id + "\t" + entry[0], null, out byte[] content);
                // The download is written only when the host answers FILE and the body's hash
                // matches the one in its header; anything else is skipped silently and not
                // counted.
                if (reply[0] == "FILE" && content != null && reply.Length > 1
                    && HostSync.Hash(content) == reply[1])
                {
                    local.Write(entry[0], content);
                    report.Received++;
                }
            }
        }

        private sealed class SyncException : Exception
        {
            public SyncException(string message) : base(message) { }
        }

        /// <summary>The player's synced files in the profile directory; each file a
        /// pull overwrites is first copied to a timestamped backup.</summary>
        private sealed class LocalFiles
        {
            private readonly string profileDirectory;
            /// <summary>
            /// Set on the first overwrite, then shared by every backup made through this instance,
            /// i.e. one folder per sync run.
            /// </summary>
            private string backupDirectory;

            public LocalFiles(ProfileStore store, uint playerId)
            {
                PlayerId = playerId;
                // The ID is kept as uint for the sync path checks and cast back to int for the
                // store.
                profileDirectory = store.GetProfileDirectory((int)playerId);
            }

            public uint PlayerId { get; }

            /// <summary>
            /// Yields "folder/name" paths from the two synced folders, top level only. It keeps
            /// files that TryParseSyncPath accepts and that are at most 524288 bytes (512 KiB).
            /// </summary>
            public IEnumerable<string> List()
            {
                string[] folders = { ProfileImport.DataFolder, ProfileImport.PublicFolder };
                foreach (string folder in folders)
                {
                    string directory = Path.Combine(profileDirectory, folder);
                    if (!Directory.Exists(directory))
                        continue;
                    foreach (string file in Directory.GetFiles(directory))
                    {
                        string name = folder + "/" + Path.GetFileName(file);
                        string path = null, unused = null;
                        if (PlayerFiles.TryParseSyncPath(name, PlayerId, ref path, ref unused)
                            && new FileInfo(file).Length <= 524288)
                            yield return name;
                    }
                }
            }

            public byte[] Read(string path)
            {
                return File.ReadAllBytes(FullPath(path));
            }

            public string Hash(string path)
            {
                string full = FullPath(path);
                return File.Exists(full) ? HostSync.Hash(File.ReadAllBytes(full)) : null;
            }

            public void Write(string path, byte[] content)
            {
                string full = FullPath(path);
                Directory.CreateDirectory(Path.GetDirectoryName(full));
                // Only existing files are backed up; a new file has nothing to preserve.
                if (File.Exists(full))
                {
                    if (backupDirectory == null)
                    {
                        // The folder name is local time to the millisecond and fixed-width, so
                        // ordinal order is chronological.
                        backupDirectory = Path.Combine(
                            profileDirectory, "backups",
                            DateTime.Now.ToString("yyyyMMdd-HHmmss-fff", CultureInfo.InvariantCulture));
                        // Pruning runs before this set's folder exists on disk, leaving room for
                        // it among BackupsKept.
                        PruneBackups();
                    }
                    // The backup keeps the relative path: folder/name becomes
                    // backups\<stamp>\folder\name.
                    string backup = Path.Combine(backupDirectory, path.Replace('/', '\\'));
                    Directory.CreateDirectory(Path.GetDirectoryName(backup));
                    File.Copy(full, backup, true);
                }
                JsonFile.WriteAtomically(full, content);
            }

            private string FullPath(string path)
            {
                // Sync paths use '/', which is converted to '\' for the local path.
                return Path.Combine(profileDirectory, path.Replace('/', '\\'));
            }

            private void PruneBackups()
            {
                string root = Path.Combine(profileDirectory, "backups");
                if (!Directory.Exists(root))
                    return;
                // With 35 folders, the 29 newest by name stay and 6 are deleted, so adding the new
                // set leaves 30. A folder that can't be deleted is left in place.
                foreach (string old in Directory.GetDirectories(root)
                                               .OrderByDescending(d => d, StringComparer.Ordinal)
                                               .Skip(BackupsKept - 1))
                    try
                    {
                        Directory.Delete(old, true);
                    }
                    catch (IOException) { }
            }
        }
    }
}
