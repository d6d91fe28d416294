/*
 * Writes installer log lines to a file and also forwards them to the static Tracer. The file gets
 * a header only when it is created, and Info and Error append timestamped lines to it, while Dbg
 * goes to Tracer only.
 */
using System;
using System.IO;
using System.Reflection;
using System.Web.Script.Serialization;

namespace Ixviro.Cooltweak.Install.Web
{
	public class InstallTracer
	{
		/// <summary>
		/// Each call returns a new instance; an existing file at the path is kept and appended to.
		/// </summary>
		public static InstallTracer Get(string path)
		{
			return new InstallTracer(path);
		}

		public string LogFilePath { get; protected set; }

		/// <summary>
		/// Create a new trace file in the given path
		/// </summary>
		/// <param name="filePath"></param>
		protected InstallTracer(string filePath)
		{
			this.LogFilePath = filePath;
			if(!File.Exists(filePath))
			{
				using(FileStream fs = File.Create(filePath))
				{
					using(StreamWriter writer = new StreamWriter(fs))
					{
						writer.WriteLine("CoolTweak Web installer log file\n\n");
					}
				}
			}
		}

		public bool Dbg(string msg)
		{
			Tracer.Dbg(msg);
			return true;
		}

		public bool Info(string msg)
		{
			Tracer.Info(msg);
			this.WriteMessage(msg);
			return true;
		}

		public bool Error(string msg, Exception ex)
		{
			Tracer.Error(msg, ex);

			try
			{
				// The exception is logged as JSON; if serialization throws, that failure goes to
				// Tracer and false is returned with nothing written to the file.
				JavaScriptSerializer serializer = new JavaScriptSerializer(new SimpleTypeResolver());
				string exString = serializer.Serialize(ex);

				return this.WriteMessage(exString);
			}
			catch(Exception jsExEx)
			{
				Tracer.Error(msg, jsExEx);
				return false;
			}
		}

		private bool WriteMessage(string message)
		{
			try
			{
				// Opens the file in append mode for each message and returns false instead of
				// throwing when the write fails.
				using(StreamWriter writer = new StreamWriter(LogFilePath, true))
				{
					writer.WriteLine(string.Format("{0}:\t{1}:\t{2}\n", DateTime.Now.ToString("s"), Assembly.GetCallingAssembly().FullName, message));
				}
			}
			catch(Exception loggingEx)
			{
				Tracer.Error(string.Format("Impossible d'écrire dans le fichier de log {0}", this.LogFilePath), loggingEx);
				return false;
			}

			return true;
		}
	}
}
