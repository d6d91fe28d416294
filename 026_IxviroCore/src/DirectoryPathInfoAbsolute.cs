/*
 * Represents a drive-letter path such as "C:\dir\sub", the first shape GetFromPath tests. The
 * constructor reads the drive letter from the regex's named group, and the instance is valid only
 * when a letter was found. The normalized path is kept as the base class builds it, and resolution
 * returns it unchanged whatever the base.
 */
namespace Ixviro.Core
{
    using System.Text.RegularExpressions;

    public class DirectoryPathInfoAbsolute : DirectoryPathInfo
    {
        private string _driveLetter;
        
        /// <summary>
        /// Compiled once and shared by all instances. Matching ignores case, so the drive letter
        /// keeps the case it was given.
        /// </summary>
        public static readonly Regex ValidationRegex = new Regex(@"^(?<DriveLetter>[a-z])(\:)((\\|\/)|((\\|\/)?((?<LastItem>(?>[^:\/\\\*\?\""\<\>\|\t\n\r]+)((\.(?>[^:\/\\\*\?\""\<\>\|\t\n\r]+))?|(([^:\/\\\*\""\<\>\|\t\n\r]*((\.(?>[^:\/\\\*\?\""\<\>\|\t\n\r]+))?((\\|\/)|((\\|\/)(?>[^:\/\\\*\?\""\<\>\|\t\n\r]+)))*(\.(?>[^:\/\\\*\?\""\<\>\|\t\n\r]+))?)|((?>[^:\/\\\*\?\""\<\>\|\t\n\r]+)((\.(?>[^:\/\\\*\?\""\<\>\|\t\n\r]+))?((\\|\/)|((\\|\/)(?>[^:\/\\\*\?\""\<\>\|\t\n\r]+)))*((\\|\/))))))([\\\/])?)))))$", RegexOptions.Compiled | RegexOptions.Singleline | RegexOptions.IgnoreCase);
        
        internal DirectoryPathInfoAbsolute(string path) : 
                base(path) {
            this.PathType = PathTypes.Absolute;
            // If the path does not match, DriveLetter stays null and IsValid stays false.
            MatchCollection matches = ValidationRegex.Matches(path);
            if (((matches != null) 
                        && (matches.Count > 0))) {
                this.DriveLetter = matches[0].Groups[@"DriveLetter"].Value;
                this.IsValid = !string.IsNullOrEmpty(this.DriveLetter);
            }
        }
        
        public string DriveLetter {
            get {
                return this._driveLetter;
            }
            protected set {
                this._driveLetter = value;
            }
        }
        
        /// <summary>
        /// The drive in the form DriveInfo.Name gives it, e.g. "C:\".
        /// </summary>
        public string Drive {
            get {
                // Null when no drive letter was captured.
                return string.IsNullOrEmpty(this.DriveLetter) ? null : this.DriveLetter + @":\";
            }
        }

        /// <summary>
        /// The argument is ignored, so an absolute path resolves to itself whatever the base.
        /// </summary>
        protected override string GetResolvedPathInternal(string normalizedPath) {
            return this.NormalizedPath;
        }

        protected override string GetNormalizedPathInternal(string path) {
            return path;
        }
    }
}
