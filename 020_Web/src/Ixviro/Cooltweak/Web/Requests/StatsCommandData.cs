using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace Ixviro.Cooltweak.Web.Requests
{
    /// <summary>
    /// Command-level statistics for the whole menu; the four path flags are independent, so one
    /// command can set several.
    /// </summary>
    [Serializable]
    public class StatsCommandData
    {
        /// <summary>
        /// Defined count of commands in the whole menu.
        /// </summary>
        public int CommandCount { get; set; }

        /// <summary>
        /// Count of commands with no content
        /// </summary>
        public int EmptyCommandCount { get; set; }

        /// <summary>
        /// Count of commands that will not be run
        /// </summary>
        public int UnusedCommandCount { get; set; }

        /// <summary>
        /// Total number of operators used in all commands
        /// </summary>
        public int OperatorCount { get; set; }

        /// <summary>
        /// Max number of operators used in one command
        /// </summary>
        public int MaxCommandOperatorCount { get; set; }

        /// <summary>
        /// A list with the count of every operator used
        /// </summary>
        public IList<StatsOperatorData> Operators { get; set; }

        /// <summary>
        /// True if any command uses paths with "C:\"
        /// </summary>
        public bool IsAbsolutePathUsed { get; set; }

        /// <summary>
        /// True if any command uses paths with "\\"
        /// </summary>
        public bool IsNetworkPathUsed { get; set; }

        /// <summary>
        /// True if any command uses paths with ".\"
        /// </summary>
        public bool IsRelativeDotPathUsed { get; set; }

        /// <summary>
        /// True if any command uses paths with "..\"
        /// </summary>
        public bool IsRelativeDoubleDotPathUsed { get; set; }
    }
}
