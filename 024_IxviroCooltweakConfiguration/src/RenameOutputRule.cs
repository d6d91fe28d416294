/*
 * Defines a rename rule whose pattern text embeds keyword markup of the form [\wkeyword\d] and
 * turns it into output file names. A static alias table maps each RenamePatterns value to one or
 * more keywords. The static helpers use it to normalize aliases, validate a pattern, detect or
 * extract the keywords a pattern uses, build a preview from sample values, and resolve a pattern
 * against a FileContextInfo, which pairs a file's metadata with its running index. The rule itself
 * stores only a target and the pattern, persisted as a renameOutputRule element in format version
 * 1.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Xml.Linq;
using Ixviro.Core;
using Ixviro.Core.Exceptions;
using Ixviro.Media.Metadata;
using Ixviro.Media.Metadata.Gps;
using Ixviro.Core.Serializers;
using System.IO;

namespace Ixviro.Cooltweak.Configuration
{
    [Serializable]
    public class RenameOutputRule : SettingsInfo
    {
        #region Constructors

        public RenameOutputRule()
        { }

        public RenameOutputRule(XElement node, int version)
            : base(node, version)
        { }

        #endregion

        #region Enums

        /// <summary>
        /// Stored in the target attribute by name; loading falls back to Original when the
        /// attribute is absent or empty.
        /// </summary>
        public enum RenameTargets
        {
            Original = 0,
            New = 1
        }

        /// <summary>
        /// Only the first three members have explicit values; the rest number on from 3 in
        /// declaration order, which is also the order in which ExtractPatterns reports them.
        /// </summary>
        public enum RenamePatterns
        {
            Name = 0,
            Extension = 1,
            Counter = 2,
            Width,
            Height,
            DateTaken,
            TimeTaken,
            Author,
            Copyright,
            Subject,
            Title,
            GpsLatitude,
            GpsLongitude,
            Rating,
            Camera,
            Lens,
        }

        #endregion

        #region Class Public Members

        /// <summary>
        /// IsValidPattern needs a keyword of at least one of these patterns, not all of them, so a
        /// pattern with only a name keyword passes that check.
        /// </summary>
        public static readonly IList<RenamePatterns> MandatoryPatterns = new List<RenamePatterns> { RenamePatterns.Name,RenamePatterns.Counter };

        /// <summary>
        /// The first keyword in each list is the canonical one: GetNormalizedPattern rewrites every
        /// later alias to it and GetDefaultRenamePattern builds markup from it. Every enum member
        /// has an entry, so indexing by any RenamePatterns value finds a list.
        /// </summary>
        public static readonly IDictionary<RenamePatterns, IList<string>> RenammingPatterns = new Dictionary<RenamePatterns, IList<string>>
        {
            { RenamePatterns.Name,new List<string> { "name","fileName" } },
            { RenamePatterns.Extension,new List<string> { "ext","fileExt" } },
            { RenamePatterns.Counter,new List<string> { "counter","count" } },
            { RenamePatterns.Width,new List<string> { "width" } },
            { RenamePatterns.Height,new List<string> { "height" } },
            { RenamePatterns.DateTaken,new List<string> { "date" } },
            { RenamePatterns.TimeTaken,new List<string> { "time" } },
            { RenamePatterns.Author,new List<string> { "author" } },
            { RenamePatterns.Copyright,new List<string> { "copyright" } },
            { RenamePatterns.Subject,new List<string> { "subject" } },
            { RenamePatterns.Title,new List<string> { "title" } },
            { RenamePatterns.GpsLatitude,new List<string> { "latitude" } },
            { RenamePatterns.GpsLongitude,new List<string> { "longitude" } },
            { RenamePatterns.Rating,new List<string> { "rating" } },
            { RenamePatterns.Camera,new List<string> { "camera" } },
            { RenamePatterns.Lens,new List<string> { "lens" } }
        };

        #endregion

        #region Public Properties

        public RenameTargets Target { get; set; }

        /// <summary>
        /// Raw pattern text containing keyword markup; it is saved as CDATA, so its backslashes and
        /// brackets are stored as they are.
        /// </summary>
        public string Pattern { get; set; }

        #endregion

        #region FileContextInfo

        /// <summary>
        /// Supplies per-file input to GetResolvedString: the file's metadata drives most keywords,
        /// and FileIndex is the value substituted for the counter keyword.
        /// </summary>
        public class FileContextInfo
        {
            #region Properties

            private FileMetaInfo _File;
            private long _FileIndex;

            #endregion

            #region Constructors

            /// <summary>
            /// A null file is rejected, so File can be dereferenced later without checks; the index
            /// may be any long, including zero or negative, and is only formatted as text.
            /// </summary>
            public FileContextInfo(FileMetaInfo file, long index)
            {
                if (file == null)
                {
                    throw new InvalidArgumentException("file", "File info must be provided");
                }
                this._setFile(file);
                this.FileIndex = index;
            }

            #endregion

            #region Public properties

            public FileMetaInfo File
            {
                get
                {
                    return this._File;
                }
            }

            /// <summary>
            /// File can only be set from inside this class, so it is fixed once constructed, while
            /// FileIndex has a public setter and can change afterwards.
            /// </summary>
            private void _setFile(FileMetaInfo value)
            {
                this._File = value;
            }

            public long FileIndex
            {
                get
                {
                    return this._FileIndex;
                }
                set
                {
                    this._FileIndex = value;
                }
            }

            #endregion
        }

        #endregion

        #region Loading & Saving

        protected override void LoadFromXmlNodeInternal(XElement node, int version)
        {
            // Defaults are set before the version check, so an absent target attribute leaves
            // Original and the pattern starts out empty.
            this.Target = RenameTargets.Original;
            this.Pattern = string.Empty;

            if (version == 1)
            {
                var targetAttribute = node.Attribute(XName.Get("target"));
                if (targetAttribute != null && !string.IsNullOrEmpty(targetAttribute.Value))
                {
                    this.Target = targetAttribute.Value.ConvertTo<RenameTargets>();
                }
                // Value is the element's concatenated text, CDATA content included, so this reads
                // back what SaveToXmlNodeInternal writes as XCData.
                this.Pattern = node.Value;
            }
            else
            {
                throw new InvalidArgumentException("version", "Invalid RenameOutputRule version {0}. Allowed versions are (1).".FormatString(version));
            }
        }

        protected override System.Xml.Linq.XElement SaveToXmlNodeInternal(int version)
        {
            if (version == 1)
            {
                // A null Pattern is stored as empty CDATA; loading it back gives an empty string,
                // not null.
                var element = new XElement(XName.Get("renameOutputRule"),
                                            new XAttribute(XName.Get("target"), this.Target.ToString()),
                                                new XCData(this.Pattern ?? string.Empty));
                return element;
            }
            else
            {
                throw new InvalidArgumentException("version", "Invalid RenameOutputRule version {0}. Allowed versions are (1).".FormatString(version));
            }
        }

        #endregion

        #region Class Public Methods

        /// <summary>
        /// Returns normalized string with given pattern keywords.
        /// </summary>
        public static string GetNormalizedPattern(string pattern)
        {
            // Null or empty input is returned unchanged, so a null pattern stays null.
            if (string.IsNullOrEmpty(pattern))
            {
                return pattern;
            }
            var result = pattern;
            // For aliases, the search text is the escaped markup so it matches literally, while
            // the replacement keeps the full markup, e.g. "[\wfileName\d]" is rewritten to
            // "[\wname\d]".
            foreach (var item in RenammingPatterns)
            {
                // A list with a single keyword has no aliases to rewrite; for longer lists index 0
                // is kept and indexes 1 onward are replaced.
                if (item.Value.Count != 1)
                {
                    for (var i = 1; i < item.Value.Count; i++)
                    {
                        // Matching ignores case, so "[\wFILENAME\d]" is rewritten too. The
                        // canonical markup is inserted as plain text because it contains no $
                        // substitution tokens.
                        result = Regex.Replace(result, Regex.Escape(GetKeywordMarkup(item.Value[i])),
                                                       GetKeywordMarkup(item.Value[0]),
                                                       RegexOptions.IgnoreCase);

                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Returns keyword markup.
        /// </summary>
        public static string GetKeywordMarkup(string keyword)
        {
            // The verbatim string keeps \w and \d as literal characters, so "counter" gives the
            // text [\wcounter\d]. Every markup therefore contains a backslash, which
            // GetResolvedString relies on for its early return.
            return string.Format(@"[\w{0}\d]", keyword);
        }

        /// <summary>
        /// Returns default renammer pattern.
        /// </summary>
        public static string GetDefaultRenamePattern()
        {
            // "###" is plain text, not keyword markup, and no resolver replaces it. The result is
            // "[\wname\d]_###_[\wext\d]", which IsInvariantPattern reports as true.
            var markup = @"{0}_###_{1}";
            return string.Format(markup, GetKeywordMarkup(RenammingPatterns[RenamePatterns.Name].First()),
                                                GetKeywordMarkup(RenammingPatterns[RenamePatterns.Extension].First()));
        }

        /// <summary>
        /// Checks if the given pattern is pure
        /// </summary>
        public static bool IsInvariantPattern(string pattern)
        {
            if (string.IsNullOrEmpty(pattern))
            {
                return false;
            }
            // The whole string is compared, ignoring case, against every pairing of a name alias
            // with an extension alias (four pairings with the current table). Any added text, such
            // as a counter keyword, makes the result false.
            var keyPattern = "{0}_###_{1}";
            var lowerInvariant = pattern.ToLowerInvariant();
            foreach (var name in RenammingPatterns[RenamePatterns.Name])
            {
                foreach (var ext in RenammingPatterns[RenamePatterns.Extension])
                {
                    if (lowerInvariant == string.Format(keyPattern, GetKeywordMarkup(name).ToLowerInvariant(), GetKeywordMarkup(ext).ToLowerInvariant()))
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Validates renammer pattern.
        /// </summary>
        public static bool IsValidPattern(string pattern)
        {
            if (string.IsNullOrEmpty(pattern))
            {
                return false;
            }
            // Lowercasing both sides makes the keyword search case-insensitive.
            var lowerInvariant = pattern.ToLowerInvariant();
            var patternCount = 0;
            // Each alias found adds one; only the zero test below uses the count, so it just
            // records whether any mandatory keyword is present.
            foreach (var mandatoryPattern in MandatoryPatterns)
            {
                foreach (var item in RenammingPatterns[mandatoryPattern])
                {
                    if (lowerInvariant.Contains(GetKeywordMarkup(item).ToLowerInvariant()))
                    {
                        patternCount++;
                    }
                }
            }
            if (patternCount == 0)
            {
                return false;
            }
            // This check runs on the original pattern, keyword markup included, and any character
            // returned by Path.GetInvalidFileNameChars rejects it.
            foreach (var item in System.IO.Path.GetInvalidFileNameChars())
            {
                if (pattern.Contains(item))
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Returns renammer result
        /// </summary>
        public static string GetResolvedString(string text, FileContextInfo fileContext)
        {
            // Text with no backslash cannot hold any keyword markup, so it is returned unchanged,
            // as is null or empty text; fileContext is checked only after this.
            if (string.IsNullOrEmpty(text) || text.Contains(@"\") == false)
            {
                return text;
            }
            if (fileContext == null)
            {
                throw new InvalidArgumentException("fileContext", "Please provide valid fileContext");
            }

            // Presence is tested on the lowercased original text while replacement runs on result,
            // so only keywords present in the input are substituted. Example:
            // "[\wname\d]_[\wcounter\d]" with OriginalPath C:\img\IMG_01.jpg and FileIndex 7
            // becomes "IMG_01_7".
            var lowerInvariant = text.ToLowerInvariant();
            var result = text;
            foreach (var item in RenammingPatterns)
            {
                foreach (var kw in item.Value)
                {
                    // Built the same way as GetKeywordMarkup, then lowercased to match
                    // lowerInvariant.
                    var pattern = string.Format(@"[\w{0}\d]", kw).ToLowerInvariant();
                    if (lowerInvariant.Contains(pattern))
                    {
                        // The markup is escaped so Regex.Replace substitutes the literal markup
                        // text.
                        var kwPattern = Regex.Escape(string.Format(@"[\w{0}\d]", kw));
                        string value = null;
                        var valuePattern = item.Key;
                        switch (valuePattern)
                        {
                            case RenamePatterns.Name:
                                // Name and extension come from the metadata's OriginalPath.
                                // Without metadata or a path, value stays null and the keyword is
                                // removed from the result.
                                if (fileContext.File.MetaData != null && !string.IsNullOrEmpty(fileContext.File.MetaData.OriginalPath))
                                {
                                    value = Path.GetFileNameWithoutExtension(fileContext.File.MetaData.OriginalPath);
                                }
                                break;
                            case RenamePatterns.Extension:
                                if (fileContext.File.MetaData != null && !string.IsNullOrEmpty(fileContext.File.MetaData.OriginalPath))
                                {
                                    value = Path.GetExtension(fileContext.File.MetaData.OriginalPath) ?? string.Empty;
                                    // Path.GetExtension keeps the leading dot, as in ".jpg", so it
                                    // is stripped to give "jpg".
                                    if (value.StartsWith("."))
                                    {
                                        value = value.Substring(1);
                                    }
                                }
                                break;
                            case RenamePatterns.Counter:
                                // The index is used as given, with no padding, so index 7 gives
                                // "7".
                                value = fileContext.FileIndex.ToString();
                                break;
                            default:
                                // Every metadata-based keyword is skipped when metadata is missing
                                // or reports itself empty, and then resolves to an empty string.
                                if (fileContext.File.MetaData != null && fileContext.File.MetaData.IsEmpty == false)
                                {
                                    switch (item.Key)
                                    {
                                        case RenamePatterns.DateTaken:
                                            var takenDate = fileContext.File.MetaData.GetDateProperty(MetadataDefinitions.CommonProperties.AcquireDate);
                                            if (takenDate.HasValue)
                                            {
                                                // Gives day, abbreviated month name in the current
                                                // culture and four-digit year, with no separators.
                                                value = takenDate.Value.ToString("ddMMMyyyy");
                                            }
                                            else
                                            {
                                                // When the property cannot be read as a date, the
                                                // raw AcquireDate text is inserted as it is.
                                                value = fileContext.File.MetaData.GetProperty(MetadataDefinitions.CommonProperties.AcquireDate);
                                            }
                                            break;
                                        case RenamePatterns.TimeTaken:
                                            var takenTime = fileContext.File.MetaData.GetTimeProperty(MetadataDefinitions.CommonProperties.AcquireDate);
                                            if (takenTime.HasValue)
                                            {
                                                // 24-hour time with no separators, so 14:03:09
                                                // becomes "140309"; the fallback below again inserts
                                                // the raw AcquireDate text.
                                                value = takenTime.Value.ToString("HHmmss");
                                            }
                                            else
                                            {
                                                value = fileContext.File.MetaData.GetProperty(MetadataDefinitions.CommonProperties.AcquireDate);
                                            }
                                            break;
                                        case RenamePatterns.Width:
                                            // Width and height are available only when the
                                            // metadata implements ISizeableMetaData; otherwise the
                                            // keyword resolves to empty.
                                            if (!(fileContext.File.MetaData is ISizeableMetaData))
                                            {
                                                break;
                                            }
                                            value = (fileContext.File.MetaData as ISizeableMetaData).Width + "";
                                            break;
                                        case RenamePatterns.Height:
                                            if (!(fileContext.File.MetaData is ISizeableMetaData))
                                            {
                                                break;
                                            }
                                            value = (fileContext.File.MetaData as ISizeableMetaData).Height + "";
                                            break;
                                        case RenamePatterns.GpsLatitude:
                                            var gps = fileContext.File.MetaData.GetGpsLocation();
                                            if (gps == null)
                                            {
                                                break;
                                            }
                                            // Latitude is taken as the first space-separated token
                                            // of the location's string form; the longitude case
                                            // below takes the last token.
                                            value = gps.ToString().Split(' ').FirstOrDefault();
                                            break;
                                        case RenamePatterns.GpsLongitude:
                                            var gpsC = fileContext.File.MetaData.GetGpsLocation();
                                            if (gpsC == null)
                                            {
                                                break;
                                            }
                                            value = gpsC.ToString().Split(' ').LastOrDefault();
                                            break;
                                        case RenamePatterns.Author:
                                            // This and the other property-based cases insert the
                                            // raw property text; a null result removes the markup.
                                            value = fileContext.File.MetaData.GetProperty(MetadataDefinitions.CommonProperties.Authors);
                                            break;
                                        case RenamePatterns.Copyright:
                                            value = fileContext.File.MetaData.GetProperty(MetadataDefinitions.CommonProperties.Copyright);
                                            break;
                                        case RenamePatterns.Subject:
                                            value = fileContext.File.MetaData.GetProperty(MetadataDefinitions.CommonProperties.Subject);
                                            break;
                                        case RenamePatterns.Title:
                                            value = fileContext.File.MetaData.GetProperty(MetadataDefinitions.CommonProperties.Title);
                                            break;
                                        case RenamePatterns.Camera:
                                            value = fileContext.File.MetaData.GetProperty(MetadataDefinitions.CommonProperties.CameraModel);
                                            break;
                                        case RenamePatterns.Lens:
                                            value = fileContext.File.MetaData.GetProperty(MetadataDefinitions.CommonProperties.LensModel);
                                            break;
                                        case RenamePatterns.Rating:
                                            value = fileContext.File.MetaData.GetProperty(MetadataDefinitions.CommonProperties.Rating);
                                            break;
                                    }
                                }
                                break;
                        }
                        // Matching ignores case, so "[\wNAME\d]" is replaced too, and a null value
                        // removes the markup.
                        result = Regex.Replace(result, kwPattern, value ?? string.Empty, RegexOptions.IgnoreCase);
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Checnks if given text content the given pattern
        /// </summary>
        public static bool ContainsPattern(string text, RenamePatterns pattern)
        {
            if (string.IsNullOrEmpty(text))
            {
                return false;
            }
            // A case-insensitive substring test over every alias of the pattern; the first match
            // returns true.
            var lowerInvariant = text.ToLowerInvariant();
            foreach (var item in RenammingPatterns[pattern])
            {
                var patternMarkup = string.Format(@"[\w{0}\d]", item).ToLowerInvariant();
                if (lowerInvariant.Contains(patternMarkup))
                {
                    return true;
                }
            }
            return false;
        }

        public static IList<RenamePatterns> ExtractPatterns(string text)
        {
            IList<RenamePatterns> result = new List<RenamePatterns>();
            if (string.IsNullOrEmpty(text))
            {
                return result;
            }
            // Each enum value is tested once, so each pattern appears in the result at most once,
            // in enum order, however often or wherever it occurs in the text.
            foreach (RenamePatterns pattern in Enum.GetValues(typeof(RenamePatterns)))
            {
                if(ContainsPattern(text,pattern))
                {
                    result.Add(pattern);
                }
            }
            return result;
        }

        /// <summary>
        /// Builds a preview: name and extension come from the given file name, the counter shows 1,
        /// and other keywords get fixed sample values or the current date and time. Example:
        /// "[\wname\d]_###_[\wext\d]" for "holiday.jpg" gives "holiday_###_jpg".
        /// </summary>
        public static string GetExampleRenameFor(string pattern, string fileName)
        {
            var result = pattern ?? string.Empty;
            // FileInfo throws for a null or empty file name, so fileName must be a non-empty path
            // string.
            var fileInfo = new FileInfo(fileName);
            foreach (var item in RenammingPatterns)
            {
                foreach (var kw in item.Value ?? new List<string>())
                {
                    var pat = Regex.Escape(string.Format(@"[\w{0}\d]", kw));
                    var val = default(string);
                    switch (item.Key)
                    {
                        case RenamePatterns.Name:
                            // The name is the file name with its extension text removed; with no
                            // extension, the whole name is used.
                            val = string.IsNullOrEmpty(fileInfo.Extension) ? fileInfo.Name : fileInfo.Name.Replace(fileInfo.Extension, string.Empty);
                            break;
                        case RenamePatterns.Extension:
                            val = fileInfo.Extension.StartsWith(".") ? fileInfo.Extension.Substring(1) : fileInfo.Extension;
                            break;
                        case RenamePatterns.Counter:
                            val = "1";
                            break;
                        case RenamePatterns.Width:
                            val = "320";
                            break;
                        case RenamePatterns.Height:
                            val = "240";
                            break;
                        case RenamePatterns.DateTaken:
                            // Uses the current local date and time in the same formats as
                            // GetResolvedString.
                            var date = DateTime.Now;
                            val = date.ToString("ddMMMyyyy");
                            break;
                        case RenamePatterns.TimeTaken:
                            val = DateTime.Now.ToString("HHmmss");
                            break;
                        case RenamePatterns.Author:
                            val = "Test_Author";
                            break;
                        case RenamePatterns.Copyright:
                            val = "Test_Copyright";
                            break;
                        case RenamePatterns.Subject:
                            val = "Subject";
                            break;
                        case RenamePatterns.Title:
                            val = "Subject";
                            break;
                        case RenamePatterns.GpsLatitude:
                            val = "0.0";
                            break;
                        case RenamePatterns.GpsLongitude:
                            val = "0.0";
                            break;
                        case RenamePatterns.Rating:
                            val = "0";
                            break;
                        case RenamePatterns.Camera:
                            val = "Test_Camera";
                            break;
                        case RenamePatterns.Lens:
                            val = "Test_Lens";
                            break;
                    }
                    // An empty value leaves the markup in place instead of removing it, unlike
                    // GetResolvedString. A file with no extension therefore keeps its extension
                    // keyword in the preview.
                    if (!string.IsNullOrEmpty(val))
                    {
                        result = Regex.Replace(result, pat, val, RegexOptions.IgnoreCase);
                    }
                }
            }
            return result;
        }

        #endregion
    }
}
