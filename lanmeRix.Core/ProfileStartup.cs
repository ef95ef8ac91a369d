namespace lanmeRix.Core
{
    /// <summary>
    /// Where the starting launcher gets its player profile from, and whether one
    /// gets created and migrated along the way.
    ///
    /// Priority: current profile from this launcher,
    /// otherwise GameID/nickname migrated from bgset.ini, otherwise a new
    /// generated ID. The profile is never overwritten by an older ini here.
    /// </summary>
    public static class ProfileStartup
    {
        /// <param name="store">Shared profile storage.</param>
        /// <param name="legacy">Values of the launcher's own bgset.ini.</param>
        public static PlayerProfile LoadOrCreate(ProfileStore store, BgSetIni legacy, out ProfileOrigin origin)
        {
            // An existing current profile always wins, and bgset.ini is not read against it.
            var profile = store.LoadCurrent();
            if (profile != null)
            {
                origin = ProfileOrigin.Existing;
                return profile;
            }

            var gameId = legacy.GameId;
            var nickname = legacy.Nickname;
            if (PlayerId.TryParse(gameId, out var legacyId))
            {
                // A profile already stored under the ini's ID is reused as is and never
                // overwritten. The origin is still MigratedFromBgSetIni.
                profile = store.Load(legacyId);
                if (profile == null)
                {
                    // GameID from the old ini: the identity carries over unchanged.
                    profile = ProfileStore.NewProfile(legacyId, nickname, PlayerProfile.SourceBgSetIni);
                    // Keeps the raw ini text rather than the trimmed parsed value.
                    profile.LegacyGameId = gameId;
                    store.Save(profile);
                }
                origin = ProfileOrigin.MigratedFromBgSetIni;
            }
            else
            {
                // no usable ID yet (or an obviously broken one): new generated one
                profile = store.CreateGenerated(nickname, gameId, null);
                origin = ProfileOrigin.Generated;
            }

            // Both ini branches mark the chosen ID as current, so the next start takes the first
            // branch.
            store.SetCurrent(profile.PlayerId);
            return profile;
        }
    }
}
