/*
 * Unit tests for Ixviro.Core helpers: version parsing and ordering, text conversion with a
 * default, path kinds and resolution, IP allow rules, size units, HTML error descriptions, IIS log
 * parsing, sentence casing, URL query merging and the async helper's wait handle. Each test builds
 * its inputs inline and shares no state with the others.
 */
using Ixviro.Core.Data;
using Ixviro.Core.Enums;
using Ixviro.Core.Exceptions;
using Xunit;

namespace Ixviro.Core.Tests
{
    public class CoreRulesTests
    {
        [Fact]
        public void VersionParsesAndOrdersByItsMostSignificantPart()
        {
            // Only the first three parts are kept, so the fourth part, 4, is dropped.
            var v = ShortVersionInfo.FromVersion("2.10.3.4");
            Assert.Equal(new[] { 2, 10, 3 }, new[] { v.MajorVersion, v.MinorVersion, v.RevisionVersion });

            Assert.True(ShortVersionInfo.FromVersion("2.9.9") < v);
            // The sign of CompareTo gives the direction and its size names the first differing
            // part. -2 means a lower minor part (9 < 10); 3 means a higher major part (3 > 2).
            Assert.Equal(-2, ShortVersionInfo.FromVersion("2.9.9").CompareTo(v));
            Assert.Equal(3, ShortVersionInfo.FromVersion("3.0.0").CompareTo(v));
            // Equality also ignores the dropped fourth part, so 2.10.3 equals 2.10.3.4.
            Assert.True(ShortVersionInfo.FromVersion("2.10.3") == v);

            // Text with fewer than three parts is rejected, and so is null.
            Assert.Throws<InvalidArgumentException>(() => ShortVersionInfo.FromVersion("2.10"));
            Assert.Throws<InvalidArgumentException>(() => ShortVersionInfo.FromVersion((string)null));
        }

        [Fact]
        public void ConvertToFallsBackToTheDefaultOnBadText()
        {
            // Parsable text converts. Otherwise the given default comes back instead of an
            // exception, for numbers and enum names alike.
            Assert.Equal(42, "42".ConvertTo(0));
            Assert.Equal(7, "x42".ConvertTo(7));
            Assert.Equal(FileFormats.Pdf, "Pdf".ConvertTo(FileFormats.Undefined));
            Assert.Equal(FileFormats.Undefined, "NoSuchFormat".ConvertTo(FileFormats.Undefined));
        }

