/*
 * Holds fixed lists of multiplayer game modes and maps, each keyed by a code string, with display
 * names, a team flag for modes and a pack for maps. Mode looks up a mode by code and falls back to
 * the first entry. InstalledMaps filters the map list by which fastfiles exist under a game
 * directory. Both lists are static arrays exposed read-only, and every result keeps their order.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace lanmeRix.Core
{
    public sealed class GameModeInfo
    {
        /// <summary>
        /// Teams marks team modes; in Modes only dm, jugg and infect have it false.
        /// </summary>
        public GameModeInfo(string code, string name, bool teams)
        {
            Code = code;
            Name = name;
            Teams = teams;
        }

        public string Code { get; }
        public string Name { get; }
        public bool Teams { get; }
    }

    public sealed class MapInfo
    {
        /// <summary>
        /// Pack names the content set the map belongs to; BasePack marks base-game maps.
        /// </summary>
        public MapInfo(string code, string name, string pack)
        {
            Code = code;
            Name = name;
            Pack = pack;
        }

        public string Code { get; }
        public string Name { get; }
        public string Pack { get; }

        /// <summary>True for maps outside the base game.</summary>
        public bool IsDlc
        {
            // Any pack other than BasePack counts, not only DlcPack.
            get { return Pack != ServerCatalog.BasePack; }
        }
    }

    /// <summary>
    /// The multiplayer catalog: every game mode with its code and display name,
    /// and every map with its code, display name and pack.
    /// </summary>
    public static class ServerCatalog
    {
        public const string BasePack = "MW3";
        public const string DlcPack = "DLC";

        /// <summary>
        /// Modes[0], war, doubles as the fallback in Mode, so its position matters.
        /// </summary>
        public static readonly IReadOnlyList<GameModeInfo> Modes = new[]
        {
            new GameModeInfo("war", "Team Deathmatch", true),
            new GameModeInfo("dm", "Free-for-All", false),
            new GameModeInfo("dom", "Domination", true),
            new GameModeInfo("sd", "Search and Destroy", true),
            new GameModeInfo("conf", "Kill Confirmed", true),
            new GameModeInfo("koth", "Headquarters", true),
            new GameModeInfo("sab", "Sabotage", true),
            new GameModeInfo("dd", "Demolition", true),
            new GameModeInfo("ctf", "Capture the Flag", true),
            new GameModeInfo("tdef", "Team Defender", true),
            new GameModeInfo("grnd", "Drop Zone", true),
            new GameModeInfo("tjugg", "Team Juggernaut", true),
            new GameModeInfo("jugg", "Juggernaut", false),
            new GameModeInfo("infect", "Infected", false)
        };

        /// <summary>
        /// 16 maps use BasePack and 20 use DlcPack; InstalledMaps returns them in this list order.
        /// </summary>
        public static readonly IReadOnlyList<MapInfo> Maps = new[]
        {
            new MapInfo("mp_mogadishu", "Bakaara", BasePack),
            new MapInfo("mp_paris", "Resistance", BasePack),
            new MapInfo("mp_dome", "Dome", BasePack),
            new MapInfo("mp_plaza2", "Arkaden", BasePack),
            new MapInfo("mp_exchange", "Downturn", BasePack),
            new MapInfo("mp_bootleg", "Bootleg", BasePack),
            new MapInfo("mp_carbon", "Carbon", BasePack),
            new MapInfo("mp_hardhat", "Hardhat", BasePack),
            new MapInfo("mp_alpha", "Lockdown", BasePack),
            new MapInfo("mp_village", "Village", BasePack),
            new MapInfo("mp_lambeth", "Fallen", BasePack),
            new MapInfo("mp_radar", "Outpost", BasePack),
            new MapInfo("mp_interchange", "Interchange", BasePack),
            new MapInfo("mp_underground", "Underground", BasePack),
            new MapInfo("mp_bravo", "Mission", BasePack),
            new MapInfo("mp_seatown", "Seatown", BasePack),
            new MapInfo("mp_park", "Liberation", DlcPack),
            new MapInfo("mp_italy", "Piazza", DlcPack),
            new MapInfo("mp_overwatch", "Overwatch", DlcPack),
            new MapInfo("mp_morningwood", "Black Box", DlcPack),
            new MapInfo("mp_meteora", "Sanctuary", DlcPack),
            new MapInfo("mp_cement", "Foundation", DlcPack),
            new MapInfo("mp_qadeem", "Oasis", DlcPack),
            new MapInfo("mp_terminal_cls", "Terminal", DlcPack),
            new MapInfo("mp_hillside_ss", "Getaway", DlcPack),
            new MapInfo("mp_restrepo_ss", "Lookout", DlcPack),
            new MapInfo("mp_courtyard_ss", "Erosion", DlcPack),
            new MapInfo("mp_aground_ss", "Aground", DlcPack),
            new MapInfo("mp_six_ss", "Vortex", DlcPack),
            new MapInfo("mp_crosswalk_ss", "Intersection", DlcPack),
            new MapInfo("mp_burn_ss", "U-Turn", DlcPack),
            new MapInfo("mp_moab", "Gulch", DlcPack),
            new MapInfo("mp_nola", "Parish", DlcPack),
            new MapInfo("mp_roughneck", "Off Shore", DlcPack),
            new MapInfo("mp_shipbreaker", "Decommission", DlcPack),
            new MapInfo("mp_boardwalk", "Boardwalk", DlcPack)
        };

        public static GameModeInfo Mode(string code)
        {
            // Codes compare case-sensitively; "WAR", null or an unknown code all give Team
            // Deathmatch rather than null.
            return Modes.FirstOrDefault(m => m.Code == code) ?? Modes[0];
        }

        /// <summary>The maps whose fastfile sits in a folder under the game's zone
        /// directory; without a zone directory, the base-game maps.</summary>
        public static List<MapInfo> InstalledMaps(string gameDirectory)
        {
            // A null or empty directory skips the file system entirely.
            string zone = string.IsNullOrEmpty(gameDirectory)
                ? null
                : Path.Combine(gameDirectory, "zone");
            // Without a zone folder the base game is assumed: the 16 BasePack maps.
            if (zone == null || !Directory.Exists(zone))
                return Maps.Where(m => !m.IsDlc).ToList();
            // Only the immediate subfolders of zone are searched, not zone itself or deeper
            // levels; zone\<folder>\mp_dome.ff counts, zone\mp_dome.ff does not.
            string[] folders = Directory.GetDirectories(zone);
            // A map is kept if any folder holds <code>.ff, whatever its pack, so an existing zone
            // folder with no matching files yields an empty list.
            return Maps.Where(m => folders.Any(
                folder => File.Exists(Path.Combine(folder, m.Code + ".ff")))).ToList();
        }
    }
}
