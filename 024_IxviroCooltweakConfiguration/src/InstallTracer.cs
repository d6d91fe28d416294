/*
 * Records installation progress in a plain text log file and passes messages to the shared Tracer.
 * The constructor creates the file with a header line if it is missing. Info, TraceObject and
 * Error append timestamped lines through TraceMessageInternal, which opens and closes the file on
 * each write. Dbg goes only to Tracer. Methods report failure through their bool result rather
 * than by throwing, except for construction.
 */
using System;
using Ixviro.Core;
using System.IO;
using System.Reflection;
using Ixviro.Core.Exceptions;
using Ixviro.Core.Extensions;
using Ixviro.Core.Serializers;
using Ixviro.Web.Social.CoolTweak;

namespace Ixviro.Cooltweak.Configuration
{
    public class InstallTracer
    {
        /// <summary>
        /// The constructor is protected, so Get is the way to obtain an instance. File creation is
        /// not wrapped in try, so a missing directory or denied access throws out of Get.
        /// </summary>
        protected InstallTracer(String filePath)
        {
            this.LogFilePath = filePath;
            if (!File.Exists(filePath))
            {
                using (var fs = File.Create(filePath))
                {
                    using (var sw = new StreamWriter(fs))
                    {
                        sw.WriteLine("Ixviro Installation Tracer");
                    }
                }
            }
        }
        public static InstallTracer Get(string path)
        {
            return new InstallTracer(path);
        }
        private string _LogFilePath;
        public string LogFilePath
        {
            get
            {
                return this._LogFilePath;
            }
            protected set
            {
                this._LogFilePath = value;
            }
        }
        /// <summary>
        /// Dbg returns true without touching the log file.
        /// </summary>
        public Boolean Dbg(String msg)
        {
            Tracer.Dbg(msg);
            return true;
        }
        public Boolean Info(String msg)
        {
            Tracer.Info(msg);
            TraceMessageInternal(msg);
            return true;
        }
        public Boolean TraceObject(String msg, object o)
        {
            String jsonO = string.Empty;
            try
            {
                // Any serialisation failure is swallowed and jsonO stays empty, so the line reads
                // "msg : " with nothing after it.
                jsonO = o != null ? o.JSonSerialize() : "object is null";
            }
            catch { }
            var m = string.Format("{0} : {1}", msg, jsonO);
            return TraceMessageInternal(m);
        }
        public Boolean Error(String msg, Exception  ex)
        {
            Tracer.Error(msg, ex, false);
            try
            {
                // The file receives the JSON of the error report built from the exception; msg
                // goes only to Tracer.
                var reportIssue = new CooltweakProxy.ErrorReportRequestData(ex);
                var content = reportIssue.JSonSerialize(JSonSerializeOptions.NoMeta);
                return this.TraceMessageInternal(content);
            }
            catch(Exception ex1)
            {
                Tracer.Error(msg, ex1, false);
                return false;
            }
        }
        private Boolean TraceMessageInternal(String o)
        {
            try
            {
                using (StreamWriter sw = new StreamWriter(this.LogFilePath, true))
                {
                    // Each line is the local time in the form day.month.year 24-hour time,
                    // followed by the calling assembly's full name and the text. Opening the
                    // StreamWriter with append set to true adds the line at the end of the file.
                    sw.WriteLine(string.Format("{0} {1} {2}", DateTime.Now.ToString("dd.MM.yyyy HH:mm:ss"), Assembly.GetCallingAssembly().FullName, o));
                }
            }
            catch (Exception ex)
            {
                // A write failure is reported to Tracer and turned into false, so callers such as
                // Info still return normally.
                Tracer.Error(string.Format("Kurulum hatası yazılamadı : {0}", this.LogFilePath), ex, false);
                return false;
            }
            return true;
        }
    }
}
