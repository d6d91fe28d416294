/*
 * Collects usage statistics into two shared static report objects, Editor and Engine, which
 * callers fill from user settings, engine action settings and action results.
 * UpdateEditorStatsFromUserSettings first walks the first context menu tree recursively, counting
 * folders, leaf items, depth, Unicode labels and referenced command ids. It then passes those ids
 * to GetCommandInfo, which tallies commands, operations, output path kinds, quality options and
 * preservation flags. The two engine methods write separate groups of Engine fields, each
 * returning without change on null input. The fields are readonly, so updates change members of
 * the same objects rather than replacing them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Ixviro.Core;
using Ixviro.Cooltweak.Configuration.Tools;
using Ixviro.Cooltweak.Web.Requests;
using Ixviro.Cooltweak.Web.Api;
using Ixviro.Cooltweak.Web.Requests.V2;

namespace Ixviro.Cooltweak.Configuration
{
    /// <summary>
    /// Application level information about the current user and interface settings.
    /// </summary>
	public static partial class ApplicationStatistics
	{
        #region | Public Fields |

        /// <summary>
        /// Gets the statistcs of the editor.
        /// </summary>
        /// <value>The editor.</value>
        public static readonly EditorStatsReportRequestDataV2 Editor;

        /// <summary>
        /// Gets the statistics of the current engine process execution.
        /// </summary>
        /// <value>The engine.</value>
        public static readonly EngineStatsReportRequestDataV2 Engine;

        #endregion

        #region | Public Methods |

        /// <summary>
        /// Updates the editor stats from user settings.
        /// </summary>
        /// <param name="settings">The settings.</param>
        public static void UpdateEditorStatsFromUserSettings(UserSettings settings)
        {
            if (settings == null)
            {
                return;
            }

            #region Secured Entries

            // Counts only the encrypted entries whose key ConfigurationManager recognises as a
            // saved account entry; other encrypted data is not counted.
            Editor.SecuredEntryCount = (uint)settings.EncryptedData.Count(o => ConfigurationManager.IsSavedAccountEntryKey(o.Key));

            #endregion

            #region Context Menu

            // Only the first context menu is measured. With no menus, FirstOrDefault gives null
            // and GetContextMenuInfo returns zero counts with an empty id list.
            var contextMenu = settings.ContextMenus.FirstOrDefault();

            var menuInfo = GetContextMenuInfo(contextMenu);

            Editor.MenuTweakCount = (uint)menuInfo.TweakCount;
            Editor.MenuFolderCount = (uint)menuInfo.FolderCount;
            Editor.MenuIsUnicode = menuInfo.IsUnicode;
            Editor.MenuMaxDepth = (uint)menuInfo.MaximumDepth;

            #endregion

            #region Command

            // The menu must be measured first, because its referenced command ids are what
            // GetCommandInfo uses to count commands that no menu item points to.
            var commandInfo = GetCommandInfo(settings.Commands, menuInfo.UsedCommandIds);

            Editor.CommandCount = (uint)commandInfo.CommandCount;
            Editor.CommandEmptyCount = (uint)commandInfo.CommandEmptyCount;
            Editor.CommandMaxOperatorCount = (uint)commandInfo.MaximumOperationCount;
            Editor.CommandUnusedCount = (uint)commandInfo.UnusedCommandCount;
            Editor.CommandLiveCount = (uint)commandInfo.LiveModeCommandCount;
            // Errors and warnings are merged into one count; a command in either validation state
            // adds 1.
            Editor.CommandWarningCount = (uint)(commandInfo.CommandsWithinErrorCount + commandInfo.CommandsWithinWarningCount);
            Editor.OperationCount = (uint)commandInfo.TotalOperationCount;

            Editor.OutputPathIsAbsolute = commandInfo.OutputPathIsAbsolute;
            Editor.OutputPathIsNetwork = commandInfo.OutputPathIsNetwork;
            Editor.OutputPathIsDot = commandInfo.OutputPathIsDot;
            Editor.OutputPathIsDoubleDot = commandInfo.OutputPathIsDoubleDot;

            // Holds the distinct compression options of all commands, sorted by numeric value.
            Editor.OutputQualityData = commandInfo.OutputQualityData;

            Editor.OutputPropertyAttributeUse = commandInfo.OutputPropertyAttributeUse;
            Editor.OutputPropertyDateUse = commandInfo.OutputPropertyDateUse;
            Editor.OutputPropertyMetaUse = commandInfo.OutputPropertyMetaUse;
            #endregion
        }

        /// <summary>
        /// Updates the engine stats from action settings.
        /// </summary>
        /// <param name="settings">The settings.</param>
        public static void UpdateEngineStatsFromActionSettings(EngineActionSettings settings)
        {
            if (settings == null)
            {
                return;
            }

            // Every settings-derived engine stat depends on MultipleFileOutputOptions. If the
            // command or its options are null, Engine keeps its previous values, including
            // Operators.
            if (settings.Command != null && settings.Command.MultipleFileOutputOptions != null)
            {
                #region Multiple File File Output Options Path

                // A move counts only when a rule exists and its directory path is non-empty; a
                // null rule and an empty path both give false.
                Engine.OutputIniMoved = settings.Command.MultipleFileOutputOptions.OriginalFileMoveRule != null
                                    && !string.IsNullOrEmpty(settings.Command.MultipleFileOutputOptions.OriginalFileMoveRule.DirectoryPath)
                                    ;

                if (Engine.OutputIniMoved)
                {
                    var pathInfo = DirectoryPathInfo.GetFromPath(settings.Command.MultipleFileOutputOptions.OriginalFileMoveRule.DirectoryPath);
                    // OutputIniPathType is written only when the original file is moved, and
                    // otherwise keeps its earlier value; a null result from GetFromPath stores
                    // null.
                    Engine.OutputIniPathType = pathInfo != null ? new uint?((uint)pathInfo.PathType) : null;
                }


                Engine.OutputIniRenamed = settings.Command.MultipleFileOutputOptions.OriginalFileRenameRule != null
                                      && !string.IsNullOrEmpty(settings.Command.MultipleFileOutputOptions.OriginalFileRenameRule.Pattern);

                if (Engine.OutputIniRenamed)
                {
                    // Each pattern extracted from the rule is used as a key into
                    // RenammingPatterns, and the first element of the matching entry is kept,
                    // giving one list item per extracted pattern.
                    Engine.OutputIniNamePatterns = RenameOutputRule.ExtractPatterns(settings.Command.MultipleFileOutputOptions.OriginalFileRenameRule.Pattern).Select(o => RenameOutputRule.RenammingPatterns[o].First()).ToList();
                }


                Engine.OutputNewMoved = settings.Command.MultipleFileOutputOptions.NewFileMoveRule != null
                                       && !string.IsNullOrEmpty(settings.Command.MultipleFileOutputOptions.NewFileMoveRule.DirectoryPath);

                if (Engine.OutputNewMoved)
                {
                    var newFileMoveDirectoryPathInfo = DirectoryPathInfo.GetFromPath(settings.Command.MultipleFileOutputOptions.NewFileMoveRule.DirectoryPath);
                    Engine.OutputNewPathType = newFileMoveDirectoryPathInfo != null ? new uint?((uint)newFileMoveDirectoryPathInfo.PathType) : null;
                }


                // This flag depends only on the new-file move rule existing and its window flag,
                // not on whether that rule has a directory path.
                Engine.OutputOpenWindow = settings.Command.MultipleFileOutputOptions.NewFileMoveRule != null
                                            && settings.Command.MultipleFileOutputOptions.NewFileMoveRule.IsNewWindowOpened;


                Engine.OutputNewRenamed = settings.Command.MultipleFileOutputOptions.NewFileRenameRule != null
                                          && !string.IsNullOrEmpty(settings.Command.MultipleFileOutputOptions.NewFileRenameRule.Pattern);

                if (Engine.OutputNewRenamed)
                {
                    Engine.OutputNewNamePatterns = RenameOutputRule.ExtractPatterns(settings.Command.MultipleFileOutputOptions.NewFileRenameRule.Pattern).Select(o => RenameOutputRule.RenammingPatterns[o].First()).ToList();
                }


                if (settings.Command.MultipleFileOutputOptions.CompressionOptions != null)
                {
                    // The option is stored as its numeric value; the switch below then chooses how
                    // OutputQualityData describes it.
                    Engine.OutputQualityOption = (uint)settings.Command.MultipleFileOutputOptions.CompressionOptions.CompressionOption;

                    switch (settings.Command.MultipleFileOutputOptions.CompressionOptions.CompressionOption)
                    {
                        case FileOutputCompressionInfo.CompressionOptions.Manual:
                            {
                                var qualityDataParams = new List<string>();

                                if (settings.Command.MultipleFileOutputOptions.CompressionOptions.Encoders != null)
                                {
                                    foreach (var encoder in settings.Command.MultipleFileOutputOptions.CompressionOptions.Encoders)
                                    {
                                        qualityDataParams.Add(encoder.GetStatsData());
                                    }
                                }

                                // Manual mode joins each encoder's stats string with a pipe, so
                                // encoders giving "a" and "b" produce "a|b"; with no encoders the
                                // result is an empty string rather than null.
                                Engine.OutputQualityData = qualityDataParams.Count > 0 ? string.Join("|", qualityDataParams) : string.Empty;
                            }

                            break;
                        case FileOutputCompressionInfo.CompressionOptions.Weight:
                            {
                                // Concatenating with an empty string turns the weight into its
                                // string form.
                                Engine.OutputQualityData = settings.Command.MultipleFileOutputOptions.CompressionOptions.Weight + "";
                            }

                            break;
                        default:
                            {
                                // Options other than Manual and Weight clear the detail to null.
                                Engine.OutputQualityData = null;
                            }
                            break;
                    }
                }

                Engine.OutputPropertyAttributeUse = settings.Command.MultipleFileOutputOptions.IsFileAttributePreserved;
                Engine.OutputPropertyDateUse = settings.Command.MultipleFileOutputOptions.IsFileDatePreserved;
                Engine.OutputPropertyMetaUse = settings.Command.MultipleFileOutputOptions.IsMetaDataPreserved;

                #endregion

                #region Operators

                // A new list replaces Operators on each call, so operators from an earlier command
                // do not accumulate.
                Engine.Operators = new List<StatsOperatorDataV2>();

                {
                    if (settings.Command.Operations != null && settings.Command.Operations.Count > 0)
                    {
                        var pos = 0;

                        foreach (var operationInfo in settings.Command.Operations)
                        {
                            // pos numbers the operations from 0 in list order, so the first
                            // operation gets position 0 and the third gets 2.
                            Engine.Operators.Add(new StatsOperatorDataV2
                            {
                                OperatorPosition = (uint)(pos++),
                                OperatorType = (uint)operationInfo.OperationType,
                                OperatorData = operationInfo.GetStatsData()
                            });
                        }
                    }
                }

                #endregion
            }
        }

        /// <summary>
        /// Updates the engine stats from action result.
        /// </summary>
        /// <param name="actionResult">The action result.</param>
        public static void UpdateEngineStatsFromActionResult(ActionResult actionResult)
        {
            if (actionResult == null)
            {
                return;
            }

            #region File and Format

            // FileCount counts every command result, including results that have no file.
            Engine.FileCount = (uint)actionResult.Commands.Count;
            // Only results whose nested File chain is non-null at each level add their Length; the
            // total is cast to ulong.
            Engine.FileTotalWeight = (ulong)actionResult.Commands.Where(o => o.File != null && o.File.File != null && o.File.File.File != null).Sum(o => o.File.File.File.Length);

            // Formats are turned into strings and de-duplicated, so each distinct format appears
            // once.
            Engine.FileFormats = actionResult.Commands.Where(o => o.File != null && o.File.Format != null).Select(o => o.File.Format.Format + "").Distinct().ToList();

            #endregion

            #region Folders

            IList<string> foldersUpdated = new List<string>();

            // Each distinct directory of a result that has a file is counted once; for example,
            // three files spread over two directories give FolderCount 2.
            foreach (var commandResult in actionResult.Commands)
            {
                if (commandResult.File != null && commandResult.File.File != null && commandResult.File.File.File != null)
                {
                    var path = System.IO.Path.GetDirectoryName(commandResult.File.FullName);

                    if (!foldersUpdated.Contains(path))
                    {
                        foldersUpdated.Add(path);
                    }
                }
            }

            Engine.FolderCount = (uint)foldersUpdated.Count;

            #endregion

            #region Process

            // The cast to ulong drops the fractional milliseconds.
            Engine.ProcessDuration = (ulong)actionResult.Duration.TotalMilliseconds;

            // Only these four execution states are counted; results in any other state add to none
            // of the four totals.
            Engine.ProcessSuccessCount = (uint)actionResult.Commands.Count(o => o.ExecutionState == ExecutionStates.Success);
            Engine.ProcessWarningCount = (uint)actionResult.Commands.Count(o => o.ExecutionState == ExecutionStates.DoneWithWarning);
            Engine.ProcessErrorCount = (uint)actionResult.Commands.Count(o => o.ExecutionState == ExecutionStates.Error);
            Engine.ProcessSkippedCount = (uint)actionResult.Commands.Count(o => o.ExecutionState == ExecutionStates.Skipped);

            Engine.ProcessStatus = (uint)actionResult.ExecutionState;

            #endregion
        }

        #endregion

        #region | Private Methods |

        /// <summary>
        /// Gets the context menu info.
        /// </summary>
        /// <param name="item">The item.</param>
        /// <returns></returns>
        private static ContextMenuInfoData GetContextMenuInfo(
            ContextMenuInfo item)
        {
            // The id list is created up front because the recursive overload only adds to it.
            var info = new ContextMenuInfoData
            {
                UsedCommandIds = new List<Guid>()
            };

            if (item == null)
            {
                return info;
            }

            // The root menu itself is not counted; its top-level items start at depth 1.
            foreach (var subItem in item.Items)
            {
                info = GetContextMenuInfo(subItem, info, 1);
            }

            return info;
        }

        private static ContextMenuInfoData GetContextMenuInfo(
        ContextMenuItemInfo item, ContextMenuInfoData info, int depth)
        {
            if (info == null)
            {
                info = new ContextMenuInfoData();
            }

            if (item == null)
            {
                return info;
            }

            // Every visited item is counted here, folders and leaves alike, so FileCount equals
            // FolderCount plus TweakCount.
            info.FileCount++;

            // For example, a folder at depth 1 holding one leaf gives MaximumDepth 2.
            if (depth > info.MaximumDepth)
            {
                info.MaximumDepth = depth;
            }

            // An item with children counts as a folder and one without counts as a tweak, so an
            // empty folder is counted as a tweak.
            if (item.Items.Count > 0)
            {
                info.FolderCount++;
            }
            else
            {
                info.TweakCount++;
            }

            // Once any label contains a Unicode character, IsUnicode stays true for the rest of
            // the walk.
            info.IsUnicode = info.IsUnicode || item.Label.ContainsUnicodeCharacter();

            // Empty ids are skipped and duplicates are stored once, so several items pointing to
            // the same command add a single id.
            if (item.CommandId != Guid.Empty && !info.UsedCommandIds.Contains(item.CommandId))
            {
                info.UsedCommandIds.Add(item.CommandId);
            }

            foreach (var subItem in item.Items)
            {
                // The walk is depth-first, and the same info object is threaded through every call
                // so that all items add to one set of totals.
                info = GetContextMenuInfo(subItem, info, depth + 1);
            }

            return info;
        }

        /// <summary>
        /// Gets the command info.
        /// </summary>
        /// <param name="commands">The commands.</param>
        /// <returns></returns>
        private static CommandInfoData GetCommandInfo(
            IList<CommandInfo> commands, IList<Guid> usedCommandIds)
        {
            var info = new CommandInfoData();

            // A null id list is treated as empty, so every command with a non-empty id then counts
            // as unused.
            if (usedCommandIds == null)
            {
                usedCommandIds = new List<Guid>();
            }

            // With no commands, the defaults are returned: zero counts, an empty quality list,
            // null BuiltinCommandsData and null preservation flags.
            if (commands == null || commands.Count == 0)
            {
                return info;
            }

            // These act as votes: each command adds 1 when the option is preserved and subtracts 1
            // when it is not, and the sign of the total decides the final flag.
            var fileAttributePreservationNegativeCount = 0;
            var filePropertyPreservationNegativeCount = 0;
            var MetaDataPreservationNegativeCount = 0;

            info.BuiltinCommandsData = new Dictionary<OperationTypes, StatsOperatorData>();

            foreach (var commandInfo in commands)
            {
                var isCommandContainingLiveModeOperations = false;

                info.CommandCount++;

                if (commandInfo.Operations.Count == 0)
                {
                    info.CommandEmptyCount++;
                }

                if (commandInfo.Operations.Count > info.MaximumOperationCount)
                {
                    info.MaximumOperationCount = commandInfo.Operations.Count;
                }

                // A command counts as unused when it has a non-empty id that no menu item
                // references; a command with an empty id is never counted as unused.
                if (commandInfo.Id != Guid.Empty && !usedCommandIds.Contains(commandInfo.Id))
                {
                    info.UnusedCommandCount++;
                }

                foreach (var operationInfo in commandInfo.Operations)
                {
                    info.TotalOperationCount++;

                    // There is one StatsOperatorData entry per operation type, shared across all
                    // commands, which splits that type's uses into live and static counts.
                    if (!info.BuiltinCommandsData.ContainsKey(operationInfo.OperationType))
                    {
                        info.BuiltinCommandsData.Add(operationInfo.OperationType, new StatsOperatorData
                        {
                            Operation = (int)operationInfo.OperationType
                        });
                    }

                    if (operationInfo.ParameterMode == OperationParametersDefinitionModes.Live)
                    {
                        isCommandContainingLiveModeOperations = true;
                        info.BuiltinCommandsData[operationInfo.OperationType].LiveModeCount++;
                    }
                    else
                    {
                        info.BuiltinCommandsData[operationInfo.OperationType].StaticModeCount++;
                    }
                }

                #region Output path and file destination

                // Commands whose output mode asks the user are counted alongside those with a
                // live-mode operation.
                if (!isCommandContainingLiveModeOperations && commandInfo.MultipleFileOutputOptions.OutputMode == OutputInfo.OutputModes.Ask)
                {
                    isCommandContainingLiveModeOperations = true;
                }

                // The path scan runs while any of the four flags is still false; once all four are
                // true, further paths cannot change them.
                if (!info.OutputPathIsNetwork
                    || !info.OutputPathIsDot
                    || !info.OutputPathIsDoubleDot
                    || !info.OutputPathIsAbsolute)
                {
                    var paths = new List<string>();

                    if (commandInfo.SingleFileOutputOptions.NewFileMoveRule != null)
                    {
                        paths.Add(commandInfo.SingleFileOutputOptions.NewFileMoveRule.DirectoryPath);
                    }

                    if (commandInfo.SingleFileOutputOptions.OriginalFileMoveRule != null)
                    {
                        paths.Add(commandInfo.SingleFileOutputOptions.OriginalFileMoveRule.DirectoryPath);
                    }

                    if (commandInfo.MultipleFileOutputOptions.NewFileMoveRule != null)
                    {
                        paths.Add(commandInfo.MultipleFileOutputOptions.NewFileMoveRule.DirectoryPath);
                    }

                    if (commandInfo.MultipleFileOutputOptions.OriginalFileMoveRule != null)
                    {
                        paths.Add(commandInfo.MultipleFileOutputOptions.OriginalFileMoveRule.DirectoryPath);
                    }

                    if (paths.Count > 0)
                    {
                        foreach (var path in paths.Where(o => o != null))
                        {
                            // The checks run in order and the first match wins. For example,
                            // \\server\share is network, ..\out is parent-relative, C:\out is
                            // absolute, ./out is dot, and a bare out matches none.
                            if (path.StartsWith(@"\\"))
                            {
                                info.OutputPathIsNetwork = true;
                            }
                            else if (path.StartsWith(@"..\") || path.StartsWith(@"../"))
                            {
                                info.OutputPathIsDoubleDot = true;
                            }
                            else if (path.Contains(@":\") || path.Contains(@":/"))
                            {
                                info.OutputPathIsAbsolute = true;
                            }
                            else if (path.Contains(@"."))
                            {
                                info.OutputPathIsDot = true;
                            }
                        }
                    }
                }

                // Without compression options, the command is recorded under the enum's default
                // value.
                var commandfileCompressionOption = default(OutputOptionsQualities);

                if (commandInfo.MultipleFileOutputOptions.CompressionOptions != null)
                {
                    commandfileCompressionOption = (OutputOptionsQualities)commandInfo.MultipleFileOutputOptions.CompressionOptions.CompressionOption;
                }

                // Each distinct quality option is kept once, in first-seen order until the sort
                // after the loop.
                if (!info.OutputQualityData.Contains(commandfileCompressionOption))
                {
                    info.OutputQualityData.Add(commandfileCompressionOption);
                }

                fileAttributePreservationNegativeCount += (commandInfo.MultipleFileOutputOptions.IsFileAttributePreserved ? 1 : -1);
                filePropertyPreservationNegativeCount += (commandInfo.MultipleFileOutputOptions.IsFileDatePreserved ? 1 : -1);
                MetaDataPreservationNegativeCount += (commandInfo.MultipleFileOutputOptions.IsMetaDataPreserved ? 1 : -1);

                #endregion

                // Set either by a live-mode operation or by an Ask output mode, so such a command
                // adds 1 however many live operations it has.
                if (isCommandContainingLiveModeOperations)
                {
                    info.LiveModeCommandCount++;
                }

                IList<CommandInfo.ValidationMessage> validationMessages = new List<CommandInfo.ValidationMessage>();

                // Each command falls into exactly one of the error, warning or valid counts, based
                // on the overall state returned here.
                var result = commandInfo.GetValidationState(out validationMessages);

                switch (result)
                {
                    case CommandInfo.ValidationStates.Error:
                        info.CommandsWithinErrorCount++;
                        break;
                    case CommandInfo.ValidationStates.Warning:
                        info.CommandsWithinWarningCount++;
                        break;
                    default:
                        info.ValidCommandCount++;
                        break;
                }
            }

            // Sorting by numeric value makes the list order independent of the order of the
            // commands.
            info.OutputQualityData = info.OutputQualityData.OrderBy(o => (int)o).ToList();

            // A tie gives null. For example, two commands preserving and one not gives +1 and
            // true, while one each way gives 0 and null.
            info.OutputPropertyAttributeUse = fileAttributePreservationNegativeCount == 0 ? (bool?)null : fileAttributePreservationNegativeCount > 0;
            info.OutputPropertyDateUse = filePropertyPreservationNegativeCount == 0 ? (bool?)null : filePropertyPreservationNegativeCount > 0;
            info.OutputPropertyMetaUse = MetaDataPreservationNegativeCount == 0 ? (bool?)null : MetaDataPreservationNegativeCount > 0;

            return info;
        }

        #endregion

        #region | Builtin Types |

        /// <summary>
        /// Collecteded application statistics data for command list.
        /// </summary>
        private sealed class CommandInfoData
        {
            #region | Properties |

            public int CommandCount;
            public int CommandEmptyCount;
            public int CommandsWithinErrorCount;
            public int CommandsWithinWarningCount;
            public int LiveModeCommandCount;
            public int MaximumOperationCount;
            public int TotalOperationCount;
            public int UnusedCommandCount;
            public int ValidCommandCount;

            /// <summary>
            /// Keyed by operation type and created only when there is at least one command, so it
            /// stays null for an empty command list.
            /// </summary>
            public IDictionary<OperationTypes, StatsOperatorData> BuiltinCommandsData;

            public bool OutputPathIsAbsolute;
            public bool OutputPathIsDoubleDot;
            public bool OutputPathIsDot;
            public bool OutputPathIsNetwork;

            /// <summary>
            /// Null means preserving and not preserving were tied across commands, including the
            /// case of no commands.
            /// </summary>
            public bool? OutputPropertyAttributeUse;
            public bool? OutputPropertyDateUse;
            public bool? OutputPropertyMetaUse;

            /// <summary>
            /// Distinct compression options seen across commands, sorted by numeric value once all
            /// commands are processed.
            /// </summary>
            public IList<OutputOptionsQualities> OutputQualityData;
            #endregion

            #region | Constructors |

            public CommandInfoData()
            {
                // Created here so GetCommandInfo can add to it without a null check, even when it
                // returns early.
                OutputQualityData = new List<OutputOptionsQualities>();
            }

            #endregion
        }

        /// <summary>
        /// Application statistics of context menu data.
        /// </summary>
        private sealed class ContextMenuInfoData
        {
            /// <summary>
            /// Counts every menu item visited, both folders and leaves.
            /// </summary>
            public int FileCount;
            public int FolderCount;
            public bool IsUnicode;
            public int MaximumDepth;
            public int TweakCount;
            /// <summary>
            /// Distinct non-empty command ids referenced anywhere in the menu tree, used to find
            /// unused commands.
            /// </summary>
            public IList<Guid> UsedCommandIds;
        }

        #endregion
    }
}
