/*
 * Writes diagnostic messages to System.Diagnostics.Trace, prefixed with the calling assembly's
 * full name; Dbg discards its message.
 */
using System;
using System.Diagnostics;
using System.Reflection;
using System.Web.Script.Serialization;

namespace Ixviro.Cooltweak.Install.Web
{
	public static class Tracer
	{
		public static bool Dbg(string msg)
		{
			return true;
		}

		public static bool Info(string msg)
		{		
			Trace.WriteLine(Assembly.GetCallingAssembly().FullName + ": " + msg);
			return true;
		}

		public static bool Error(string msg, Exception ex)
		{
			// If the exception cannot be serialized as JSON, its ToString text and the
			// serialization error are both traced and false is returned.
			try
			{
				JavaScriptSerializer serializer = new JavaScriptSerializer(new SimpleTypeResolver());
				string exString = serializer.Serialize(ex);

				Trace.WriteLine(Assembly.GetCallingAssembly().FullName + ": ERROR : " + msg + " " + exString);

				return true;
			}
			catch(Exception jsExEx)
			{
				Trace.WriteLine(Assembly.GetCallingAssembly().FullName + ": ERROR : " + msg + " " + ex.ToString());
				Trace.WriteLine(Assembly.GetCallingAssembly().FullName + ": ERROR : " + msg + " " + jsExEx.ToString());
				return false;
			}
		}
	}
}
