using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using System.Security.Cryptography;
using bgiw5lms;

namespace lanmeRix.Core
{
    /// <summary>Import attempt failed, with a user level explanation (not traced).</summary>
    public sealed class ProfileImportException : Exception
    {
        public ProfileImportException(string message, Exception inner = null) : base(message, inner)
        {
        }
    }

    /// <summary>
    /// Player files of one PlayerID found at the old place, grouped by kind.
    /// </summary>
    public sealed class ImportCandidate
    {
        public int PlayerId { get; set; }

        /// <summary>In "Profiles\[key]" under the keyed name.</summary>
        public List<string> PrivateFiles { get; } = new List<string>();

        /// <summary>In "Public".</summary>
        public List<string> PublicFiles { get; } = new List<string>();
    }

    /// <summary>
    /// What was found where at the old place. BgDataDirectory is already the inner
    /// bgData folder.
    /// </summary>
    public sealed class ImportScan
    {
        public string BgDataDirectory { get; set; }

        /// <summary>PlayerID from the bgset.ini next to bgData, if it holds a valid one.</summary>
        public int? OwnerPlayerId { get; set; }

        /// <summary>Nickname from that bgset.ini.</summary>
        public string OwnerNickname { get; set; }

        public List<ImportCandidate> Candidates { get; } = new List<ImportCandidate>();
    }

    /// <summary>
    /// One file copied by an import, with its hash for checks and troubleshooting.
    /// </summary>
    [DataContract]
    public sealed class ImportedFile
    {
        /// <summary>Path inside the profile, e.g. "data\name".</summary>
        [DataMember(Name = "path", Order = 1)]
        public string Path { get; set; }

        [DataMember(Name = "size", Order = 2)]
        public long Size { get; set; }

        [DataMember(Name = "sha256", Order = 3)]
        public string Sha256 { get; set; }
    }

    /// <summary>
    /// Record of one import attempt, next to the copied files of the profile. The
    /// backup (if any) points to the replaced profile that was moved aside.
    /// </summary>
    [DataContract]
    public sealed class ImportReport
    {
        [DataMember(Name = "source", Order = 1)]
        public string Source { get; set; }

        [DataMember(Name = "importedAtUtc", Order = 2)]
        public string ImportedAtUtc { get; set; }

        [DataMember(Name = "playerId", Order = 3)]
        public int PlayerId { get; set; }

        [DataMember(Name = "files", Order = 4)]
        public List<ImportedFile> Files { get; set; } = new List<ImportedFile>();

        [DataMember(Name = "replacedProfileBackup", Order = 5, EmitDefaultValue = false)]
        public string ReplacedProfileBackup { get; set; }
    }

    /// <summary>
    /// One-time import of the previous bgIW5 player installation into the shared player
    /// storage.
    /// </summary>
    public static class ProfileImport
    {
        /// <summary>
        /// The real player files are a few KB at most. Anything bigger is not one and
        /// is not copied into the shared storage.
        /// </summary>
        public const long MaxFileSize = 1024 * 1024;

        /// <summary>Upper limit of one import, everything else is neither plausible nor imported.</summary>
        public const long MaxTotalSize = 16 * 1024 * 1024;

        /// <summary>Folder inside the profile for the private player files.</summary>
        public const string DataFolder = "data";

        /// <summary>Folder inside the profile for the player's public files.</summary>
        public const string PublicFolder = "public";

        /// <summary>Next to the copied files of an imported profile.</summary>
        public const string ReportFileName = "import-report.json";

