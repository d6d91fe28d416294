/*
 * File result for an extraction that adds the operation parameters and the list of files produced.
 * ExtractedFiles has no setter, so callers add to the one list created here rather than replace
 * it.
 */
using System.Collections.Generic;

namespace Ixviro.Cooltweak.Configuration
{
    #region ExtractionResult
    public class ExtractionResult : FileExecutionResult
    {

        #region Fields
        private OperationInfo _operationInfo;
        protected readonly IList<FileMetaInfo> extractedFiles = new List<FileMetaInfo>();

        #endregion

        #region Properties
        public OperationInfo Parameters { get { return _operationInfo; } set { _operationInfo = value; } }
        public IList<FileMetaInfo> ExtractedFiles { get { return extractedFiles; } }
        #endregion
    }
    #endregion
}
