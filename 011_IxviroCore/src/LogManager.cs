/*
 * Routes log messages to debug output, trace listeners, a log file under LogPath and the
 * MessageReceived event. LogInternal drops messages below MessageLevelFiltering, writes to each
 * channel whose flag is set in Channels, and raises the event last. Channels starts as None, so
 * until a caller sets it only event subscribers see messages. File writes go through LogToFile,
 * which serializes access with lockObject and returns false on failure instead of throwing.
 */
namespace Ixviro.Core {
	using System;
	using System.IO;
	using System.Text;
	using System.Linq;
	using System.Diagnostics;
	using System.Threading;
	using Ixviro.Core.Utils;

	public static class LogManager {

		public static event EventHandler<EventArgs<MessageData>> MessageReceived;

		private static readonly object lockObject;

		/// <summary>
		/// The sender is null because the class is static, and subscribers run synchronously on the
		/// logging thread.
		/// </summary>
		private static void OnMessageReceived(MessageData p_data) {
			if (MessageReceived != null) {
				MessageReceived(null, new EventArgs<MessageData>(p_data));
			}
		}

		[Flags]
		public enum LogChannels {
			None = 0x0,
			Debug = 0x1,
			Trace = 0x2,
			File = 0x4,
			All = 0x7fffffff,
		}

		public enum MessageLevels {
			Info,
			Warning,
			Error,
		}

		public class MessageData {
			private string _Code;
			public string Code {
				get { return _Code; }
				set { _Code = value; }
			}

			private MessageLevels _Level;
			public MessageLevels Level {
				get { return _Level; }
				set { _Level = value; }
			}

			private string _Message;
			public string Message {
				get { return _Message; }
				set { _Message = value; }
			}
		}

		private static string m_LogPath;
		public static string LogPath {
			get {
				return m_LogPath;
			}
			// A non-empty path gets its directory created if needed and an Info entry written as a
			// probe, even when Channels lacks File; if either step fails the path is reset to
			// empty, so a rejected path is never kept.
			set {
				m_LogPath = value;
				if (!string.IsNullOrEmpty(m_LogPath)) {
					try {
						string path = Path.GetDirectoryName(m_LogPath);
						DirectoryInfo fi = new DirectoryInfo(path);
						if (!fi.Exists) {
							fi.Create();
						}
						if (!LogToFile(MessageLevels.Info, Message.g(2995), Message.m(571, m_LogPath))) {
							m_LogPath = "";
						}
					} catch {
						m_LogPath = "";
					}
				}
			}
		}

		public static LogChannels Channels {
			get;
			set;
		}

		public static MessageLevels MessageLevelFiltering {
			get;
			set;
		}

		static LogManager() {
			lockObject = new object();

			m_LogPath = "";
			Channels = LogChannels.None;
		}

		public static void LogError(string code, Exception ex) {
			LogInternal(MessageLevels.Error, code, ex == null ? "" : ex.ToString());
		}

		public static void LogError(string code, Exception ex, string message) {
			LogInternal(MessageLevels.Error, code, message + (ex == null ? "" :
				Environment.NewLine + ex.ToString()));
		}

		/// <summary>
		/// StackTrace(1) skips this method's own frame, so the recorded trace starts at the caller.
		/// </summary>
		public static void LogWarning(string code, string message) {
			LogInternal(MessageLevels.Warning, code, message + Environment.NewLine +
				(new StackTrace(1)).ToString());
		}

		public static void LogInfo(string code, string message) {
			LogInternal(MessageLevels.Info, code, message);
		}

		private static void LogInternal(MessageLevels level, string code, string message) {
			// Levels compare in declaration order Info < Warning < Error; the unset filter is
			// Info, so every message passes by default.
			if (level < MessageLevelFiltering)
				return;

			string fullMessage = Message.j(2371) + Environment.NewLine +
				DateTime.Now.ToString(Message.h(3847)) + Message.h(497) +
				level.ToString().ToUpperInvariant() + Message.h(1323) +
				code + Environment.NewLine + message + Environment.NewLine;

			if ((Channels & LogChannels.Debug) == LogChannels.Debug)
				Debug.WriteLine(fullMessage);

			if ((Channels & LogChannels.Trace) == LogChannels.Trace)
				Trace.WriteLine(fullMessage);

			if ((Channels & LogChannels.File) == LogChannels.File) {
				LogToFile(level, code, message);
			}

			OnMessageReceived(new MessageData() { Code = code, Level = level, Message = message, });
		}

		/// <summary>
		/// Any exception from formatting, opening or writing yields false, which the LogPath setter
		/// uses to reject a path. This header uses UTC time, unlike the local time in LogInternal's
		/// debug and trace header. The file name is formatted from LogPath and the current local
		/// time, and FileMode.Append creates the file when absent.
		/// </summary>
		private static bool LogToFile(MessageLevels p_level, string p_code, string message) {
			object obj = lockObject;
			bool lockTaken = false;
			try {
				Monitor.Enter(obj, ref lockTaken);

				try {
					string fullMessage = string.Format("{0}{1} {2} {3}{0}{4}{0}", Environment.NewLine,
						DateTime.UtcNow.ToString(Message.h(3847)), p_level, p_code, message);

					using (FileStream fs = new FileStream(string.Format(Message.i(942), LogPath,
						DateTime.Now.ToString(Message.k(1603))), FileMode.Append)) {
						using (StreamWriter sw = new StreamWriter(fs, Encoding.UTF8)) {
							sw.Write(fullMessage);
						}
					}
					return true;
				} catch (Exception) {
					return false;
				}
			} finally {
				if (lockTaken) Monitor.Exit(obj);
			}
		}
	}
}
