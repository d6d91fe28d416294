using System;
using System.Drawing;
using System.IO;
using System.Reflection;
using System.Reflection.Emit;
using System.Text;
using Ixviro.Core.Enums;
using Ixviro.Core.Exceptions;
using Ixviro.Media.Interfaces;
using Ixviro.Media.IO;
using Xunit;

namespace Ixviro.Media.Tests
{
    // The analyzers read headers through streams only. FileMetaDataParser and FileMetaData are
    // not run here: they load WPF imaging (PresentationCore's BitmapDecoder), which Mono does not
    // have and the colours' stand-in does not give.
    public class AnalyzerTests
    {
        [Theory]
        [InlineData("png", FileFormats.Png, typeof(PngAnalyzer))]
        [InlineData("jpeg", FileFormats.Jpeg, typeof(JpegAnalyzer))]
        [InlineData("gif", FileFormats.Gif, typeof(GifAnalyzer))]
        [InlineData("bmp", FileFormats.Bitmap, typeof(BitmapAnalyzer))]
        public void ImageIsRecognisedAndSized(string kind, FileFormats format, Type analyzerType)
        {
            var bytes = kind == "png" ? MediaFiles.Png(300, 200)
                      : kind == "jpeg" ? MediaFiles.Jpeg(300, 200)
                      : kind == "gif" ? MediaFiles.Gif(300, 200)
                      : MediaFiles.Bmp(300, 200);

            var analyzer = FileAnalyzer.GetFileAnalyzerFromStream(new MemoryStream(bytes));

            Assert.IsType(analyzerType, analyzer);
            Assert.Equal(format, analyzer.FormatInfo.Format);
            Assert.Equal(MediaTypes.Image, analyzer.FormatInfo.MediaType);
            Assert.Equal(new Size(300, 200), ((ISizableFileAnalyzer)analyzer).MediaSize);
        }

        [Fact]
        public void TopDownBitmapGivesItsPixelHeight()
        {
            // A negative height in the header marks rows stored top-down.
            Assert.Equal(new Size(300, 200), new BitmapAnalyzer(new MemoryStream(MediaFiles.Bmp(300, -200))).GetSize());
        }

        [Fact]
        public void TiffIsRecognisedButItsSizeIsNotRead()
        {
            var stream = new MemoryStream(MediaFiles.Tiff());

            Assert.Equal(FileFormats.Tiff, FileAnalyzer.GetFileFormatFromStream(stream).Format);
            Assert.Throws<NotImplementedException>(() => new TiffAnalyzer(stream).GetSize());
        }

        [Fact]
        public void XapIsFoundThroughItsZipBaseAndReadsItsManifest()
        {
            var manifest = "<Deployment RuntimeVersion=\"5.1.50918.0\" EntryPointAssembly=\"App\" EntryPointType=\"App.Main\" />";
            var xap = new MemoryStream(MediaFiles.Zip("AppManifest.xaml", manifest));
            var zip = new MemoryStream(MediaFiles.Zip("readme.txt", "plain archive"));

            var analyzer = Assert.IsType<XapAnalyzer>(FileAnalyzer.GetFileAnalyzerFromStream(xap));
            Assert.Equal("5.1.50918.0", analyzer.RuntimeVersion);
            Assert.Equal("App", analyzer.EntryPointAssembly);
            Assert.Equal("App.Main", analyzer.EntryPointType);
            Assert.Equal(FileFormats.Zip, FileAnalyzer.GetFileFormatFromStream(zip).Format);
        }

        [Theory]
        [InlineData(false, 24f)]
        [InlineData(true, 24f)]
        [InlineData(false, 29.5f)]
        public void SwfHeaderGivesStageSizeFrameRateAndFrameCount(bool compressed, float rate)
        {
            var stream = new MemoryStream(MediaFiles.Swf(compressed, 550, 400, rate, 120));

            var analyzer = Assert.IsType<SwfAnalyzer>(FileAnalyzer.GetFileAnalyzerFromStream(stream));

            Assert.Equal(compressed, analyzer.IsCompressed);
            Assert.Equal(10, analyzer.RuntimeVersion);
            Assert.Equal(new Size(550, 400), analyzer.MediaSize);
            Assert.Equal(rate, analyzer.FrameRate);
            Assert.Equal(120, analyzer.FrameCount);
        }

