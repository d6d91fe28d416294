/*
 * Deletes a file at once when possible, and otherwise asks Windows to delete it at the next
 * reboot.
 */
using System.IO;
using System.Runtime.InteropServices;

namespace Ixviro.Core
{
	using Exceptions;

	public static class IOExtensions
	{
		private enum MoveFileFlags
		{
			DelayUntilReboot = 4
		}

		[DllImport("kernel32.dll", SetLastError = true, CharSet = CharSet.Unicode)]
        static extern bool MoveFileEx(string lpExistingFileName, string lpNewFileName, MoveFileFlags dwFlags);

        public static bool IsExistingFile(this string path)
        {
	        return !string.IsNullOrEmpty(path) && File.Exists(path);
        }

        public static void DeleteFileNowOrDelayed(this string path)
        {
	        if (!path.IsExistingFile())
		        return;

            try
            {
                File.Delete(path);         
            }
            catch
            {
                // Any File.Delete failure, such as a locked file, leads here. A null target with
                // the delay-until-reboot flag schedules the file for deletion when the system
                // restarts.
                MoveFileEx(path, null, MoveFileFlags.DelayUntilReboot);
            }
        }
	}
}