        /// <summary>
        /// Everything the storage can import. <paramref name="sourceDirectory"/> is the bgData
        /// folder, or an installation folder containing one; empty data is not an error, one
        /// source can very well hold only log-ins or only statistics.
        /// </summary>
        public static ImportScan Scan(string sourceDirectory)
        {
            // Throws ProfileImportException if the folder is missing or holds no player data.
            var bgData = FindBgData(sourceDirectory);
            var scan = new ImportScan { BgDataDirectory = bgData };

            // bgset.ini sits next to the bgData folder
            var ini = Path.Combine(Path.GetDirectoryName(bgData.TrimEnd('\\', '/')) ?? "", "bgset.ini");
            // The trailing separator is trimmed so GetDirectoryName yields bgData's parent. Owner
            // values are set only when GameId parses, and the nickname is then taken as is.
            if (File.Exists(ini))
            {
                var legacy = new BgSetIni(ini);
                if (PlayerId.TryParse(legacy.GameId, out var ownerId))
                {
                    scan.OwnerPlayerId = ownerId;
                    scan.OwnerNickname = legacy.Nickname;
                }
            }

            // Keyed by PlayerID, so Candidates come out in ascending ID order.
            var candidates = new SortedDictionary<int, ImportCandidate>();
            try
            {
                var profiles = Path.Combine(bgData, "Profiles");
                if (Directory.Exists(profiles))
                {
                    foreach (var folder in Directory.GetDirectories(profiles))
                    {
                        // links are skipped; only files named "..._<key>" belong to the folder
                        var key = Path.GetFileName(folder);
                        // The cheap name check runs first, and only folders whose name maps to a
                        // PlayerID are read.
                        if (!TryParseProfileFolder(key, out var id) || IsReparsePoint(folder))
                        {
                            continue;
                        }

                        foreach (var file in Directory.GetFiles(folder)
                            .Where(f => IsPrivateFileName(Path.GetFileName(f), key)))
                        {
                            // Hex, decimal and plain folder spellings of one PlayerID share a
                            // single candidate.
                            Candidate(candidates, id).PrivateFiles.Add(file);
                        }
                    }
                }

                var publicFolder = Path.Combine(bgData, "Public");
                if (Directory.Exists(publicFolder))
                {
                    foreach (var file in Directory.GetFiles(publicFolder))
                    {
                        // Files with an extension or a second underscore never match.
                        if (TryParsePublicFileName(Path.GetFileName(file), out var id))
                        {
                            Candidate(candidates, id).PublicFiles.Add(file);
                        }
                    }
                }
            }
            catch (Exception e) when (e is IOException || e is UnauthorizedAccessException)
            {
                // I/O and access errors while listing become a user-level error that names the
                // folder.
                throw new ProfileImportException("Can't read " + bgData + ": " + e.Message, e);
            }

            foreach (var candidate in candidates.Values)
            {
                // An ordinal case-insensitive sort makes file order, and so report order,
                // independent of directory listing order.
                candidate.PrivateFiles.Sort(StringComparer.OrdinalIgnoreCase);
                candidate.PublicFiles.Sort(StringComparer.OrdinalIgnoreCase);
                scan.Candidates.Add(candidate);
            }
            return scan;
        }

        /// <summary>
        /// Copies the files of one PlayerID into the profile of this launcher. With
        /// <paramref name="replaceExisting"/> a profile already present under the same
        /// PlayerID is moved into backups/ unchanged, before the new one is moved into
        /// place; the profile is left untouched on any failure.
        /// </summary>
        public static ImportReport Import(ProfileStore store, ImportCandidate candidate, string nickname,
            string sourceDescription, bool replaceExisting)
        {
            var playerId = candidate.PlayerId;
            var destination = store.GetProfileDirectory(playerId);
            var hadProfile = Directory.Exists(destination);
            // This check runs before anything is written, so a refused import leaves nothing
            // behind.
            if (hadProfile && !replaceExisting)
            {
                throw new ProfileImportException("PlayerID " + playerId
                    + " already has a profile in " + destination + ".");
            }

            // Validation runs before staging, so a file that fails it aborts the import with
            // nothing created.
            CheckFiles(candidate);

            // inside the profiles folder, so the final move is on one volume and atomic
            var staging = Path.Combine(store.ProfilesDirectory,
                playerId.ToString(CultureInfo.InvariantCulture) + ".import-" + Guid.NewGuid().ToString("N"));
            // The staging name, such as "2012345678.import-" plus 32 hex digits, is unique per
            // attempt. The timestamp has second resolution with a literal Z.
            var report = new ImportReport
            {
                Source = sourceDescription,
                ImportedAtUtc = DateTime.UtcNow.ToString("yyyy-MM-ddTHH:mm:ssZ", CultureInfo.InvariantCulture),
                PlayerId = playerId
            };

            try
            {
                Directory.CreateDirectory(Path.Combine(staging, DataFolder));
                Directory.CreateDirectory(Path.Combine(staging, PublicFolder));

                // files that end up under the same name (regardless of case): the newest is kept
                foreach (var keep in candidate.PrivateFiles
                    .GroupBy(f => CurrentPrivateName(f, playerId), StringComparer.OrdinalIgnoreCase)
                    .Select(group => new { Name = group.Key, File = group.OrderByDescending(f => File.GetLastWriteTimeUtc(f)).First() }))
                {
                    // Grouping is by target name, so colliding files from different key folders
                    // keep only the last written. On equal times, the first in sorted order wins
                    // because OrderByDescending is stable.
                    report.Files.Add(CopyVerified(keep.File, staging, DataFolder, keep.Name));
                }

                foreach (var file in candidate.PublicFiles)
                {
                    report.Files.Add(CopyVerified(file, staging, PublicFolder, Path.GetFileName(file)));
                }

                var profile = ProfileStore.NewProfile(playerId, nickname, PlayerProfile.SourceImport);
                // Everything up to here goes only into staging, so a failure leaves the existing
                // profile in place.
                JsonFile.Write(Path.Combine(staging, "profile.json"), profile);

                // The replaced profile is moved aside only now, right before the new one
                // takes its place.
                if (hadProfile)
                {
                    var backups = Path.Combine(store.Root, "backups");
                    Directory.CreateDirectory(backups);
                    report.ReplacedProfileBackup = Path.Combine(backups,
                        playerId + "-" + DateTime.UtcNow.ToString("yyyyMMdd-HHmmss", CultureInfo.InvariantCulture));
                    // From here the old profile sits in backups/, and both catch blocks move it
                    // back if a later step fails.
                    Directory.Move(destination, report.ReplacedProfileBackup);
                }

                // The report is written after the backup move so it records the backup path.
                JsonFile.Write(Path.Combine(staging, ReportFileName), report);
                // The destination is free here: either it never existed or it was just moved
                // aside.
                Directory.Move(staging, destination);
            }
            catch (Exception e) when (e is IOException || e is UnauthorizedAccessException)
            {
                // Only I/O and access errors are wrapped for the user; any other exception gets
                // the same cleanup and is rethrown unchanged.
                TryDelete(staging);
                RestoreReplacedProfile(report.ReplacedProfileBackup, destination);
                throw new ProfileImportException("The import failed: " + e.Message, e);
            }
            catch
            {
                TryDelete(staging);
                RestoreReplacedProfile(report.ReplacedProfileBackup, destination);
                throw;
            }

            // This is reached only after the final move, so a failed import never changes the
            // current profile.
            store.SetCurrent(playerId);
            return report;
        }

