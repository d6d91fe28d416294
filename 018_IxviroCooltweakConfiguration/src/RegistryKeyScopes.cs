namespace Ixviro.Cooltweak.Configuration
{
    /// <summary>
    /// Describes the scope of the registry key. This determines the area where a specified registry key could be found.
    /// 
    /// Use:
    /// - Application when you are looking for a registry key that is in the root application area.
    /// - User when you are looking for a registry key that is in a specified user area.
    /// </summary>
    public enum RegistryKeyScopes
    {
        /// <summary>
        /// The application scope. Use this for registry keys that are in the root application directory.
        /// </summary>
        Application = 0,

        /// <summary>
        /// The user scope. Use this for registry keys that are in a user directory.
        /// </summary>
        User,
    }
}
