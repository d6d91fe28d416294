/*
 * Starts an external engine executable, whose path comes from the current configuration, with a
 * command name and an optional quoted file argument. Callers can launch it and get the Process
 * back, or block until it exits or a timeout passes. They can also start it on a BackgroundWorker
 * and receive a Guid that they can later pass to AbortEngineProcessById. Background runs are
 * tracked in a static dictionary keyed by that Guid and guarded by one lock. An entry is added
 * once its process has started, and removed on timeout or abort, with the process killed if it is
 * still alive.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Text;
using System.Windows;
using Ixviro.Cooltweak.Configuration;
using Ixviro.Wpf.Controls;

using System.ComponentModel;
using Ixviro.Core.Exceptions;

namespace Ixviro.Cooltweak.UI.Features
{
    public class EngineManager
    {
        public class EngineSettingData
        {
            public EngineActionSettings Settings { get; set; }
            public string ActionFilePath { get; set; }
            public string OutputFilePath { get; set; }
            /// <summary>
            /// Milliseconds passed to WaitForExit for background runs; the default of 20000 gives
            /// the engine 20 seconds.
            /// </summary>
            public int TimeOut { get; set; } = 20000;
        }

        /// <summary>
        /// Pairs one background run's Guid and settings with its Process and with any exception
        /// caught while starting it or waiting on it.
        /// </summary>
        private class EngineProcessData
        {
            public Guid Id { get; private set; }
            public EngineSettingData Settings { get; private set; }
            public Process NativeProcess { get; private set; }
            public System.Exception Error { get; set; }

            public EngineProcessData(Guid id, EngineSettingData settings)
            {
                Id = id;
                Settings = settings;
            }

            public void AttachProcess(Process process)
            {
                // Only the first process attached is kept; later calls are ignored.
                if (NativeProcess != null) return;
                NativeProcess = process;
            }

            public void Free()
            {
                if (NativeProcess == null) return;
                // Exceptions from Dispose are swallowed so that Free still clears the reference.
                try
                {
                    NativeProcess.Dispose();
                }
                catch { }
                NativeProcess = null;
            }
        }

        static EngineManager()
        {
            _RunningProcessesLock = new object();
            _RunningProcesses = new Dictionary<Guid, EngineProcessData>();
            CommandLineFilePath = "--action-file";
            CommandLineConfigurationDirectory = "--configuration";
        }

        private static readonly object _RunningProcessesLock;
        private static readonly IDictionary<Guid, EngineProcessData> _RunningProcesses;

        public static readonly string CommandLineFilePath;
        public static readonly string CommandLineConfigurationDirectory;      

        public static Process LaunchEngine(Data.EngineCommandArgumentNames engineCommand, string filePath = null)
        {
            return Process.Start(GetEngineProcessStartInfo(engineCommand, filePath));
        }

        public static void EngineProcessFile(string engineActionFilePath, int timeoutMs)
        {
            var process = Process.Start(GetEngineProcessStartInfo(Data.EngineCommandArgumentNames.Action, engineActionFilePath));

            // WaitForExit returns after timeoutMs even if the engine is still running, so a
            // process that has not exited is killed here rather than left running.
            process.WaitForExit(timeoutMs);
            if (process.HasExited == false) process.Kill();

            process.Dispose();
        }

        public static string BuildEngineCommandLine(Data.EngineCommandArgumentNames command, string filePath = null, string configDir = null)
        {
            var sb = new StringBuilder(command.ToString());
            // The file follows the command name as its own quoted argument, as the engine reads it,
            // for example: Action "C:\a.xml".
            if (string.IsNullOrEmpty(filePath) == false) sb.AppendFormat(" \"{0}\"", filePath);
            // For example, a configDir of C:\cfg appends --configuration:C:\cfg without quotes.
            if (string.IsNullOrEmpty(configDir) == false) sb.AppendFormat(" {0}:{1}", CommandLineConfigurationDirectory, configDir);
            return sb.ToString();
        }

        private static ProcessStartInfo GetEngineProcessStartInfo(Data.EngineCommandArgumentNames command, string engineActionFilePath)
        {

            var startInfo = new ProcessStartInfo();

            startInfo.FileName = ConfigurationManager.Current.Application.Application.Engine.EnginePath;
            // No configuration directory is passed, so every engine started by this class gets
            // only the command and the file.
            startInfo.Arguments = BuildEngineCommandLine(command, engineActionFilePath);
            startInfo.RedirectStandardError = false;
            startInfo.RedirectStandardOutput = false;
            startInfo.RedirectStandardInput = false;
            // The executable is started directly rather than through the shell, which lets
            // CreateNoWindow take effect.
            startInfo.UseShellExecute = false;
            startInfo.CreateNoWindow = true;

            return startInfo;
        }

        public static System.Guid StartAbortableEngineProcess(EngineSettingData engineSettings, Action<EngineSettingData> onProcessEnded)
        {
            // The Guid is created before the worker starts, so it can be returned at once and used
            // to abort the run while it is going.
            var process = new EngineProcessData(Guid.NewGuid(), engineSettings);
            var worker = new BackgroundWorker();
            worker.DoWork += new DoWorkEventHandler((sender, args) =>
            {
                var data = args.Argument as EngineProcessData;

                try
                {
                    var engineProcess = Process.Start(GetEngineProcessStartInfo(Data.EngineCommandArgumentNames.Action, data.Settings.ActionFilePath));
                    engineProcess.Exited += new EventHandler((s, e) => EngineManager.RemoveRunningProcess(data.Id));
                    data.AttachProcess(engineProcess);
                    // The run is registered only after the process has started, so an abort issued
                    // before this point finds no entry and has no effect.
                    EngineManager.AddRunningProcess(data);
                    engineProcess.WaitForExit(data.Settings.TimeOut);
                    try
                    {
                        // Kill is wrapped because the process can exit between the HasExited check
                        // and the kill.
                        if (engineProcess.HasExited == false) engineProcess.Kill();
                    }
                    catch { }
                    // Removing the entry also frees the Process; if an abort has already removed
                    // it, this call does nothing.
                    EngineManager.RemoveRunningProcess(data.Id);
                }
                catch (System.Exception ex)
                {
                    // A failure to start is stored on the data, and the data still reaches the
                    // completed handler through Result.
                    data.Error = ex;
                }
                args.Result = data;
            });
            worker.RunWorkerCompleted += new RunWorkerCompletedEventHandler((sender, args) =>
            {
                var procedData = args.Result as EngineProcessData;

                // The callback receives only the settings, and the error is traced only when no
                // callback was given.
                if (onProcessEnded != null) onProcessEnded(procedData.Settings);
                else if (procedData.Error != null) 
                    Tracer.Error("Ixviro.Cooltweak.UI.EngineManager~StartAbortableEngineProcess", procedData.Error, false);
                worker.Dispose();
            });
            worker.RunWorkerAsync(process);
            return process.Id;
        }

        private static void AddRunningProcess(EngineProcessData process)
        {
            if(process == null) throw new Ixviro.Core.Exceptions.InvalidOperationException("EngineManager", "Cannot add a null value.");
            lock (_RunningProcessesLock)
            {
                if (_RunningProcesses.ContainsKey(process.Id)) throw new Ixviro.Core.Exceptions.InvalidOperationException("EngineManager", "Duplicate Key");
                if (process.NativeProcess != null)
                {
                    try
                    {
                        // A process that has already exited is freed and not stored. If HasExited
                        // throws, the entry is still added.
                        if (process.NativeProcess.HasExited)
                        {
                            process.Free();
                            return;
                        }
                    }
                    catch { }
                    _RunningProcesses.Add(process.Id, process);
                }
            }
        }

        private static void RemoveRunningProcess(Guid guid)
        {
            lock (_RunningProcessesLock)
            {
                EngineProcessData process;
                // Ids that are unknown or already removed return quietly, so repeated removals and
                // late aborts do nothing.
                if (_RunningProcesses.TryGetValue(guid, out process) == false) return;
                if (process.NativeProcess != null) 
                {
                    try
                    {
                        if (process.NativeProcess.HasExited == false) process.NativeProcess.Kill();
                    }
                    catch { }
                    process.Free();
                }
                _RunningProcesses.Remove(guid);
            }
        }

        public static void AbortEngineProcessById(Guid abortableProcessId)
        {
            // Aborting kills the engine if it is still running, frees its Process and drops its
            // dictionary entry.
            RemoveRunningProcess(abortableProcessId);
        }
    }
}