        /// <summary>
        /// PlayerID from a folder name in the old Profiles folder: a Steam ID64 as 16 hex
        /// digits or as a decimal number, or the plain PlayerID. Other spellings are rejected.
        /// </summary>
        internal static bool TryParseProfileFolder(string key, out int playerId)
        {
            playerId = 0;

            // 16 hex digits of a Steam ID64
            if (key.Length == 16 && ulong.TryParse(key, NumberStyles.AllowHexSpecifier,
                CultureInfo.InvariantCulture, out var hex)
                && (hex & 0xFFFFFFFF00000000UL) == 0x0110000100000000UL)  // Steam ID64 prefix
            {
                // The upper 32 bits must be 0x01100001 and the lower 32 bits are the ID, so
                // "0110000100000539" gives 1337. A low word of 2^31 or more exceeds int and is
                // rejected.
                return PlayerId.TryParse(((uint)hex).ToString(CultureInfo.InvariantCulture), out playerId);
            }

            // a decimal Steam ID64
            if (ulong.TryParse(key, NumberStyles.None, CultureInfo.InvariantCulture, out var number)
                && number > 0xFFFFFFFFUL)
            {
                // This is the same rule in decimal: 76561197960267065 equals 0x0110000100000539
                // and gives 1337. Values up to 0xFFFFFFFF fall through to the plain check.
                return (number & 0xFFFFFFFF00000000UL) == 0x0110000100000000UL  // Steam ID64 prefix
                    && PlayerId.TryParse(((uint)number).ToString(CultureInfo.InvariantCulture), out playerId);
            }

            // The key must round-trip, so leading zeros and spaces are rejected: "0042" fails,
            // "42" passes.
            return PlayerId.TryParse(key, out playerId)
                && key == playerId.ToString(CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// File name ending in "_&lt;key&gt;" (regardless of case) with something in front of it.
        /// </summary>
        internal static bool IsPrivateFileName(string fileName, string key)
        {
            var suffix = "_" + key;
            // At least one character must come before the suffix. With key "2012345678",
            // "stats_2012345678" matches but "_2012345678" does not.
            return fileName.Length > suffix.Length
                && fileName.EndsWith(suffix, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Name of a private file inside the profile: the folder key at its end is
        /// replaced by the current profile key of the PlayerID.
        /// </summary>
        internal static string CurrentPrivateName(string file, int playerId)
        {
            var key = Path.GetFileName(Path.GetDirectoryName(file));
            var name = Path.GetFileName(file);
            // Expects a name that passed IsPrivateFileName for its own folder. Removing key length
            // plus one strips "_" and the key while keeping the front part's spelling.
            return name.Substring(0, name.Length - key.Length - 1) + "_" + PlayerFiles.ProfileKey((uint)playerId);
        }

        /// <summary>"&lt;ID&gt;_&lt;number&gt;" name of a Public file.</summary>
        internal static bool TryParsePublicFileName(string fileName, out int playerId)
        {
            playerId = 0;
            var parts = fileName.Split('_');
            // Needs exactly one underscore and an all-digit tail within int range. "2012345678_3"
            // matches, but "2012345678_3.dat" and "02012345678_3" do not.
            return parts.Length == 2
                && int.TryParse(parts[1], NumberStyles.None, CultureInfo.InvariantCulture, out _)
                && PlayerId.TryParse(parts[0], out playerId)
                && parts[0] == playerId.ToString(CultureInfo.InvariantCulture);
        }

        private static string FindBgData(string sourceDirectory)
        {
            // Null or blank input is rejected before any lookup.
            if (string.IsNullOrWhiteSpace(sourceDirectory) || !Directory.Exists(sourceDirectory))
            {
                throw new ProfileImportException("The folder " + sourceDirectory + " doesn't exist.");
            }

            // A bgData subfolder takes precedence over treating the given folder as bgData itself.
            var bgData = Path.Combine(sourceDirectory, "bgData");
            if (Directory.Exists(bgData))
            {
                return bgData;
            }
            // the folder itself can be the bgData one, without its name
            if (Directory.Exists(Path.Combine(sourceDirectory, "Profiles"))
                || Directory.Exists(Path.Combine(sourceDirectory, "Public")))
            {
                return sourceDirectory;
            }
            throw new ProfileImportException("No bgIW5 player data (bgData) found in " + sourceDirectory + ".");
        }

        private static ImportCandidate Candidate(SortedDictionary<int, ImportCandidate> candidates, int playerId)
        {
            if (!candidates.TryGetValue(playerId, out var candidate))
            {
                candidate = new ImportCandidate { PlayerId = playerId };
                candidates.Add(playerId, candidate);
            }
            return candidate;
        }

        private static void CheckFiles(ImportCandidate candidate)
        {
            // Scan only yields positive IDs, so this guards candidates built elsewhere.
            if (candidate.PlayerId <= 0)
            {
                throw new ProfileImportException("Invalid PlayerID " + candidate.PlayerId + ".");
            }

            long total = 0;
            foreach (var path in candidate.PrivateFiles.Concat(candidate.PublicFiles))
            {
                var info = new FileInfo(path);
                if (!info.Exists)
                {
                    throw new ProfileImportException(path + " no longer exists.");
                }
                // Linked files are refused, so only regular files are copied.
                if ((info.Attributes & FileAttributes.ReparsePoint) != 0)
                {
                    throw new ProfileImportException(path + " is a link, not a regular file.");
                }
                if (info.Length > MaxFileSize)
                {
                    throw new ProfileImportException(path + " is larger than "
                        + (MaxFileSize / 1024) + " KB; that isn't a bgIW5 player file.");
                }
                // For example, 20 files of 1 MiB each pass the per-file limit but exceed the 16
                // MiB total.
                total += info.Length;
            }
            if (total > MaxTotalSize)
            {
                throw new ProfileImportException("The player files are larger than "
                    + (MaxTotalSize / (1024 * 1024)) + " MB in total.");
            }
        }

        private static ImportedFile CopyVerified(string source, string staging, string folder, string name)
        {
            var destination = Path.Combine(staging, folder, name);
            // The whole file is read into memory; CheckFiles limited it to 1 MiB.
            var bytes = File.ReadAllBytes(source);
            File.WriteAllBytes(destination, bytes);

            var hash = Sha256(bytes);
            // The copy is read back from disk and compared by SHA-256; a mismatch aborts the
            // import and the staging folder is removed.
            if (Sha256(File.ReadAllBytes(destination)) != hash)
            {
                throw new ProfileImportException("The copy of " + source + " doesn't match the original.");
            }
            // The path always uses a backslash, and Size is the byte count actually read.
            return new ImportedFile { Path = folder + "\\" + name, Size = bytes.LongLength, Sha256 = hash };
        }

        private static string Sha256(byte[] content)
        {
            using (var sha = SHA256.Create())
            {
                // Produces 64 lowercase hex digits with no separators.
                return BitConverter.ToString(sha.ComputeHash(content)).Replace("-", "").ToLowerInvariant();
            }
        }

        /// <summary>
        /// True for junctions and symbolic links.
        /// </summary>
        private static bool IsReparsePoint(string path)
        {
            return (File.GetAttributes(path) & FileAttributes.ReparsePoint) != 0;
        }

        private static void RestoreReplacedProfile(string backup, string destination)
        {
            try
            {
                // The backup is moved back only if it exists and the destination is free, so
                // nothing is overwritten. Errors are swallowed so the original exception reaches
                // the caller.
                if (backup != null && Directory.Exists(backup) && !Directory.Exists(destination))
                {
                    Directory.Move(backup, destination);
                }
            }
            catch (Exception e) when (e is IOException || e is UnauthorizedAccessException)
            {
            }
        }

        private static void TryDelete(string directory)
        {
            try
            {
                // Best effort: if deletion fails, the staging folder stays behind.
                if (Directory.Exists(directory))
                {
                    Directory.Delete(directory, true);
                }
            }
            catch (Exception e) when (e is IOException || e is UnauthorizedAccessException)
            {
            }
        }
    }
}
