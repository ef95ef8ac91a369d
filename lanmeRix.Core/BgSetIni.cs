using System;
using System.IO;

namespace lanmeRix.Core
{
    /// <summary>
    /// The GameID and Nickname values of a bgset.ini. Keys are matched without regard to case,
    /// sections are ignored, and values are the raw text after "=". A missing file gives null for
    /// both.
    /// </summary>
    public sealed class BgSetIni
    {
        public BgSetIni(string path)
        {
            if (!File.Exists(path))
                return;
            foreach (string line in File.ReadAllLines(path))
            {
                int equals = line.IndexOf('=');
                if (equals < 0)
                    continue;
                string key = line.Substring(0, equals).Trim();
                string value = line.Substring(equals + 1);
                // The first occurrence of a key counts.
                if (GameId == null && key.Equals("GameID", StringComparison.OrdinalIgnoreCase))
                    GameId = value;
                else if (Nickname == null && key.Equals("Nickname", StringComparison.OrdinalIgnoreCase))
                    Nickname = value;
            }
        }

        /// <summary>The raw GameID text, or null.</summary>
        public string GameId { get; }

        /// <summary>The raw Nickname text, or null.</summary>
        public string Nickname { get; }
    }
}
