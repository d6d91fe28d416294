/*
 * Result of an operation on a file, holding the operation parameters and a list of extracted files
 * next to the inherited file result. The copy constructor turns a FileExecutionResult into one; a
 * null source gives a blank result, and Parameters stays null.
 */
using System.Collections.Generic;

namespace Ixviro.Cooltweak.Configuration
{
    #region OperationResult
    public class OperationResult : FileExecutionResult
    {

        #region Fields

        private OperationInfo _operationInfo;
        protected readonly IList<FileMetaInfo> extractedFiles = new List<FileMetaInfo>();
        #endregion
        
        #region Properties
        public OperationInfo Parameters { get { return _operationInfo; } set { _operationInfo = value; } }
        public IList<FileMetaInfo> ExtractedFiles { get { return extractedFiles; } }
        #endregion
        #region Constructors
      
        public OperationResult()
        {
        }

        public OperationResult(FileExecutionResult fer)
            : this()
        {
            if (fer == null)
                return;

            this.File = fer.File;
            this.OutputFilePath = fer.OutputFilePath;
            this.ReturnCode = fer.ReturnCode;
            this.ExecutionState = fer.ExecutionState;
            this.Duration = fer.Duration;
            this.Error = fer.Error;
            
            // The paths go into this object's own list, since TemporaryFiles has no setter; the
            // two results then hold separate lists of the same strings.
            foreach (var s in fer.TemporaryFiles)
                this.TemporaryFiles.Add(s);
        }
        #endregion

    }
    #endregion
}
