/*
 * Collects engine statistics for one report: status codes, file and processing totals, the
 * operators and workflows used, and which tray or window controls were clicked. The Add methods
 * append entries and recreate a list if it was set to null. UpdateCurrentWorkflow edits the
 * workflow appended last, so a caller adds a workflow first and then updates it as the work goes
 * on.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Ixviro.Cooltweak.Web.Requests.V3
{
    [Serializable]
    public class StatsEngineRequestDataV3
    {
        // From command line
        public int EngineStatus { get; set; }
        public int EngineDisplayMode { get; set; }

        // From workflow
        public int FileCount { get; set; }
        public long FileTotalWeight { get; set; }
        public IList<string> FileFormats { get; set; }
        public int FolderCount { get; set; }
        public long ProcessDuration { get; set; }
        public int ProcessStatus { get; set; }
        public int ProcessSuccessCount { get; set; }
        public int ProcessWarningCount { get; set; }
        public int ProcessErrorCount { get; set; }
        public int ProcessSkippedCount { get; set; }

        // From workflow data
        public IList<StatsOperatorDataV3> Operators { get; set; }
        public IList<StatsWorkflowRequestDataV3> Workflows { get; set; }

        // From windows controlers
        public bool IsTrayClick { get; set; }
        public bool IsTrayBallonClick { get; set; }
        public bool IsAbortClick { get; set; }
        public bool IsReportClick { get; set; }

        public int ActionOrigin { get; set; }

        #region Methods

        public StatsEngineRequestDataV3()
        {
            FileFormats = new List<string>();
            Operators = new List<StatsOperatorDataV3>();
            Workflows = new List<StatsWorkflowRequestDataV3>();
        }

        /// <summary>
        /// Ignores null or empty formats and skips any already present. With the List created here
        /// the match is case-sensitive, so adding "jpg", "JPG" and "jpg" leaves ["jpg", "JPG"].
        /// </summary>
        public void AddFileFormat(string fileFormat)
        {
            if (FileFormats == null)
                FileFormats = new List<string>();

            if (!string.IsNullOrEmpty(fileFormat))
            {
                if (!FileFormats.Contains(fileFormat))
                    FileFormats.Add(fileFormat);
            }
        }

        /// <summary>
        /// Appends any non-null entry without checking for duplicates, so the same object added
        /// twice appears twice. A null entry is dropped, but only after the list has been made to
        /// exist.
        /// </summary>
        public void AddOperator(StatsOperatorDataV3 data)
        {
            if (Operators == null)
                Operators = new List<StatsOperatorDataV3>();

            if (data != null)
                Operators.Add(data);
        }

        public void AddWorkflow(StatsWorkflowRequestDataV3 data)
        {
            if (Workflows == null)
                Workflows = new List<StatsWorkflowRequestDataV3>();

            if (data != null)
                Workflows.Add(data);
        }

        /// <summary>
        /// Applies the action to the last workflow in the list, which is the one AddWorkflow
        /// appended most recently. It does nothing when the action is null, when the list is null
        /// or empty, or when the last entry is null. Unlike the Add methods, it never creates a
        /// missing list.
        /// </summary>
        public void UpdateCurrentWorkflow(Action<StatsWorkflowRequestDataV3> action)
        {
            if (action != null)
            {
                if (Workflows != null)
                {
                    var lastWorkflow = Workflows.LastOrDefault();

                    if (lastWorkflow != null)
                    {
                        // Any exception from the action is caught and discarded. The caller gets
                        // no error, and whatever the action changed before failing stays in place.
                        try
                        {
                            action(lastWorkflow);
                        }
                        catch
                        {
                        }
                    }
                }
            }
        }

        #endregion
    }
}
