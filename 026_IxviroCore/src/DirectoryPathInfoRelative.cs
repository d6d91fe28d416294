/*
 * Represents a path relative to some base, such as "../../conf". The constructor always marks it
 * valid and counts the leading '..' segments into UpperLevels, ignoring '.'. The normalized form
 * has those leading '..' removed. Resolving against a base keeps all but UpperLevels of the base's
 * segments and appends the normalized relative path.
 */
namespace Ixviro.Core
{
    using System;
    using System.Collections.Generic;
    using System.Text.RegularExpressions;

    public class DirectoryPathInfoRelative : DirectoryPathInfo
    {
        private int _upperLevels;
        
        internal DirectoryPathInfoRelative(string path)  : base(path) {
            this.PathType = PathTypes.Relative;
            this.IsValid = true;
            
            bool found = false;
            
            string[] items = (path ?? String.Empty).Split(new char[2] {
                    '/'
                ,'\\'
            }, StringSplitOptions.RemoveEmptyEntries);
            
            // Counting stops at the first real segment, so "../a/../b" gives UpperLevels 1; the
            // later '..' is handled by normalization instead.
            foreach (string item in items) {
                if (((item != "..") 
                            && (item != "."))) {
                    found = true;
                }
                if (((found == false) 
                            && (item == ".."))) {
                    this.UpperLevels = (this.UpperLevels + 1);
                }
            }
        }
        /// <summary>
        /// Accepts '.', '..' and './' segments and names free of the excluded characters, separated
        /// by either kind of slash.
        /// </summary>
        public static readonly Regex ValidationRegex = new Regex(@"^((\.\.(\/|\\))?((\.)|(((\.\.(\/|\\)?)|(\.\/)|((?>[^:\/\\\*\?\""\<\>\|\t\n\r]+)))((\/|\\)((?>[^:\/\\\*\?\""\<\>\|\t\n\r]+))?)?))+)$", RegexOptions.Compiled | RegexOptions.Singleline | RegexOptions.IgnoreCase);
        
        
        public int UpperLevels {
            get {
                return this._upperLevels;
            }
            protected set {
                this._upperLevels = value;
            }
        }
        
        protected override string GetResolvedPathInternal(string normalizedPath) {
            
            string[] items = (normalizedPath ?? String.Empty).Split(new char[2] {        
                    '/'
                ,'\\'
            }, StringSplitOptions.RemoveEmptyEntries) ?? new string[0];
            
            IList<string> validItems = new List<string>();

            // Example: base "c:/data/app/bin" (4 segments) with "../../conf" (UpperLevels 2,
            // normalized "conf") keeps "c:" and "data", giving "c:/data/conf". At least one base
            // segment is kept, so climbing past the top stops at the first segment.
            for (int i = 0; (i < Math.Max(1, (items.Length - this.UpperLevels))); i++) {
                validItems.Add(items[i]);
            }

            return (String.Join("/", validItems) + ("/" + NormalizedPath));
        }

        protected override string GetNormalizedPathInternal(string path) {
            return path;
        }

    }
}
