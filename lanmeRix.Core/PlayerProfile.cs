using System.Runtime.Serialization;

namespace lanmeRix.Core
{
    /// <summary>
    /// One stored player identity: the PlayerID as well as its nickname.
    /// </summary>
    [DataContract]
    public sealed class PlayerProfile
    {
        /// <summary>
        /// This value is written into every newly created profile.
        /// </summary>
        public const int CurrentSchemaVersion = 1;

        /// <summary>
        /// These strings are stored in profile files, so changing one changes the meaning of
        /// existing files.
        /// </summary>
        public const string SourceGenerated = "generated";
        public const string SourceBgSetIni = "bgset.ini";
        public const string SourceManual = "manual";
        public const string SourceImport = "import";

        /// <summary>
        /// The Name values are the keys in stored files, and Order fixes field order. DataContract
        /// deserialization does not run the initializer, so a file without schemaVersion reads as
        /// 0.
        /// </summary>
        [DataMember(Name = "schemaVersion", Order = 1)]
        public int SchemaVersion { get; set; } = CurrentSchemaVersion;

        [DataMember(Name = "playerId", Order = 2)]
        public int PlayerId { get; set; }

        /// <summary>
        /// Nickname as it is stored in the player file.
        /// </summary>
        [DataMember(Name = "nickname", Order = 3)]
        public string Nickname { get; set; }

        /// <summary>
        /// Kept as text; its format is set by the code that creates the profile.
        /// </summary>
        [DataMember(Name = "createdAtUtc", Order = 4)]
        public string CreatedAtUtc { get; set; }

        /// <summary>generated | bgset.ini | manual | import</summary>
        [DataMember(Name = "source", Order = 5)]
        public string Source { get; set; }

        /// <summary>
        /// Old GameID from bgset.ini. Kept only for migration hints,
        /// it is never used for authentication.
        /// </summary>
        [DataMember(Name = "legacyGameId", Order = 6, EmitDefaultValue = false)]
        public string LegacyGameId { get; set; }
    }
}