        [Fact]
        public void PathKindIsRecognisedAndRelativePathsResolveAgainstAFolder()
        {
            var absolute = DirectoryPathInfo.GetFromPath(@"C:\photos\2020");
            Assert.Equal(PathTypes.Absolute, absolute.PathType);
            // Drive keeps its trailing backslash: C:\ from C:\photos\2020.
            Assert.Equal(@"C:\", ((DirectoryPathInfoAbsolute)absolute).Drive);

            Assert.Equal(PathTypes.Network, DirectoryPathInfo.GetFromPath(@"\\server\share").PathType);

            var relative = DirectoryPathInfo.GetFromPath(@"..\out");
            Assert.Equal(PathTypes.Relative, relative.PathType);
            // ".." steps up from 2020 to photos. The result uses forward slashes and ends with a
            // slash.
            Assert.Equal("C:/photos/out/", relative.GetResolvedPath(@"C:\photos\2020"));

            // A pipe makes the path invalid, and the parser returns null instead of throwing.
            Assert.Null(DirectoryPathInfo.GetFromPath("C:\\a|b"));
        }

        [Fact]
        public void IpRuleSetAllowsOnlyListedAddressesAndRanges()
        {
            // Entries are separated by ';', a trailing empty entry is accepted, and a dash gives a
            // range between two addresses.
            var rules = new IPRuleSet("10.0.0.1;192.168.1.10-192.168.1.20;");

            Assert.True(rules.IsValidIp(new IP("10.0.0.1")));
            Assert.True(rules.IsValidIp(new IP("192.168.1.15")));
            // .15 lies inside the range .10 to .20, while .21 is one past its upper end.
            Assert.False(rules.IsValidIp(new IP("192.168.1.21")));
            // A set with no rules accepts this address, which no rule lists.
            Assert.True(new IPRuleSet().IsValidIp(new IP("1.2.3.4")));

            // An octet of 300 is out of range, so the constructor throws.
            Assert.Throws<WrappedErrorException>(() => new IPRuleSet("10.0.0.300"));
        }

        [Fact]
        public void SizesAreAdjustedToTheNearestUnit()
        {
            // 1536 KB / 1024 = 1.5 gives megabytes. Below, 0.5 KB × 1024 = 512 gives bytes.
            var info = 1536.0.GetAdjustedSize(WeightUnits.KiloByte);
            Assert.Equal(WeightUnits.MegaByte, info.Unit);
            Assert.Equal(1.5, info.Weight);

            var small = 0.5.GetAdjustedSize(WeightUnits.KiloByte);
            Assert.Equal(WeightUnits.Byte, small.Unit);
            Assert.Equal(512, small.Weight);

            // The long overload takes bytes, so 1536 bytes formats as 1.5 KB, with the invariant
            // culture's period.
            Assert.Equal("1.5 KB", 1536L.GetFormatedSize(System.Globalization.CultureInfo.InvariantCulture));
        }

        [Fact]
        public void ErrorDescriptionIsHtmlEncodedAndNestsInnerErrors()
        {
            var inner = new System.InvalidOperationException("inner cause");
            inner.Data["file"] = "a&b.jpg";
            var error = new WrappedErrorException("E01", "outer", inner);

            // The description puts the outer error before its inner one, and Data entries become
            // table rows with HTML-encoded values, so & becomes &amp;.
            string html = error.GetHtmlFormatedDescription();

            Assert.Contains("<td>Code</td><td>E01</td>", html);
            Assert.Contains("<td>file</td><td>a&amp;b.jpg</td>", html);
            Assert.True(html.IndexOf("outer") < html.IndexOf("inner cause"));
        }

        [Fact]
        public void IisLogHeaderWithCookieColumnsIsParsed()
        {
            // The #Fields header sets the column order, including cs(Cookie). Values in the line
            // are read in that order, so id=7 is the cookie and 200 is the status.
            var fields = new Ixviro.Core.IIS.LogIISFields("#Fields: date time s-ip cs-method cs-uri-stem cs-uri-query s-port cs-username c-ip cs(User-Agent) cs(Cookie) cs(Referer) sc-status sc-win32-status sc-bytes cs-bytes");
            var line = new Ixviro.Core.IIS.LogIISLine(fields, "2012-03-04 13:05:09 10.0.0.1 GET /index.htm - 80 - 10.0.0.2 Mozilla/5.0 id=7 - 200 0 512 128");

            Assert.Equal("id=7", line.Cookie);
            Assert.Equal(200, line.HttpStatus);
        }

        [Fact]
        public void SentenceCaseKeepsThePeriodsAndCapitalisesEachSentence()
        {
            // Every word is lowercased, then the first letter of each sentence is capitalised, so
            // WORLD becomes world and the periods stay.
            Assert.Equal("Hello world. This is fine.", "hello WORLD. this is fine.".ToSentenceCase());
        }

        [Fact]
        public void IpRuleSetKeepsItsRulesWhenANewListHasABadEntry()
        {
            var set = new IPRuleSet("10.0.0.1");

            Assert.Throws<WrappedErrorException>(() => set.Set("10.0.0.2;10.0.0"));

            Assert.True(set.IsValidIp(new IP("10.0.0.1")));
            Assert.False(set.IsValidIp(new IP("10.0.0.2")));
        }

        [Fact]
        public void UrlMergesTheKeyedItemsOfAQueryWithAKeylessOne()
        {
            var query = new System.Collections.Specialized.NameValueCollection { { null, "flag" }, { "y", "2" } };

            // The entry with a null key is dropped, and y=2 is appended after the existing x=1,
            // before the #top fragment.
            Assert.Equal("http://a/b?x=1&y=2#top", UrlBuilder.GetUrl("http://a/b?x=1#top", query));
        }

        [Fact]
        public void AsyncEventCanStillBeWaitedOnAfterTheCallbackRan()
        {
            using (var called = new System.Threading.ManualResetEvent(false))
            {
                // StartAsync runs the function, then passes its result to the callback, and
                // returns a wait handle for the completion.
                var done = AsyncManager.StartAsync<string>(() => "result", result => called.Set());

                Assert.True(called.WaitOne(5000));
                // The pause lets the background work finish after the callback. The returned
                // handle must still report completion after that.
                System.Threading.Thread.Sleep(200);
                Assert.True(done.WaitOne(1000));
            }
        }
    }
}
