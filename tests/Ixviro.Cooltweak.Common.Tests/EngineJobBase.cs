using System;
using System.Diagnostics;
using System.IO;
using Ixviro.Cooltweak.Common.Engine.Operators;
using Ixviro.Cooltweak.Configuration;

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

        protected EngineJobBase()
        {
            source = Directory.CreateDirectory(Path.Combine(root, "photos")).FullName;
            work = Directory.CreateDirectory(Path.Combine(root, "work")).FullName;
        }

        public void Dispose()
        {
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

        protected string Source(string name)
        {
            var path = Path.Combine(source, name);
            File.WriteAllText(path, name);
            return path;
        }
    }
}
