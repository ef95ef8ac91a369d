namespace lanmeRix.Core
{
    /// <summary>
    /// Reachability outcome for a server host.
    /// </summary>
    public enum HostCheckStatus
    {
        /// <summary>The host is up and reachable.</summary>
        Reachable,

        /// <summary>No host could be resolved.</summary>
        NoHost,

        /// <summary>The host did not answer.</summary>
        Unreachable,
    }
}
