using System.Collections.Generic;
using Ixviro.Media.Metadata;

namespace Ixviro.Cooltweak.Configuration
{
    /// <summary>
    /// [LIB::] Class ExtractionResult
    /// </summary>
    /// <remarks>
    /// >> v 1.7.0.0 - Initial Release
    /// </remarks>
    public class ExtractionResult : FileExecutionResult
    {
        #region Fields protected
        /// <summary>
        /// [*REM*::]
        /// </summary>
        protected readonly IList<FileMetaInfo> extractedFiles = new List<FileMetaInfo>();
        #endregion

        /// <summary>
        /// [*REM*::]
        /// </summary>
        public ExtractionResult()
        {
        }

        #region Proprits
        /// <summary>
        /// [*REM*::]
        /// </summary>
        public OperationInfo Parameters { get; set; }

        /// <summary>
        /// [*REM*::]
        /// </summary>
        /// <value></value>
        public IList<FileMetaInfo> ExtractedFiles
        {
            // Get-only; callers add extracted files to this list, which is created once per
            // result.
            get
            {
                return extractedFiles;
            }
        }
        #endregion
    }
}
