using System.Collections.Generic;
using Ixviro.Media.Metadata;

namespace Ixviro.Cooltweak.Configuration
{
    /// <summary>
    /// [LIB::] Class FileExecutionResult
    /// </summary>
    /// <remarks>
    /// >> v 1.7.0.0 - Initial Release
    /// </remarks>
    public class FileExecutionResult : ExecutionResult
    {
        #region Fields protected
        /// <summary>
        /// [*REM*::]
        /// </summary>
        protected readonly IList<string> tempfiles = new List<string>();
        #endregion

        /// <summary>
        /// [*REM*::]
        /// </summary>
        public FileExecutionResult()
        {
        }

        #region Proprits
        /// <summary>
        /// [*REM*::]
        /// </summary>
        public FileMetaInfo File { get; set; }

        /// <summary>
        /// [*REM*::]
        /// </summary>
        public string OutputFilePath { get; set; }

        /// <summary>
        /// [*REM*::]
        /// </summary>
        /// <value></value>
        public IList<string> TemporaryFiles
        {
            // Get-only; callers add temporary file paths to this list, which is created once per
            // result.
            get
            {
                return tempfiles;
            }
        }
        #endregion
    }
}
