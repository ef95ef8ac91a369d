/*
 * Checks the user's own main\server.cfg before a server starts with it, and collects texts for the
 * user. A missing file is the only problem reported in that case. Otherwise the first
 * sv_mapRotation setting is looked up, and its admin\<name>.dspl must exist.
 */
using System.Collections.Generic;
using System.IO;
using System.Text.RegularExpressions;

namespace lanmeRix.Core
{
    /// <summary>
    /// Checks the user's own main\server.cfg before the server starts with it.
    /// </summary>
    public sealed class OwnConfigCheck
    {
        /// <summary>main\server.cfg is there.</summary>
        public bool Exists { get; private set; }

        /// <summary>Texts for the user; empty when the file looks fine.</summary>
        public List<string> Problems { get; } = new List<string>();

        public static OwnConfigCheck Run(string gameDirectory)
        {
            var check = new OwnConfigCheck();
            string config = Path.Combine(gameDirectory, "main", "server.cfg");
            check.Exists = File.Exists(config);
            // The early return skips the rotation check, so a missing file gives exactly one
            // problem.
            if (!check.Exists)
            {
                check.Problems.Add("main\\server.cfg is missing in the game folder.");
                return check;
            }
            // Matches at the start of any line, with an optional "set" plus at most one letter,
            // and an optional opening quote. For example, seta sv_mapRotation "myrot" gives
            // "myrot". Only the first match counts, and a file without the setting reports no
            // problem.
            Match rotation = Regex.Match(File.ReadAllText(config),
                @"^\s*(?:set[a-z]?\s+)?sv_mapRotation\s+""?([^""\s]+)", RegexOptions.IgnoreCase | RegexOptions.Multiline);
            if (rotation.Success
                && !File.Exists(Path.Combine(gameDirectory, "admin", rotation.Groups[1].Value + ".dspl")))
            {
                check.Problems.Add("The map rotation " + rotation.Groups[1].Value + " (sv_mapRotation) has no admin\\"
                    + rotation.Groups[1].Value + ".dspl.");
            }
            return check;
        }
    }
}
