/*
 * Abstract base that gives each derived stats report an application name and error, warning and
 * secured-entry counts.
 */
using System;

namespace Ixviro.Cooltweak.Web.Requests
{
    [Serializable]
    public abstract class StatsReportRequestData
    {
        public string ApplicationName { get; set; }

        public int ErrorCount { get; set; }

        public int WarningCount { get; set; }

        public int SecuredEntryCount { get; set; }
    }
}
