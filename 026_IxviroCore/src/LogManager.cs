/*
 * Appends timestamped Error, Warning and Info entries to one text file per local day under
 * LogPath.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Text;

namespace Ixviro.Core
{
	/// <summary>
	///		Implements a Simple Log File Manager
	/// </summary>
	public static class LogManager
	{
		/// <summary>
		/// The folder for the daily files. While it stays empty, the path starts at "/LogFile_".
		/// </summary>
		public static string LogPath = string.Empty;

		public static void LogError(Exception ex)
		{
			LogToFile("Error", ex.ToString());
		}

		public static void LogError(Exception ex, string message)
		{
			LogToFile("Error", message + Environment.NewLine + ex.ToString());
		}

		public static void LogWarning(string message)
		{
			// StackTrace(1) skips this method, so the trace starts at the caller.
			LogToFile("Warning", message + Environment.NewLine + new StackTrace(1));
		}

		public static void LogInfo(string message)
		{
			LogToFile("Info", message);
		}

		private static void LogToFile(string title, string logMessage)
		{
			try
			{
				var logFullPath = string.Format("{0}/LogFile_{1}.txt", LogPath, DateTime.Now.ToString("yyyy-MM-dd"));

				// Append mode creates the day's file when it is missing. Any failure to open or
				// write drops the entry silently, so this method never throws.
				using (FileStream file = new FileStream(logFullPath, FileMode.Append))
				{
					using(StreamWriter writer = new StreamWriter(file, Encoding.UTF8))
						writer.Write(
"\r\n\r\n+--\r\n| LOG TIME: " + DateTime.Now.ToString("dd/MM/yyyy HH:mm:ss") +
"\r\n| " + title + Environment.NewLine +
logMessage + "\r\n" +
"+--\r\n\r\n");
				}
			}
			catch (Exception) { }
		}
	}
}
