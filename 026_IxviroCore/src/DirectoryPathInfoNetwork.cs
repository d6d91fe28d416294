/*
 * Represents a UNC-style path beginning with "\\" or "//" followed by a host name or a dotted IPv4
 * address; GetFromPath tries this shape after the absolute one. The constructor fills Host from
 * whichever named group matched, preferring the host name, and also reads a DriveLetter group.
 * Validity depends on Host alone. Normalization puts back the leading "//" that the base class
 * strips, and resolution returns this path unchanged.
 */
namespace Ixviro.Core
{
    using System.Text.RegularExpressions;

    public class DirectoryPathInfoNetwork : DirectoryPathInfo
    {
        private string _host;
        private string _driveLetter;
        
        /// <summary>
        /// The IPv4 branch limits each of the four octets to 0 to 255 through the 25[0-5],
        /// 2[0-4][0-9] and [0-1]?[0-9]?[0-9] alternatives.
        /// </summary>
        public static readonly Regex ValidationRegex = new Regex(@"^((\\\\|\/\/)(?<HostServer>[^\\\/,;:\*\.\?\""\<\>\|\t\n\r\s]+))|((\\\\|\/\/)(?<HostIP>(((25[0-5])|(2[0-4][0-9])|([0-1]?[0-9]?[0-9]))\.){3}((25[0-5])|(2[0-4][0-9])|([0-1]?[0-9]?[0-9]))))|((?<DriveLetter>[a-z])\:)((\\|\/)|((\\|\/)((?<LastItem>[^,;:\/\\\*\.\?\""\<\>\|\t\n\r\s]+((\.[^,;:\/\\\*\.\?\""\<\>\|\t\n\r\s]+)?|(([^,;:\/\\\*\""\<\>\|\t\n\r\s]+((\.[^,;:\/\\\*\.\?\""\<\>\|\t\n\r\s]+)?((\\|\/)|((\\|\/)[^,;:\/\\\*\.\?\""\<\>\|\t\n\r\s]+))*(\.[^,;:\/\\\*\.\?\""\<\>\|\t\n\r\s]+)?)|([^,;:\/\\\*\.\?\""\<\>\|\t\n\r\s]+((\.[^,;:\/\\\*\.\?\""\<\>\|\t\n\r\s]+)?((\\|\/)|((\\|\/)[^,;:\/\\\*\.\?\""\<\>\|\t\n\r\s]+))*((\\|\/))))))([\\\/])?)))))$", RegexOptions.Compiled | RegexOptions.Singleline | RegexOptions.IgnoreCase);
        
        internal DirectoryPathInfoNetwork(string path) : 
            base(path) {
            this.PathType = PathTypes.Network;
            MatchCollection matches = ValidationRegex.Matches(path);
            if (((matches != null) 
                        && (matches.Count > 0))) {
                // A host-name match wins; otherwise Host comes from the dotted IPv4 group.
                if (((matches[0].Groups[@"HostServer"] != null) 
                            && !string.IsNullOrEmpty(matches[0].Groups[@"HostServer"].Value))) {
                    this.Host = matches[0].Groups[@"HostServer"].Value;
                }
                else {
                    if (((matches[0].Groups[@"HostIP"] != null) 
                                && !string.IsNullOrEmpty(matches[0].Groups[@"HostIP"].Value))) {
                        this.Host = matches[0].Groups[@"HostIP"].Value;
                    }
                }
                // A defined group that did not take part in the match yields an empty string, so
                // DriveLetter is empty rather than null when no drive part was captured.
                if ((matches[0].Groups[@"DriveLetter"] != null)) {
                    this.DriveLetter = matches[0].Groups[@"DriveLetter"].Value;
                }
                // With no match at all, Host stays null and IsValid stays false.
                this.IsValid = !string.IsNullOrEmpty(this.Host);
            }
        }
        
        public string Host {
            get {
                return this._host;
            }
            protected set {
                this._host = value;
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
        /// The argument is ignored, so a network path resolves to itself.
        /// </summary>
        protected override string GetResolvedPathInternal(string normalizedPath) {
            return this.NormalizedPath;
        }

        protected override string GetNormalizedPathInternal(string path) {
            // Base normalization removes the leading separators, so "\\server\share" arrives as
            // "server/share" and leaves as "//server/share".
            if (!path.StartsWith(@"//")) {
                path = (@"//" + path);
            }
            return path;
        }
    }
}
