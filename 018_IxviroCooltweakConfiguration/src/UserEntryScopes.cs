using System.ComponentModel;

namespace Ixviro.Cooltweak.Configuration
{
    /// <summary>
    /// Describes the different scopes of a user entry.
    /// </summary>
    public enum UserEntryScopes
    {
        /// <summary>
        /// The user user directory scope. Use it for all user specific files that cannot be shared.
        /// </summary>
        User = 0,

        /// <summary>
        /// The application directory scope. Use it for files that are shared with all users.
        /// </summary>
        Application,

        /// <summary>
        /// A preferences file (non application portable).
        /// </summary>
        [Description("Preferences file (equals user)")]
        Preferences,

        /// <summary>
        /// Shared by every user of the machine (kept with the application settings).
        /// </summary>
        AllUsers,

        /// <summary>
        /// The account of the usage statistics reports.
        /// </summary>
        StatsUsageReportAccount,
    }
}
