/*
 * Editor, Engine and Workflow reports set ApplicationName in their constructors. The session id
 * starts null and the error count starts at zero.
 */
using System;

namespace Ixviro.Cooltweak.Web.Requests.V2
{
    [Serializable]
    public abstract class StatsReportRequestDataV2
    {
        public string ApplicationName { get; set; }

        public string ApplicationSessionId { get; set; }

        public uint ApplicationErrorCount { get; set; }
    }
}
