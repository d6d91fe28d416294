using System;
using System.IO;

namespace Ixviro.Cooltweak.UI.Tests
{
    internal static class UserFolders
    {
        /// <summary>Points the user's folders (Mono's HOME and XDG folders) at a new temporary folder.</summary>
        internal static void PointAtATemporaryFolder()
        {
            var root = Path.Combine(Path.GetTempPath(), "uitests-" + Guid.NewGuid().ToString("N"));
            Environment.SetEnvironmentVariable("HOME", root);
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", Path.Combine(root, "local"));
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Path.Combine(root, "roaming"));
        }
    }
}
