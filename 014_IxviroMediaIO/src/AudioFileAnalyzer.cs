using System.IO;
using Ixviro.Core.Enums;

namespace Ixviro.Media.IO
{
    /// <summary>
    /// Ses dosyaları içerisindeki veri bloklarını okuyup analiz etmeye yarayan sınıfı temsil eder
    /// </summary>
    public abstract class AudioFileAnalyzer : FileAnalyzer, IAnimatedFileAnalyzer
    {
        /// <summary>
        /// Sesin okunup bitirilmesi için gereken süreyi verir
        /// </summary>
        public abstract long GetDuration();
        /// <summary>
        /// Sesin okunup bitmesi gereken süreyi alır
        /// </summary>
        public long Duration
        {
            // Each read calls GetDuration again, so a subclass that parses the stream for it
            // repeats that work every time.
            get { return GetDuration(); }
        }
        /// <summary>
        /// Yeni bir AudioFileAnalyzer oluşturur
        /// </summary>
        /// <param name="stream">Dosya akışı</param>
        /// <param name="format">Beklenen dosya türü</param>
        public AudioFileAnalyzer(Stream stream, FileFormat format)
            : base(stream, format)
        { }
        /// <summary>
        /// Ses analizi yapan sınıfı belirtilen bilgilerle başlatır
        /// </summary>
        /// <param name="stream">Dosya akışı</param>
        /// <param name="format">Beklenen dosya türü</param>
        /// <param name="info">Dosya bilgisi</param>
        public AudioFileAnalyzer(Stream stream, FileFormat format, FileInfo info)
            : base(stream, format, info)
        { }
    }
}
