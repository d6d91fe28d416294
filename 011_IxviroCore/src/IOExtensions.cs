using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;

namespace Ixviro.Core
{
    /// <summary>
    ///     Extensions for <see cref="System.IO" /> namespace
    /// </summary>
    public static class IOExtensions
    {
        /// <summary>
        /// Bit values passed straight to MoveFileEx as dwFlags, so each member must keep its Win32
        /// value; members can be ORed together.
        /// </summary>
        [Flags]
        private enum MOVEFILE
        {
            MOVEFILE_REPLACE_EXISTING = 1,
            MOVEFILE_COPY_ALLOWED = 2,
            MOVEFILE_DELAY_UNTIL_REBOOT = 4,
            MOVEFILE_WRITE_THROUGH = 8,
            MOVEFILE_CREATE_HARDLINK = 16,
            MOVEFILE_FAIL_IF_NOT_TRACKABLE = 32
        }

        /// <summary>
        /// Unicode marshalling makes this bind to MoveFileExW, so paths keep characters outside the
        /// ANSI code page.
        /// </summary>
        [DllImport("kernel32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        private static extern bool MoveFileEx(string lpExistingFileName, string lpNewFileName, MOVEFILE dwFlags);

        /// <summary>
        ///     Determines whether [is existing file] [the specified file name].
        /// </summary>
        /// <param name="path">Path of the file.</param>
        /// <returns>
        ///     <c>true</c> if [is existing file] [the specified file name]; otherwise, <c>false</c>.
        /// </returns>
        public static bool IsExistingFile(this string path)
        {
            // Null or empty paths give false without calling File.Exists.
            return ((!string.IsNullOrEmpty(path)) && (File.Exists(path)));
        }

        /// <summary>
        ///     Deletes the given file at the calling path
        /// </summary>
        /// <param name="path">The file to delete</param>
        public static void DeleteFileNowOrDelayed(this string path)
        {
            // Missing, null or empty paths return quietly, so callers need no existence check
            // first.
            if (!path.IsExistingFile())
            {
                return;
            }

            try
            {
                // Any failure here, such as a lock held by another process, falls through to
                // scheduling the delete at reboot.
                File.Delete(path);
            }
            catch
            {
                // A null target with DELAY_UNTIL_REBOOT asks Windows to delete the file at the
                // next restart. The return value is ignored, so a failed schedule is not reported.
                MoveFileEx(path, null, MOVEFILE.MOVEFILE_DELAY_UNTIL_REBOOT);
            }
        }

        /// <summary>
        ///     Reads the file contents.
        /// </summary>
        /// <param name="path">The path.</param>
        /// <param name="encoding">The encoding.</param>
        /// <returns>The contents of the file, or null if it does not exist.</returns>
        public static string ReadFileContents(this string path, Encoding encoding = null)
        {
            if (string.IsNullOrEmpty(path))
            {
                return null;
            }

            // A path that does not exist yields null rather than an exception.
            var fi = new FileInfo(path);
            if (!fi.Exists)
            {
                return null;
            }

            if (encoding == null)
            {
                // With no encoding given, OpenText reads as UTF-8.
                using (StreamReader sr = fi.OpenText())
                {
                    return sr.ReadToEnd();
                }
            }

            // An explicit encoding is handed to the reader; a byte order mark in the file can
            // still override it.
            using (var fs = new FileStream(path, FileMode.Open, FileAccess.Read))
            {
                using (var sr = new StreamReader(fs, encoding))
                {
                    return sr.ReadToEnd();
                }
            }
        }

        /// <summary>
        ///     Normalizes the name of a file, to removing invalid characters
        /// </summary>
        /// <param name="fileName">The file name</param>
        /// <param name="replacement">The string to use for otherwise removed characters</param>
        /// <returns>The normalized file name</returns>
        public static string GetNormalizedFileName(this string fileName, string replacement = null)
        {
            if (!string.IsNullOrEmpty(fileName))
            {
                // The invalid set comes from the running platform, so results can differ between
                // systems.
                char[] invalid = Path.GetInvalidFileNameChars();
                for (int i = 0; i < invalid.Length; i++)
                {
                    char c = invalid[i];
                    // With the default replacement every invalid character is dropped, e.g.
                    // "a:b?.txt" becomes "ab.txt"; with "_" it becomes "a_b_.txt". The result can
                    // be empty.
                    fileName = fileName.Replace(c.ToString(), replacement ?? string.Empty);
                }

                return fileName;
            }

            return fileName;
        }
    }
}
