/*
 * Serializable abstract holder for properties shared by search criteria: a first index, a result
 * count, a sort direction and keyword text, all freely settable.
 */
namespace Ixviro.Core.Biz {
    using System;

    [System.Serializable]
    public abstract class SearchCriteriaBase {
        public enum ResultOrderDirections {
            Ascending,
            Descending
        }

        protected SearchCriteriaBase() { }

        public Int32 FirstIndex { get; set; }
        public Int32 ResultCount { get; set; }
        public ResultOrderDirections SortOrder { get; set; }
        public String KeyWords { get; set; }
    }
}
