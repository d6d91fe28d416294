/*
 * Execution result tied to one file: the input file's metadata, the path where output was written,
 * and temporary files created along the way. TemporaryFiles has no setter and always returns the
 * same list, which starts empty.
 */
using System;
using System.Collections.Generic;

namespace Ixviro.Cooltweak.Configuration
{
    #region FileExecutionResult
    public class FileExecutionResult : ExecutionResult
    {

        #region Fields
        private EngineFileMetaInfo _file;
        private String _outputFilePath;

        protected readonly IList<String> tempfiles = new List<String>();
        #endregion

        #region Properties
        public EngineFileMetaInfo File { get { return _file; } set { _file = value; } }
        public String OutputFilePath { get { return _outputFilePath; } set { _outputFilePath = value; } }

        public IList<String> TemporaryFiles { get { return tempfiles; } }
        #endregion
    }
    #endregion

}
