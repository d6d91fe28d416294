/*
 * Sends errors to event subscribers, to the log with an error code and to the diagnostics trace as
 * serialized text, and writes serialized objects to the trace. Error notifies subscribers first,
 * then logs; if logging or serializing fails it writes the raw exception text instead and returns
 * false. Dbg, Info and the perf members do nothing.
 */
namespace Ixviro.Cooltweak.Configuration
{
	using System;
	using System.Diagnostics;
	using System.Linq;
	using System.Reflection;

	using Ixviro.Core;
	using Ixviro.Core.Exceptions;
	using Ixviro.Core.Utils;
	using Ixviro.Core.Serializers;
	using Ixviro.Cooltweak.Web.Requests;
	using Ixviro.Cooltweak.Web;
	
	public static class Tracer
	{
		#region Error Reporting

		public static event EventHandler<EventArgs<WrappedErrorException>> ErrorTrace;

		static void ReportError(String msg, Exception ex)
		{
			// With no subscribers, nothing is wrapped or raised; the sender is null because the
			// class is static.
			if (ErrorTrace == null)
				return;

			var wrapped = new WrappedErrorException(ex, msg);

			ErrorTrace(null, new EventArgs<WrappedErrorException>(wrapped));
			return;
		}

		#endregion

		#region Basic Reporting

		public static Boolean Dbg(String msg)
		{
			return true;
		}

		public static Boolean Info(String msg)
		{
			return true;
		}

		#endregion

		public static Boolean TraceObject(String msg, Object o)
		{
			var str = "";

			try
			{
				// A serialization failure is swallowed and leaves str empty, so the message is
				// still traced but the method returns false.
				str = o == null ? "null" : o.JSonSerialize();
			}
			catch
			{
			}

			Trace.WriteLine(String.Concat(Assembly.GetCallingAssembly().FullName, " - ", msg, " - ", str));

			return !String.IsNullOrEmpty(str);
		}

		public static Boolean Error(String msg, Exception ex, Boolean noNotification = false)
		{
			// Exceptions thrown by subscribers are swallowed so that logging still takes place.
			if (!noNotification)
			{
				try
				{
					ReportError(msg, ex);
				}
				catch { }
			}

			String details = null;

			try
			{
				var baseException = ex as BaseException;

				// A BaseException supplies its own error code; any other exception is logged under
				// the common error code.
				if (baseException != null)
				{
					var errorCode = baseException.ErrorCode;

					LogManager.LogError(errorCode, ex, msg);
				}
				else
				{
					LogManager.LogError(Localizer.CommonError, ex, msg);
				}

				details = new ErrorReportRequestData(ex).JSonSerialize(JSonSerializeOptions.NoMeta);

				Trace.WriteLine(String.Concat(Assembly.GetCallingAssembly().FullName, " - ", msg, " - ", details));
			}
			catch (Exception exx)
			{
				Trace.WriteLine(String.Concat(Assembly.GetCallingAssembly().FullName, " - ", msg, " - ", ex.ToString()));
				Trace.WriteLine(String.Concat(Assembly.GetCallingAssembly().FullName, " - ", msg, " - Error Trace Failed - ", exx.ToString()));
				return false;
			}

			return true;
		}

		#region Perf Tracing

		public static PerfTraceContext StartPerfTrace(String msg)
		{
			// No context is created here, so TracePerf gets null unless the caller builds a
			// context itself.
			return null;
		}

		public static void TracePerf(PerfTraceContext context)
		{
			return;
		}

		#endregion
	}

	public class PerfTraceContext
	{
		public Stopwatch Watch { get; private set; }
		public String Message { get; private set; }


		public PerfTraceContext(String msg)
		{
			// The stopwatch is created but not started.
			this.Watch = new Stopwatch();
			this.Message = msg;
		}
	}
}
