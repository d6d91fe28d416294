/*
 * Describes a network directory path. The constructor matches the raw path against the static
 * ValidationRegex, takes Host and DriveLetter from named groups of the first match, and sets
 * IsValid from whether a host was found. Normalization prepends one string when the path does not
 * start with another, and resolution returns NormalizedPath unchanged, ignoring its argument.
 */
using System.Text.RegularExpressions;
namespace Ixviro.Core
{
	public class DirectoryPathInfoNetwork : DirectoryPathInfo
	{
        public string Host { get; protected set; }
        public string DriveLetter { get; protected set; }
        internal DirectoryPathInfoNetwork(string path) : base(path)
        {
            PathType = PathTypes.Network;
            // Matches never returns null; when nothing matches, Count is 0 and this constructor
            // leaves IsValid as the base constructor set it.
            var validationResult = ValidationRegex.Matches(path);
            if (validationResult != null && validationResult.Count > 0)
            {
                // Host is read from one named group when it has text, otherwise from a second
                // group as a fallback.
                if (validationResult[0].Groups[Module.bd<string>(492542583u)] != null && !string.IsNullOrEmpty(validationResult[0].Groups[Module.be<string>(3900412797u)].Value))
                {
                    Host = validationResult[0].Groups[Module.be<string>(3900412797u)].Value;
                }
                else if (validationResult[0].Groups[Module.bb<string>(1472569012u)] != null && !string.IsNullOrEmpty(validationResult[0].Groups[Module.bc<string>(1051607432u)].Value))
                {
                    Host = validationResult[0].Groups[Module.be<string>(183190358u)].Value;
                }
                if (validationResult[0].Groups[Module.bc<string>(2555181553u)] != null)
                {
                    DriveLetter = validationResult[0].Groups[Module.bc<string>(2555181553u)].Value;
                }
                // Only the host decides validity, so an empty DriveLetter still leaves the path
                // valid.
                if (string.IsNullOrEmpty(Host))
                    IsValid = false;
                else
                    IsValid = true;
            }
        }
        protected override string GetResolvedPathInternal(string normalizedPath)
	    {
			return NormalizedPath;
	    }
        protected override string GetNormalizedPathInternal(string path)
	    {
		    if (!path.StartsWith(Module.be<string>(1086872252u)))
			{
				path = Module.bc<string>(3993830346u)+path;
			}
            return path;
        }
        public static readonly Regex ValidationRegex = new Regex(Module.bc<string>(3654388933u), RegexOptions.IgnoreCase | RegexOptions.Compiled | RegexOptions.Singleline);
	}
}
