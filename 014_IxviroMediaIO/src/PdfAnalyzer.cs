/*
 * Reads a PDF stream as raw bytes to get the header version, the page count of the page tree and
 * the box of each page, then derives a media size from the first box. Parse runs in both
 * constructors and rewinds the stream itself before each scan, using the base class's positioning
 * and byte reads. The getters run Parse again while _parsed is false. Any failure other than
 * InvalidFileFormatException comes out as a WrappedErrorException.
 */
using Ixviro.Media.Interfaces;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Text;
using Ixviro.Core.Enums;
using Ixviro.Core.Exceptions;

// ReSharper disable once CheckNamespace
namespace Ixviro.Media.IO
{
    public class PdfAnalyzer : FileAnalyzer, ISizableFileAnalyzer
    {
        /// <summary>
        /// Set only as the last step of a successful Parse, so after a failed parse the getters try
        /// it again.
        /// </summary>
        private bool _parsed;
        private int _pageCount;
        private string _version;
        private Size _size;

        public int PageCount
        {
            get
            {
                if (!_parsed)
                    Parse();

                return _pageCount;
            }
            protected set => _pageCount = value;
        }

        public string Version
        {
            get
            {
                if (!_parsed)
                    Parse();

                return _version;
            }
            protected set => _version = value;
        }

        public Size MediaSize
        {
            get
            {
                if (!_parsed)
                    Parse();

                return _size;
            }
            protected set => _size = value;
        }

        /// <summary>
        /// Filled by Parse in stream order, with at most one rectangle per counted page.
        /// </summary>
        public IList<Rectangle> DocumentBoxes => _documentBoxes;

        private readonly IList<Rectangle> _documentBoxes = new List<Rectangle>();

        public PdfAnalyzer(Stream stream) : base(stream, FileFormat.Get(FileFormats.Pdf))
        {
            Parse();
        }

        public PdfAnalyzer(Stream stream, FileInfo info)
            : base(stream, FileFormat.Get(FileFormats.Pdf), info)
        {
            Parse();
        }

        private void Parse()
        {
            try
            {
                GoToStreamBeginning();
                var sample = string.Empty;
                MoveTo(5);
                // The version text is the three bytes that follow the first five bytes of the
                // stream.
                _version = Encoding.Default.GetString(new[] { ReadByte(), ReadByte(), ReadByte() });

                // The page count is the /Count of the page tree, after its "/Type /Pages", read up to
                // the next "/", line end or ">". Past the end ReadByte gives 0, which ends the read,
                // and the empty count fails to parse.
                GoToLocation("/Type /Page");
                GoToLocation("/Count");
                MoveTo(1);
                var end = ReadByte();
                while (end != 47 && end != 10 && end != 62 && end != 0)
                {
                    sample = sample + Encoding.Default.GetString(new[] { end });
                    end = ReadByte();
                }

                // int.Parse uses the current culture and allows spaces around the number, so " 12
                // " gives 12. An empty or non-numeric sample throws and is wrapped below.
                _pageCount = int.Parse(sample);

                // Rewinds so the box search starts from the top of the stream and not from the
                // position after /Count.
                GoToStreamBeginning();
                var index = 0;
                // Clearing keeps a repeated Parse from adding a second set of boxes.
                if (DocumentBoxes.Count > 0)
                    DocumentBoxes.Clear();

                // Adds one box per counted page. Each pass searches for the next "/MediaBox" from
                // wherever the previous pass stopped; pages that inherit their box have none.
                while (index < _pageCount && GoToLocation("/MediaBox"))
                {
                    // Collects bytes until byte 93 or until a 0 from the end of the stream.
                    var content = "";
                    end = ReadByte();
                    while (end != 93 && end != 0)
                    {
                        content = content + Encoding.Default.GetString(new[] { end });
                        end = ReadByte();
                    }

                    // Appends the stop byte as well, so the bracket search below sees the text
                    // together with its terminator.
                    content = content + Encoding.Default.GetString(new[] { end });
                    // Keeps the text between the brackets.
                    content = content.Substring(content.IndexOf("[") + 1, content.IndexOf("]") - content.IndexOf("[") - 1);

                    string[] boxValues = content.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                    var i = 0;
                    while (i < boxValues.Length)
                    {
                        if (boxValues[i].EndsWith("_R"))
                            boxValues[i] += "_R";
                        ++i;
                    }

                    // The first four numbers are parsed with the invariant culture, floored and
                    // used as X, Y, Width and Height in that order, so [0 0 595.28 841.89] gives
                    // Rectangle(0, 0, 595, 841). Fewer than four numbers throws.
                    DocumentBoxes.Add(new Rectangle((int)Math.Floor(double.Parse(boxValues[0],
                        CultureInfo.InvariantCulture)), (int)Math.Floor(double.Parse(boxValues[1],
                            CultureInfo.InvariantCulture)),
                        (int)Math.Floor(double.Parse(boxValues[2], CultureInfo.InvariantCulture)),
                        (int)Math.Floor(double.Parse(boxValues[3],
                            CultureInfo.InvariantCulture))));
                    index++;
                }

                // The size is X+Width by Y+Height of the first box, so a box [10 20 100 200] gives
                // 110 by 220. If no box was found, DocumentBoxes[0] throws and the exception is
                // wrapped.
                _size = new Size(DocumentBoxes[0].X + DocumentBoxes[0].Width,
                    DocumentBoxes[0].Y + DocumentBoxes[0].Height);
                _parsed = true;
            }
            catch (InvalidFileFormatException)
            {
                // Format errors keep their own type. Every other exception is wrapped with code
                // GUE_061 and the original exception as its cause.
                throw;
            }
            catch (Exception ex)
            {
                throw new WrappedErrorException("GUE_061", "", ex);
            }
        }

        /// <summary>
        /// Goes through MediaSize, so Parse runs here if it has not yet succeeded.
        /// </summary>
        public Size GetSize()
        {
            return MediaSize;
        }

        /// <summary>
        /// Encodes the search text with Encoding.Default and passes it to the byte overload, whose
        /// bool result ends the box loop in Parse.
        /// </summary>
        private bool GoToLocation(string s)
        {
            return GoToLocation(Encoding.Default.GetBytes(s));
        }
    }
}
