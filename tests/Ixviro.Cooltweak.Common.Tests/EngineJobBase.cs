using System;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Xml.Linq;
using Ixviro.Cooltweak.Common.Engine.Operators;
using Ixviro.Cooltweak.Configuration;
using Ixviro.Cooltweak.Configuration.Files;
using Ixviro.Core;

namespace Ixviro.Cooltweak.Common.Tests
{
    /// <summary>
    /// A job for the engine in its own temporary folder: the source files in "photos", the user's
    /// working directory in "work", and a shell script (Mono on Linux) as the command's operation.
    /// </summary>
    public abstract class EngineJobBase : IDisposable
    {
        /// <summary>The script line that appends " done" to the working copy the engine passes it.</summary>
        protected const string AppendDone = "printf ' done' >> \"$1\"";

        protected readonly string root = Path.Combine(Path.GetTempPath(), "engine-" + Guid.NewGuid().ToString("N"));
        protected readonly string source;
        protected readonly string work;
        private string pathBefore;

        protected EngineJobBase()
        {
            source = Directory.CreateDirectory(Path.Combine(root, "photos")).FullName;
            work = Directory.CreateDirectory(Path.Combine(root, "work")).FullName;
        }

        public void Dispose()
        {
            if (pathBefore != null)
                Environment.SetEnvironmentVariable("PATH", pathBefore);
            Directory.Delete(root, true);
        }

        protected ActionResult Run(EngineActionSettings action)
        {
            var user = new UserSettings();
            user.Preferences.WorkingDirectory = work;

            using (var engine = new Engine.Engine(new ApplicationSettings(), user, action, new OperatorFactoryWithoutUI()))
            {
                return engine.ProcessActionAsync();
            }
        }

        /// <summary>
        /// Under Mono the source folder is a Unix path, which the Windows path patterns do not read:
        /// a relative folder of the job then resolves by DirectoryPathInfo's fallback against the
        /// current directory, made the source folder for the run.
        /// </summary>
        protected ActionResult RunInSource(EngineActionSettings action)
        {
            var current = Environment.CurrentDirectory;
            try
            {
                Environment.CurrentDirectory = source;
                return Run(action);
            }
            finally
            {
                Environment.CurrentDirectory = current;
            }
        }

        /// <summary>
        /// A job whose multiple file output options are a copy of its single file ones.
        /// </summary>
        protected static EngineActionSettings LoadJob(string scriptPath, OutputInfo output, params string[] files)
        {
            var multiple = output.Clone();
            multiple.OutputType = OutputInfo.OutputTypes.Multiple;
            return LoadJob(new EngineActionSettings { Command = new CommandInfo { SingleFileOutputOptions = output, MultipleFileOutputOptions = multiple } }, scriptPath, files);
        }

        /// <summary>
        /// The editor saves the job, with the script as its command's operation, and the engine
        /// program loads it from the file.
        /// </summary>
        protected static EngineActionSettings LoadJob(EngineActionSettings action, string scriptPath, params string[] files)
        {
            foreach (var file in files)
                action.Files.Add(new EngineFileMetaInfo(new FileMetaInfo(file)));
            action.Command.Operations.Add(new ScriptCommandOperationInfo
            {
                ScriptCommandType = ScriptCommandOperationInfo.ScriptCommandTypes.Executable,
                ScriptPath = scriptPath
            });

            return EngineActionSettings.LoadFromXml(action.SaveToXml());
        }

        /// <summary>
        /// An executable shell script; the engine passes it the working copy's path.
        /// </summary>
        protected string Script(string line)
        {
            var path = Path.Combine(root, "script.sh");
            Executable(path, line);
            return path;
        }

        internal static void Executable(string path, string line)
        {
            File.WriteAllText(path, "#!/bin/sh\n" + line + "\n");
            Process.Start("chmod", "+x " + path).WaitForExit();
        }

        /// <summary>
        /// A shell script named as a Windows program, on the PATH until the test ends; the classes
        /// that call this share the "CurrentDirectory" collection.
        /// </summary>
        protected void OnPath(string program, string line)
        {
            var bin = Directory.CreateDirectory(Path.Combine(root, "bin")).FullName;
            Executable(Path.Combine(bin, program), line);
            pathBefore = Environment.GetEnvironmentVariable("PATH");
            Environment.SetEnvironmentVariable("PATH", bin + Path.PathSeparator + pathBefore);
        }

        /// <summary>
        /// The engine's "Show details" saves the end report, and the editor's ViewActionReport
        /// reads it back.
        /// </summary>
        protected EngineProcessResultsXmlDocumentObject ReadBackReport(ActionResult result)
        {
            var path = Path.Combine(root, "report_PDT.data");
            new EngineProcessResultsXmlDocumentObject(result).SaveToXmlDocument().Save(path, Encoding.Unicode);
            return new EngineProcessResultsXmlDocumentObject(XDocument.Load(path));
        }

        protected string Source(string name)
        {
            var path = Path.Combine(source, name);
            File.WriteAllText(path, name);
            return path;
        }
    }
}
