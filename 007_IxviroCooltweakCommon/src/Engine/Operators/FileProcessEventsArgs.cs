/*
 * Event-argument types for processing notices: one for a batch, carrying the file list, a title, a
 * label and whether the operation can be cancelled; one for a per-file status; and one for
 * per-file progress that adds a percentage.
 */
using System;
using System.Collections.Generic;
using System.IO;

using Ixviro.Cooltweak.Configuration;

namespace Ixviro.Cooltweak.Common.Engine.Operators
{
    public class FilesProcessEventsArgs : EventArgs
    {
        public bool IsOperationCancellable { get; set; }
        public string OperatorLabel { get; set; }
        public string Title { get; set; }
        public string Description { get; set; }
        public IList<EngineFileMetaInfo> Files { get; set; }
    }

    public class FileProcessEventsArgs : EventArgs
    {
        public EngineFileMetaInfo File { get; set; }
        public string Status { get; set; }
        public string Description { get; set; }
    }

    public class FileProcessProgressEventsArgs : EventArgs
    {
        public EngineFileMetaInfo File { get; set; }
        public string Status { get; set; }
        public string Description { get; set; }
        public int ProcessPercent { get; set; }
    }
}
