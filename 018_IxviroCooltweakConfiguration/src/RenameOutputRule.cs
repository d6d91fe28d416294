/*
 * Holds one output-rename setting, a target plus a pattern string in which keywords written as
 * <<keyword>> stand for file data, and supplies static helpers that work on such patterns. A
 * static table maps each RenamePatterns member to its aliases, and every helper reads it: the
 * first alias is the primary form used to build markups and to normalize, and matching compares
 * lower-cased text, so any alias in any case is found. GetResolvedString fills the markups from a
 * FileContextInfo's metadata and index, and GetExampleRenameFor fills them with fixed sample
 * values for a preview. IsValidPattern and IsInvariantPattern test a pattern without resolving it.
 * The save method writes the instance state as an outputRenamer XML element and the load method
 * reads it back; each accepts only configuration version 1.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;

namespace Ixviro.Cooltweak.Configuration {
    [Serializable]
    public class RenameOutputRule : SettingsInfo {
        #region Fields

        #region Constants (Public)

        /// <summary>
        /// The groups of which IsValidPattern requires at least one in a pattern: Name and Counter.
        /// A pattern holding only one of them still passes.
        /// </summary>
        public static readonly System.Collections.Generic.IList<RenamePatterns> MandatoryPatterns;

        /// <summary>
        /// Maps each pattern kind to its accepted keywords, primary keyword first. Every
        /// RenamePatterns member needs an entry, because GetPatternMarkup, ContainsPattern and
        /// ExtractPatterns index this table directly and would throw KeyNotFoundException for a
        /// missing one.
        /// </summary>
        public static readonly System.Collections.Generic.IDictionary<RenamePatterns, System.Collections.Generic.IList<string>> RenammingPatterns;

        #endregion

        #endregion Fields
        #region Constructors

        /// <summary>
        /// Fills both static tables once, before any helper runs. The order of each alias list
        /// matters: index 0 is the primary keyword, so "counter" rather than "index" is what
        /// normalization and GetPatternMarkup produce.
        /// </summary>
        static RenameOutputRule() {
            MandatoryPatterns = new System.Collections.Generic.List<RenamePatterns>() { RenamePatterns.Name, RenamePatterns.Counter };
            RenammingPatterns = new System.Collections.Generic.Dictionary<RenamePatterns, System.Collections.Generic.IList<string>>() {
                { RenamePatterns.Name, new System.Collections.Generic.List<string>() { "name", "filename" } },
                { RenamePatterns.Extension, new System.Collections.Generic.List<string>() { "extension", "ext" } },
                { RenamePatterns.Counter, new System.Collections.Generic.List<string>() { "counter", "index" } },
                { RenamePatterns.Width, new System.Collections.Generic.List<string>() { "width" } },
                { RenamePatterns.Height, new System.Collections.Generic.List<string>() { "height" } },
                { RenamePatterns.DateTaken, new System.Collections.Generic.List<string>() { "date" } },
                { RenamePatterns.TimeTaken, new System.Collections.Generic.List<string>() { "time" } },
                { RenamePatterns.Author, new System.Collections.Generic.List<string>() { "author" } },
                { RenamePatterns.Copyright, new System.Collections.Generic.List<string>() { "copyright" } },
                { RenamePatterns.Subject, new System.Collections.Generic.List<string>() { "subject" } },
                { RenamePatterns.Title, new System.Collections.Generic.List<string>() { "title" } },
                { RenamePatterns.GpsLatitude, new System.Collections.Generic.List<string>() { "latitude" } },
                { RenamePatterns.GpsLongitude, new System.Collections.Generic.List<string>() { "longitude" } },
                { RenamePatterns.Rating, new System.Collections.Generic.List<string>() { "rating" } },
                { RenamePatterns.Camera, new System.Collections.Generic.List<string>() { "camera" } },
                { RenamePatterns.Lens, new System.Collections.Generic.List<string>() { "lens" } }
            };
        }

        public RenameOutputRule() : base() {
        }

        /// <summary>
        /// 	Loads the setting from the given XML node.
        ///  </summary>
        /// <param name="node"> The node to load the setting. </param>
        /// <param name="version"> Configuration version. </param>
        public RenameOutputRule(XElement node, int version)
            : base(node, version) {
        }

        #endregion
        #region Properties

        #region Instance

        /// <summary>
        /// 	Gets/Sets the rename target.
        ///  </summary>
        public RenameTargets Target { get; set; }

        /// <summary>
        /// 	Gets/Sets rename pattern.
        ///  </summary>
        public string Pattern { get; set; }

        #endregion

        #endregion Properties
        #region Methods

        #region Instance

        #region Methods (Public)

        /// <summary>
        /// Rewrites every alias after the first in each group to the group's first keyword in
        /// markup form, so later lookups only need the primary keyword. The alias is matched with
        /// its &lt;&lt; &gt;&gt; markers, case-insensitively. For example,
        /// "&lt;&lt;INDEX&gt;&gt;" becomes "&lt;&lt;counter&gt;&gt;". Groups with a single keyword
        /// are skipped because they have no aliases. A null or empty pattern is returned unchanged.
        /// </summary>
        public static string GetNormalizedPattern(string pattern) {
            if(string.IsNullOrEmpty(pattern))
                return pattern;
            string returnValue = pattern;
            // Only aliases are rewritten, and the primary keyword is inserted exactly as stored,
            // so "<<INDEX>>" becomes "<<counter>>" while "<<NAME>>" keeps its upper case, because
            // the primary keyword itself is never matched.
            foreach(var kvp in RenammingPatterns) {
                if(kvp.Value.Count != 1) {
                    for(var i = 1; i < kvp.Value.Count; i++)
                        returnValue = System.Text.RegularExpressions.Regex.Replace(returnValue, GetKeywordMarkup(kvp.Value[i]),
                            GetKeywordMarkup(kvp.Value[0]), System.Text.RegularExpressions.RegexOptions.IgnoreCase);
                }
            }
            return returnValue;
        }

        /// <summary>
        /// Adds the &lt;&lt; &gt;&gt; markers without escaping or changing case, e.g. "counter"
        /// gives "&lt;&lt;counter&gt;&gt;". Every other helper builds its search text through this
        /// method, so changing the markers here changes them everywhere.
        /// </summary>
        public static string GetKeywordMarkup(string keyword) {
            return string.Format("<<{0}>>", keyword);
        }

        /// <summary>
        /// Uses the first alias of the group, e.g. Extension gives "&lt;&lt;extension&gt;&gt;"
        /// rather than "&lt;&lt;ext&gt;&gt;".
        /// </summary>
        public static string GetPatternMarkup(RenamePatterns pattern) {
            return GetKeywordMarkup(RenammingPatterns[ pattern ].First());
        }

        /// <summary>
        /// Built from the primary keywords, so the result is
        /// "&lt;&lt;name&gt;&gt;.&lt;&lt;extension&gt;&gt;", which keeps the original file name.
        /// </summary>
        public static string GetDefaultRenamePattern() {
            return string.Format("{0}.{1}", GetKeywordMarkup(RenammingPatterns[ RenamePatterns.Name ].First()), GetKeywordMarkup(RenammingPatterns[ RenamePatterns.Extension ].First()));
        }

        /// <summary>
        /// Returns true only when the whole lower-cased pattern equals the format text below filled
        /// with one Name markup and one Extension markup. Each of the 2×2 alias pairs is tried, and
        /// nothing is trimmed, so any extra character gives false. Null or empty gives false.
        /// </summary>
        public static bool IsInvariantPattern(string pattern) {
            if(string.IsNullOrEmpty(pattern))
                return false;
            var text = "<<<{0}>>><<<{1}>>>";
            var o = pattern.ToLowerInvariant();
            foreach(var s in RenammingPatterns[ RenamePatterns.Name ])
                foreach(var e in RenammingPatterns[ RenamePatterns.Extension ])
                    if(o.Equals(string.Format(text, GetKeywordMarkup(s).ToLowerInvariant(), GetKeywordMarkup(e).ToLowerInvariant())))
                        return true;

            return false;
        }

        /// <summary>
        /// Counts how many mandatory groups appear, at most one hit per group thanks to the break;
        /// a single hit is enough. For example "&lt;&lt;date&gt;&gt;.jpg" finds neither Name nor
        /// Counter and fails, while "&lt;&lt;index&gt;&gt;_x" finds Counter and goes on to the
        /// character check.
        /// </summary>
        public static bool IsValidPattern(string pattern) {
            if(string.IsNullOrEmpty(pattern))
                return false;
            var p = pattern.ToLowerInvariant();
            var c = 0;
            foreach(var mp in MandatoryPatterns) {
                foreach(var d in RenammingPatterns[ mp ]) {
                    if(p.Contains(GetKeywordMarkup(d).ToLowerInvariant())) {
                        c++;
                        break;
                    }
                }
            }
            if(c == 0)
                return false;

            // This check runs on the original pattern, not the lower-cased copy, because invalid
            // characters do not depend on case. The <<keyword>> markups are left out, since their
            // brackets never reach the file name.
            var g = System.IO.Path.GetInvalidFileNameChars();
            // Strips every <<...>> markup, including unknown keywords, before testing, e.g.
            // "<<name>>?.jpg" leaves "?.jpg", and the '?' is an invalid file-name character on
            // Windows.
            var text = System.Text.RegularExpressions.Regex.Replace(pattern, "<<[^<>]*>>", "");
            for(var i = 0; i < g.Length; i++) {
                var t = g[ i ];
                if(text.Contains(t))
                    return false;
            }
            return true;
        }

        /// <summary>
        /// Replaces each markup found in text with the matching value for one file,
        /// case-insensitively; markups with no data are removed. It is one of the two resolvers of
        /// this table, the other being GetExampleRenameFor, which uses sample values.
        /// </summary>
        public static string GetResolvedString(string text, FileContextInfo fileContext) {
            if(string.IsNullOrEmpty(text))
                return text;
            // Text without "<<" cannot hold a markup, so it comes back as is and a null
            // fileContext is accepted in that case.
            if(!text.Contains("<<"))
                return text;
            if(fileContext == null)
                throw new Ixviro.Core.Exceptions.InvalidArgumentException("fileContext", "Value cannot be null.");

            // The presence test uses this copy of the input, taken once. A markup that shows up
            // only inside an inserted value is therefore replaced only if the same markup was also
            // in the input.
            var x = text.ToLowerInvariant();
            var returnValue = text;
            foreach(var rp in RenammingPatterns) {
                foreach(var p in rp.Value) {
                    if(!x.Contains(GetKeywordMarkup(p).ToLowerInvariant()))
                        continue;
                    // The replacement target is the whole markup, << >> markers included, as
                    // plain text for Regex (the markers are no Regex syntax).
                    var pp = GetKeywordMarkup(p);
                    // Stays null when the data is missing and then becomes an empty string at the
                    // replacement below, e.g. "<<width>>x<<height>>" for metadata without a size
                    // resolves to "x".
                    var v = default(string);
                    switch(rp.Key) {
                        case RenamePatterns.Name: {
                                // Takes the name from the metadata's original path, not from the
                                // current file, e.g. "C:\in\IMG_1.jpg" gives "IMG_1".
                                if(fileContext.File.MetaData != null && !string.IsNullOrEmpty(fileContext.File.MetaData.OriginalPath))
                                    v = Path.GetFileNameWithoutExtension(fileContext.File.MetaData.OriginalPath);
                            }
                            break;
                        case RenamePatterns.Extension: {
                                if(fileContext.File.MetaData != null && !string.IsNullOrEmpty(fileContext.File.MetaData.OriginalPath)) {
                                    // GetExtension returns ".jpg" for "IMG_1.jpg", and the leading
                                    // dot is dropped, so "<<name>>.<<ext>>" does not end up with
                                    // two dots.
                                    v = System.IO.Path.GetExtension(fileContext.File.MetaData.OriginalPath) ?? "";
                                    if(v.StartsWith("."))
                                        v = v.Substring(1);
                                }
                            }
                            break;
                        case RenamePatterns.Counter: {
                                // Plain decimal text with no padding, so index 7 gives "7", not
                                // "007".
                                v = fileContext.FileIndex.ToString();
                            }
                            break;
                        case RenamePatterns.Width: {
                                // A size is written only when the metadata implements
                                // ISizeableMetaData; the as-cast gives null otherwise.
                                var s = fileContext.File.MetaData as Ixviro.Media.Metadata.ISizeableMetaData;
                                if(s != null)
                                    v = s.Width.ToString();
                            }
                            break;
                        case RenamePatterns.Height: {
                                var s = fileContext.File.MetaData as Ixviro.Media.Metadata.ISizeableMetaData;
                                if(s != null)
                                    v = s.Height.ToString();
                            }
                            break;
                        case RenamePatterns.Author: {
                                v = fileContext.File.MetaData.GetProperty(Ixviro.Media.Metadata.MetaCommonProperties.Author);
                            }
                            break;
                        case RenamePatterns.DateTaken: {
                                // The parsed date is written as yyyy-MM-dd in the invariant
                                // culture. If it cannot be read as a date, the raw
                                // DateTaken property text is used instead.
                                var dt = fileContext.File.MetaData.GetDateProperty(Ixviro.Media.Metadata.MetaCommonProperties.DateTaken);
                                if(dt != null)
                                    v = dt.Value.ToString("yyyy-MM-dd", System.Globalization.CultureInfo.InvariantCulture);
                                else
                                    v = fileContext.File.MetaData.GetProperty(Ixviro.Media.Metadata.MetaCommonProperties.DateTaken);
                            }
                            break;
                        case RenamePatterns.TimeTaken: {
                                // The time is read from the DateTaken property. The hh format is
                                // the 12-hour clock with no AM/PM marker, so 14:05:09 gives
                                // "02-05-09"; when the time cannot be read, the raw DateTaken text
                                // is used instead.
                                var dt = fileContext.File.MetaData.GetTimeProperty(Ixviro.Media.Metadata.MetaCommonProperties.DateTaken);
                                if(dt != null)
                                    v = dt.Value.ToString("hh-mm-ss", System.Globalization.CultureInfo.InvariantCulture);
                                else
                                    v = fileContext.File.MetaData.GetProperty(Ixviro.Media.Metadata.MetaCommonProperties.DateTaken);
                            }
                            break;
                        case RenamePatterns.Copyright: {
                                v = fileContext.File.MetaData.GetProperty(Ixviro.Media.Metadata.MetaCommonProperties.Copyright);
                            }
                            break;
                        case RenamePatterns.Subject: {
                                v = fileContext.File.MetaData.GetProperty(Ixviro.Media.Metadata.MetaCommonProperties.Subject);
                            }
                            break;
                        case RenamePatterns.Title: {
                                v = fileContext.File.MetaData.GetProperty(Ixviro.Media.Metadata.MetaCommonProperties.Title);
                            }
                            break;
                        case RenamePatterns.GpsLatitude: {
                                // Latitude is the first space-separated token of the GPS
                                // location's text and longitude the last one, so a text with a
                                // single token gives the same value for both.
                                var gps = fileContext.File.MetaData.GetGpsLocation();
                                if(gps != null)
                                    v = gps.ToString().Split(' ').FirstOrDefault();
                            }
                            break;
                        case RenamePatterns.GpsLongitude: {
                                var gps = fileContext.File.MetaData.GetGpsLocation();
                                if(gps != null)
                                    v = gps.ToString().Split(' ').LastOrDefault();
                            }
                            break;
                        case RenamePatterns.Rating: {
                                v = fileContext.File.MetaData.GetProperty(Ixviro.Media.Metadata.MetaCommonProperties.Rating);
                            }
                            break;
                        case RenamePatterns.Camera: {
                                v = fileContext.File.MetaData.GetProperty(Ixviro.Media.Metadata.MetaCommonProperties.CameraModel);
                            }
                            break;
                        case RenamePatterns.Lens: {
                                v = fileContext.File.MetaData.GetProperty(Ixviro.Media.Metadata.MetaCommonProperties.Lens);
                            }
                            break;
                    }
                    // Replaces every occurrence of the markup, in any case, in the text built so
                    // far. Each alias is handled separately, so "<<name>>" and "<<filename>>" in
                    // one pattern both get the file name.
                    returnValue = System.Text.RegularExpressions.Regex.Replace(returnValue, pp, (v ?? ""), System.Text.RegularExpressions.RegexOptions.IgnoreCase);
                }
            }
            return returnValue;
        }

        /// <summary>
        /// True when any alias of the group appears, compared in lower case, e.g.
        /// "&lt;&lt;Index&gt;&gt;" counts for Counter. Null or empty gives false.
        /// </summary>
        public static bool ContainsPattern(string text, RenamePatterns pattern) {
            if(string.IsNullOrEmpty(text))
                return false;

            var x = text.ToLowerInvariant();
            foreach(var p in RenammingPatterns[ pattern ]) {
                var pp = GetKeywordMarkup(p).ToLowerInvariant();
                if(x.Contains(pp))
                    return true;
            }

            return false;
        }

        public static IList<RenamePatterns> ExtractPatterns(string text) {
            var returnValue = new System.Collections.Generic.List<RenamePatterns>();
            if(string.IsNullOrEmpty(text))
                return returnValue;

            // The result follows the enum declaration order, not the position in the text, and
            // holds each kind at most once, e.g. "<<ext>>_<<name>>_<<ext>>" gives [Name,
            // Extension].
            foreach(RenamePatterns rp in Enum.GetValues(typeof(RenamePatterns)))
                if(ContainsPattern(text, rp))
                    returnValue.Add(rp);
            return returnValue;
        }

        /// <summary>
        /// Resolves a pattern with sample data for a preview. The FileInfo constructor throws for a
        /// null or empty fileName, and only the Name and Extension parts of the path are used.
        /// </summary>
        public static string GetExampleRenameFor(string pattern, string fileName) {
            var info = new FileInfo(fileName);
            var returnValue = pattern ?? "";
            // Unlike GetResolvedString, every alias is replaced without a presence check, and no
            // metadata is read. For example "<<name>>_<<index>>.<<ext>>" with "photo.jpg" gives
            // "photo_1.jpg".
            foreach(var rp in RenammingPatterns)
                for(var i = 0; i < (rp.Value ?? new System.Collections.Generic.List<string>()).Count; i++) {
                    var p = rp.Value[ i ];
                    var pp = GetKeywordMarkup(p);
                    var v = default(string);
                    switch(rp.Key) {
                        case RenamePatterns.Name: {
                                // Every occurrence of the extension text within the name is
                                // removed, so "photo.jpg" gives "photo".
                                v = String.IsNullOrEmpty(info.Extension) ? info.Name : info.Name.Replace(info.Extension, "");
                            }
                            break;
                        case RenamePatterns.Extension: {
                                // Drops the leading dot, as GetResolvedString does, so ".jpg"
                                // gives "jpg".
                                v = String.IsNullOrEmpty(info.Extension) ? "" : info.Extension.Substring(1);
                            }
                            break;
                        case RenamePatterns.Counter: {
                                v = "1";
                            }
                            break;
                        case RenamePatterns.Width: {
                                v = "640";
                            }
                            break;
                        case RenamePatterns.Height: {
                                v = "480";
                            }
                            break;
                        case RenamePatterns.Author: {
                                v = "Author";
                            }
                            break;
                        case RenamePatterns.DateTaken: {
                                // Uses the current clock, so the preview text changes from one
                                // call to the next.
                                v = DateTime.Now.ToString(@"yyyy-MM-dd");
                            }
                            break;
                        case RenamePatterns.TimeTaken: {
                                v = DateTime.Now.ToString(@"hh-mm-ss");
                            }
                            break;
                        case RenamePatterns.Copyright: {
                                v = "Copyright";
                            }
                            break;
                        case RenamePatterns.Subject: {
                                v = "Subject";
                            }
                            break;
                        case RenamePatterns.Title: {
                                v = "Subject";
                            }
                            break;
                        case RenamePatterns.GpsLatitude: {
                                v = "37";
                            }
                            break;
                        case RenamePatterns.GpsLongitude: {
                                v = "-122";
                            }
                            break;
                        case RenamePatterns.Rating: {
                                v = "5";
                            }
                            break;
                        case RenamePatterns.Camera: {
                                v = "Canon EOS 700D";
                            }
                            break;
                        case RenamePatterns.Lens: {
                                v = "EF-S18-135mm f/3.5-5.6 IS STM";
                            }
                            break;
                    }
                    returnValue = System.Text.RegularExpressions.Regex.Replace(returnValue, pp, (v ?? ""), System.Text.RegularExpressions.RegexOptions.IgnoreCase);
                }
            return returnValue;
        }
        #endregion
        #endregion
        #endregion
        #region Nested Types

        /// <summary>
        /// Each member needs an entry in RenammingPatterns. ExtractPatterns walks all members
        /// through Enum.GetValues, and the declaration order here is the order of its result.
        /// </summary>
        public enum RenamePatterns {
            Name,
            Extension,
            Counter,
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
            Lens
        }

        /// <summary>
        /// Original is what loading uses when the target attribute is missing or empty.
        /// </summary>
        public enum RenameTargets {
            Original,
            New
        }

        #endregion
        protected override void LoadFromXmlNodeInternal(XElement node, int version) {
            #region Version

            #region Version 1

            XAttribute attr;
            // Set before the version check, so a missing or empty target attribute leaves
            // Original, and an unknown version throws with Target already reset.
            this.Target = RenameOutputRule.RenameTargets.Original;
            if(version == 1) {
                attr = node.Attribute("target");
                if(attr != null && !string.IsNullOrEmpty(attr.Value))
                    this.Target = Ixviro.Core.ConvertionExtensions.ConvertTo<RenameTargets>((attr.Value));
                // Value joins all text content of the element, CDATA included, so the pattern
                // written by saving is read back unchanged.
                this.Pattern = (node.Value) ?? string.Empty;
            }

            #endregion

            #region Version None

            else
                throw new Ixviro.Core.Exceptions.InvalidArgumentException("version", string.Format("No such configuration version: {0}", version));

            #endregion

            #endregion
        }

        protected override XElement SaveToXmlNodeInternal(int version) {
            #region Version

            #region Version 1
            if(version == 1) {
                // The pattern is stored as CDATA, so its << >> markers appear literally in the XML
                // file instead of being escaped; a null pattern is saved as empty.
                return new XElement("outputRenamer", new object[]{new XAttribute("target", this.Target.ToString()), new XCData((this.Pattern) ?? "")});
            }

            #endregion

            #region Version Not Defined

            else
                throw new Ixviro.Core.Exceptions.InvalidArgumentException("version", string.Format("No such configuration version: {0}", version));

            #endregion

            #endregion
        }

        /// <summary>
        /// Pairs one file's metadata with its position in the batch; GetResolvedString reads the
        /// metadata for most keywords and FileIndex for the counter.
        /// </summary>
        public class FileContextInfo {
            #region Instance

            #region Properties (Public)

            public EngineFileMetaInfo File { get; private set; }

            public long FileIndex { get; set; }

            #endregion Properties

            #region Constructors (Public)

            /// <summary>
            /// The file is required and can only be set here; FileIndex may be changed later and is
            /// read each time a counter is resolved.
            /// </summary>
            public FileContextInfo(EngineFileMetaInfo file, long index) {
                if(file == null)
                    throw new Ixviro.Core.Exceptions.InvalidArgumentException("file", "Value cannot be null.");

                this.File = file;
                this.FileIndex = index;
            }
            #endregion Constructors

            #endregion Instance
        }
    }
}
