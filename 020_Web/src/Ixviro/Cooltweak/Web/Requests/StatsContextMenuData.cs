using System;

using System.Xml.Serialization;

namespace Ixviro.Cooltweak.Web.Requests
{
    /// <summary>
    /// Menu tree statistics; the counts cover tweaks and folders separately, and the depth records
    /// only the deepest branch.
    /// </summary>
    [Serializable]
    public class StatsContextMenuData
    {
        /// <summary>
        /// Count of commands in the whole menu
        /// </summary>
        public int MenuCount { get; set; }

        /// <summary>
        /// Count of defined tweaks in the menu
        /// </summary>
        public int TweakCount { get; set; }

        /// <summary>
        /// Count of defined folders in the menu
        /// </summary>
        public int FolderCount { get; set; }

        /// <summary>
        /// Max depth reached in the menu tree
        /// </summary>
        public int MenuMaxDepth { get; set; }
    }
}
