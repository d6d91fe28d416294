using System.IO;

namespace Ixviro.Media.IO
{
    /// <summary>
    /// Reads the little-endian fields of a Shockwave Flash header. BaseStream can be switched to
    /// an inflating stream once the uncompressed part (signature, version, length) is read.
    /// </summary>
    public class SwfReader
    {
        public SwfReader(Stream stream)
        {
            BaseStream = stream;
        }

        public Stream BaseStream { get; set; }

        /// <summary>
        /// Reads one byte; past the end of the data this throws.
        /// </summary>
        public byte Read()
        {
            int value = BaseStream.ReadByte();
            if (value == -1)
                throw new EndOfStreamException();
            return (byte)value;
        }

        public byte[] Read(int count)
        {
            var bytes = new byte[count];
            for (int index = 0; index < count; index++)
                bytes[index] = Read();
            return bytes;
        }

        public ushort ReadUInt16()
        {
            return (ushort)(Read() | (Read() << 8));
        }

        /// <summary>
        /// The header's file length: the size of the whole file once uncompressed.
        /// </summary>
        public uint ReadFileLength()
        {
            return (uint)(Read() | (Read() << 8) | (Read() << 16) | (Read() << 24));
        }
    }

    /// <summary>
    /// Reads bit fields, most significant bit first, from the bytes of a SwfReader.
    /// </summary>
    public class BitReader
    {
        private readonly SwfReader _reader;
        private int _current;
        private int _bitsLeft;

        public BitReader(SwfReader reader)
        {
            _reader = reader;
        }

        /// <summary>
        /// An unsigned field of the given number of bits.
        /// </summary>
        public uint ReadUnsigned(int bitCount)
        {
            uint value = 0;
            for (int bit = 0; bit < bitCount; bit++)
            {
                if (_bitsLeft == 0)
                {
                    _current = _reader.Read();
                    _bitsLeft = 8;
                }
                _bitsLeft--;
                value = (value << 1) | (uint)((_current >> _bitsLeft) & 1);
            }
            return value;
        }

        /// <summary>
        /// A two's complement field of the given number of bits.
        /// </summary>
        public int ReadSigned(int bitCount)
        {
            if (bitCount == 0)
                return 0;
            uint value = ReadUnsigned(bitCount);
            // The top bit of the field is its sign.
            if ((value & (1u << (bitCount - 1))) != 0)
                return (int)(value | (uint.MaxValue << bitCount));
            return (int)value;
        }
    }

    /// <summary>
    /// The frame rectangle of a Shockwave Flash header, in twips: a 5-bit field size, then Xmin,
    /// Xmax, Ymin and Ymax of that size, of which Xmax and Ymax are kept. The header's next field
    /// starts at the following byte.
    /// </summary>
    public class SwfRect
    {
        public SwfRect(SwfReader reader)
        {
            var bits = new BitReader(reader);
            int size = (int)bits.ReadUnsigned(5);
            bits.ReadSigned(size);
            XMax = bits.ReadSigned(size);
            bits.ReadSigned(size);
            YMax = bits.ReadSigned(size);
        }

        public int XMax { get; private set; }

        public int YMax { get; private set; }
    }
}
