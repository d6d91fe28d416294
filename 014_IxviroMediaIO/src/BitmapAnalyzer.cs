using System.Drawing;
using System.IO;
using Ixviro.Core.Enums;

namespace Ixviro.Media.IO
{
    /// <summary>
    /// Bitmap dosyaları içerisindeki veri bloklarını okuyup analiz etmeye yarayan sınıfı temsil eder
    /// </summary>
    public class BitmapAnalyzer : ImageFileAnalyzer
    {
        /// <summary>
        /// Yeni bir BitmapAnalyzer oluşturur
        /// </summary>
        /// <param name="stream">Dosya akışı</param>
        public BitmapAnalyzer(Stream stream)
            : base(stream, GetFormat(FileFormats.Bitmap))
        { }
        /// <summary>
        /// Önceki oluşturcuyla eşdeğerlidir,
        /// <para>Ayrıca, dosya hakkında bilgiyi kaydeder</para>
        /// </summary>
        public BitmapAnalyzer(Stream stream, FileInfo info)
            : base(stream, GetFormat(FileFormats.Bitmap), info)
        { }
        /// <summary>
        /// Fiziksel boyutu çözümleme ve okuma işlemleri sonucunda verir
        /// </summary>
        public override Size GetSize()
        {
            // Rewinding first makes offset 18 count from the start of the file, whatever earlier
            // reads left the position at.
            GoToStreamBeginning();
            // In a BMP file the 14-byte file header and the 4-byte info-header size come first, so
            // the width starts at byte 18.
            MoveTo(18);

            // Width and height are adjacent 32-bit fields, so their read order must stay width
            // then height.
            int width = ReadInt32();
            int height = System.Math.Abs(ReadInt32());

            // Under the BMP format a negative height marks a top-down bitmap, so the absolute value
            // is used.
            return new Size(width, height);
        }
        /// <summary>
        /// Belirtilen dosya türüne ait biçim bilgisini verir
        /// </summary>
        internal static FileFormat GetFormat(FileFormats format)
        {
            return FileFormat.Get(format);
        }
    }
}