        [Fact]
        public void Mp3TagsAreRead()
        {
            var path = MediaFiles.Mp3("Song", "Record", "Singer");
            try
            {
                using (var stream = File.OpenRead(path))
                {
                    var analyzer = Assert.IsType<Mp3Analyzer>(FileAnalyzer.GetFileAnalyzerFromStream(stream, new FileInfo(path)));

                    Assert.Equal("Song", analyzer.Title);
                    Assert.Equal("Record", analyzer.AlbumName);
                    Assert.Equal(new[] { "Singer" }, analyzer.Artists);
                    Assert.Equal(44100, analyzer.AudioSampleRate);
                    Assert.True(analyzer.Duration > 0);
                }
            }
            finally
            {
                File.Delete(path);
            }
        }

        [Fact]
        public void PdfIsRecognisedAsADocumentAndItsPagesCounted()
        {
            var analyzer = (PdfAnalyzer)FileAnalyzer.GetFileAnalyzerFromStream(new MemoryStream(MediaFiles.Pdf()));

            Assert.Equal(FileFormats.Pdf, analyzer.FormatInfo.Format);
            Assert.Equal(MediaTypes.Document, analyzer.FormatInfo.MediaType);
            Assert.Equal("1.4", analyzer.Version);
            Assert.Equal(2, analyzer.PageCount);
            Assert.Equal(new Size(612, 792), analyzer.MediaSize);
            Assert.Equal(new Rectangle(0, 0, 595, 841), analyzer.DocumentBoxes[1]);
            // A PDF without a page tree ends the search at the end of the stream and takes the
            // analyzer's wrapped error.
            Assert.Throws<WrappedErrorException>(() => new PdfAnalyzer(new MemoryStream(MediaFiles.Pdf(false))));
        }

        [Fact]
        public void SearchDoesNotStopAtAKeyThatDiffersInItsLastByte()
        {
            // "/Coun 9" shares all but the last byte of "/Count"; the page count is the 1 after it.
            var pdf = Encoding.ASCII.GetBytes("%PDF-1.4\n1 0 obj << /Type /Pages /Coun 9 /Count 1 /Kids [2 0 R] >> endobj\n" +
                "2 0 obj << /Type /Page /MediaBox [0 0 612 792] >> endobj\n%%EOF\n");

            Assert.Equal(1, new PdfAnalyzer(new MemoryStream(pdf)).PageCount);
        }

        [Fact]
        public void WmvDurationIsThePlayDurationLessThePreroll()
        {
            // 60 s of play (in 100-ns units) with a 3000 ms preroll.
            var analyzer = Assert.IsType<WmvAnalyzer>(FileAnalyzer.GetFileAnalyzerFromStream(new MemoryStream(MediaFiles.Wmv(600000000, 3000))));

            Assert.Equal(57000, analyzer.Duration);
            Assert.Equal(57000, analyzer.GetDuration());
        }

        [Fact]
        public void BrokenOrForeignStreamsTakeTheErrorPath()
        {
            var garbage = new MemoryStream(new byte[] { 1, 2, 3, 4, 5, 6, 7, 8, 9, 10 });

            Assert.Null(FileAnalyzer.GetFileAnalyzerFromStream(garbage));
            Assert.Throws<InvalidArgumentException>(() => new PngAnalyzer(garbage));
            Assert.Throws<InvalidArgumentException>(() => FileAnalyzer.GetFileFormatFromStream(null));
        }

        [Fact]
        public void SavedResourceReplacesALongerExistingFile()
        {
            // An assembly whose only manifest resource is a PNG; the target file is longer than it.
            var dir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"))).FullName;
            var png = MediaFiles.Png(30, 20);
            var builder = AppDomain.CurrentDomain.DefineDynamicAssembly(new AssemblyName("Res"), AssemblyBuilderAccess.Save, dir);
            builder.DefineDynamicModule("Res.dll", "Res.dll").DefineManifestResource("logo.png", new MemoryStream(png), ResourceAttributes.Public);
            builder.Save("Res.dll");
            var target = Path.Combine(dir, "logo.png");
            File.WriteAllBytes(target, new byte[png.Length * 2]);

            using (var extractor = new ResourceExtractor(Path.Combine(dir, "Res.dll")))
                Assert.True(extractor.SaveResourceByName(Assert.Single(extractor.Resources.Names), target));

            Assert.Equal(png, File.ReadAllBytes(target));
        }
    }
}
