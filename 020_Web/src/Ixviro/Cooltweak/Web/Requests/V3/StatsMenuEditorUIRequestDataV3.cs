/*
 * Holds counters for menu editor actions, a keyboard-shortcut flag, and the distinct operation
 * preset names selected in one session. Callers change the counters directly and record presets
 * through AddOperationPreset, which skips empty names and repeats.
 */
using System;
using System.Collections.Generic;
 
namespace Ixviro.Cooltweak.Web.Requests.V3
{
    [Serializable]
    public class StatsMenuEditorUIRequestDataV3
    {
        public Boolean IsKeyboardShortcutUsed { get; set; }

        public Int32 TweakCreateCount { get; set; }
        public Int32 FolderCreateCount { get; set; }
        public Int32 MenuDeleteCount { get; set; }
        public Int32 MenuMoveCount { get; set; }
        public Int32 MenuRenameCount { get; set; }
        public Int32 MenuIconChangeCount { get; set; }
        public Int32 MenuCopyCount { get; set; }
        public Int32 MenuPasteCount { get; set; }

        public Int32 OperationCreateCount { get; set; }
        public Int32 OperationDeleteCount { get; set; }
        public Int32 OperationUpdateCount { get; set; }
        public Int32 OperationMoveCount { get; set; }
        public Int32 OperatorPasteCount { get; set; }
        public Int32 OperationCopyCount { get; set; }
        public Int32 OperationTestCount { get; set; }

        public IList<String> SelectedOperationPresets { get; set; }

        public StatsMenuEditorUIRequestDataV3()
        {
            this.SelectedOperationPresets = new List<String>();
        }

        /// <summary>
        /// Null or empty names are dropped before the list is touched. The duplicate check uses the
        /// default string equality, which is case-sensitive, so "Blur" and "blur" are both kept. A
        /// null list is re-created so the call still succeeds after a caller has cleared the
        /// property.
        /// </summary>
        public void AddOperationPreset(String preset)
        {
            if (String.IsNullOrEmpty(preset))
                return;

            if (this.SelectedOperationPresets == null)
                this.SelectedOperationPresets = new List<String>();

            if (this.SelectedOperationPresets.Contains(preset))
                return;

            this.SelectedOperationPresets.Add(preset);

        }
    }
}
