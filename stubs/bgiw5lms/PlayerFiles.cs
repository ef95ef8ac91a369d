// Stand-in for the LAN service library bgiw5lms (outside code that can't be had here): the names
// of a player's files, as lanmeRix.Core writes them into a profile and syncs them.
using System;
using System.Globalization;
using System.Linq;

namespace bgiw5lms
{
    public static class PlayerFiles
    {
        /// <summary>The Steam ID64 of the PlayerID (upper word 0x01100001) as 16 hex digits,
        /// the key that the player's private files end in.</summary>
        public static string ProfileKey(uint playerId)
        {
            return ((0x01100001UL << 32) | playerId).ToString("X16", CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// True only for "data/&lt;name&gt;_&lt;ProfileKey&gt;" and "public/&lt;id&gt;_&lt;digits&gt;" of this
        /// PlayerID; then <paramref name="folder"/> is "data" or "public" and <paramref name="path"/>
        /// the file's name.
        /// </summary>
        public static bool TryParseSyncPath(string syncPath, uint playerId, ref string path, ref string folder)
        {
            if (syncPath == null)
                return false;
            int slash = syncPath.IndexOf('/');
            if (slash < 0)
                return false;
            string head = syncPath.Substring(0, slash);
            string name = syncPath.Substring(slash + 1);
            if (name.Length == 0 || name.IndexOfAny(new[] { '/', '\\' }) >= 0 || name.Contains(".."))
                return false;
            bool accepted;
            if (head == "data")
            {
                string suffix = "_" + ProfileKey(playerId);
                accepted = name.Length > suffix.Length && name.EndsWith(suffix, StringComparison.OrdinalIgnoreCase);
            }
            else if (head == "public")
            {
                string prefix = playerId.ToString(CultureInfo.InvariantCulture) + "_";
                accepted = name.Length > prefix.Length && name.StartsWith(prefix, StringComparison.Ordinal)
                    && name.Substring(prefix.Length).All(c => c >= '0' && c <= '9');
            }
            else
            {
                return false;
            }
            if (accepted)
            {
                folder = head;
                path = name;
            }
            return accepted;
        }
    }
}
