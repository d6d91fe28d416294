/*
 * Describes how output was configured for one processing run. It records whether the original and
 * new files were moved or renamed, what kind of target path was used, quality settings, which
 * property groups were applied, and the state of the before and after event commands. The Set
 * methods take the raw path or name and patterns, and turn them into flags and pattern lists, so
 * callers never store the paths themselves. Name patterns go through the Add methods, which drop
 * empty and repeated entries.
 */
using System;
using System.Collections.Generic;
using Ixviro.Core;

namespace Ixviro.Cooltweak.Web.Requests.V3
{
    /// <summary>
    /// Holds the parameter text, numeric state and error code of one event command run. It is used
    /// as both the before and after command data in StatsOutputOptionsRequestDataV3.
    /// </summary>
    public class StatsOutputEventCommandRequestDataV3
    {
        private String m_parameters;
        private Int32 m_state;
        private String m_errorCode;

        public String Parameters
        {
            get { return m_parameters; }
            set { m_parameters = value; }
        }
        public Int32 State
        {
            get { return m_state; }
            set { m_state = value; }
        }
        public String ErrorCode
        {
            get { return m_errorCode; }
            set { m_errorCode = value; }
        }
    }

    public class StatsOutputOptionsRequestDataV3
    {
        private Boolean m_isNewWindow;

        private Boolean m_isIniMoved;
        /// <summary>
        /// Nullable so that it stays null until SetOriginalMove sees a non-empty path. The same
        /// holds for m_newPathType with SetOutputMove.
        /// </summary>
        private Int32? m_iniPathType;
        private Boolean m_isIniPathSingleDot;
        private Boolean m_isIniPathDoubleDots;

        private Boolean m_isIniRenamed;
        private IList<String> m_iniNamePatterns;

        private Boolean m_isNewMoved;
        private Int32? m_newPathType;
        private Boolean m_isNewPathSingleDot;
        private Boolean m_isNewPathDoubleDots;

        private Boolean m_isNewRenamed;
        private IList<String> m_newNamePatterns;
        private Int32 m_qualityOption;

        private String m_qualityData;

        private Boolean m_isPropertyAttributeUse;
        private Boolean m_isPropertyDateUse;
        private Boolean m_isPropertyMetaUse;

        private Int32 m_outputMode;

        private StatsOutputEventCommandRequestDataV3 m_eventCommandBeforeData;
        private StatsOutputEventCommandRequestDataV3 m_eventCommandAfterData;

        public Boolean IsNewWindow
        {
            get { return m_isNewWindow; }
            set { m_isNewWindow = value; }
        }
        public Boolean IsIniMoved
        {
            get { return m_isIniMoved; }
            set { m_isIniMoved = value; }
        }
        public Int32? IniPathType
        {
            get { return m_iniPathType; }
            set { m_iniPathType = value; }
        }
        public Boolean IsIniPathSingleDot
        {
            get { return m_isIniPathSingleDot; }
            set { m_isIniPathSingleDot = value; }
        }
        public Boolean IsIniPathDoubleDots
        {
            get { return m_isIniPathDoubleDots; }
            set { m_isIniPathDoubleDots = value; }
        }
        public Boolean IsIniRenamed
        {
            get { return m_isIniRenamed; }
            set { m_isIniRenamed = value; }
        }
        public IList<String> IniNamePatterns
        {
            get { return m_iniNamePatterns; }
            set { m_iniNamePatterns = value; }
        }
        public Boolean IsNewMoved
        {
            get { return m_isNewMoved; }
            set { m_isNewMoved = value; }
        }
        public Int32? NewPathType
        {
            get { return m_newPathType; }
            set { m_newPathType = value; }
        }
        public Boolean IsNewPathSingleDot
        {
            get { return m_isNewPathSingleDot; }
            set { m_isNewPathSingleDot = value; }
        }
        public Boolean IsNewPathDoubleDots
        {
            get { return m_isNewPathDoubleDots; }
            set { m_isNewPathDoubleDots = value; }
        }
        public Boolean IsNewRenamed
        {
            get { return m_isNewRenamed; }
            set { m_isNewRenamed = value; }
        }
        public IList<String> NewNamePatterns
        {
            get { return m_newNamePatterns; }
            set { m_newNamePatterns = value; }
        }
        public Int32 QualityOption
        {
            get { return m_qualityOption; }
            set { m_qualityOption = value; }
        }
        public String QualityData
        {
            get { return m_qualityData; }
            set { m_qualityData = value; }
        }
        public Boolean IsPropertyAttributeUse
        {
            get { return m_isPropertyAttributeUse; }
            set { m_isPropertyAttributeUse = value; }
        }
        public Boolean IsPropertyDateUse
        {
            get { return m_isPropertyDateUse; }
            set { m_isPropertyDateUse = value; }
        }
        public Boolean IsPropertyMetaUse
        {
            get { return m_isPropertyMetaUse; }
            set { m_isPropertyMetaUse = value; }
        }
        public Int32 OutputMode
        {
            get { return m_outputMode; }
            set { m_outputMode = value; }
        }
        public StatsOutputEventCommandRequestDataV3 EventCommandBeforeData
        {
            get { return m_eventCommandBeforeData; }
            set { m_eventCommandBeforeData = value; }
        }
        public StatsOutputEventCommandRequestDataV3 EventCommandAfterData
        {
            get { return m_eventCommandAfterData; }
            set { m_eventCommandAfterData = value; }
        }

