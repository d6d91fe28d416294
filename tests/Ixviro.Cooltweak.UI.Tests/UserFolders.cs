using System;
using System.IO;

namespace Ixviro.Cooltweak.UI.Tests
{
    internal static class UserFolders
    {
        private static readonly object gate = new object();
        private static string root;

        /// <summary>
        /// Points the user's folders (Mono's HOME and XDG folders) at a temporary folder, once for
        /// all the tests: ConfigurationManager keeps the folders it first reads.
        /// </summary>
        internal static void PointAtATemporaryFolder()
        {
            lock (gate)
            {
                if (root != null) return;
                root = Path.Combine(Path.GetTempPath(), "uitests-" + Guid.NewGuid().ToString("N"));
                Environment.SetEnvironmentVariable("HOME", root);
                Environment.SetEnvironmentVariable("XDG_DATA_HOME", Path.Combine(root, "local"));
                Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Path.Combine(root, "roaming"));
            }
        }
    }
}
