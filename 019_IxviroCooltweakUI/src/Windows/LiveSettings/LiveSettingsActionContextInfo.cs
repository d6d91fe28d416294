/*
 * Holds a list of file metadata entries; the list is created once, and the Files property hands
 * out that same list.
 */
using System.Collections.Generic;

using Ixviro.Cooltweak.Configuration;

namespace Ixviro.Cooltweak.UI.Windows.LiveSettings
{
    public class LiveSettingsActionContextInfo
    {
        #region Properties

        public IList<FileMetaInfo> Files { get { return files; } }
        protected readonly IList<FileMetaInfo> files = new List<FileMetaInfo>();

        #endregion
    }
}
