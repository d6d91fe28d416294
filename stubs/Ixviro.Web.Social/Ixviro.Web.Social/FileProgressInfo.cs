// Stand-in for the maker's Ixviro.Web.Social library (not served by any registry): the progress
// of one file sent to a web service, as 019's publishing providers read it.
namespace Ixviro.Web.Social
{
    public class FileProgressInfo
    {
        public FileProgressInfo(string fileId, string serviceId, string action, int progress)
        {
            this.FileId = fileId;
            this.ServiceId = serviceId;
            this.Action = action;
            this.Progress = progress;
        }

        /// <summary>The full path of the file, which names it in progress and abort requests.</summary>
        public string FileId { get; private set; }

        public string ServiceId { get; private set; }

        public string Action { get; private set; }

        /// <summary>From 0 to 100.</summary>
        public int Progress { get; set; }

        /// <summary>True once the last buffer of the file has been sent.</summary>
        public bool IsLastCompleteBuffer { get; set; }
    }
}
