/*
 * Builds the text of a dedicated server's cfg, map rotation and mode recipe, and writes all three
 * into the main and admin folders of the game. The files refer to each other by name. The cfg's
 * sv_mapRotation names RotationName, the rotation file is RotationName.dspl, and each of its lines
 * names the recipe whose .dsr file is written last. Renaming one of them breaks that chain.
 */
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;

namespace lanmeRix.Core
{
    /// <summary>
    /// The files the launcher writes for a dedicated server: main\jaldevio_server.cfg, the map
    /// rotation admin\jaldevio.dspl and the mode's recipe admin\&lt;RecipeName&gt;.dsr.
    /// </summary>
    public static class DedicatedServerConfig
    {
        public const string ConfigFileName = "jaldevio_server.cfg";
        public const string RotationName = "jaldevio";

        /// <summary>The launcher's own recipe for a mode, e.g. "jaldevio_war".</summary>
        public static string RecipeName(string modeCode)
        {
            // Uses the catalog's mode code rather than the raw argument, so the name matches the
            // gametype written into the .dsr.
            return RotationName + "_" + ServerCatalog.Mode(modeCode).Code;
        }

        /// <summary>The settings as server.cfg text.</summary>
        public static string ConfigFile(DedicatedServerSettings settings)
        {
            // Lines end in CRLF, and a null hostname or password is written as an empty quoted
            // string. MaxPlayers uses the invariant culture, so no digit grouping or local digits
            // reach the file.
            return new StringBuilder()
                .Append("// Dedicated server settings written by lanmeRix\r\n")
                .Append("set sv_hostname \"").Append(settings.Hostname ?? "").Append("\"\r\n")
                .Append("set g_password \"").Append(settings.Password ?? "").Append("\"\r\n")
                .Append("set sv_maxclients \"").Append(settings.MaxPlayers.ToString(CultureInfo.InvariantCulture)).Append("\"\r\n")
                .Append("set sv_mapRotation \"").Append(RotationName).Append("\"\r\n")
                .Append("set sv_randomMapRotation \"").Append(settings.Shuffle ? "1" : "0").Append("\"\r\n")
                .ToString();
        }

        /// <summary>Writes the three files into the game folder.</summary>
        public static void WriteFiles(DedicatedServerSettings settings, string gameDirectory)
        {
            string main = Path.Combine(gameDirectory, "main");
            string admin = Path.Combine(gameDirectory, "admin");
            // CreateDirectory does nothing when the folder exists, and the WriteAllText calls
            // below overwrite earlier files.
            Directory.CreateDirectory(main);
            Directory.CreateDirectory(admin);
            File.WriteAllText(Path.Combine(main, ConfigFileName), ConfigFile(settings));

            string recipe = RecipeName(settings.Mode);
            // An empty map list falls back to every installed map, in the catalog's order.
            IEnumerable<string> maps = settings.Maps.Count > 0
                ? settings.Maps
                : ServerCatalog.InstalledMaps(gameDirectory).Select(m => m.Code);
            // One line per map. For example, map "m1" with recipe "jaldevio_war" gives
            // "m1,jaldevio_war,1". No maps at all gives an empty file.
            File.WriteAllText(Path.Combine(admin, RotationName + ".dspl"),
                string.Concat(maps.Select(map => map + "," + recipe + ",1\r\n")));

            GameModeInfo mode = ServerCatalog.Mode(settings.Mode);
            // The file name equals the recipe column of every rotation line, so the server finds
            // the recipe the rotation points at.
            File.WriteAllText(Path.Combine(admin, recipe + ".dsr"),
                "// " + mode.Name + ", written by lanmeRix\r\n"
                + "gametype \"" + mode.Code + "\"\r\n"
                + "gamerule \"maxplayers\" " + settings.MaxPlayers.ToString(CultureInfo.InvariantCulture) + "\r\n");
        }
    }
}
