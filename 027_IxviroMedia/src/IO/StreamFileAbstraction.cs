using System.IO;

namespace Ixviro.Media.IO
{
    /// <summary>
    /// Hands an analyzer's open stream to TagLib#. The stream stays the analyzer's: TagLib# reads
    /// it and never closes it.
    /// </summary>
    internal class StreamFileAbstraction : TagLib.File.IFileAbstraction
    {
        private readonly Stream _stream;

        public StreamFileAbstraction(string name, Stream stream)
        {
            Name = name;
            _stream = stream;
        }

        public string Name { get; private set; }

        public Stream ReadStream { get { return _stream; } }

        public Stream WriteStream { get { return _stream; } }

        public void CloseStream(Stream stream)
        {
        }
    }
}
