/*
 * Holds a file path and a version string describing a resolved assembly, with a readable ToString
 * for display.
 */
using System;

#pragma warning disable 1591

namespace Ixviro.Bootstrap
{
    [Serializable]
    public class AssemblyFileInfo
    {
        #region Properties
        public String Path { get; private set; }
        public String Version { get; private set; }
        #endregion

        #region Constructor
        /// <summary>
        /// A null Version becomes a null string, and a given one becomes its ToString text.
        /// </summary>
        public AssemblyFileInfo(String path, Version version)
        {
            Path = path;
            Version = version == null ? null : version.ToString();
        }
        public AssemblyFileInfo(String path, String version)
        {
            Path = path;
            Version = version;
        }
        #endregion

        #region Methods
        public override string ToString()
        {
            return String.Format("Path: \"{0}\", Version: \"{1}\"", Path, Version);
        }
        #endregion 
    }
}
