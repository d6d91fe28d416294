/*
 * Reads values from a stream that the base constructor has already matched against the FLV
 * signature. Both constructors call Calculate at once, and the Version getter runs it again only
 * if no earlier run finished.
 */
using System;
using System.IO;
using System.Text;
using Ixviro.Core.Enums;
using Ixviro.Core.Exceptions;

namespace Ixviro.Media.IO
{
    /// <summary>
    /// Flash Video Analyzer
    /// </summary>
    public class FlvAnalyzer: FileAnalyzer
    {
        /// <summary>
        /// Set at the end of a Calculate run that threw nothing.
        /// </summary>
        private Boolean _haveCalculated;
        private Int32 _version;

        /// <summary>
        /// Initializes a new FlvAnalyzer
        /// </summary>
        /// <param name="stream"></param>
        public FlvAnalyzer(Stream stream)
            : base(stream, FileFormat.Get(FileFormats.Flv))  {
            Calculate();
        }

        /// <summary>
        /// Initializes a new FlvAnalyzer
        /// </summary>
        /// <param name="stream"></param>
        /// <param name="info">The info.</param>
        public FlvAnalyzer(Stream stream, FileInfo info)
            : base(stream, FileFormat.Get(FileFormats.Flv), info){
            Calculate();
        }

        /// <summary>
        /// Gets version
        /// </summary>
        public Int32 Version {
            get {
                if (!_haveCalculated)
                    Calculate();
                return _version;
            }
            protected set { _version = value; }
        }

        private void Calculate()
        {
            try
            {
                GoToStreamBeginning();

                // Skips the three signature bytes, so the version comes from offset 3. ReadByte
                // yields 0 at end of stream.
                MoveTo(3);
                _version = ReadByte();

                // Skips offset 4 and reads offsets 5 to 8, leaving the stream at offset 9. The
                // value read is not kept.
                MoveTo(1);
                ReadUInt32();

                GoToStreamBeginning();
                // A search consumes the stream up to its match or to the end, so each one is
                // preceded by a rewind to offset 0.
                if (GoToText(@"onTextData"))
                {
                    GoToStreamBeginning();
                    // xml
                    GoToText(@"<tt xmlns");
                    GoToStreamBeginning();
                    // smi
                    GoToText(@"<SAMI>");
                    GoToStreamBeginning();
                    // smi
                    GoToText(@"<sami>");
                    GoToStreamBeginning();
                    // captionxl
                    GoToText(@"<Cap CaptionID");
                    GoToStreamBeginning();
                    // captionxl
                    GoToText(@"<fontstyle");
                    GoToStreamBeginning();
                    // qt gen
                    GoToText(@"<text");
                }

                _haveCalculated = true;
            }
            catch (InvalidFileFormatException)
            {
                throw;
            }
            catch (Exception ex)
            {
                throw new WrappedErrorException("stream", Resources.Messages.ex_KeepRunningException, ex);
            }
        }

        /// <summary>
        /// Looks for the UTF-8 bytes of text. On a match the stream is left just past them;
        /// otherwise it is left at the end.
        /// </summary>
        private bool GoToText(string text)
        {
            return GoToLocation(Encoding.UTF8.GetBytes(text));
        }
    }
}
