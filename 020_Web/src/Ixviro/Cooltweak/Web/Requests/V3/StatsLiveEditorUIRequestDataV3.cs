/*
 * Collects usage statistics for one editor session as plain counters, boolean flags and integer
 * lists. Callers set the flags and counters directly and go through the Add methods for the lists,
 * so each list holds each value once. The SFT and MFT groups of members are kept separately, but
 * they follow the same pattern. The constructor fills every list, and each Add method also
 * re-creates its list if a caller has replaced it with null.
 */
using System;
using System.Collections.Generic;

namespace Ixviro.Cooltweak.Web.Requests.V3
{
    [Serializable]
    public class StatsLiveEditorUIRequestDataV3
    {
        public Int32 FileCount { get; set; }
        public Boolean IsActionTabClick { get; set; }
        public Boolean IsOutputOptionsClick { get; set; }

        public Boolean IsSortChanged { get; set; }
        public IList<Int32> SortOptions { get; set; }

        public Int32 NewMenuCreationCount { get; set; }
        public Int32 GeneratedThumbCount { get; set; }
        public Int32 GeneratedThumbErrorCount { get; set; }
        public Int32 DroppedFileCount { get; set; }

        public StatsLiveEditorUIRequestDataV3()
        {
            // All four lists start empty rather than null, so a freshly built instance already
            // carries empty lists.
            this.SortOptions = new List<Int32>();
            this.SFTMetaEditList = new List<Int32>();
            this.MFTMetaEditList = new List<Int32>();
            this.MFTIsKeySelectionUsed = new List<Int32>();
        }

        public void AddSortOption(Int32 option)
        {
            if (this.SortOptions == null)
                this.SortOptions = new List<Int32>();


            // The flag is set before the duplicate check, so adding an option that is already
            // present still marks the sort as changed. For example, AddSortOption(2) called twice
            // leaves SortOptions as [2] and IsSortChanged true.
            this.IsSortChanged = true;

            if (this.SortOptions.Contains(option))
                return;

            this.SortOptions.Add(option);
        }


        public Boolean SFTIsClicked { get; set; }
        public Boolean SFTIsThumbRightClick { get; set; }
        public Boolean SFTIsThumbDoubleClick { get; set; }
        public Boolean SFTIsPropertyPanelClick { get; set; }
        public Boolean SFTIsImagePaletteClick { get; set; }
        public Boolean SFTIsMetaPanelClick { get; set; }
        public Boolean SFTIsMetaEditValidate { get; set; }
        public IList<Int32> SFTMetaEditList { get; set; }
        public Boolean SFTIsMetaBatchActionClick { get; set; }
        public Boolean SFTIsZoomChanged { get; set; }
        public Boolean SFTIsZoomToolUsed { get; set; }
        public Boolean SFTIsZoomByWheel { get; set; }
        public Boolean SFTIsZoomByMouse { get; set; }
        public Boolean SFTIsThumbSizeChanged { get; set; }

        /// <summary>
        /// Records a meta value in SFTMetaEditList only once. A repeated value is ignored, so the
        /// list records which values were edited, not how many times.
        /// </summary>
        public void AddSFTMetaEditList(Int32 meta)
        {
            if (this.SFTMetaEditList == null)
                this.SFTMetaEditList = new List<Int32>();

            if (this.SFTMetaEditList.Contains(meta))
                return;
            this.SFTMetaEditList.Add(meta);
        }



        public Boolean MFTIsClicked { get; set; }
        public Boolean MFTIsMouseMultiSelection { get; set; }
        public IList<Int32> MFTIsKeySelectionUsed { get; set; }
        public Boolean MFTIsMetaEditValidate { get; set; }
        public Boolean MFTIsMetaBatchActionClick { get; set; }
        public IList<Int32> MFTMetaEditList { get; set; }

        public Boolean MFTIsThumbRightClick { get; set; }
        public Boolean MFTIsThumbDoubleClick { get; set; }
        public Boolean MFTIsThumbSizeChanged { get; set; }

        /// <summary>
        /// Same one-per-value rule as the SFT variant, applied to MFTMetaEditList.
        /// </summary>
        public void AddMFTMetaEditList(Int32 meta)
        {
            if (this.MFTMetaEditList == null)
                this.MFTMetaEditList = new List<Int32>();

            if (this.MFTMetaEditList.Contains(meta))
                return;
            this.MFTMetaEditList.Add(meta);
        }

        /// <summary>
        /// Adds a single key to MFTIsKeySelectionUsed unless it is already present.
        /// </summary>
        public void AddMFTIsKeySelectionUsed(Int32 key)
        {
            if (this.MFTIsKeySelectionUsed == null)
                this.MFTIsKeySelectionUsed = new List<Int32>();

            if (this.MFTIsKeySelectionUsed.Contains(key))
                return;
            this.MFTIsKeySelectionUsed.Add(key);
        }

        /// <summary>
        /// A null sequence is a no-op. Duplicates collapse through the single-key overload, both
        /// against existing entries and within the sequence. Starting from an empty list, {3, 3, 5}
        /// gives [3, 5].
        /// </summary>
        public void AddMFTIsKeySelectionUsed(IEnumerable<Int32> keys)
        {
            if (keys == null)
                return;

            foreach (var key in keys)
                this.AddMFTIsKeySelectionUsed(key);
        }
    }
}
