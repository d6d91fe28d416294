/*
 * Flat set of editor usage counters and flags, grouped into editor settings, menu and command
 * statistics, operation edits and output options. The type has no logic of its own: callers fill
 * in the properties, and the constructor fixes ApplicationName, which is inherited from the V2
 * base. Counts are unsigned, so they start at zero and cannot go negative, and the booleans start
 * false.
 */
using System;
using System.Collections.Generic;

namespace Ixviro.Cooltweak.Web.Requests.V2
{
    [Serializable]
    public class EditorStatsReportRequestDataV2 : StatsReportRequestDataV2
    {
        #region Editor

        public string EditorCulture { get; set; }
        public uint EditorApplicationMode { get; set; }
        public long EditorLoadDuration { get; set; }
        public bool EditorWelcomeSkipped { get; set; }
        /// <summary>
        /// Declared here as uint. The V2 base has no member with this name, so this property hides
        /// nothing.
        /// </summary>
        public uint SecuredEntryCount { get; set; }
        public uint SecuredEntryDeletionCount { get; set; }

        public bool UICultureChanged { get; set; }
        public bool UIDPIChanged { get; set; }
        public bool UIWorkingDirChanged { get; set; }
        public bool UIPersonnalDataClear { get; set; }
        public bool UIKeyBoardShortcut { get; set; }
        #endregion

        #region Commands

        public uint MenuTweakCount { get; set; }
        public uint MenuFolderCount { get; set; }
        public uint MenuTweakCreatedCount { get; set; }
        public uint MenuFolderCreatedCount { get; set; }
        public uint MenuRemovedCount { get; set; }
        public uint MenuMaxDepth { get; set; }
        public bool MenuIsMoved { get; set; }
        public bool MenuIsRenamed { get; set; }
        public bool MenuIsIconChanged { get; set; }
        public bool MenuIsCopied { get; set; }
        public bool MenuIsPasted { get; set; }
        public bool MenuIsUnicode { get; set; }

        public uint CommandCount { get; set; }
        public uint CommandWarningCount { get; set; }
        public uint CommandEmptyCount { get; set; }
        public uint CommandUnusedCount { get; set; }
        public uint CommandMaxOperatorCount { get; set; }
        public uint CommandLiveCount { get; set; }

        public uint OperationCount { get; set; }
        public uint OperationCreatedCount { get; set; }
        public uint OperationRemovedCount { get; set; }
        public bool OperationIsMoved { get; set; }
        public bool OperationIsCopied { get; set; }
        public bool OperationIsPasted { get; set; }
        public bool OperationIsPresetUsed { get; set; }
        public uint OperationTestCount { get; set; }
        #endregion

        #region Outputs

        public bool OutputIniPathIsChanged { get; set; }
        public bool OutputIniNameIsChanged { get; set; }
        public bool OutputNewPathIsChanged { get; set; }
        public bool OutputNewNameIsChanged { get; set; }
        public bool OutputPathIsAbsolute { get; set; }
        public bool OutputPathIsDot { get; set; }
        public bool OutputPathIsDoubleDot { get; set; }
        public bool OutputPathIsNetwork { get; set; }

        /// <summary>
        /// The element type comes from the Api namespace. The constructor creates an empty list, so
        /// callers can add items without a null check unless the property is later set to null.
        /// </summary>
        public IList<Api.OutputOptionsQualities> OutputQualityData { get; set; }

        /// <summary>
        /// Unlike the bool output flags, these three start null, so a report can leave them unset
        /// instead of forcing them to false.
        /// </summary>
        public Nullable<bool> OutputPropertyAttributeUse { get; set; }
        public Nullable<bool> OutputPropertyDateUse { get; set; }
        public Nullable<bool> OutputPropertyMetaUse { get; set; }
        #endregion

        public EditorStatsReportRequestDataV2()
        {
            // Overwrites the inherited ApplicationName, so each editor report names itself
            // "Cooltweak for Editor" unless a caller changes it afterwards.
            ApplicationName = "Cooltweak for Editor";
            OutputQualityData = new List<Api.OutputOptionsQualities>();
        }
    }
}
