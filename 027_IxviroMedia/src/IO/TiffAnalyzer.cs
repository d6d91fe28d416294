/*
 * Sets the byte order of a TIFF stream from its first byte. GetSize rewinds, then forces
 * little-endian encoding on FormatInfo when that byte is 0x49 and big-endian for any other value.
 */
using System;
using System.IO;
using System.Drawing;
using Ixviro.Core.Enums;
using Ixviro.Core.Exceptions;

namespace Ixviro.Media.IO
{
    public class TiffAnalyzer : ImageFileAnalyzer
    {
        #region Constructors

        public TiffAnalyzer(Stream stream) : base(stream, FileFormat.Get(FileFormats.TIF)) { }

        public TiffAnalyzer(Stream stream, FileInfo info) : base(stream, FileFormat.Get(FileFormats.TIF), info) { }

        #endregion

        #region Public Methods

        public override Size GetSize()
        {
            GoToStreamBeginning();
            
            FormatInfo.ForceByteEncoding((ReadByte() == 0x49) ? ByteEncodings.LittleEndian : ByteEncodings.BigEndian);

            throw new NotImplementedException(GLanguage.Tools.GetSentence("Msg.ClassNotFullyImplemented"));
        }

        #endregion
    }
}
