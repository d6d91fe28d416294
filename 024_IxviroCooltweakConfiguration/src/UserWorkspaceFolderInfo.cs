/*
 * Plain holder for the resources, backup and working directory paths, with no logic, defaults or
 * validation.
 */
namespace Ixviro.Cooltweak.Configuration
{
    public class UserWorkspaceFolderInfo
    {
        public UserWorkspaceFolderInfo()
        { }

        public string ResourcesDirectory { get; set; }

        /// <summary>
        /// yedek klasoru
        /// </summary>
        public string BackupDirectory { get; set; }

        /// <summary>
        /// Calisma klasoru
        /// </summary>
        public string WorkingDirectory { get; set; }
    }
}
