namespace lanmeRix.Core
{
    /// <summary>
    /// Player slot state.
    /// </summary>
    public enum PlayerCheckStatus
    {
        /// <summary>The slot is available.</summary>
        Available,

        /// <summary>The slot is in use.</summary>
        InUse,

        /// <summary>The state could not be established.</summary>
        Unknown,
    }
}
