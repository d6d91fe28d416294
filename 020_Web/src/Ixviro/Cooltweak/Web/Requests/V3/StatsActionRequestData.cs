using System;
using System.Linq;
using System.Xml.Serialization;

namespace Ixviro.Cooltweak.Web.Requests.V3
{
    /// <summary>
    /// Timing summary for one engine action; the average is 32-bit while the minimum and maximum
    /// are 64-bit, so the average can overflow where they do not.
    /// </summary>
    [Serializable]
    public class StatsActionRequestData
    {
        /// <summary>
        /// A summary of the engine actions
        /// </summary>
        public string Action { get; set; }

        /// <summary>
        /// How many times the routime was started
        /// </summary>
        public long TotalCount { get; set; }

        /// <summary>
        /// Average duration from start to finish
        /// </summary>
        public int AverageDuration { get; set; }

        /// <summary>
        /// Fastest operation
        /// </summary>
        public long MinDuration { get; set; }

        /// <summary>
        /// Slowest operation
        /// </summary>
        public long MaxDuration { get; set; }
    }
}
