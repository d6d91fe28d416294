using System.IO;
using ICSharpCode.SharpZipLib.Zip;
using Ixviro.Core.Enums;
using Ixviro.Media;
using Ixviro.Media.IO;

namespace Ixviro.Cooltweak.Common.Engine
{
    /// <summary>
    /// Prepares the engine's per-file working folder from a source file.
    /// </summary>
    public static class ZipArchiveHelper
    {
        /// <summary>
        /// Creates <paramref name="targetDirectory"/> and extracts into it the entries of
        /// <paramref name="sourcePath"/> when that file is a zip archive (zip, or a format built on
        /// zip). With <paramref name="isSourceCopied"/>, the source file itself is copied there too,
        /// under its own name, so the working copy exists whatever its format.
        /// </summary>
        public static void ExtractZip(string sourcePath, string targetDirectory, bool isSourceCopied)
        {
            Directory.CreateDirectory(targetDirectory);

            if (IsZipArchive(sourcePath))
                new FastZip().ExtractZip(sourcePath, targetDirectory, null);

            if (isSourceCopied)
                File.Copy(sourcePath, Path.Combine(targetDirectory, Path.GetFileName(sourcePath)), true);
        }

        private static bool IsZipArchive(string path)
        {
            FileFormat format = FileAnalyzer.GetFileFormatFormPath(path);

            return format != null && (format.Format == FileFormats.Zip || format.BaseFormat == FileFormats.Zip);
        }
    }
}
