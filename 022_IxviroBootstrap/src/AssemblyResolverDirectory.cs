/*
 * Describes a directory to search for assemblies: its path, whether to search it recursively, and
 * case-insensitive regular expressions that decide which file names qualify. IsValidFileName tests
 * a name against those patterns.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

#pragma warning disable 1591

namespace Ixviro.Bootstrap
{
    [Serializable]
    public class AssemblyResolverDirectory
    {
        #region Fields
        /// <summary>
        /// Readonly, so the FilePatterns setter replaces the contents of this same list instead of
        /// swapping the reference.
        /// </summary>
        private readonly IList<Regex> filePatterns = new List<Regex>();
        #endregion

        #region Properties
        public IList<Regex> FilePatterns
        {
            get { return filePatterns; }
            // Clears first, so assigning null leaves an empty list, and null entries in the new
            // value are dropped.
            set
            {
                filePatterns.Clear();

                if (value == null)
                {
                    return;
                }

                foreach (var filePattern in value)
                {
                    if (filePattern != null)
                    {
                        filePatterns.Add(filePattern);
                    }
                }
            }
        }
        public String Path { get; private set; }
        public Boolean BrowseRecursive { get; set; }
        #endregion

        #region Constructor
        public AssemblyResolverDirectory(String path)
        {
            Path = path;
            // Recursive browsing is the default unless the longer constructor overrides it.
            BrowseRecursive = true;
        }
        public AssemblyResolverDirectory(
            String path,
            Boolean browseRecursive,
            IList<String> filePatterns = null) :
            this(path)
        {
            BrowseRecursive = browseRecursive;

            if (filePatterns == null)
            {
                return;
            }

            // Each pattern that Regex rejects is skipped while the rest are still added; for
            // example "\.dll$" and "(" yield one regex.
            foreach (var filePattern in filePatterns)
            {
                try
                {
                    var regex = new Regex(filePattern,
                        RegexOptions.IgnoreCase | RegexOptions.CultureInvariant);

                    FilePatterns.Add(regex);
                }
                catch { }
            }
        }
        #endregion

        #region Methods
        /// <summary>
        /// Returns true on the first pattern that matches. An empty pattern list or a null, empty
        /// or whitespace name gives false.
        /// </summary>
        public Boolean IsValidFileName(String fileName)
        {
            if (String.IsNullOrWhiteSpace(fileName))
            {
                return false;
            }

            foreach (var filePattern in FilePatterns)
            {
                if (filePattern.IsMatch(fileName))
                {
                    return true;
                }
            }

            return false;
        }
        public override string ToString()
        {
            // Lists each pattern's source text, separated by commas.
            String patterns = String.Join(", ", FilePatterns.Select(i => i.ToString()));

            return String.Format(
                "Path: \"{0}\", BrowseRecursive: {1}, FilePatterns: [{2}]",
                Path, BrowseRecursive, patterns);
        }
        #endregion 
    }
}
