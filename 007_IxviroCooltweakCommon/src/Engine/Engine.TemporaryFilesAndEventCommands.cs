using System;
using System.Linq;
using System.Collections.Generic;
using System.IO;
using System.Diagnostics.CodeAnalysis;
using Ixviro.Cooltweak.Common.Engine.Operators;
using Ixviro.Cooltweak.Configuration;
using Ixviro.Core.Exceptions;
using Ixviro.Medias.Tools;
using Ixviro.Media.Metadata;
using Ixviro.Media;
using Ixviro.Wpf;
using Microsoft.Win32;
using Ixviro.Core;
using Ixviro.Core.Enums;

namespace Ixviro.Cooltweak.Common.Engine
{
    /// <summary>
    /// Provides full image processing operation funcionality.
    /// </summary>
    public partial class Engine : IDisposable
    {

        #region Delete temporarry files
        /// <summary>
        /// Deletes the temporary files.
        /// </summary>
        /// <param name="directories">The directories for removal.</param>
        /// <param name="files">The files for removal.</param>
        private void DeleteTemporaryFiles(IList<string> directories, IList<string> files)
        {
            // A null directory list is skipped. Each directory is handled separately so one
            // failure does not stop the rest.
            if (directories != null)
                foreach (string directory in directories)
                    try
                    {
                        if (Directory.Exists(directory))
                            Directory.Delete(directory, true);
                    }
                    catch (Exception ex)
                    {
                        // If recursive deletion fails, this fallback deletes only the directory's
                        // top-level files one by one. Subdirectories and the directory itself
                        // stay, and a file that cannot be deleted is skipped so the others are
                        // still tried.
                        string[] directoryFiles = Directory.GetFiles(directory);

                        for (int i = 0; i < directoryFiles.Length; i++)
                            try
                            {
                                File.Delete(directoryFiles[i]);
                            }
                            catch (Exception) { }
                    }

            // Each file is tried on its own, and any exception is ignored so removal never fails
            // the caller. A path may also name a file's working folder, which goes with its content.
            if (files != null)
                foreach (string file in files)
                    try
                    {
                        if (File.Exists(file))
                            File.Delete(file);
                        else if (Directory.Exists(file))
                            Directory.Delete(file, true);
                    }
                    catch (Exception ex) { }
        }
        #endregion

        #region Event Command
        private OperationResult OnBeforeProcessingEvent(EngineCommandInfo engineCommand, IList<EngineFileMetaInfo> files)
        {
            // The output options are looked up as for the files: the multiple file options only
            // when the batch has more than one file.
            OutputInfo output = GetOutputOptions(engineCommand, files.Count > 1);

            // The command runs only when it is configured and enabled; otherwise the result is
            // null.
            if (output.BeforeProcessingCommand != null && output.BeforeProcessingCommand.IsEnabled)
                return RunEventCommand(output.BeforeProcessingCommand, files);
            else
                return null;
        }

        private OperationResult OnAfterProcessingEvent(EngineCommandInfo engineCommand, IList<EngineFileMetaInfo> files)
        {
            OutputInfo output = GetOutputOptions(engineCommand, files.Count > 1);

            if (output.AfterProcessingCommand != null && output.AfterProcessingCommand.IsEnabled)
                return RunEventCommand(output.AfterProcessingCommand, files);
            else
                return null;
        }

        /// <summary>
        /// Only the first file in the list is passed to the script command. An empty list skips
        /// the command and returns null.
        /// </summary>
        private OperationResult RunEventCommand(OutputEventCommandInfo eventCommand, IList<EngineFileMetaInfo> files)
        {
            if (files.Count == 0)
                return null;

            return new ScriptCommandOperator(eventCommand.Command) {
                ContentMacroResolver = (content, file, fileContext, tracer) => {
                    // The event command's own macros (the files, their folders and counts, the
                    // path prefix, suffix and separator) are resolved against the whole list.
                    return GetCommandArgumentLine(content, files, eventCommand, fileContext, tracer);
                }
            }.ProcessFile(files.First(), new EngineContext { TemporaryDirectory = UserWorkingDirectory });
        }
        #endregion
    }
}
