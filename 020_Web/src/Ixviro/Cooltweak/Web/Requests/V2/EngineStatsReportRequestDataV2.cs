/*
 * Engine-side usage report: mode and status codes, file and folder totals, processing outcome
 * counts, output settings, the operators used, and one nested report per workflow. Each nested
 * workflow is itself a StatsReportRequestDataV2, so it carries its own application name, session
 * id and error count. Sizes and durations use ulong, and counts use uint.
 */
using System;
using System.Collections.Generic;

namespace Ixviro.Cooltweak.Web.Requests.V2
{
    [Serializable]
    public class EngineStatsReportRequestDataV2 : StatsReportRequestDataV2
    {
        #region Engine

        public uint EngineApplicationMode { get; set; }
        public uint EngineStatus { get; set; }
        public uint EngineDisplayMode { get; set; }
        public uint FileCount { get; set; }
        public ulong FileTotalWeight { get; set; }
        public IList<string> FileFormats { get; set; }
        public uint FolderCount { get; set; }
        public ulong ProcessDuration { get; set; }
        public uint ProcessStatus { get; set; }
        public uint ProcessSuccessCount { get; set; }
        public uint ProcessWarningCount { get; set; }
        public uint ProcessErrorCount { get; set; }
        public uint ProcessSkippedCount { get; set; }

        #endregion

        #region Outputs

        public bool OutputOpenWindow { get; set; }
        public bool OutputIniMoved { get; set; }
        /// <summary>
        /// Nullable, so an output path type that was never set can be told apart from any type
        /// code, including zero.
        /// </summary>
        public Nullable<uint> OutputIniPathType { get; set; }
        public bool OutputIniRenamed { get; set; }
        public IList<string> OutputIniNamePatterns { get; set; }
        public bool OutputNewMoved { get; set; }
        public Nullable<uint> OutputNewPathType { get; set; }
        public bool OutputNewRenamed { get; set; }
        public IList<string> OutputNewNamePatterns { get; set; }
        public uint OutputQualityOption { get; set; }
        /// <summary>
        /// A single string here, while the editor report keeps a typed list under the same property
        /// name.
        /// </summary>
        public string OutputQualityData { get; set; }
        public bool OutputPropertyAttributeUse { get; set; }
        public bool OutputPropertyDateUse { get; set; }
        public bool OutputPropertyMetaUse { get; set; }

        #endregion

        #region Operators

        public IList<StatsOperatorDataV2> Operators { get; set; }

        #endregion

        #region Workflow

        public IList<WorkflowStatsReportRequestDataV2> Workflows { get; set; }

        #endregion

        public EngineStatsReportRequestDataV2()
        {
            ApplicationName = "Cooltweak for Engine";
            // Only Operators and Workflows are created here. FileFormats and both name-pattern
            // lists stay null until a caller assigns them.
            Operators = new List<StatsOperatorDataV2>();
            Workflows = new List<WorkflowStatsReportRequestDataV2>();
        }
    }
}
