using System.Collections.Generic;

namespace lanmeRix.Core
{
    /// <summary>
    /// What the dedicated server dialog sets up: name, mode, players, port, password and maps.
    /// </summary>
    public sealed class DedicatedServerSettings
    {
        public string Hostname { get; set; }

        /// <summary>A ServerCatalog mode code.</summary>
        public string Mode { get; set; } = "war";

        public int MaxPlayers { get; set; } = 12;

        public int Port { get; set; } = 27016;

        public string Password { get; set; }

        /// <summary>Map codes of the rotation; empty means all installed maps.</summary>
        public List<string> Maps { get; set; } = new List<string>();

        public bool Shuffle { get; set; }

        /// <summary>Start with the user's own main\server.cfg instead of the generated files.</summary>
        public bool OwnConfig { get; set; }
    }
}
