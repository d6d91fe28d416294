using System;

using System.Xml.Serialization;

namespace Ixviro.Cooltweak.Web.Requests
{
    /// <summary>
    /// Per-operator usage, split by where the operator appears: the context menu or the control
    /// file.
    /// </summary>
    [Serializable]
    public class StatsOperatorData
    {
        /// <summary>
        /// Operation tied to the operator
        /// </summary>
        public int Operation { get; set; }

        /// <summary>
        /// Total number of uses in the context menu
        /// </summary>
        public int LiveModeCount { get; set; }

        /// <summary>
        ///  Total number of uses in the control file
        /// </summary>
        public int StaticModeCount { get; set; }
    }
}
