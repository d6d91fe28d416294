/*
 * Extends a file execution result with the operation settings that were used and a list of
 * extracted files.
 */
using System.Collections.Generic;

namespace Ixviro.Cooltweak.Configuration
{
    public class OperationResult : FileExecutionResult
    {
        #region Init
        public OperationResult()
        {
        }
        /// <summary>
        /// Copies the execution fields and appends fer's temporary files to this instance's list; a
        /// null fer leaves a blank result. Parameters and ExtractedFiles are not taken from fer.
        /// </summary>
        public OperationResult(FileExecutionResult fer)
            : this()  
        {
            if (fer == null) return;

            this.Duration = fer.Duration;
            this.Error = fer.Error;
            this.ExecutionState = fer.ExecutionState;
            this.File = fer.File;
            this.OutputFilePath = fer.OutputFilePath;
            this.ReturnCode = fer.ReturnCode;
            
            foreach (var o in fer.TemporaryFiles)
            {
                this.TemporaryFiles.Add(o);
            }
        }
        #endregion

        #region Properties
        private OperationInfo parameters = null;
        public OperationInfo Parameters
        {
            get { return this.parameters; }
            set { this.parameters = value; }
        }

        /// <summary>
        /// The list reference is fixed, so callers fill it through ExtractedFiles.
        /// </summary>
        protected readonly IList<FileMetaInfo> extractedFiles = new List<FileMetaInfo>();
        public IList<FileMetaInfo> ExtractedFiles
        {
            get { return this.extractedFiles; }
        }
        #endregion
    }
}
