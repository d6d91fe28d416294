/*
 * Serializable description of one localization package: its identifier, culture and label,
 * external, official and completeness flags, assembly path, raw Flag bytes, and a list of
 * contributors. Each contributor carries a label and URL given at construction, plus names,
 * translation counts and a profile image URL set afterwards.
 */
using System;
using System.Collections.Generic;
using System.Globalization;

namespace Ixviro.Cooltweak.Common.Data {
    [Serializable]
    public class LocalizedPackageInfo {
        public string PackageId { get; set; }
        public CultureInfo Culture { get; set; }

        public string CultureLabel { get; set; }

        public bool IsExternalPackage { get; set; }
        public bool IsOfficialPackage { get; set; }

        public bool IsComplete { get; set; }

        /// <summary>
        /// The list is created once per instance, and the property has no setter, so callers fill
        /// it by adding to the returned list.
        /// </summary>
        private readonly IList<ContributorInfo> contributors = new List<ContributorInfo>();
        public  IList<ContributorInfo>  Contributors { get {return contributors;}}

        public string AssemblyPath { get; set; }

        public byte[] Flag { get; set; }

        /// <summary>
        /// Has no parameterless constructor, unlike the enclosing
        /// class.
        /// </summary>
        [Serializable]
        public class ContributorInfo {
            /// <summary>
            /// Only Label and Url are set here; the other properties stay null or zero until
            /// assigned.
            /// </summary>
            public ContributorInfo(string label, string url) {
                Label = label;
                Url = url;
            }

            public string Label { get; set; }
            public string Url { get; set; }

            public  string FirstName { get; set; }
            public  string LastName { get; set; }
            public int TranslatedStringCount { get; set; }
            public  int TranslatedStringPercent { get; set; }

            public  string ProfileImageUrl { get; set; }
        }
    }
}
