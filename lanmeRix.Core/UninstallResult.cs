namespace lanmeRix.Core
{
    /// <summary>
    /// Result of an uninstall attempt.
    /// </summary>
    public enum UninstallResult
    {
        /// <summary>The modifications were removed.</summary>
        Restored,

        /// <summary>An old bgIW5 file was restored.</summary>
        RestoredOldBgIW5,

        /// <summary>The game files need to be verified through Steam.</summary>
        NeedsSteamVerify,
    }
}
