/*
 * Collects usage statistics for one application run into a single static report object. The static
 * constructor records a start time and a new session id. InitializeReport or SwitchReportTarget
 * then creates the target-specific V3 report, and the Notify methods write elapsed times into its
 * Application section. The Update overloads turn output options, engine settings, action results
 * and user settings into report fields, each through Update<T>, which runs its action only when
 * the current report implements the requested interface. A report must exist before any Notify or
 * Update call reads ReportData, because reading it earlier throws.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Ixviro.Core;
using Ixviro.Core.Enums;
using Ixviro.Core.Exceptions;
using Ixviro.Cooltweak.Configuration.Tools;
using Ixviro.Cooltweak.Web.Api;
using Ixviro.Cooltweak.Web.Requests;
using Ixviro.Cooltweak.Web.Requests.V2;
using Ixviro.Cooltweak.Web.Requests.V3;
using Ixviro.Media;

namespace Ixviro.Cooltweak.Configuration
{
    public static partial class ApplicationStatistics
    {
        #region Properties

        /// <summary>
        /// Reference point for every elapsed time below; it is set once, when the static
        /// constructor runs on first use of the type.
        /// </summary>
        private static readonly DateTime appStartTime;
        /// <summary>
        /// Stays null until NotifySplashScreenShow runs, so NotifySplashScreenHide can tell whether
        /// there is a start to measure from.
        /// </summary>
        private static DateTime? splashStartTime;
        /// <summary>
        /// Holds the first interaction time and also serves as the flag that it has already been
        /// recorded.
        /// </summary>
        private static DateTime? uiInteractionTime;
        /// <summary>
        /// Backing field that stays null until a report is created; SwitchReportTarget reads it
        /// directly so it can test for null without the property getter throwing.
        /// </summary>
        private static StatsReportRequestDataV3 reportData;

        /// <summary>
        /// Uygulama oturum kimliği
        /// </summary>
        public static readonly Guid ApplicationSessionId;

        /// <summary>
        /// Gönderilecek rapor verisi. Atandığında oturum kimliği rapora aktarılır.
        /// </summary>
        public static StatsReportRequestDataV3 ReportData
        {
            // The getter throws instead of returning null, so each caller either wraps the access
            // in try/catch, as the Notify methods do, or lets the exception propagate.
            get
            {
                if (reportData == null)
                {
                    throw new Ixviro.Core.Exceptions.InvalidOperationException("ReportData", "Rapor verisi hazırlanmadan kullanılmaya çalışıldı");
                }

                return reportData;
            }
            // Every report assigned here gets the same session id stamped into its Application
            // section, so a report replaced by SwitchReportTarget keeps the id of the run; a null
            // value or a report without Application is stored as is.
            private set
            {
                reportData = value;
                if (reportData != null && reportData.Application != null)
                {
                    reportData.Application.SessionId = ApplicationSessionId.ToString();
                }
            }
        }

        #endregion

        /// <summary>
        /// Runs once, before the first access to any static member; the start time is taken first
        /// so it is the earliest timestamp of the session.
        /// </summary>
        static ApplicationStatistics()
        {
            appStartTime = DateTime.UtcNow;
            splashStartTime = null;
            ApplicationSessionId = Guid.NewGuid();
            uiInteractionTime = null;
            reportData = null;

            // The V2 editor and engine objects receive the same session id string as the V3
            // reports, so all report formats of one run share one id.
            Editor = new EditorStatsReportRequestDataV2
            {
                ApplicationSessionId = ApplicationSessionId.ToString()
            };

            Engine = new EngineStatsReportRequestDataV2
            {
                ApplicationSessionId = ApplicationSessionId.ToString()
            };
        }

        #region Members

        /// <summary>
        /// Replaces any existing report without copying values over. An unknown target throws
        /// inside InitializeReportSet before the assignment, so the previous report stays in place.
        /// </summary>
        public static void InitializeReport(AppStatTargets target)
        {
            // Hangi rapor hazırlanacaksa kullanılacak değeri ilk ve
            // hazır bir şekilde burada atıyoruz
            ReportData = InitializeReportSet(target);
        }

        /// <summary>
        /// Raporun hedef ortamını değiştirir. Rapor tipi değişiyorsa ortak
        /// interface'lerdeki değerler yeni rapora aktarılır.
        /// </summary>
        /// <param name="target">
        /// raporun hazırlanacağı ortam
        /// </param>
        public static void SwitchReportTarget(AppStatTargets target)
        {
            // Without a report there is nothing to carry over, so plain initialisation is enough.
            if (reportData == null)
            {
                InitializeReport(target);
            }
            else
            {
                // The new report is always built, even when it turns out to be unused; an unknown
                // target throws here, before the current report is touched.
                var newReport = InitializeReportSet(target);
                var prevType = ReportData.GetType();
                // Types are compared by name: switching to a target whose report type has the same
                // name keeps the current report and all its gathered values, and Application.Name
                // is left unchanged.
                var newType = newReport.GetType();

                // Tipler aynı ise mevcut rapor korunur
                if (prevType.Name != newType.Name)
                {
                    // Values are copied by reflection. Each public instance property of each
                    // interface that both report types implement is read from the old report and
                    // written to the property of the same name on the new one, including
                    // non-public setters. Any exception stops the copy: properties copied so far
                    // stay set, the rest keep their defaults, the error is traced as critical, and
                    // the switch still completes.
                    try
                    {
                        // Ortak interface'leri dolaşıyoruz
                        foreach (var inf in newType.GetInterfaces().Intersect(prevType.GetInterfaces()))
                        {
                            // İlk olarak ortak özellikleri buluyoruz
                            var props = inf.GetProperties(System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public |
                                                          System.Reflection.BindingFlags.GetProperty);

                            // GetProperties on an interface type returns only the members declared
                            // on that interface, but any inherited interfaces also appear in
                            // GetInterfaces, so their properties are visited in their own
                            // iteration.
                            for (int i = 0; i < props.Length; i++)
                            {
                                var prop = props[i];

                                // The value is read through the interface's getter, so it also
                                // works for properties that the report implements explicitly.
                                var getter = prop.GetGetMethod();

                                // Önceki rapordaki değeri okuyoruz
                                var inSourceValue = getter.Invoke(ReportData, null);

                                // Değeri yeni rapordaki aynı isimli özelliğe aktarıyoruz
                                newReport.GetType().GetProperty(prop.Name,
                                                                System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance |
                                                                System.Reflection.BindingFlags.NonPublic).SetValue(newReport, inSourceValue,
                                                                                                                   null);
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        //en azından hatayı log'lanabilmek için burada bu şekilde catchliyoruz.
                        ErrorManager.TraceErrorAsync(ex, "appStatMigration", "Can not complete report migration", ErrorGravities.Critical);
                    }

                    // İşlemler bittikten sonra targeta göre referans değişimini gerçekleştiriyoruz
                    newReport.Application.Name = target.ToString();
                    // Application.Name is set just before this assignment from the enum name; for
                    // example, AppStatTargets.LiveEditor gives "LiveEditor". Assigning through the
                    // property then stamps the session id onto the new report.
                    ReportData = newReport;
                }
            }
        }

        /// <summary>
        /// Maps each target to its concrete V3 report type; any value outside the three defined
        /// members, such as (AppStatTargets)5, throws.
        /// </summary>
        private static StatsReportRequestDataV3 InitializeReportSet(AppStatTargets target)
        {
            switch (target)
            {
                case AppStatTargets.MenuEditor:
                    return new MenuEditorStatsReportRequestDataV3();
                case AppStatTargets.LiveEditor:
                    return new LiveEditorStatsReportRequestDataV3();
                case AppStatTargets.Engine:
                    return new EngineStatsReportRequestDataV3();
                default:
                    throw new Ixviro.Core.Exceptions.InvalidOperationException("Raporlama", string.Format("Geçersiz bir rapor hazırlanıyor: {0}", target));
            }
        }

        /// <summary>
        /// <paramref name="action"/> değerindeki işlemler başarı ile tamamlanmış ise <c>true</c>
        /// aksi duruma ise <c>false</c> değeri döner
        /// </summary>
        /// <returns>İşlem tamamlanmış ise <c>true</c>, aksi duruma <c>false</c></returns>
        public static bool Update<T>(Action<T> action) where T : class
        {
            // Returns false for a null action, for a report that does not implement T, or when the
            // action throws. ReportData is read outside the try, so a call made before any report
            // exists throws instead of returning false.
            if (action == null) return false;
            var target = ReportData as T;
            if (target == null) return false;
            try
            {
                // Changes the action made before throwing stay in the report; nothing is rolled
                // back.
                action(target);
            }
            catch
            {
                return false;
            }

            return true;
        }

        #endregion

        #region Application Timing

        /// <summary>
        /// Milliseconds since the type was first used, truncated by the int cast; for example,
        /// 1234.9 ms is stored as 1234. The empty catch silently skips the write when no report
        /// exists yet.
        /// </summary>
        public static void NotifyAppConstructor()
        {
            try
            {
                var duration = DateTime.UtcNow - appStartTime;
                ReportData.Application.AppConstructorTime = (int)duration.TotalMilliseconds;
            }
            catch
            {
            }
        }

        /// <summary>
        /// The splash start is stored before the try, so NotifySplashScreenHide can still measure a
        /// duration when the report was not ready at show time. SplashDisplayTime is the offset
        /// from the start time, not a duration.
        /// </summary>
        public static void NotifySplashScreenShow()
        {
            splashStartTime = DateTime.UtcNow;
            try
            {
                double elapsed = (DateTime.UtcNow - appStartTime).TotalMilliseconds;
                ReportData.Application.SplashDisplayTime = (int)elapsed;
            }
            catch
            {
            }
        }

        /// <summary>
        /// Records the time between show and hide. Nothing is recorded if show was never called,
        /// and a second hide call overwrites the value with a longer duration because
        /// splashStartTime is not reset.
        /// </summary>
        public static void NotifySplashScreenHide()
        {
            try
            {
                if (splashStartTime.HasValue)
                {
                    var duration = DateTime.UtcNow - splashStartTime.Value;
                    ReportData.Application.SplashDisplayDuration = (int)duration.TotalMilliseconds;
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Same pattern as the other timing notifications: an offset in whole milliseconds from the
        /// start time, skipped silently when no report exists.
        /// </summary>
        public static void NotifyApplicationStartup()
        {
            try
            {
                double elapsed = (DateTime.UtcNow - appStartTime).TotalMilliseconds;
                ReportData.Application.AppStartupTime = (int)elapsed;
            }
            catch
            {
            }
        }

        /// <summary>
        /// Stored as an offset from the start time, so it is directly comparable with
        /// AppStartupTime and the other offsets.
        /// </summary>
        public static void NotifyApplicationLoaded()
        {
            try
            {
                double elapsed = (DateTime.UtcNow - appStartTime).TotalMilliseconds;
                ReportData.Application.AppLoadTime = (int)elapsed;
            }
            catch
            {
            }
        }

        /// <summary>
        /// The timestamp is set before the report write. If the report is not ready at the first
        /// interaction, that interaction is still used up, and later interactions are not recorded.
        /// </summary>
        public static void NotifyApplicationUserInteraction()
        {
            try
            {
                // Sadece ilk etkileşim kaydedilir
                if (uiInteractionTime.HasValue) return;

                uiInteractionTime = DateTime.UtcNow;
                double elapsed = (uiInteractionTime.Value - appStartTime).TotalMilliseconds;
                ReportData.Application.UserFirstInteractionTime = (int)elapsed;
            }
            catch
            {
            }
        }

        /// <summary>
        /// Session length in whole seconds, clamped to int.MaxValue before the cast; for example,
        /// 3725.6 s gives 3725. Unlike the other notifications it has no try, so it throws when no
        /// report exists.
        /// </summary>
        public static void NotifyApplicationExit()
        {
            double seconds = (DateTime.UtcNow - appStartTime).TotalSeconds;
            ReportData.Application.SessionDuration = seconds > int.MaxValue ? int.MaxValue : (int)seconds;
        }

        #endregion

        #region OutputInfo Handling

        /// <summary>
        /// Only has an effect when the current report implements IStatsOutputOptionsRequestDataV3;
        /// null options are ignored before Update&lt;T&gt; is reached.
        /// </summary>
        public static void Update(OutputInfo outputOptions)
        {
            if (outputOptions == null) return;
            Update<IStatsOutputOptionsRequestDataV3>(
                                              data =>
                                              {
                                                  // The output mode enum is stored by its numeric
                                                  // value.
                                                  data.OutputOptions.OutputMode = (int)outputOptions.OutputMode;
                                                  data.OutputOptions.SetOriginalMove(outputOptions.OriginalFileMoveRule?.DirectoryPath);

                                                  // A rename rule is recorded as its raw pattern
                                                  // together with the ToString of each pattern
                                                  // extracted from it; without a rule both arguments
                                                  // are null.
                                                  if (outputOptions.OriginalFileRenameRule != null)
                                                  {
                                                      data.OutputOptions.SetOriginalRenaming(outputOptions.OriginalFileRenameRule.Pattern,
                                                                                             RenameOutputRule.ExtractPatterns(outputOptions.OriginalFileRenameRule.Pattern)
                                                                                                             .Select(pattern => pattern.ToString()).ToList());
                                                  }
                                                  else
                                                  {
                                                      data.OutputOptions.SetOriginalRenaming(null, null);
                                                  }

                                                  data.OutputOptions.SetOutputMove(outputOptions.NewFileMoveRule?.DirectoryPath);
                                                  // IsNewWindow is updated only when a new-file move
                                                  // rule exists; otherwise it keeps whatever value the
                                                  // report already held.
                                                  if (outputOptions.NewFileMoveRule != null)
                                                  {
                                                      data.OutputOptions.IsNewWindow = outputOptions.NewFileMoveRule.IsNewWindowOpened;
                                                  }

                                                  if (outputOptions.NewFileRenameRule != null)
                                                  {
                                                      data.OutputOptions.SetOutputRenaming(outputOptions.NewFileRenameRule.Pattern,
                                                                                           RenameOutputRule.ExtractPatterns(outputOptions.NewFileRenameRule.Pattern)
                                                                                                           .Select(pattern => pattern.ToString()).ToList());
                                                  }
                                                  else
                                                  {
                                                      data.OutputOptions.SetOutputRenaming(null, null);
                                                  }

                                                  // Without compression options, QualityOption and
                                                  // QualityData keep the values from any earlier call.
                                                  if (outputOptions.CompressionOptions != null)
                                                  {
                                                      data.OutputOptions.QualityOption = (int)outputOptions.CompressionOptions.CompressionOption;
                                                      var compressionOption = outputOptions.CompressionOptions.CompressionOption;

                                                      // Weight stores the weight value as text. Manual
                                                      // joins each encoder's stats string with "__", so
                                                      // encoders giving "a" and "b" produce "a__b" and no
                                                      // encoders produce an empty string. Any other option
                                                      // stores null.
                                                      if (compressionOption == FileOutputCompressionInfo.CompressionOptions.Weight)
                                                      {
                                                          data.OutputOptions.QualityData = Convert.ToString(outputOptions.CompressionOptions.Weight);
                                                      }
                                                      else if (compressionOption == FileOutputCompressionInfo.CompressionOptions.Manual)
                                                      {
                                                          var encoders = new List<string>();
                                                          if (outputOptions.CompressionOptions.Encoders != null)
                                                          {
                                                              foreach (var codec in outputOptions.CompressionOptions.Encoders)
                                                              {
                                                                  encoders.Add(codec.GetStatsData());
                                                              }
                                                          }

                                                          data.OutputOptions.QualityData = encoders.Count > 0 ? string.Join("__", encoders) : "";
                                                      }
                                                      else
                                                      {
                                                          data.OutputOptions.QualityData = null;
                                                      }
                                                  }

                                                  // The three preserve flags are copied whatever the
                                                  // other options hold.
                                                  data.OutputOptions.IsPropertyAttributeUse = outputOptions.IsFileAttributePreserved;
                                                  data.OutputOptions.IsPropertyDateUse = outputOptions.IsFileDatePreserved;
                                                  data.OutputOptions.IsPropertyMetaUse = outputOptions.IsMetaDataPreserved;

                                                  // The before command is recorded only when it
                                                  // exists, has a command and is enabled. Its
                                                  // parameters come from a callback that turns the
                                                  // command text into the comma-separated numeric
                                                  // values of its extracted macros; macros with values
                                                  // 2 and 5 give "2,5". If the command does not
                                                  // qualify, any earlier EventCommandBeforeData is
                                                  // left in place.
                                                  if (outputOptions.BeforeProcessingCommand != null
                                                      && outputOptions.BeforeProcessingCommand.Command != null
                                                      && outputOptions.BeforeProcessingCommand.IsEnabled)
                                                  {
                                                      var eventCommandBeforeData = new StatsOutputEventCommandRequestDataV3();
                                                      eventCommandBeforeData.Parameters = outputOptions.BeforeProcessingCommand.Command.GetCustomizedStatsData(command => string.Join(",", OutputEventCommandInfo.ExtractPatterns(command).Select(macro => (int) macro)));
                                                      data.OutputOptions.EventCommandBeforeData = eventCommandBeforeData;
                                                  }

                                                  // This return only ends the lambda, so Update<T>
                                                  // still reports success.
                                                  if (outputOptions.AfterProcessingCommand == null
                                                      || outputOptions.AfterProcessingCommand.Command == null
                                                      || !outputOptions.AfterProcessingCommand.IsEnabled) return;
                                                  // Built the same way as the before-command entry,
                                                  // including the comma-separated macro values.
                                                  var eventCommandAfterData = new StatsOutputEventCommandRequestDataV3();
                                                  eventCommandAfterData.Parameters = outputOptions.AfterProcessingCommand.Command.GetCustomizedStatsData(command => string.Join(",", OutputEventCommandInfo.ExtractPatterns(command).Select(macro => (int) macro)));
                                                  data.OutputOptions.EventCommandAfterData = eventCommandAfterData;
                                              });
        }

        #endregion

        #region EngineActionSetting Handling

        /// <summary>
        /// Appends one operator per operation, numbered by position. Update(ActionResult) later
        /// matches operation results to these operators by that position. An exception inside the
        /// lambda, such as a null Command, is swallowed by Update&lt;T&gt;.
        /// </summary>
        public static void Update(EngineActionSettings settings)
        {
            if (settings == null) return;
            Update<IStatsEngineRequestDataV3>(
                                       data =>
                                       {
                                           if (settings.Command.Operations != null)
                                           {
                                               // The post-increment gives the first operation
                                               // position 0, the second position 1, and so on, in
                                               // list order.
                                               uint index = 0;
                                               foreach (var command in settings.Command.Operations)
                                               {
                                                   StatsOperatorDataV3 statsOperatorData = new StatsOperatorDataV3();
                                                   statsOperatorData.OperatorPosition = index++;
                                                   statsOperatorData.OperatorType = (uint) command.OperationType;
                                                   statsOperatorData.OperatorData = command.GetStatsData();
                                                   data.Engine.AddOperator(statsOperatorData);
                                               }
                                           }
                                       });

            // The multiple-file output options are forwarded separately, so they are recorded
            // whenever Command is present, even if the operator pass failed.
            if (settings.Command != null)
            {
                Update(settings.Command.MultipleFileOutputOptions);
            }
        }

        /// <summary>
        /// Runs two independent passes, one for engine data and one for output options; a failure
        /// inside the first does not stop the second.
        /// </summary>
        public static void Update(ActionResult actionResult)
        {
            if (actionResult == null) return;
            Update<IStatsEngineRequestDataV3>(
                                              data =>
                                              {
                                                  // FileCount counts every command, including those
                                                  // without a file, while the total weight sums only
                                                  // the commands that carry a file.
                                                  data.Engine.FileCount = actionResult.Commands.Count;
                                                  data.Engine.FileTotalWeight = actionResult.Commands
                                                                                         .Where(result => result.File != null && result.File.File != null)
                                                                                         .Sum(result => result.File.File.File.Length);
                                                  // AddFileFormat is called once per file, so a format
                                                  // shared by several files is passed several times.
                                                  var formats = actionResult.Commands.Where(result => result.File != null && result.File.File.Format != null).Select(
                                                      result => result.File.File.Format.Format.ToString());

                                                  foreach (var format in formats)
                                                  {
                                                      data.Engine.AddFileFormat(format);
                                                  }

                                                  // Counts distinct parent directories with an
                                                  // ordinal, case-sensitive comparison, so files in
                                                  // "C:\a" and "C:\A" count as two folders.
                                                  var folders = new List<string>();
                                                  foreach (var cmd in actionResult.Commands)
                                                  {
                                                      if (cmd.File == null || cmd.File.File == null) continue;
                                                      string folder =
                                                          Path.GetDirectoryName(cmd.File.File.File.FullName);
                                                      if (folders.Contains(folder)) continue;
                                                      folders.Add(folder);
                                                  }

                                                  data.Engine.FolderCount = folders.Count;
                                                  // EngineStatus and ProcessStatus both receive the
                                                  // same overall execution state.
                                                  data.Engine.EngineStatus = (int) actionResult.ExecutionState;
                                                  data.Engine.ProcessStatus = (int) actionResult.ExecutionState;
                                                  // The duration is truncated to whole milliseconds.
                                                  data.Engine.ProcessDuration = (long) actionResult.Duration.TotalMilliseconds;

                                                  // Only these four states are counted, so the counts
                                                  // can add up to less than FileCount when commands
                                                  // end in any other state.
                                                  data.Engine.ProcessSuccessCount = actionResult.Commands.Count(result => result.ExecutionState == ExecutionStates.Success);
                                                  data.Engine.ProcessWarningCount = actionResult.Commands.Count(result => result.ExecutionState == ExecutionStates.DoneWithWarning);
                                                  data.Engine.ProcessErrorCount = actionResult.Commands.Count(result => result.ExecutionState == ExecutionStates.Error);
                                                  data.Engine.ProcessSkippedCount = actionResult.Commands.Count(result => result.ExecutionState == ExecutionStates.Skipped);

                                                  if (actionResult.Commands == null) return;

                                                  foreach (CommandResult cmdResult in actionResult.Commands)
                                                  {
                                                      if (cmdResult.Operations == null) continue;

                                                      // The opIndex-th operation result of every command
                                                      // updates the operator whose position equals
                                                      // opIndex. With three files, for example, operator 1
                                                      // can reach a success count of 3. Results without a
                                                      // matching operator are skipped.
                                                      for (int opIndex = 0; opIndex < cmdResult.Operations.Count; opIndex++)
                                                      {
                                                          OperationResult opResult = cmdResult.Operations[opIndex];

                                                          StatsOperatorDataV3 optor =
                                                              data.Engine.Operators.Where(
                                                                  (op) => op.OperatorPosition == opIndex)
                                                               .FirstOrDefault();

                                                          if (optor == null) continue;

                                                          // States other than the three handled here change no
                                                          // counter, but their error code is still recorded
                                                          // below.
                                                          switch (opResult.ExecutionState)
                                                          {
                                                              case ExecutionStates.Success:
                                                                  optor.ProcessSuccessCount++;
                                                                  break;

                                                              case ExecutionStates.DoneWithWarning:
                                                                  optor.ProcessWarningCount++;
                                                                  break;

                                                              case ExecutionStates.Error:
                                                                  optor.ProcessErrorCount++;
                                                                  break;
                                                          }

                                                          if (opResult.Error != null)
                                                          {
                                                              // Only errors derived from BaseException contribute
                                                              // an error code; other exception types are ignored.
                                                              BaseException optorError = opResult.Error as BaseException;
                                                              if (optorError != null)
                                                              {
                                                                  optor.AddErrorCode(optorError.ErrorCode);
                                                              }
                                                          }
                                                      }
                                                  }
                                              });

            // Execution state and error code are written only into event-command entries that
            // Update(OutputInfo) created earlier; if a command was disabled then, its result is
            // dropped here.
            Update<IStatsOutputOptionsRequestDataV3>(
                                              data =>
                                              {
                                                  var eventCommandBefore = actionResult.EventCommandBefore;
                                                  var eventCommandAfter = actionResult.EventCommandAfter;

                                                  if (eventCommandBefore != null)
                                                  {
                                                      var eventCommandBeforeOptions = data.OutputOptions.EventCommandBeforeData;
                                                      if (eventCommandBeforeOptions != null)
                                                      {
                                                          eventCommandBeforeOptions.State = (int)eventCommandBefore.ExecutionState;

                                                          BaseException exBefore = eventCommandBefore.Error as BaseException;
                                                          if (exBefore != null)
                                                          {
                                                              eventCommandBeforeOptions.ErrorCode = exBefore.ErrorCode;
                                                          }
                                                      }
                                                  }

                                                  if (eventCommandAfter != null)
                                                  {
                                                      var eventCommandAfterOptions = data.OutputOptions.EventCommandAfterData;
                                                      if (eventCommandAfterOptions != null)
                                                      {
                                                          eventCommandAfterOptions.State = (int)eventCommandAfter.ExecutionState;

                                                          BaseException exAfter = eventCommandAfter.Error as BaseException;
                                                          if (exAfter != null)
                                                          {
                                                              eventCommandAfterOptions.ErrorCode = exAfter.ErrorCode;
                                                          }
                                                      }
                                                  }
                                              });
        }

        #endregion

        #region UserSettings Handling

        /// <summary>
        /// Update&lt;T&gt; already catches exceptions thrown inside each action, so this outer
        /// catch mainly absorbs failures outside them, such as the ReportData getter throwing when
        /// no report exists; the whole method is then silent.
        /// </summary>
        public static void Update(UserSettings settings)
        {
            if (settings == null) return;
            try
            {
                Update<IStatsPreferencesBoxRequestDataV3>(data =>
                    {
                        data.PreferencesBox.IsAutoUpdateInstall = settings.Preferences.IsAutoUpdateInstallEnabled;
                        // True when the NoEndNotification bit is not set in EngineDisplayMode,
                        // checked with a flag mask so other bits do not affect it.
                        data.PreferencesBox.IsEndNotificationVisible = (settings.Preferences.EngineDisplayMode &
                                                                        EngineActionSettings.EngineDisplayModes.
                                                                                             NoEndNotification) !=
                                                                       EngineActionSettings.EngineDisplayModes.
                                                                       NoEndNotification;

                        data.PreferencesBox.IsNewsDisplay = settings.Preferences.IsNewsNotificationEnabled;
                        // True when the NoProgress bit is not set in EngineDisplayMode.
                        data.PreferencesBox.IsProcessProgressVisible =
                            (settings.Preferences.EngineDisplayMode &
                             EngineActionSettings.EngineDisplayModes.NoProgress) !=
                            EngineActionSettings.EngineDisplayModes.NoProgress;
                    });

                Update<IStatsUserMenuRequestDataV3>(data =>
                    {
                        // Only the first context menu is analysed. An empty list yields null, and
                        // ExtractUserMenuStat turns that into zero counts.
                        var mainmenu = settings.ContextMenus.FirstOrDefault();
                        StatisticsHelper info = ExtractUserMenuStat(mainmenu);

                        data.UserMenus.MenuTweakCount = info.TweakCount;
                        data.UserMenus.MenuFolderCount = info.FolderCount;
                        data.UserMenus.MenuIsUnicode = info.IsUnicode;
                        data.UserMenus.MenuMaxDepth = info.MaxDepth;

                        IList<CommandInfo> userMenuCommandList = settings.Commands;
                        // The distinct command ids referenced from the menu tree, used below to
                        // find commands that no menu item points to.
                        IList<Guid> activeCommands = info.ActiveCommands;

                        StatisticsCommandHelper helper = ExtractUserMenuCommandStat(userMenuCommandList, activeCommands);

                        data.UserMenus.CommandCount = helper.CommandCount;
                        data.UserMenus.CommandEmptyCount = helper.EmptyCommandCount;
                        data.UserMenus.CommandMaxOperatorCount = helper.MaxOperationCount;
                        data.UserMenus.CommandUnusedCount = helper.UnusedCommandCount;
                        data.UserMenus.CommandLiveCount = helper.LiveCommandCount;
                        data.UserMenus.CommandWarningCount = helper.FirstWarningCount + helper.SecondWarningCount;
                        data.UserMenus.OperationCount = helper.OperationCount;
                    });

                Update<IStatsSavedAccountsRequestDataV3>(data =>
                    {
                        data.SavedAccounts.IsSavedAccountEnabled = settings.Preferences.IsCredentialStorageEnabled;
                        // The account count comes from CredentialManager, not from the settings
                        // object.
                        data.SavedAccounts.TotalCount = CredentialManager.GetAccountCount();
                    });
            }
            catch
            {
            }
        }

        /// <summary>
        /// Top-level items start at depth 1, so a menu with only top-level items has MaxDepth 1 and
        /// an empty menu has MaxDepth 0.
        /// </summary>
        private static StatisticsHelper ExtractUserMenuStat(ContextMenuInfo menu)
        {
            var statisticsInfo = new StatisticsHelper { ActiveCommands = new List<Guid>() };

            if (menu == null) return statisticsInfo;

            foreach (var item in menu.Items)
            {
                statisticsInfo = WalkUserMenuInfo(item, statisticsInfo, 1);
            }

            return statisticsInfo;
        }

        /// <summary>
        /// Walks the tree depth-first, threading one accumulator through each call and returning
        /// it. For example, a top-level folder with two leaf children gives ItemCount 3,
        /// FolderCount 1, TweakCount 2 and MaxDepth 2.
        /// </summary>
        private static StatisticsHelper WalkUserMenuInfo(ContextMenuItemInfo menuItem, StatisticsHelper info, int depth)
        {
            if (info == null)
            {
                info = new StatisticsHelper();
            }

            if (menuItem == null) return info;

            info.ItemCount++;
            if (depth > info.MaxDepth)
            {
                info.MaxDepth = depth;
            }

            // An item with children counts as a folder even when it also has a command id; that id
            // is still added to ActiveCommands.
            if (menuItem.Items.Count <= 0)
            {
                info.TweakCount++;
            }
            else
            {
                info.FolderCount++;
            }

            // Once true, IsUnicode stays true, and the short-circuit skips the character check for
            // all remaining items.
            info.IsUnicode = info.IsUnicode || Ixviro.Core.LanguageExtensions.ContainsUnicodeCharacter(menuItem.Label);

            // Guid.Empty means no command is attached; the Contains check keeps the list free of
            // duplicates.
            if (menuItem.CommandId != Guid.Empty)
            {
                if (!info.ActiveCommands.Contains(menuItem.CommandId))
                {
                    info.ActiveCommands.Add(menuItem.CommandId);
                }
            }

            foreach (var item in menuItem.Items)
            {
                info = WalkUserMenuInfo(item, info, depth + 1);
            }

            return info;
        }

        /// <summary>
        /// Makes one pass over the commands to gather counts, per-operation-type live/static usage,
        /// directory placeholder usage, distinct qualities and majority votes for the preserve
        /// flags.
        /// </summary>
        private static StatisticsCommandHelper ExtractUserMenuCommandStat(IList<CommandInfo> commands, IList<Guid> activeCommands)
        {
            var statisticsInfo = new StatisticsCommandHelper();

            // A null active list is treated as empty, so every command with a non-empty id then
            // counts as unused.
            if (activeCommands == null) activeCommands = new List<Guid>();
            // For null or empty input all counts stay zero and Operators stays null.
            if (commands == null || commands.Count == 0) return statisticsInfo;

            int attributePreserveUsage = 0;
            int datePreserveUsage = 0;
            int metaPreserveUsage = 0;
            statisticsInfo.Operators = new Dictionary<OperationTypes, StatsOperatorData>();

            foreach (var cmd in commands)
            {
                bool isLiveCommand = false;

                statisticsInfo.CommandCount++;
                if (cmd.Operations.Count == 0)
                {
                    statisticsInfo.EmptyCommandCount++;
                }

                if (cmd.Operations.Count > statisticsInfo.MaxOperationCount)
                {
                    statisticsInfo.MaxOperationCount = cmd.Operations.Count;
                }

                // Commands whose id is Guid.Empty are never counted as unused.
                if (cmd.Id != Guid.Empty && !activeCommands.Contains(cmd.Id))
                {
                    statisticsInfo.UnusedCommandCount++;
                }

                foreach (var op in cmd.Operations)
                {
                    statisticsInfo.OperationCount++;

                    // The dictionary gets one entry per operation type, created on first sight.
                    // For example, two live uses and one static use of the same type give
                    // LiveModeCount 2 and StaticModeCount 1 on a single entry.
                    if (!statisticsInfo.Operators.ContainsKey(op.OperationType))
                    {
                        statisticsInfo.Operators.Add(op.OperationType, new StatsOperatorData() { Operation = (int)op.OperationType });
                    }

                    // Any live operation marks its command as live; LiveCommandCount is still
                    // raised only once per command, after the loop.
                    if (op.ParameterMode == OperationParametersDefinitionModes.Live)
                    {
                        isLiveCommand = true;

                        StatsOperatorData lModeOperator = statisticsInfo.Operators[op.OperationType];
                        var count = lModeOperator.LiveModeCount;
                        lModeOperator.LiveModeCount = count + 1;
                    }
                    else
                    {
                        StatsOperatorData statModeOperator = statisticsInfo.Operators[op.OperationType];
                        var count = statModeOperator.StaticModeCount;
                        statModeOperator.StaticModeCount = count + 1;
                    }
                }

                // The Ask output mode also marks the command as live, even when none of its
                // operations use live parameters.
                if (cmd.MultipleFileOutputOptions.OutputMode == OutputInfo.OutputModes.Ask)
                {
                    isLiveCommand = true;
                }

                // The flags only ever turn true, so the directory scan is skipped once all four
                // are set.
                if (!statisticsInfo.IsSourceDirectoryUsed || !statisticsInfo.IsOutputDirectoryUsed
                    || !statisticsInfo.IsSystemDirectoryUsed || !statisticsInfo.IsApplicationDirectoryUsed)
                {
                    var moveDirs = new List<string>();

                    if (cmd.SingleFileOutputOptions.OriginalFileMoveRule != null)
                    {
                        moveDirs.Add(cmd.SingleFileOutputOptions.OriginalFileMoveRule.DirectoryPath);
                    }

                    if (cmd.SingleFileOutputOptions.NewFileMoveRule != null)
                    {
                        moveDirs.Add(cmd.SingleFileOutputOptions.NewFileMoveRule.DirectoryPath);
                    }

                    if (cmd.MultipleFileOutputOptions.OriginalFileMoveRule != null)
                    {
                        moveDirs.Add(cmd.MultipleFileOutputOptions.OriginalFileMoveRule.DirectoryPath);
                    }

                    if (cmd.MultipleFileOutputOptions.NewFileMoveRule != null)
                    {
                        moveDirs.Add(cmd.MultipleFileOutputOptions.NewFileMoveRule.DirectoryPath);
                    }

                    // Null paths are skipped. The first three placeholders must start the path,
                    // while the last three may appear anywhere. Because the checks are chained, a
                    // path starting with the engine-file placeholder that also contains the temp
                    // placeholder sets only IsSourceDirectoryUsed. Both the output and the desktop
                    // placeholders set IsOutputDirectoryUsed.
                    foreach (var dir in moveDirs.Where(o => o != null))
                    {
                        if (dir.StartsWith("{%ENGINE_FILE_DIR%}")) statisticsInfo.IsSourceDirectoryUsed = true;
                        else if (dir.StartsWith("{%OUTPUT_DIR%}")) statisticsInfo.IsOutputDirectoryUsed = true;
                        else if (dir.StartsWith("{%WIN_DESKTOP_DIR%}")) statisticsInfo.IsOutputDirectoryUsed = true;
                        else if (dir.Contains("{%WIN_MY_DOCUMENT_DIR%}")) statisticsInfo.IsSystemDirectoryUsed = true;
                        else if (dir.Contains("{%WIN_TEMP_DIR%}")) statisticsInfo.IsSystemDirectoryUsed = true;
                        else if (dir.Contains("{%SEVENMUS_APP_DIR%}")) statisticsInfo.IsApplicationDirectoryUsed = true;
                    }
                }

                // Without compression options the enum's default value is recorded; otherwise the
                // compression option is cast by its numeric value.
                var quality = default(OutputOptionsQualities);
                if (cmd.MultipleFileOutputOptions.CompressionOptions != null)
                {
                    quality = (OutputOptionsQualities)cmd.MultipleFileOutputOptions.CompressionOptions.CompressionOption;
                }

                // Qualities collects distinct values and is sorted numerically after the loop.
                if (!statisticsInfo.Qualities.Contains(quality))
                {
                    statisticsInfo.Qualities.Add(quality);
                }

                // Each preserve flag is tallied as +1 for a command that sets it and -1 for one
                // that does not. After the loop, a positive tally gives true, a negative one false
                // and zero null. For example, three commands with two preserving give +1, so true;
                // one of each gives 0, so null.
                attributePreserveUsage += cmd.MultipleFileOutputOptions.IsFileAttributePreserved ? 1 : -1;
                datePreserveUsage += cmd.MultipleFileOutputOptions.IsFileDatePreserved ? 1 : -1;
                metaPreserveUsage += cmd.MultipleFileOutputOptions.IsMetaDataPreserved ? 1 : -1;

                if (isLiveCommand)
                {
                    statisticsInfo.LiveCommandCount++;
                }
            }

            statisticsInfo.Qualities =
                statisticsInfo.Qualities.OrderBy(quality => (int)quality).ToList();

            statisticsInfo.AttributePreserveUsage = attributePreserveUsage != 0 ? (bool?)(attributePreserveUsage > 0) : null;
            statisticsInfo.DatePreserveUsage = datePreserveUsage != 0 ? (bool?)(datePreserveUsage > 0) : null;
            statisticsInfo.MetaPreserveUsage = metaPreserveUsage != 0 ? (bool?)(metaPreserveUsage > 0) : null;

            return statisticsInfo;
        }

        #endregion

        /// <summary>
        /// Accumulator passed through the recursive menu walk and returned from each level.
        /// </summary>
        private class StatisticsHelper
        {
            public int ItemCount { get; set; }
            public int MaxDepth { get; set; }
            public int FolderCount { get; set; }
            public int TweakCount { get; set; }
            public bool IsUnicode { get; set; }
            public IList<Guid> ActiveCommands { get; set; }
        }

        /// <summary>
        /// Results of the command pass. Qualities is created in the constructor so the Contains
        /// check works from the first command.
        /// </summary>
        private class StatisticsCommandHelper
        {
            public StatisticsCommandHelper()
            {
                Qualities = new List<OutputOptionsQualities>();
            }

            public int CommandCount { get; set; }
            public int ReservedCount { get; set; }
            public int FirstWarningCount { get; set; }
            public int SecondWarningCount { get; set; }
            public int EmptyCommandCount { get; set; }
            public int UnusedCommandCount { get; set; }
            public int LiveCommandCount { get; set; }
            public int OperationCount { get; set; }
            public int MaxOperationCount { get; set; }
            public IDictionary<OperationTypes, StatsOperatorData> Operators { get; set; }
            public bool IsApplicationDirectoryUsed { get; set; }
            public bool IsSourceDirectoryUsed { get; set; }
            public bool IsOutputDirectoryUsed { get; set; }
            public bool IsSystemDirectoryUsed { get; set; }
            public IList<OutputOptionsQualities> Qualities { get; set; }
            public bool? AttributePreserveUsage { get; set; }
            public bool? DatePreserveUsage { get; set; }
            public bool? MetaPreserveUsage { get; set; }
        }

        /// <summary>
        /// Selects the concrete report type in InitializeReportSet; on a switch, the member name
        /// also becomes Application.Name.
        /// </summary>
        public enum AppStatTargets
        {
            MenuEditor = 0,
            LiveEditor = 1,
            Engine = 2
        }
    }
}
