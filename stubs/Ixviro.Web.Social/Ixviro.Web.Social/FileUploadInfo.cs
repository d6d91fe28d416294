// Stand-in for the maker's Ixviro.Web.Social library (not served by any registry): the outcome
// of one upload, as 019's publishing providers read it.
using System;

namespace Ixviro.Web.Social
{
    public class FileUploadInfo
    {
        /// <summary>Each service ends a good upload with the state its callers test for.</summary>
        public enum States
        {
            Processed,
            Success,
            Finished,
            Aborted,
            Error
        }

        public States State { get; set; }

        public Exception Error { get; set; }

        /// <summary>The id the service gave the uploaded file.</summary>
        public string OnlineFileId { get; set; }
    }
}
