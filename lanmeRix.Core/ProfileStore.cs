/*
 * Stores player profiles as one JSON file per numeric PlayerID under Root\profiles\<id>, plus a
 * pointer file in Root that holds the active ID as ASCII digits. Load returns null only when the
 * file is absent. Otherwise it checks the schema range and that the stored ID matches the folder.
 * LoadCurrent reads the pointer and then requires Load to find that profile. Save and SetCurrent
 * create directories as needed, CreateGenerated draws a random ID no folder uses yet, and SwitchTo
 * loads or creates a profile before repointing. IO and access failures surface as
 * ProfileStoreException carrying the path.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace lanmeRix.Core
{
    /// <summary>
    /// The bgIW5 players under %LocalAppData%\bgIW5\profiles\, one directory per
    /// PlayerID. The active player is remembered in a pointer file and survives
    /// restarts.
    /// </summary>
    public sealed class ProfileStore
    {
        private const string ProfileFileName = "profile.json";
        private const string CurrentProfileFileName = "current-profile";

        /// <summary>
        /// Nothing is created or checked here; directories appear on the first Save or SetCurrent.
        /// </summary>
        public ProfileStore(string root)
        {
            Root = root;
        }

        /// <summary>
        /// Not applied automatically: callers pass it to the constructor.
        /// </summary>
        public static string DefaultRoot
        {
            get
            {
                return Path.Combine(
                    Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "bgIW5");
            }
        }

        public string Root { get; }

        public string ProfilesDirectory
        {
            get { return Path.Combine(Root, "profiles"); }
        }

        private string CurrentProfilePath
        {
            get { return Path.Combine(Root, CurrentProfileFileName); }
        }

        public string GetProfileDirectory(int playerId)
        {
            // Invariant formatting keeps folder names independent of culture; player 1234 maps to
            // Root\profiles\1234, and GetProfilePath adds profile.json.
            return Path.Combine(ProfilesDirectory, playerId.ToString(CultureInfo.InvariantCulture));
        }

        public string GetProfilePath(int playerId)
        {
            return Path.Combine(GetProfileDirectory(playerId), ProfileFileName);
        }

        /// <summary>The active profile, or null on a profile-less install. Throws if the
        /// pointer or profile is unreadable — never silently falls back to another player.</summary>
        public PlayerProfile LoadCurrent()
        {
            string text;
            try
            {
                if (!File.Exists(CurrentProfilePath))
                    return null;
                text = File.ReadAllText(CurrentProfilePath);
            }
            catch (Exception ex) when (ex is IOException || ex is UnauthorizedAccessException)
            {
                throw new ProfileStoreException("Can't read " + CurrentProfilePath + ": " + ex.Message, ex);
            }
            int playerId;
            if (!PlayerId.TryParse(text, out playerId))
                throw new ProfileStoreException(CurrentProfilePath + " doesn't contain a valid PlayerID.", null);
            // Load's null (file absent) becomes an error here, because the pointer names a player
            // that must exist.
            PlayerProfile profile = Load(playerId);
            if (profile == null)
                throw new ProfileStoreException(
                    "The active profile " + playerId + " is missing: " + GetProfilePath(playerId), null);
            return profile;
        }

        public PlayerProfile Load(int playerId)
        {
            string path = GetProfilePath(playerId);
            PlayerProfile profile;
            try
            {
                // An absent file is the only case that returns null; any other problem throws.
                if (!File.Exists(path))
                    return null;
                profile = JsonFile.Read<PlayerProfile>(path);
            }
            catch (Exception ex) when (ex is IOException || ex is UnauthorizedAccessException
                || ex is System.Runtime.Serialization.SerializationException)
            {
                throw new ProfileStoreException("Can't read the profile " + path + ": " + ex.Message, ex);
            }
            // The accepted SchemaVersion range is 1 to CurrentSchemaVersion; for example 0 is
            // invalid, and CurrentSchemaVersion + 1 is reported as newer.
            if (profile == null || profile.SchemaVersion < 1)
                throw new ProfileStoreException("The profile " + path + " is invalid.", null);
            if (profile.SchemaVersion > PlayerProfile.CurrentSchemaVersion)
                throw new ProfileStoreException(
                    "The profile " + path + " was written by a newer bgIW5 version.", null);
            // Rejects a profile.json whose stored ID disagrees with its folder, such as one copied
            // into another player's directory.
            if (profile.PlayerId != playerId)
                throw new ProfileStoreException(
                    "The profile " + path + " contains PlayerID " + profile.PlayerId + " instead of " + playerId + ".",
                    null);
            return profile;
        }

        public void Save(PlayerProfile profile)
        {
            string path = GetProfilePath(profile.PlayerId);
            try
            {
                // The player folder is created first so a new player's file has somewhere to go;
                // an existing file is overwritten.
                Directory.CreateDirectory(GetProfileDirectory(profile.PlayerId));
                JsonFile.Write(path, profile);
            }
            catch (Exception ex) when (ex is IOException || ex is UnauthorizedAccessException)
            {
                throw new ProfileStoreException("Can't save the profile " + path + ": " + ex.Message, ex);
            }
        }

        public void SetCurrent(int playerId)
        {
            try
            {
                // Root may not exist yet on a fresh install. SetCurrent does not check that the
                // profile exists; LoadCurrent reports that later.
                Directory.CreateDirectory(Root);
                // Written as ASCII digits, byte-exact on both platforms.
                JsonFile.WriteAtomically(
                    CurrentProfilePath, Encoding.ASCII.GetBytes(playerId.ToString(CultureInfo.InvariantCulture)));
            }
            catch (Exception ex) when (ex is IOException || ex is UnauthorizedAccessException)
            {
                throw new ProfileStoreException("Can't save " + CurrentProfilePath + ": " + ex.Message, ex);
            }
        }

        /// <summary>PlayerIDs of every profile directory that exists (valid or not).</summary>
        public List<int> ListProfileIds()
        {
            var result = new List<int>();
            try
            {
                // A missing profiles folder means no players yet, not an error.
                if (!Directory.Exists(ProfilesDirectory))
                    return result;
                foreach (string dir in Directory.GetDirectories(ProfilesDirectory))
                {
                    int playerId;
                    // Folder names PlayerId.TryParse rejects are ignored, but folders without a
                    // valid profile.json are still listed; the order is whatever GetDirectories
                    // returns.
                    if (PlayerId.TryParse(Path.GetFileName(dir), out playerId))
                        result.Add(playerId);
                }
            }
            catch (Exception ex) when (ex is IOException || ex is UnauthorizedAccessException)
            {
                throw new ProfileStoreException("Can't list " + ProfilesDirectory + ": " + ex.Message, ex);
            }
            return result;
        }

        /// <summary>A fresh profile with an unused random id; an optional legacy
        /// game id is kept with it.</summary>
        public PlayerProfile CreateGenerated(
            string nickname, string legacyGameId = null, RandomNumberGenerator rng = null)
        {
            // IDs are drawn until one is not among the existing folders.
            var taken = new HashSet<int>(ListProfileIds());
            int id;
            // A generator is created and disposed here only when the caller passes none; otherwise
            // the using statement receives null and does nothing.
            using (RandomNumberGenerator own = rng == null ? RandomNumberGenerator.Create() : null)
            {
                do
                {
                    id = PlayerId.Generate(rng ?? own);
                } while (taken.Contains(id));
            }
            PlayerProfile profile = NewProfile(id, nickname, PlayerProfile.SourceGenerated);
            // An empty legacy ID is stored as null.
            profile.LegacyGameId = string.IsNullOrEmpty(legacyGameId) ? null : legacyGameId;
            // The profile is saved but not made active; SetCurrent or SwitchTo does that.
            Save(profile);
            return profile;
        }

        /// <summary>Make a profile active, creating it (with the given
        /// nickname) if it doesn't exist yet.</summary>
        public PlayerProfile SwitchTo(int playerId, string nickname)
        {
            // An existing profile keeps its stored nickname; the argument is used only when
            // creating one. An invalid profile throws from Load, so the pointer stays unchanged.
            PlayerProfile profile = Load(playerId);
            if (profile == null)
            {
                profile = NewProfile(playerId, nickname, PlayerProfile.SourceManual);
                Save(profile);
            }
            SetCurrent(playerId);
            return profile;
        }

        public static PlayerProfile NewProfile(int playerId, string nickname, string source)
        {
            // Only builds the object; nothing is written. CreatedAtUtc is UTC to the second with a
            // literal Z, and a null nickname becomes empty.
            return new PlayerProfile
            {
                PlayerId = playerId,
                Nickname = nickname ?? "",
                CreatedAtUtc = DateTime.UtcNow.ToString("yyyy-MM-ddTHH:mm:ssZ", CultureInfo.InvariantCulture),
                Source = source
            };
        }
    }
}
