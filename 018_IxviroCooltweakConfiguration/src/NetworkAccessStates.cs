namespace Ixviro.Cooltweak.Configuration
{
    /// <summary>
    /// Defines the possible states of a network access.
    /// </summary>
    public enum NetworkAccessStates
    {
        /// <summary>
        /// The access to the network was denied.
        /// </summary>
        NetworkAccessDenied = 0,

        /// <summary>
        /// The network is reachable but the API access failed.
        /// </summary>
        ApiAccessError = 1,

        /// <summary>
        /// The access is fine.
        /// </summary>
        Ok = 2,
    }
}
