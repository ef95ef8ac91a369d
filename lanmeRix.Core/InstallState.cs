namespace lanmeRix.Core
{
    /// <summary>
    /// Current bgIW5 availability state inside the game folder.
    /// </summary>
    public enum InstallState
    {
        /// <summary>No bgIW5 file was found.</summary>
        NotInstalled,

        /// <summary>A current bgIW5 build was found.</summary>
        Installed,

        /// <summary>An older bgIW5 build was found.</summary>
        UpdateAvailable,

        /// <summary>The game folder itself is missing.</summary>
        NoGame,
    }
}
