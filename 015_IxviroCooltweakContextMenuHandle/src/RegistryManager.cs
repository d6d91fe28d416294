using Microsoft.Win32;

namespace Ixviro.Cooltweak.ContextMenuHandler
{
    /// <summary>
    /// Writes and removes the registry entries of the shell extension.
    /// </summary>
    public static class RegistryManager
    {
        /// <summary>
        /// Sets a value under a key, creating the key when it is missing.
        /// </summary>
        /// <param name="root">Root key.</param>
        /// <param name="keyPath">Sub key path.</param>
        /// <param name="valueName">Value name; empty for the key's default value.</param>
        /// <param name="value">Value data.</param>
        public static void ReplaceEntryKeyValue(RegistryKey root, string keyPath, string valueName, string value)
        {
            using (var key = root.CreateSubKey(keyPath))
            {
                key.SetValue(valueName, value);
            }
        }

        /// <summary>
        /// Deletes a value under a key; a missing key or value is ignored.
        /// </summary>
        /// <param name="root">Root key.</param>
        /// <param name="keyPath">Sub key path.</param>
        /// <param name="valueName">Value name.</param>
        public static void DeleteEntryValue(RegistryKey root, string keyPath, string valueName)
        {
            using (var key = root.OpenSubKey(keyPath, true))
            {
                if (key != null)
                    key.DeleteValue(valueName, false);
            }
        }
    }
}
