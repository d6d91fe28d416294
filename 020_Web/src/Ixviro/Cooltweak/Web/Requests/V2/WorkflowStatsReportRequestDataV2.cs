/*
 * Per-workflow usage report covering the chosen service and its saved accounts, the files handled,
 * UI choices, document edits, workflow steps and the processing outcome. Because it derives from
 * the V2 base, each instance carries its own application name, session id and error count, and the
 * engine report nests a list of these. Only plain properties are defined, and the collections are
 * created up front.
 */
using System;
using System.Collections.Generic;

namespace Ixviro.Cooltweak.Web.Requests.V2
{
    [Serializable]
    public class WorkflowStatsReportRequestDataV2 : StatsReportRequestDataV2
    {
        #region Service

        public uint ServiceType { get; set; }
        public uint ServiceSavedAccountCount { get; set; }
        public bool ServiceIsOneClickConnect { get; set; }
        public bool ServiceIsSavedAccount { get; set; }
        public uint ServiceRemovedSavedAccountCount { get; set; }

        #endregion

        #region Files

        public uint FileCount { get; set; }
        /// <summary>
        /// Total weight is ulong, while the per-file maxima below are uint. A sum can therefore
        /// exceed 4,294,967,295, which a single maximum cannot.
        /// </summary>
        public ulong FileTotalWeight { get; set; }
        public IList<string> FileFormats { get; set; }
        public uint FileMaxSize { get; set; }
        public uint FileMaxWeight { get; set; }

        #endregion

        #region UI

        public string UIBrowserVersion { get; set; }
        public bool UIIsGroupEdit { get; set; }
        public bool UIIsUserSorted { get; set; }
        public IList<string> UIGroupPrefixPattern { get; set; }
        public IList<string> UIGroupSuffixPattern { get; set; }
        public uint UIFilledFromMetaCount { get; set; }

        #endregion

        #region Documents

        public bool DocumentIsGeoLoc { get; set; }
        public bool DocumentIsMoved { get; set; }
        public bool DocumentIsEnlarged { get; set; }
        public IList<string> DocumentActions { get; set; }

        #endregion

        #region Processing

        /// <summary>
        /// Step codes are kept as ints in a list, which keeps insertion order and allows repeats,
        /// so a step taken twice appears twice.
        /// </summary>
        public IList<int> WorkflowSteps { get; set; }
        public uint WorkflowStatus { get; set; }
        public uint WorkflowRetryDialogCount { get; set; }
        public uint WorkflowRetryCount { get; set; }
        public ulong WorkflowTotalDuration { get; set; }

        public bool ProcessingIsSuccess { get; set; }
        public uint ProcessingFileCount { get; set; }
        public bool ProcessingIsOrdered { get; set; }
        public ulong ProcessingTotalWeight { get; set; }
        /// <summary>
        /// Processing duration is uint, while WorkflowTotalDuration is ulong. Values above
        /// 4,294,967,295 fit only in the latter.
        /// </summary>
        public uint ProcessingTotalDuration { get; set; }
        public uint ProcessingSuccesCount { get; set; }
        public uint ProcessingWarningCount { get; set; }
        public uint ProcessingErrorCount { get; set; }
        public uint ProcessingAbortCount { get; set; }

        #endregion

        #region .ctor

        public WorkflowStatsReportRequestDataV2()
        {
            // Names the report "Cooltweak for Workflow" and creates all five lists empty, so
            // callers can add to them without null checks.
            ApplicationName = "Cooltweak for Workflow";
            FileFormats = new List<string>();
            UIGroupPrefixPattern = new List<string>();
            UIGroupSuffixPattern = new List<string>();
            WorkflowSteps = new List<int>();
            DocumentActions = new List<string>();
        }

        #endregion
    }
}
