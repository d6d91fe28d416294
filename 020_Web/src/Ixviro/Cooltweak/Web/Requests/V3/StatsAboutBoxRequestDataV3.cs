using System;

namespace Ixviro.Cooltweak.Web.Requests.V3
{
    /// <summary>
    /// Section for the about box; this report records only whether the box was opened.
    /// </summary>
    [Serializable]
    public class StatsAboutBoxRequestDataV3
    {
        /// <summary>
        ///     True if the box is opened
        /// </summary>
        public bool IsOpen { get; set; }
    }
}