        /// <summary>
        /// Both pattern lists start empty because the two renaming setters call Clear on them
        /// directly.
        /// </summary>
        public StatsOutputOptionsRequestDataV3()
        {
            this.IniNamePatterns = new List<String>();
            this.NewNamePatterns = new List<String>();
        }

        /// <summary>
        /// Skips null, empty and already-listed patterns, so IniNamePatterns keeps each distinct
        /// pattern once, in first-seen order.
        /// </summary>
        public void AddIniNamePattern(String pattern)
        {
            if (String.IsNullOrEmpty(pattern))
                return;

            if (this.IniNamePatterns == null)
                this.IniNamePatterns = new List<String>();

            if (this.IniNamePatterns.Contains(pattern))
                return;

            this.IniNamePatterns.Add(pattern);
        }

        /// <summary>
        /// Same filtering as AddIniNamePattern, applied to NewNamePatterns.
        /// </summary>
        public void AddNewNamePatterns(String pattern)
        {
            if (String.IsNullOrEmpty(pattern))
                return;

            if (this.NewNamePatterns == null)
                this.NewNamePatterns = new List<String>();

            if (this.NewNamePatterns.Contains(pattern))
                return;

            this.NewNamePatterns.Add(pattern);
        }

        /// <summary>
        /// The moved flag follows only whether a path was given. The path type and dot flags are
        /// written only when the path is non-empty; otherwise they keep their earlier values.
        /// </summary>
        public void SetOutputMove(String path)
        {
            this.IsNewMoved = !String.IsNullOrEmpty(path);
            
            if (this.IsNewMoved)
            {
                // PathType from DirectoryPathInfo is stored as its numeric value. The dot flags
                // come from the Extensions checks on the same raw path string.
                var dpInfo = DirectoryPathInfo.GetFromPath(path);

                this.NewPathType = (Int32)dpInfo.PathType;
                this.IsNewPathSingleDot = Extensions.IsSingleDotPath(path);
                this.IsNewPathDoubleDots = Extensions.IsDoubleDotPath(path);
            }
        }

        /// <summary>
        /// The renamed flag depends only on name, while patterns are recorded whether or not a name
        /// was given.
        /// </summary>
        public void SetOutputRenaming(String name, IList<String> patterns)
        {
            this.IsNewRenamed = !String.IsNullOrEmpty(name);

            // Clearing first makes each call replace the earlier patterns instead of adding to
            // them. The patterns then pass through AddNewNamePatterns, so ["a", "", "a", "b"] ends
            // as ["a", "b"].
            this.NewNamePatterns.Clear();

            if (patterns != null)
                foreach (var pattern in patterns)
                    this.AddNewNamePatterns(pattern);
        }

        /// <summary>
        /// Mirrors SetOutputMove for the original file. IsIniMoved follows whether a path was
        /// given, and the path type and dot flags are written only for a non-empty path.
        /// </summary>
        public void SetOriginalMove(String path)
        {
            this.IsIniMoved = !String.IsNullOrEmpty(path);

            if (this.IsIniMoved)
            {
                var dpInfo = DirectoryPathInfo.GetFromPath(path);

                this.IniPathType = (Int32)dpInfo.PathType;
                this.IsIniPathSingleDot = Extensions.IsSingleDotPath(path);
                this.IsIniPathDoubleDots = Extensions.IsDoubleDotPath(path);
            }
        }

        /// <summary>
        /// Mirrors SetOutputRenaming for the original file. It replaces IniNamePatterns and filters
        /// entries through AddIniNamePattern.
        /// </summary>
        public void SetOriginalRenaming(String name, IList<String> patterns)
        {
            this.IsIniRenamed = !String.IsNullOrEmpty(name);

            this.IniNamePatterns.Clear();

            if (patterns != null)
                foreach (var pattern in patterns)
                    this.AddIniNamePattern(pattern);
        }
    }
}
