/*
 * Reads the registry's classes root to find image decoders. The AdditionalCodecs getter walks the
 * subkeys of the decoder category, opens each one's CLSID key, skips codecs from the excluded
 * vendor and turns the rest into WicCodecInfo objects. Every read reopens the keys, so it reflects
 * the registry at that call. After Dispose the getter throws, since the root it reads from is
 * gone.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Win32;

namespace Ixviro.Cooltweak.Configuration
{
    /// <summary>
    /// Lists the Windows Imaging Component decoders installed beside the system's own: each
    /// decoder is registered under the WIC decoder category with its file extensions and
    /// container format. Where no registry holds them, the list is empty.
    /// </summary>
    public class WICDetector : IDisposable
    {
        /// <summary>
        /// Each subkey name found under this path is looked up again under CLSID to reach that
        /// codec's own values.
        /// </summary>
        private const string DecoderCategoryKey = @"CLSID\{7ED96837-96F0-4812-B211-F13C24117ED3}\Instance";
        /// <summary>
        /// A codec whose Vendor value parses to this guid is left out; a codec with a missing or
        /// unparsable Vendor is kept.
        /// </summary>
        private static readonly Guid MicrosoftVendor = new Guid("f0e749ca-edef-4589-a73a-ee0e626a2a2b");

        public class WicCodecInfo
        {
            public Guid ContainerFormat { get; set; }
            public IList<string> FileExtensions { get; set; }
        }

        private RegistryKey classesRoot;

        public WICDetector()
        {
            classesRoot = Registry.ClassesRoot;
        }

        /// <summary>
        /// The installed decoders whose vendor is not Microsoft.
        /// </summary>
        public IList<WicCodecInfo> AdditionalCodecs
        {
            get
            {
                var result = new List<WicCodecInfo>();
                using (var category = classesRoot.OpenSubKey(DecoderCategoryKey))
                {
                    if (category == null)
                        return result;
                    foreach (var clsidName in category.GetSubKeyNames())
                    {
                        using (var codecKey = classesRoot.OpenSubKey(@"CLSID\" + clsidName))
                        {
                            if (codecKey == null)
                                continue;
                            Guid vendor;
                            if (Guid.TryParse(codecKey.GetValue("Vendor") as string, out vendor) && vendor == MicrosoftVendor)
                                continue;
                            Guid container;
                            // A missing or unparsable ContainerFormat leaves the container as
                            // Guid.Empty, and the codec is still listed.
                            Guid.TryParse(codecKey.GetValue("ContainerFormat") as string, out container);
                            // For example " .JPG, .jpeg,," splits into " .JPG" and " .jpeg", which
                            // are trimmed and lowercased to "jpg" and "jpeg"; an entry of only
                            // spaces or dots is dropped by the length check.
                            var extensions = (codecKey.GetValue("FileExtensions") as string ?? string.Empty)
                                .Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries)
                                .Select(e => e.Trim().TrimStart('.').ToLowerInvariant())
                                .Where(e => e.Length > 0).ToList();
                            result.Add(new WicCodecInfo { ContainerFormat = container, FileExtensions = extensions });
                        }
                    }
                }
                return result;
            }
        }

        /// <summary>
        /// Only drops the reference; Registry.ClassesRoot is shared and is not closed here.
        /// </summary>
        public void Dispose()
        {
            classesRoot = null;
        }
    }
}
