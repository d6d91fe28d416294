/*
 * Runs a configured external command once per engine file and records how it went in a
 * FileProcessingResults. ProcessFileInternal first resolves macros in the argument line, log path
 * and reload path, using values from the file, the engine context and any image metadata. It then
 * attaches a shared log handler and has BuildProcess turn the script type into a ProcessStartInfo.
 * It starts the process and collects stdout and stderr through event handlers. In synchronous mode
 * it enforces the timeout, stderr, exit-code and output checks, and can reload the file from a
 * path. Log handlers live in one dictionary keyed by file full name under logFileHandlersSyncLock,
 * and each handler is detached in a finally block after processing.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using Ixviro.Core;
using Ixviro.Core.Enums;
using Ixviro.Core.Exceptions;
using Ixviro.Core.Utils;
using Ixviro.Cooltweak.Common.Features;
using Ixviro.Cooltweak.Configuration;
using Ixviro.Media;
using Ixviro.Media.Metadata;
using Ixviro.Media.Metadata.Gps;
using InvalidOperationException = Ixviro.Core.Exceptions.InvalidOperationException;
using MacroPatterns = Ixviro.Cooltweak.Configuration.ScriptCommandOperationInfo.MacroPatterns;

namespace Ixviro.Cooltweak.Common.Engine.Operators
{
	/// <summary>
	/// One instance serves many files; per-file state travels through the file and context
	/// arguments, and the only shared mutable state is the log-handler dictionary.
	/// </summary>
	public class ScriptCommandOperator : OperatorBase
	{
		#region Internal Classes

		/// <summary>
		/// Appends text to one log file, and can be shared by several engine files whose resolved
		/// log path is the same string; References holds the full names of the files that use it.
		/// </summary>
		private class LogFileHandler
		{
			#region Public Properties

			/// <summary>
			/// Becomes true only when Initialize gets through the delete and the separator write;
			/// while false, Write returns at once, so logging for this path stays off for the
			/// handler's lifetime.
			/// </summary>
			public bool IsEnabled { get; protected set; }
			public string LogFilePath { get; private set; }

			#endregion

			#region Protected Properties

			protected IList<string> References
			{
				get
				{
					return references;
				}
			}

			#endregion

			#region Calculated Public Properties

			/// <summary>
			/// DetachLogFileHandler checks this after removing a file, to tell when the last user
			/// of the shared log file has gone.
			/// </summary>
			public bool HasNoReferences
			{
				get
				{
					return References.Count == 0;
				}
			}

			#endregion

			#region Private Data

			/// <summary>
			/// Serialises writes, because the stdout and stderr handlers of a running process can
			/// call Write from different threads at the same time.
			/// </summary>
			private readonly object logSyncLock = new object();
			private readonly IList<string> references = new List<string>();

			#endregion

			#region Construction

			/// <summary>
			/// When isPreviousDeleted is true, any existing file at the path is deleted before the
			/// first separator line is written, so the log starts empty.
			/// </summary>
			public LogFileHandler(string logFilePath, bool isPreviousDeleted)
			{
				LogFilePath = logFilePath;
				Initialize(isPreviousDeleted);
			}

			#endregion

			#region Methods

			#region File Handling Methods

			/// <summary>
			/// The file is opened in append mode and closed again on every call, so no handle is
			/// held between writes and other handlers or processes can touch the file in between.
			/// </summary>
			public void Write(string text, bool isNewLine)
			{
				if (!IsEnabled)
					return;

				lock (logSyncLock)
				using (var logFileStream = new FileStream(LogFilePath, FileMode.Append, FileAccess.Write))
				using (var logFileStreamWriter = new StreamWriter(logFileStream))
				{
					if (isNewLine)
						logFileStreamWriter.WriteLine(text);
					else
						logFileStreamWriter.Write(text);
				}
			}

			#endregion

			/// <summary>
			/// A file name is stored only once, so attaching the same file twice still counts as a
			/// single reference.
			/// </summary>
			public void AddReference(EngineFileMetaInfo file, EngineContext context)
			{
				if (!References.Contains(file.FullName))
					References.Add(file.FullName);
			}

			/// <summary>
			/// Removing a name that is not present leaves the list unchanged.
			/// </summary>
			public void RemoveReference(EngineFileMetaInfo file, EngineContext context)
			{
				References.Remove(file.FullName);
			}

			/// <summary>
			/// Called by DetachLogFileHandler once no reference remains; because Write keeps no
			/// open handle, nothing is held between calls.
			/// </summary>
			public void Free()
			{
			}

			#region Initialization & Clean Up

			/// <summary>
			/// Any exception from the delete or from the first write leaves IsEnabled false. A
			/// failure to create the directory is swallowed here, and the separator write then
			/// surfaces it as a disabled handler.
			/// </summary>
			private void Initialize(bool isPreviousDeleted)
			{
				try
				{
					if (isPreviousDeleted)
					{
						if (File.Exists(LogFilePath))
							File.Delete(LogFilePath);
					}

					try
					{
						Directory.CreateDirectory(Path.GetDirectoryName(LogFilePath));
					}
					catch { }

					// Must be set before the separator write, because Write returns early while
					// IsEnabled is false.
					IsEnabled = true;

					// Marks where a new run begins, which matters when content is appended to an
					// existing log.
					Write(@"+-------------------------------------------", true);
				}
				catch (Exception)
				{
					IsEnabled = false;
				}
			}

			#endregion

			#endregion
		}

		/// <summary>
		/// Holds the three strings that macro markup is replaced in: the argument line, or the
		/// embedded script body when the script is embedded, the log file path and the custom
		/// reload path.
		/// </summary>
		public class ResolvableContents
		{
			#region Construction

			public ResolvableContents()
			{
			}

			/// <summary>
			/// Passing null produces an instance with all three values null, the same as the
			/// parameterless constructor.
			/// </summary>
			public ResolvableContents(ResolvableContents contents)
			{
				if (contents == null)
					return;

				ArgumentLine = contents.ArgumentLine;
				LogFilePath = contents.LogFilePath;
				FileReloadCustomPath = contents.FileReloadCustomPath;
			}

			#endregion

			#region Public Properties

			public string ArgumentLine { get; set; }
			public string LogFilePath { get; set; }
			public string FileReloadCustomPath { get; set; }

			#endregion
		}

		#endregion

		#region Public Properties

		#region Calculated Public Properties

		/// <summary>
		/// Returns null if the base parameters are of another type; every member below dereferences
		/// it without a check.
		/// </summary>
		public ScriptCommandOperationInfo Parameters
		{
			get
			{
				return base.Parameters as ScriptCommandOperationInfo;
			}
		}

		/// <summary>
		/// Falls back to ResolveMacroContainers while no resolver is set, so assigning null
		/// restores the default behaviour.
		/// </summary>
		public Func<ResolvableContents, EngineFileMetaInfo, EngineContext, Action<string, bool>, ResolvableContents> ContentMacroResolver
		{
			get
			{
				return contentMacroResolver ?? ResolveMacroContainers;
			}
			set
			{
				contentMacroResolver = value;
			}
		}

		#endregion

		#endregion

		#region Private Data

		/// <summary>
		/// Keyed by file full name; several keys can point to the same handler when their resolved
		/// log paths are equal.
		/// </summary>
		private readonly IDictionary<string, LogFileHandler> logFileHandlers = new Dictionary<string, LogFileHandler>();
		private object logFileHandlersSyncLock = new object();

		private Func<ResolvableContents, EngineFileMetaInfo, EngineContext, Action<string, bool>, ResolvableContents>
			contentMacroResolver = null;

		#endregion

		#region Construction

		public ScriptCommandOperator(ScriptCommandOperationInfo operationInfo)
			: base(operationInfo)
		{
		}

		#endregion

		#region Methods

		#region Implementations

		/// <summary>
		/// Processes the operation's  director's file list with operation's definition.
		/// </summary>
		protected override FileProcessingResults ProcessFileInternal(EngineFileMetaInfo file, EngineContext context)
		{
			// Macro resolution and handler attachment run outside the try/finally, so exceptions
			// from them reach the caller directly and skip the detach step.
			var results = new FileProcessingResults();

			var resolvedContents = GetResolvedResolvableContents(file, context);

			// Must come before the first Trace call, because WriteInLogFile finds the handler by
			// file.FullName and writes nothing until it is attached.
			AttachLogFileHandler(resolvedContents.LogFilePath, file, context);

			// The finally block detaches the handler whether execution succeeded, failed or timed
			// out.
			try
			{
				#region Command Evaluation

				Stopwatch sw;
				sw = Stopwatch.StartNew();

				if (Parameters.IsLogDebugInfoAdded)
					Trace("Preparing process...", false, file, context);

				// BuildProcess can write a temporary script file and register it in
				// results.TemporaryFiles; an unsupported script type throws here and is recorded
				// as the result error.
				var startInfo = BuildProcess(resolvedContents.ArgumentLine, file, context, results);

				// Filled from the process output events; lines are appended with no separator, so
				// output lines "ok" and "done" end up as "okdone".
				var stdout = new StringBuilder();
				var stderr = new StringBuilder();

				Process ps = null;

				try
				{
					#region Execution

					ps = new Process();

					#region External Event Handlers

					// A null Data value marks the end of the stream, and empty lines are dropped
					// together with it.
					DataReceivedEventHandler stdoutTraceHandler = (s, e) =>
						{
							try
							{
								var line = e.Data;

								if (String.IsNullOrEmpty(line))
									return;

								#region Data Feed Cheat

								// this escape Powershell.exe export a empty text \r line before real output

								switch (Parameters.ScriptCommandType)
								{
									case ScriptCommandOperationInfo.ScriptCommandTypes.Powershell:
										line = line.Replace("\r", "");
										break;
								}

								#endregion

								// The line is logged with an "(.out)" prefix so the log tells it
								// apart from stderr lines.
								stdout.Append(line);
								TraceContent("(.out) " + line, file, context);
							}
							catch (Exception ex)
							{
								// Errors are logged rather than thrown, because they would
								// otherwise escape from the output event callback.
								TraceError(ex, file, context);
							}
						};

					// Works like the stdout handler except for the target buffer and the "(.err)"
					// log prefix.
					DataReceivedEventHandler stderrTraceHandler = (s, e) =>
						{
							try
							{
								var line = e.Data;

								if (String.IsNullOrEmpty(line))
									return;

								#region Data Feed Cheat

								// this escape Powershell.exe export a empty text \r line before real output

								switch (Parameters.ScriptCommandType)
								{
									case ScriptCommandOperationInfo.ScriptCommandTypes.Powershell:
										line = line.Replace("\r", "");
										break;
								}

								#endregion

								stderr.Append(line);
								TraceContent("(.err) " + line, file, context);
							}
							catch (Exception ex)
							{
								TraceError(ex, file, context);
							}
						};

					// Attached only in asynchronous mode, where nothing else waits for the
					// process; it disposes the process once it exits.
					EventHandler processExitHandler = (s, e) =>
						{
							try
							{
								ps.Dispose();
							}
							catch (Exception ex)
							{
								Tracer.Error(@"Error when handling execution completion", ex, true);
							}
						};

					#endregion

					ps.StartInfo = startInfo;
					// BuildProcess always redirects both streams, so this is true; it also has to
					// be true for the Exited event used in asynchronous mode to fire.
					ps.EnableRaisingEvents = startInfo.RedirectStandardOutput || startInfo.RedirectStandardError;

					if (ps.EnableRaisingEvents)
					{
						ps.OutputDataReceived += stdoutTraceHandler;
						ps.ErrorDataReceived += stderrTraceHandler;
					}

					// The format puts the arguments first and the executable last, for example
					// "-File \"a.ps1\" Executing powershell.exe".
					Trace(
						String.Format("{1} Executing {0}", startInfo.FileName, startInfo.Arguments), true, file, context);

					// Process.Start returns false when no new process resource was started; that
					// case is logged and raised as a start failure.
					if (!ps.Start())
					{
						var startException = new InvalidOperationException("Script process can't start!",
						                                                   "Script process can't start and exit!");
						TraceError(startException, file, context);
						throw startException;
					}

					if (ps.EnableRaisingEvents)
					{
						// Asynchronous line reading can only begin after Start, and it is what
						// drives the two data handlers.
						ps.BeginOutputReadLine();
						ps.BeginErrorReadLine();
					}

					// In asynchronous mode the method returns without waiting, so the exit-code
					// and output checks and the reload step never run.
					if (Parameters.IsAsyncProcess)
					{
						ps.Exited += processExitHandler;
					}
					else
					{
						if (Parameters.ProcessTimeout > 0)
						{
							// The timeout is in milliseconds; zero or less means wait with no
							// limit.
							if (!ps.WaitForExit(Parameters.ProcessTimeout))
							{
								Trace(String.Format("Process Timeout: {0}", Parameters.ProcessTimeout), false, file, context);

								try
								{
									if (!ps.HasExited)
									{
										ps.Kill();
										ps.Dispose();
									}
								}
								catch (Exception ex)
								{
									TraceError(ex, file, context);
								}

								var timeoutMessage = String.Format("Dismissing timeout! ({0} ms)", Parameters.ProcessTimeout);

								throw new LocalizedMessagesBaseException("Script process timed out!", timeoutMessage, timeoutMessage);
							}
						}

						// The parameterless WaitForExit also waits until the redirected output has
						// been read to the end, so stdout is complete before it is turned into a
						// string.
						ps.WaitForExit();

						// Exit code and output are captured before Dispose, since the exit code
						// cannot be read from a disposed process.
						var exitCode = ps.ExitCode;
						var stdoutContent = stdout.ToString();

						ps.Dispose();

						Trace("Result(Code): " + exitCode, false, file, context);
						Trace("Output: " + stdoutContent, false, file, context);

						// handle err-exceptions

						if (Parameters.IsStdErrOutputIgnored == false)
							if (stderr.Length > 0)
							{
								// Any text on stderr fails the run even when the exit code is as
								// expected. The checks run in the order stderr, exit code, output
								// string, and the first failure throws.
								var stdErrMessage = "The script wrote to the error output.";
								var stdErrException = new LocalizedMessagesBaseException(@"ScriptCommandOperationInfo Execution error!",
								                                                         stdErrMessage, stdErrMessage);
								stdErrException.SetData("StdErr", stderr.ToString());
								throw stdErrException;
							}

						// Checked only when an expected code is configured, and compared exactly.
						if (Parameters.HasExpectedOutputCode)
							if (exitCode != Parameters.ExpectedOutputCode)
							{
								var outputCodeMessage = String.Format("Result(Code): {0}, expected: {1}", exitCode,
								                                      Parameters.ExpectedOutputCode);
								var outputCodeException = new LocalizedMessagesBaseException("Execution error!", outputCodeMessage,
								                                                             outputCodeMessage);
								outputCodeException.SetData("ExpectedOutputCode", Parameters.ExpectedOutputCode);
								outputCodeException.SetData("ProcessOutputCode", exitCode);
								throw outputCodeException;
							}

						// An exact, case-sensitive comparison against the concatenated stdout, so
						// "okdone" is expected for two output lines "ok" and "done".
						if (Parameters.HasExpectedOutputString)
						{
							if (!String.Equals(Parameters.ExpectedOutputString, stdoutContent))
							{
								var outputStringMessage = String.Format("Result(Output): {0}, expected: {1}", stdoutContent,
								                                        Parameters.ExpectedOutputString);
								var outputStringException = new LocalizedMessagesBaseException(@"Execution error!", outputStringMessage,
								                                                               outputStringMessage);
								outputStringException.SetData("ExpectedOutputString", Parameters.ExpectedOutputString);
								outputStringException.SetData("ProcessOutputString", stdoutContent);
								throw outputStringException;
							}
						}

						#region Post Execution

						// Stays null in any reload mode not listed below, which skips the reload.
						string reloadPath = null;

						switch (Parameters.FileReloadMode)
						{
							case ScriptCommandOperationInfo.FileReloadModes.CurrentPath:
								reloadPath = file.FullName;
								break;
							case ScriptCommandOperationInfo.FileReloadModes.CommandOutputString:
								// For example, output "\"C:\\out\\a.png\"  " becomes C:\out\a.png
								// once it is trimmed and line breaks and quotes are removed.
								reloadPath = (stdoutContent ?? "").Trim().Replace("\r", "").Replace("\n", "").Replace("\"", "");
								break;
							case ScriptCommandOperationInfo.FileReloadModes.CustomPath:
								reloadPath = resolvedContents.FileReloadCustomPath;
								break;
						}

						// An empty value, such as empty command output, also skips the reload.
						if (!String.IsNullOrEmpty(reloadPath))
						{
							if (!File.Exists(reloadPath))
							{
								var reloadMessage = String.Format("File to reload not found: {0} ({1})", reloadPath,
								                                  Translator.GetString(Parameters.FileReloadMode));
								var reloadException = new LocalizedMessagesBaseException("Reloading error!", reloadMessage, reloadMessage);
								reloadException.SetData("Path", reloadPath);
								throw reloadException;
							}

							Trace("Reloading file: " + reloadPath, false, file, context);

							// A different file is copied first to a unique sibling name, for
							// example C:\out\a.png to C:\out\a-<guid>.png. The copy is registered
							// as temporary, and the script's own output is not loaded directly.
							if (reloadPath != file.FullName)
							{
								var temporaryFilePath = Path.Combine(Path.GetDirectoryName(reloadPath),
								                                     Path.GetFileNameWithoutExtension(reloadPath) +
								                                     "-" + Guid.NewGuid() +
								                                     Path.GetExtension(reloadPath));

								File.Copy(reloadPath, temporaryFilePath);
								reloadPath = temporaryFilePath;
								results.TemporaryFiles.Add(reloadPath);
							}

							// Replaces the file content that later operators see with the reloaded
							// one.
							file.File = FileManager.LoadFileWithMeta(reloadPath);
						}

						#endregion
					}

					Trace("Script execution completed.", true, file, context);

					sw.Stop();

					Trace(
						String.Format("Elapsed Time: {0}", sw.Elapsed.GetFormatedDuration((IList<string>)null)), false, file, context);

					#endregion

					// Also reached in asynchronous mode, where success means only that the process
					// started.
					results.ExecutionState = ExecutionStates.Success;
				}
				catch (Exception ex)
				{
					// Dispose failures are ignored so that the original exception is the one
					// recorded and traced.
					try
					{
						ps.Dispose();
					}
					catch
					{
					}

					results.Error = ex;

					TraceError(ex, file, context);
					Trace("Script execution failed.", true, file, context);

					sw.Stop();

					Trace(String.Format("CommandExecution Stats: {0}", sw.Elapsed.GetFormatedDuration((IList<string>)null)), false,
					      file, context);

					// With IsErrorIgnored the error is still recorded in results.Error, but the
					// state is downgraded to a warning.
					results.ExecutionState = Parameters.IsErrorIgnored ? ExecutionStates.DoneWithWarning : ExecutionStates.Error;
				}

				#endregion
			}
			finally
			{
				#region Post Execution

				try
				{
					// Detach failures are swallowed so that the results computed above are still
					// returned.
					DetachLogFileHandler(file, context);
				}
				catch
				{
				}

				#endregion
			}

			return results;
		}

		/// <summary>
		/// Builds the start information for the configured script type. For embedded scripts the
		/// resolved argument line is the script body; it is written to a temporary file, and that
		/// file becomes the script path.
		/// </summary>
		protected ProcessStartInfo BuildProcess(
			string resolvedArgumentLine,
			EngineFileMetaInfo file,
			EngineContext context,
			FileProcessingResults results)
		{
			// Kept false so that both output streams are redirected and UseShellExecute stays off,
			// which the output handlers in ProcessFileInternal rely on.
			var isShellExecuted = false;

			var startInfo = new ProcessStartInfo
				{
					Arguments = resolvedArgumentLine,
					RedirectStandardError = !isShellExecuted,
					RedirectStandardOutput = !isShellExecuted,
					RedirectStandardInput = false,
					CreateNoWindow = true,
					UseShellExecute = isShellExecuted,
					Verb = Parameters.IsRunAsAdminMode ? "runas" : "",
					ErrorDialog = true,
					LoadUserProfile = true
				};

			// A null script path becomes an empty string, so the checks for a path delimiter below
			// never see null.
			var fileName = (Parameters.ScriptPath ?? "").Trim();

			if (Parameters.IsEmbeddedScriptContent)
			{
				// The name is made unique with an MD5 of a new GUID, and the extension comes from
				// the script type so the interpreter accepts the file.
				var temporaryFilePath = Path.Combine(context.TemporaryDirectory,
				                                     "Temp-Script-" +
				                                     CryptographyUtils.GetMD5(Guid.NewGuid().ToString()) +
				                                     ScriptCommandOperationInfo.GetDefaultFileExtension(
				                                     	Parameters.ScriptCommandType));

				using (var fileStream = new FileStream(temporaryFilePath, FileMode.Create, FileAccess.Write))
				using (var streamWriter = new StreamWriter(fileStream))
				{
					streamWriter.Write(resolvedArgumentLine); // content always stored as content with its eol
				}

				results.TemporaryFiles.Add(temporaryFilePath);

				fileName = temporaryFilePath;

				Trace(String.Format("Embedded script stored in: {0}", fileName), false, file, context);

				// The argument line has been used as the script content, so no separate arguments
				// are passed.
				startInfo.Arguments = String.Empty;
			}

			// A name with a backslash runs in its own directory, for example C:\s\a.ps1 runs in
			// C:\s. A bare name such as cmd.exe runs in the context's temporary directory.
			startInfo.WorkingDirectory = fileName.Contains("\\")
			                             	? Path.GetDirectoryName(fileName)
			                             	: context.TemporaryDirectory;

			switch (Parameters.ScriptCommandType)
			{
				// Both types run the path directly, with the resolved argument line as its
				// arguments.
				case ScriptCommandOperationInfo.ScriptCommandTypes.Executable:
				case ScriptCommandOperationInfo.ScriptCommandTypes.DosCommand:
					startInfo.FileName = fileName;
					break;
				case ScriptCommandOperationInfo.ScriptCommandTypes.PowershellExpression:
					{
						startInfo.FileName = "powershell.exe";

						var isFilePath = (fileName ?? "").Contains("\\");

						startInfo.Arguments = String.Format("-ExecutionPolicy Bypass -Command & {0}{1}",
						                                    String.Format("{0}{1}{2}", isFilePath ? "\"file://'" : "", fileName, isFilePath ? "'\"" : ""),
						                                    String.IsNullOrEmpty(startInfo.Arguments)
						                                    	? ""
						                                    	: " " + startInfo.Arguments);

						try
						{
							// Null variables concatenate as empty text; the ";" items keep the
							// three parts apart.
							var enviromentPaths =
								new[]
									{
										Environment.GetEnvironmentVariable("Path", EnvironmentVariableTarget.Machine), ";",
										Environment.GetEnvironmentVariable("PATH", EnvironmentVariableTarget.Process), ";",
										Environment.
											GetEnvironmentVariable("Path", EnvironmentVariableTarget.Process)
									};

							// The combined text is split, empty entries are dropped and exact
							// duplicates removed, so "C:\a;C:\b" and "C:\b;C:\c" become
							// "C:\a;C:\b;C:\c".
							var distinctEnviromentPaths = String.Join(";",
							                                          String.Concat(enviromentPaths).
							                                          	Split(new[] { ';' },
							                                          	      StringSplitOptions.RemoveEmptyEntries).
							                                          	Distinct())
								;

							startInfo.EnvironmentVariables["PATH"] = distinctEnviromentPaths;
						}
						catch (Exception ex)
						{
							// On failure the process keeps the environment it inherited, and the
							// error is reported at low gravity.
							ErrorManager.TraceErrorAsync(ex, "PowershellScript Environment Variables",
							                             "Powershell Script Path is Disabled", ErrorGravities.Low);
						}

						// Each variable goes to Tracer.Info; it reaches the log file only when
						// debug info is enabled, because these traces are not marked important.
						foreach (string key in startInfo.EnvironmentVariables.Keys)
						{
							Trace(String.Format("PSX > {0}: {1}", key, startInfo.EnvironmentVariables[key]), false,
							      file, context);
						}

						break;
					}
				case ScriptCommandOperationInfo.ScriptCommandTypes.LatestPowershellScript:
					{
						// Uses the install folder of the newest detected version, and fails before
						// anything starts if none is found.
						var powershellVersion = PowershellDetector.LatestVersion;

						if (powershellVersion == null)
							throw new InvalidOperationException("Powershell is not available.",
							                                    "No installed Powershell version could be detected!");

						startInfo.FileName = Path.Combine(powershellVersion.ApplicationBase, "powershell.exe");
						startInfo.Arguments = String.Format("-ExecutionPolicy Bypass -File \"{0}\"{1}",
						                                    fileName,
						                                    String.IsNullOrEmpty(startInfo.Arguments)
						                                    	? ""
						                                    	: " " + startInfo.Arguments);
						break;
					}
				case ScriptCommandOperationInfo.ScriptCommandTypes.Powershell:
					{
						// Relies on the system search path to find powershell.exe, unlike the
						// latest-version case above.
						startInfo.FileName = "powershell.exe";
						startInfo.Arguments = String.Format("-ExecutionPolicy Bypass -File \"{0}\"{1}",
						                                    fileName,
						                                    String.IsNullOrEmpty(startInfo.Arguments)
						                                    	? ""
						                                    	: " " + startInfo.Arguments);
						break;
					}
				case ScriptCommandOperationInfo.ScriptCommandTypes.VBScript:
					{
						// //nologo keeps the cscript banner out of stdout, which would otherwise
						// break an expected-output comparison.
						startInfo.FileName = "cscript.exe";
						startInfo.Arguments = String.Format("//nologo \"{0}\"{1}",
						                                    fileName,
						                                    String.IsNullOrEmpty(startInfo.Arguments)
						                                    	? ""
						                                    	: " " + startInfo.Arguments);
						break;
					}
				default:
					// Unknown types throw; ProcessFileInternal records this as the result error.
					throw new InvalidOperationException("ScriptCommandOperationInfo type is dismissed.",
					                                    String.Format("[{0}] is not handled!", Parameters.ScriptCommandType));
			}

			return startInfo;
		}

		#region Macro Resolving

		/// <summary>
		/// Starts from the raw parameter values, turns a relative log path or custom reload path
		/// into an absolute one through directory macros, and then hands all three to
		/// ContentMacroResolver.
		/// </summary>
		protected ResolvableContents GetResolvedResolvableContents(EngineFileMetaInfo file, EngineContext context)
		{
			var result = new ResolvableContents
				{
					ArgumentLine = Parameters.GetActualScriptValue(),
					FileReloadCustomPath = Parameters.FileReloadCustomPath,
					LogFilePath = Parameters.LogFilePath,
				};

			// A path that already contains a path-delimiter-sensitive macro is left as it is,
			// because its location is assumed to come from that macro.
			if (!String.IsNullOrEmpty(result.LogFilePath) &&
			    !ScriptCommandOperationInfo.ExtractPatterns(result.LogFilePath).Any(
			    	p => ScriptCommandOperationInfo.PathDelimiterSensitiveMacros.Contains(p)))
			{
				#region Relative log path is placed beside the destination or the original file

				var directoryPath = DirectoryPathInfo.GetFromPath(result.LogFilePath);

				if (directoryPath != null && directoryPath.PathType == PathTypes.Relative)
				{
					// The output directory is used when the context has a destination directory;
					// otherwise the original file's directory is used.
					var baseDirectoryPath = String.IsNullOrEmpty(context.DestinationDirectoryPath)
					                        	? ScriptCommandOperationInfo.GetPatternMarkup(MacroPatterns.OriginalFileDirectoryPath)
					                        	: ScriptCommandOperationInfo.GetPatternMarkup(MacroPatterns.OutputFileDirectoryPath);

					// The markup is combined as text and only becomes a real directory when
					// ContentMacroResolver replaces it.
					result.LogFilePath = Path.Combine(baseDirectoryPath, result.LogFilePath);
				}

				#endregion
			}

			if (Parameters.FileReloadMode == ScriptCommandOperationInfo.FileReloadModes.CustomPath &&
			    !String.IsNullOrEmpty(result.FileReloadCustomPath) &&
			    !ScriptCommandOperationInfo.ExtractPatterns(result.FileReloadCustomPath).Any(
			    	p => ScriptCommandOperationInfo.PathDelimiterSensitiveMacros.Contains(p)))
			{
				#region Relative custom reload path is placed beside the original file

				var customDirectoryPath = DirectoryPathInfo.GetFromPath(result.FileReloadCustomPath);

				if (customDirectoryPath != null && customDirectoryPath.PathType == PathTypes.Relative)
				{
					// Plain concatenation works because LoadMacroValues gives
					// OriginalFileDirectoryPath a trailing backslash, so out\a.png resolves beside
					// the original file, for example C:\src\out\a.png.
					result.FileReloadCustomPath = ScriptCommandOperationInfo.GetPatternMarkup(MacroPatterns.OriginalFileDirectoryPath) +
					                              result.FileReloadCustomPath;
				}

				#endregion
			}

			// No tracer is passed; the default resolver traces through this class's own Trace
			// method.
			return ContentMacroResolver(result, file, context, null);
		}

		/// <summary>
		/// Collects the macros that are needed, loads their values once, and replaces every keyword
		/// spelling of each macro in a copy of the contents.
		/// </summary>
		protected ResolvableContents ResolveMacroContainers(
			ResolvableContents contents,
			EngineFileMetaInfo file,
			EngineContext context,
			Action<string, bool> tracer)
		{
			IList<MacroPatterns> macros = new List<MacroPatterns>();

			// With a log file and debug info both on, every macro except the default value is
			// loaded, so each resolved value appears in the log.
			if (Parameters.IsLogFileEnabled && Parameters.IsLogDebugInfoAdded)
			{
				foreach (MacroPatterns macro in Enum.GetValues(typeof(MacroPatterns)))
				{
					if (macro != default(MacroPatterns))
						macros.Add(macro);
				}
			}
			else
			{
				// Otherwise only macros that appear in the argument line are loaded, plus those in
				// the log path when logging is on and those in the custom reload path when that
				// mode is on.
				macros = ScriptCommandOperationInfo.ExtractPatterns(contents.ArgumentLine);

				if (Parameters.IsLogFileEnabled)
				{
					foreach (var macro in ScriptCommandOperationInfo.ExtractPatterns(contents.LogFilePath))
					{
						if (!macros.Contains(macro))
							macros.Add(macro);
					}
				}

				if (Parameters.FileReloadMode == ScriptCommandOperationInfo.FileReloadModes.CustomPath)
				{
					foreach (var macro in ScriptCommandOperationInfo.ExtractPatterns(contents.FileReloadCustomPath))
					{
						if (!macros.Contains(macro))
							macros.Add(macro);
					}
				}
			}

			var patternReplacementSources = LoadMacroValues(macros, file, context);

			// The copy leaves the caller's contents unchanged.
			var resolvedContents = new ResolvableContents(contents);

			foreach (var patternReplacement in patternReplacementSources)
			{
				// A macro can have several keyword spellings, and each one is replaced.
				foreach (string pattern in ScriptCommandOperationInfo.ArgumentLinePatterns[patternReplacement.Key])
				{
					// Braces are escaped because Regex would otherwise read them as quantifier
					// syntax and not as literal markup.
					var regexComplatiableMarkup = ScriptCommandOperationInfo.GetKeywordMarkup(pattern).Replace(@"{", @"\{").Replace(@"}", @"\}");

					var resolvedValue = patternReplacement.Value;

					// The argument line always receives the raw value, in the configured delimiter
					// style.
					if (!String.IsNullOrEmpty(resolvedContents.ArgumentLine))
					{
						resolvedContents.ArgumentLine = Regex.Replace(resolvedContents.ArgumentLine, regexComplatiableMarkup,
						                                              resolvedValue ?? "",
						                                              RegexOptions.IgnoreCase);
					}

					var resolvedPathValue = resolvedValue;

					// In the log path only path-delimiter-sensitive macros are replaced; any other
					// markup stays in the log path as literal text.
					if (!String.IsNullOrEmpty(resolvedValue) &&
					    ScriptCommandOperationInfo.PathDelimiterSensitiveMacros.Contains(patternReplacement.Key))
					{
						// File-system paths need backslashes; for example, with a forward-slash
						// delimiter, C:/out/ becomes C:\out\ here.
						if (Parameters.MacroPathDelimiter != default(ScriptCommandOperationInfo.MacroPathDelimiters))
							resolvedPathValue = resolvedValue.Replace(
								ScriptCommandOperationInfo.GetPathDelimiter(Parameters.MacroPathDelimiter), "\\");

						if (!String.IsNullOrEmpty(resolvedContents.LogFilePath))
						{
							resolvedContents.LogFilePath = Regex.Replace(resolvedContents.LogFilePath, regexComplatiableMarkup,
							                                    resolvedPathValue ?? "",
							                                    RegexOptions.IgnoreCase);
						}
					}

					// Every macro is replaced in the reload path; for a macro that is not
					// delimiter-sensitive, resolvedPathValue is just the raw value.
					if (!String.IsNullOrEmpty(resolvedContents.FileReloadCustomPath))
					{
						resolvedContents.FileReloadCustomPath = Regex.Replace(resolvedContents.FileReloadCustomPath, regexComplatiableMarkup,
						                                             resolvedPathValue ?? "",
						                                             RegexOptions.IgnoreCase);
					}
				}

				// Logged once per macro, and written to the log file only when debug info is
				// enabled.
				Trace(String.Format(@"Resolved [{0}] parameter with value: {1}", patternReplacement.Key, patternReplacement.Value),
				      false,
				      file,
				      context);
			}

			return resolvedContents;
		}

		/// <summary>
		/// Returns one string for each requested macro; a missing source, such as no format, no
		/// metadata or no context, gives an empty string. Dictionary.Add throws on a repeated
		/// macro, so callers pass distinct macros.
		/// </summary>
		private IDictionary<MacroPatterns, string> LoadMacroValues(IList<MacroPatterns> macros,
		                                                           EngineFileMetaInfo file,
		                                                           EngineContext context)
		{
			var values = new Dictionary<MacroPatterns, string>();

			// Null when the file has no image metadata, in which case every image macro resolves
			// to an empty string.
			var metaData = file.MetaData as ImageFileMetaData;

			foreach (MacroPatterns macro in macros)
			{
				switch (macro)
				{
					case MacroPatterns.FilePath:
						{
							// GetFormattedPath applies the configured macro path delimiter to the
							// path.
							values.Add(macro, ScriptCommandOperationInfo.GetFormattedPath(file.FullName, Parameters.MacroPathDelimiter));
							break;
						}
					case MacroPatterns.FileName:
						{
							values.Add(macro, file.Name);
							break;
						}
					case MacroPatterns.FileNameWithoutExtension:
						{
							values.Add(macro, Path.GetFileNameWithoutExtension(file.Name));
							break;
						}
					case MacroPatterns.FileNameExtension:
						{
							values.Add(macro, Path.GetExtension(file.Name));
							break;
						}
					case MacroPatterns.FileDirectoryPath:
						{
							// The trailing backslash lets scripts append a file name directly, for
							// example C:\in\ followed by a.png.
							values.Add(macro,
							           ScriptCommandOperationInfo.GetFormattedPath(Path.GetDirectoryName(file.FullName) + "\\",
							                                                       Parameters.MacroPathDelimiter));
							break;
						}
					case MacroPatterns.FileFormat:
						{
							values.Add(macro, file.Format == null ? "" : file.Format.Format.ToString());
							break;
						}
					case MacroPatterns.FileMimeType:
						{
							values.Add(macro, file.Format == null ? "" : file.Format.MimeTypes.FirstOrDefault());
							break;
						}
					case MacroPatterns.FileMediaType:
						{
							values.Add(macro, file.Format == null ? "" : file.Format.MediaType.ToString());
							break;
						}
					case MacroPatterns.FileDefaultExtension:
						{
							// Prefixed with a dot so it matches Path.GetExtension output, for
							// example png becomes .png.
							values.Add(macro, file.Format == null ? "" : "." + file.Format.DefaultExtension);
							break;
						}
					case MacroPatterns.FileIndex:
						{
							values.Add(macro, context == null ? "" : context.FileIndex.ToString());
							break;
						}
					case MacroPatterns.FileCount:
						{
							values.Add(macro, context == null ? "" : context.FileCount.ToString());
							break;
						}
					case MacroPatterns.OperationId:
						{
							values.Add(macro, Parameters.InternalId.ToString());
							break;
						}
					case MacroPatterns.ParamLogFilePath:
						{
							values.Add(macro, ScriptCommandOperationInfo.GetFormattedPath(Parameters.LogFilePath, Parameters.MacroPathDelimiter));
							break;
						}
					case MacroPatterns.ParamIsAsync:
						{
							// Lower-cased, so scripts receive true or false and not True or False.
							values.Add(macro, Parameters.IsAsyncProcess.ToString().ToLowerInvariant());
							break;
						}
					case MacroPatterns.ParamIsAdminMode:
						{
							values.Add(macro, Parameters.IsRunAsAdminMode.ToString().ToLowerInvariant());
							break;
						}
					case MacroPatterns.ParamPathDelimiter:
						{
							values.Add(macro, ScriptCommandOperationInfo.GetPathDelimiter(Parameters.MacroPathDelimiter));
							break;
						}
					case MacroPatterns.OutputFilePath:
						{
							// Path.Combine with an empty part returns the other part, so a missing
							// directory or name falls back to whichever one is set.
							values.Add(macro,
							           ScriptCommandOperationInfo.GetFormattedPath(
							           	Path.Combine(context.DestinationDirectoryPath ?? "", context.DestinationFileName ?? ""),
							           	Parameters.MacroPathDelimiter));
							break;
						}
					case MacroPatterns.OutputFileName:
						{
							values.Add(macro, context.DestinationFileName);
							break;
						}
					case MacroPatterns.OutputFileNameWithoutExtension:
						{
							values.Add(macro, Path.GetFileNameWithoutExtension(context.DestinationFileName ?? ""));
							break;
						}
					case MacroPatterns.OutputFileNameExtension:
						{
							values.Add(macro, Path.GetExtension(context.DestinationFileName ?? ""));
							break;
						}
					case MacroPatterns.OutputFileDirectoryPath:
						{
							// A backslash is added only when one is missing, so C:\out and C:\out\
							// both yield C:\out\ before formatting.
							values.Add(macro,
							           String.IsNullOrEmpty(context.DestinationDirectoryPath)
							           	? ""
							           	: ScriptCommandOperationInfo.GetFormattedPath(
							           	  	context.DestinationDirectoryPath +
							           	  	(context.DestinationDirectoryPath.EndsWith("\\") ? "" : "\\"),
							           	  	Parameters.MacroPathDelimiter));
							break;
						}
					case MacroPatterns.OriginalFilePath:
						{
							// Uses the path the file was loaded from, not its current FullName.
							values.Add(macro,
							           file.MetaData == null
							           	? ""
							           	: ScriptCommandOperationInfo.GetFormattedPath(file.MetaData.OriginalPath, Parameters.MacroPathDelimiter));
							break;
						}
					case MacroPatterns.OriginalFileName:
						{
							values.Add(macro, file.MetaData == null || String.IsNullOrEmpty(file.MetaData.OriginalPath) ? "" : Path.GetFileName(file.MetaData.OriginalPath));
							break;
						}
					case MacroPatterns.OriginalFileNameWithoutExtension:
						{
							values.Add(macro, file.MetaData == null || String.IsNullOrEmpty(file.MetaData.OriginalPath) ? "" : Path.GetFileNameWithoutExtension(file.MetaData.OriginalPath));
							break;
						}
					case MacroPatterns.OriginalFileNameExtension:
						{
							values.Add(macro, file.MetaData == null || String.IsNullOrEmpty(file.MetaData.OriginalPath) ? "" : Path.GetExtension(file.MetaData.OriginalPath));
							break;
						}
					case MacroPatterns.OriginalFileDirectoryPath:
						{
							values.Add(macro,
							           file.MetaData == null || String.IsNullOrEmpty(file.MetaData.OriginalPath)
							           	? ""
							           	: ScriptCommandOperationInfo.GetFormattedPath(Path.GetDirectoryName(file.MetaData.OriginalPath) + "\\", Parameters.MacroPathDelimiter));
							break;
						}
					case MacroPatterns.EngineLabel:
						{
							values.Add(macro, InstallSettings.ProductName);
							break;
						}
					case MacroPatterns.EngineVersion:
						{
							values.Add(macro, InstallSettings.ProductVersion);
							break;
						}
					case MacroPatterns.ImageWidth:
						{
							// Numbers are formatted with the current culture here, unlike the GPS
							// values below.
							values.Add(macro, metaData == null ? "" : metaData.Width.ToString());
							break;
						}
					case MacroPatterns.ImageHeight:
						{
							values.Add(macro, metaData == null ? "" : metaData.Height.ToString());
							break;
						}
					case MacroPatterns.ImageHorizontalResolution:
						{
							values.Add(macro, metaData == null ? "" : metaData.HorizontalResolution.ToString());
							break;
						}
					case MacroPatterns.ImageVerticalResolution:
						{
							values.Add(macro, metaData == null ? "" : metaData.VerticalResolution.ToString());
							break;
						}
					case MacroPatterns.ImageFrameCount:
						{
							values.Add(macro, metaData == null ? "" : metaData.FrameCount.ToString());
							break;
						}
					case MacroPatterns.ImageMetaTitle:
						{
							// Each metadata macro reads one common property and converts it with
							// ToValueString; an absent property gives an empty string.
							var value = metaData == null ? null : metaData.GetMetadataItemValue(MetaCommonProperties.Title);
							values.Add(macro, value == null ? "" : value.ToValueString());
							break;
						}
					case MacroPatterns.ImageMetaCameraMaker:
						{
							var value = metaData == null ? null : metaData.GetMetadataItemValue(MetaCommonProperties.CameraMaker);
							values.Add(macro, value == null ? "" : value.ToValueString());
							break;
						}
					case MacroPatterns.ImageMetaCameraModel:
						{
							var value = metaData == null ? null : metaData.GetMetadataItemValue(MetaCommonProperties.CameraModel);
							values.Add(macro, value == null ? "" : value.ToValueString());
							break;
						}
					case MacroPatterns.ImageMetaSubject:
						{
							var value = metaData == null ? null : metaData.GetMetadataItemValue(MetaCommonProperties.Subject);
							values.Add(macro, value == null ? "" : value.ToValueString());
							break;
						}
					case MacroPatterns.ImageMetaAuthors:
						{
							var value = metaData == null ? null : metaData.GetMetadataItemValue(MetaCommonProperties.Author);
							values.Add(macro, value == null ? "" : value.ToValueString());
							break;
						}
					case MacroPatterns.ImageMetaCopyright:
						{
							var value = metaData == null ? null : metaData.GetMetadataItemValue(MetaCommonProperties.Copyright);
							values.Add(macro, value == null ? "" : value.ToValueString());
							break;
						}
					case MacroPatterns.ImageMetaKeywords:
						{
							var value = metaData == null ? null : metaData.GetMetadataItemValue(MetaCommonProperties.Keywords);
							values.Add(macro, value == null ? "" : value.ToValueString());
							break;
						}
					case MacroPatterns.ImageMetaComment:
						{
							var value = metaData == null ? null : metaData.GetMetadataItemValue(MetaCommonProperties.Comment);
							values.Add(macro, value == null ? "" : value.ToValueString());
							break;
						}
					case MacroPatterns.ImageMetaRating:
						{
							var value = metaData == null ? null : metaData.GetMetadataItemValue(MetaCommonProperties.Rating);
							values.Add(macro, value == null ? "" : value.ToValueString());
							break;
						}
					case MacroPatterns.ImageMetaGpsLatitude:
						{
							// Formatted with the invariant culture, so the decimal separator is a
							// dot on every locale.
							var value = metaData == null ? null : metaData.GetGpsLocation();

							if (value != null)
								values.Add(macro, value.ToLongitudeLatitude().Latitude.ToString(CultureInfo.InvariantCulture));
							else if (!values.ContainsKey(macro))
								values.Add(macro, "");
							break;
						}
					case MacroPatterns.ImageMetaGpsLongitude:
						{
							var value = metaData == null ? null : metaData.GetGpsLocation();

							if (value != null)
								values.Add(macro, value.ToLongitudeLatitude().Longitude.ToString(CultureInfo.InvariantCulture));
							else if (!values.ContainsKey(macro))
								values.Add(macro, "");
							break;
						}
				}
			}

			return values;
		}

		#endregion

		#region Logging

		/// <summary>
		/// Writes to the log file only, with no Tracer call; the output handlers use it for every
		/// process line.
		/// </summary>
		protected void TraceContent(string content, EngineFileMetaInfo file, EngineContext context)
		{
			WriteInLogFile(content, true, file, context);
		}

		/// <summary>
		/// Every message goes to Tracer.Info, but the log file receives only important messages, or
		/// debug messages when debug info is enabled, which get a DEBUG prefix.
		/// </summary>
		protected void Trace(string message, bool isImportant, EngineFileMetaInfo file, EngineContext context)
		{
			Tracer.Info(message);

			if (!isImportant)
				if (!Parameters.IsLogDebugInfoAdded)
					return;

			WriteInLogFile((isImportant ? "" : ":: DEBUG -> ") + (message),
			               true,
			               file,
			               context);
		}

		/// <summary>
		/// For a LocalizedMessagesBaseException all localized messages are joined with " - "; for
		/// other exceptions only the message is logged.
		/// </summary>
		protected void TraceError(Exception ex, EngineFileMetaInfo file, EngineContext context)
		{
			Tracer.Error("---> ^ (" + file.FullName, ex, true);

			var localizedException = ex as LocalizedMessagesBaseException;

			WriteInLogFile("ERROR >>> " + (localizedException != null ? String.Join(" - ", localizedException.LocalizedMessages.ToArray()) : ex.Message), true, file, context);
		}

		#region Log File Handling

		/// <summary>
		/// Returns false when nothing was written: empty text, no file, no attached handler, a
		/// disabled handler, or an exception.
		/// </summary>
		private bool WriteInLogFile(string text, bool isNewLine, EngineFileMetaInfo file, EngineContext context)
		{
			if (String.IsNullOrEmpty(text))
				return false;

			if (file == null)
				return false;

			try
			{
				var columns = new List<string>();

				// A month-day and time stamp with milliseconds, so lines from several files
				// sharing one log can be put in order.
				columns.Add(DateTime.Now.ToString("__MM-dd__HH:mm:ss.fff"));
				columns.Add(file == null ? "" : file.Name);
				columns.Add(text);

				// Columns are joined with a tab, and empty columns are skipped.
				var line = string.Join("	", columns.Where(i => !String.IsNullOrEmpty(i)));

				LogFileHandler logFile = null;

				// The dictionary lookup happens under the shared lock, but the write happens
				// outside it under the handler's own lock, so writes to different log files do not
				// block each other.
				lock (logFileHandlersSyncLock)
				{
					if (!logFileHandlers.TryGetValue(file.FullName, out logFile))
						return false;

					if (!logFile.IsEnabled)
						return false;
				}

				logFile.Write(line, isNewLine);
			}
			catch (Exception ex)
			{
				// Logging errors go to System.Diagnostics.Trace, so a logging failure never breaks
				// file processing.
				System.Diagnostics.Trace.WriteLine(@"Error: Ixviro.ScriptTransmitter.Common.Engine.File.Operators.ScriptCommandOperator >> " +
				                                   ex);

				return false;
			}

			return true;
		}

		/// <summary>
		/// Reports whether an attached handler for this file exists and is enabled, reading the
		/// dictionary under the same lock as attach and detach.
		/// </summary>
		private bool IsLogFileHandlerEnabled(EngineFileMetaInfo file, EngineContext context)
		{
			if (file == null)
				return false;

			var sysCritical = logFileHandlersSyncLock;

			var lockTaken = false;

			try
			{
				// The lockTaken flag means Monitor.Exit in the finally block runs only if the lock
				// was actually acquired.
				Monitor.Enter(sysCritical, ref lockTaken);

				LogFileHandler logFile = null;

				if (!logFileHandlers.TryGetValue(file.FullName, out logFile))
					return false;

				return logFile.IsEnabled;
			}
			finally
			{
				if (lockTaken)
					Monitor.Exit(sysCritical);
			}
		}

		/// <summary>
		/// Returns the existing handler if this file is already attached, without adding a
		/// reference. Otherwise it reuses a handler with the same resolved path or creates a new
		/// one, so two files that resolve to one log path share a handler with two references.
		/// </summary>
		private LogFileHandler AttachLogFileHandler(string resolvedFilePath, EngineFileMetaInfo file, EngineContext context)
		{
			if (!Parameters.IsLogFileEnabled)
				return null;

			if (file == null)
				return null;

			var sysCritical = logFileHandlersSyncLock;

			var lockTaken = false;

			try
			{
				Monitor.Enter(sysCritical, ref lockTaken);

				LogFileHandler logFile = null;

				var filePath = file.FullName;

				if (logFileHandlers.TryGetValue(filePath, out logFile))
					return logFile;

				// Paths are compared as exact strings, so paths that differ only in case get
				// separate handlers.
				logFile = logFileHandlers.Where(h => h.Value.LogFilePath == resolvedFilePath).Select(h => h.Value).FirstOrDefault();

				if (logFile == null)
				{
					// Created inside the lock, so a previous log is deleted at most once per new
					// handler and never under a handler other files are already writing to.
					logFile = new LogFileHandler(resolvedFilePath, !Parameters.IsLogFileContentAppend);
				}

				logFile.AddReference(file, context);

				logFileHandlers.Add(filePath, logFile);

				return logFile;
			}
			finally
			{
				if (lockTaken)
					Monitor.Exit(sysCritical);
			}
		}

		/// <summary>
		/// Removes this file's reference and dictionary entry; the handler is freed only when no
		/// other file still refers to it.
		/// </summary>
		private void DetachLogFileHandler(EngineFileMetaInfo file, EngineContext context)
		{
			if (file == null)
				return;

			// Mirrors the same check in AttachLogFileHandler, which adds no entry when logging is
			// disabled.
			if (!Parameters.IsLogFileEnabled)
				return;

			var sysCritical = logFileHandlersSyncLock;

			var lockTaken = false;

			try
			{
				Monitor.Enter(sysCritical, ref lockTaken);

				var filePath = file.FullName;

				LogFileHandler logFile = null;

				if (!logFileHandlers.TryGetValue(filePath, out logFile))
					return;

				logFile.RemoveReference(file, context);

				logFileHandlers.Remove(filePath);

				if (logFile.HasNoReferences)
					logFile.Free();
			}
			finally
			{
				if (lockTaken)
					Monitor.Exit(sysCritical);
			}
		}

		#endregion

		#endregion

		#endregion

		#endregion
	}
}
