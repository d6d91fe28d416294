/*
 * Writes install progress to a text log at a given path and also forwards the messages to Tracer.
 * The constructor creates the log if it is missing, Info, TraceObject and Error append timestamped
 * lines through the private Trace, and each method reports success as a bool instead of throwing.
 */
using System;
using System.IO;
using System.Reflection;
using Ixviro.Cooltweak.Web.Requests;
using Ixviro.Core;
using Ixviro.Core.Serializers;

namespace Ixviro.Cooltweak.Configuration
{
    public class InstallTracer
    {
        public static InstallTracer Get(string path)
        {
            return new InstallTracer(path);
        }

        private string logFilePath;
        public string LogFilePath
        {
            get { return logFilePath; }
            protected set { logFilePath = value; }
        }

        protected InstallTracer(string filePath)
        {
            LogFilePath = filePath;

            // A log that already exists keeps its earlier lines and gets no second header.
            if (!File.Exists(filePath))
            {
                using (var f = File.Create(filePath))
                {
                    using (var o = new StreamWriter(f))
                    {
                        o.WriteLine("{0}:{2};INFO;Install Tracer Created".CLR());
                    }
                }
            }
        }

        /// <summary>
        /// Goes only to Tracer; nothing is written to the log file.
        /// </summary>
        public bool Dbg(string msg)
        {
            Tracer.Dbg(msg);
            return true;
        }

        public bool Info(string msg)
        {
            Tracer.Info(msg);

            Trace(msg);
            return true;
        }

        public bool TraceObject(string msg, object o)
        {
            string serial = string.Empty;
            try
            {
                // A serialization failure is swallowed and leaves serial empty, so the line ends
                // with "msg -> ".
                serial = o == null ? "NULL" : o.JSonSerialize();

            }catch{}

            var trace = string.Format("{0} -> {1}", msg, serial);
            return Trace(trace);
        }
        public bool Error(string msg, Exception ex)
        {
            // Tracer is told first, so the error is recorded there even if the report below fails.
            Tracer.Error(msg, ex, false);

            try
            {
                string error = new ErrorReportRequestData(ex).JSonSerialize(JSonSerializeOptions.NoMeta);

                var trace = error;
                return Trace(trace);
            }
            catch (Exception _ex)
            {
                // Logs the serialization failure under the original message, then falls through to
                // return false.
                Tracer.Error(msg, _ex, false);
            }
            return false;
        }

        private bool Trace(string msg)
        {
            try
            {
                // The file is opened in append mode and closed for every line, and any IO failure
                // becomes false.
                using (var f = new StreamWriter(LogFilePath, true))
                {

                    f.WriteLine("{0:yyyy-MM-dd-HH:mm:ss};{1};{2}".CLR(), DateTime.Now.ToString("yyyy-MM-dd-HH:mm:ss"), Assembly.GetCallingAssembly().FullName, msg);

                }
                return true;
            }
            catch (Exception ex)
            {
                Tracer.Error(string.Format("Cannot trace to {0}".CLR(), LogFilePath), ex, false);
            }

            return false;
        }


    }
}

namespace Ixviro.Cooltweak.Configuration
{
    internal static class InstallTracerStrings
    {
        /// <summary>The trace format strings are written as they stand.</summary>
        internal static string CLR(this string text)
        {
            return text;
        }
    }
}
