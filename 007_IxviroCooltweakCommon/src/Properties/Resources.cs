namespace Ixviro.Cooltweak.Common.Properties
{
    /// <summary>
    /// This library's own strings (the project's resource table, in its plainest form).
    /// </summary>
    internal static class Resources
    {
        /// <summary>
        /// Window title: {0} product name, {1} version, {2} "beta" or empty.
        /// </summary>
        internal static string TitleFormat
        {
            get { return "{0} {1} {2}"; }
        }

        // The engine's error codes and messages.
        internal const string Global = "Cooltweak.Engine";
        internal const string Async = "asynchronous";
        internal const string Sync = "synchronous";
        internal const string NBException_ApplicationSettings_Null = "The application settings are missing.";
        internal const string NBException_ProjectSettings_Null = "The user settings are missing.";
        internal const string NBException_ActionSettings_Null = "The action settings are missing.";
        internal const string NBException_ActionSettings_CommandNull = "The action has no command.";
        internal const string NBException_OperatorFactory_Null = "The operator factory is missing.";
        internal const string Error_FileCanNotBeProcessed = "The file can not be processed.";
        internal const string AbortingProcessing = "The processing is being aborted.";
        /// <summary>{0}: the id of the thread that saw the abort.</summary>
        internal const string UserCancelled = "The user cancelled the processing (thread {0}).";
        internal const string ProcessingFileStarted = "Processing of the file started";
        internal const string ProcessingFileCompleted = "Processing of the file completed";
        internal const string OperationsAffectedChangedState = "the operations set the file's state";
        internal const string AsyncCommandInfoNullReference = "The processing unit of the file is missing.";
        /// <summary>{0}: "asynchronous" or "synchronous".</summary>
        internal const string ErrorInProcessingSolution = "An error occurred in the {0} processing.";
        /// <summary>{0}: the validation codes, comma separated.</summary>
        internal const string FatalValidationErrorKeys = "The action is not valid: {0}.";
        internal const string CommandCacheEmpty = "The action has no command or no file to process.";
        internal const string BaseInputFilesNotFound = "The input files were not found.";
        internal const string WatermarkFontNotFound = "The watermark font was not found.";
    }
}
