/*
 * Compresses 8-bit indexed pixels into GIF LZW image data. Encode writes the minimum code size
 * byte and then runs Compress. Compress pulls pixels through NextPixel and keeps the string table
 * in an open-addressed hash (htab with codetab). It sends each code to Output, which packs
 * variable-width codes into bytes lowest bit first. AddChar and flush_char cut those bytes into
 * sub-blocks of up to 254 bytes, each preceded by its length. Encode ends the data with a
 * zero-length block.
 */
using System;
using System.IO;

namespace Ixviro.Media.IO {
    /// <summary>
    /// Lzw encoder
    /// </summary>
    public class LZWEncoder {
        private static readonly int EOF = -1;
        
        private int _imgW;
        private int _imgH;
        private byte[] _pixels;
        private int _initCodeSize;
        private int _remaining;
        private int _curPixel;
        
        /// <summary>
        /// Current code width in bits. It starts at g_init_bits and grows in Output as free_ent
        /// passes maxcode.
        /// </summary>
        int n_bits;
        /// <summary>
        /// Static fields are initialised before instance fields, so this is already 12 even though
        /// BITS is declared further down. The same holds for hsize and the htab and codetab arrays.
        /// </summary>
        int maxbits = BITS;
        int EOFCode;
        /// <summary>
        /// Next unassigned code. It begins at ClearCode + 2 and stops growing at 4096.
        /// </summary>
        int free_ent = 0;
        int maxcode;
        /// <summary>
        /// Set by cl_block so that Output, after writing the clear code at the old width, drops
        /// n_bits back to g_init_bits.
        /// </summary>
        bool clear_flg = false;
        int g_init_bits;
        int ClearCode;
        int hsize = HSIZE;
        /// <summary>
        /// Bit accumulator for Output. cur_bits counts its valid low bits.
        /// </summary>
        int cur_accum = 0;
        int cur_bits = 0;

        int a_count;
        /// <summary>
        /// masks[k] keeps the low k bits, for example masks[3] = 0x0007.
        /// </summary>
        int[] masks = new int[] 
        {
            0x0000, 0x0001, 0x0003, 0x0007, 0x000F,
            0x001F, 0x003F, 0x007F, 0x00FF,
            0x01FF, 0x03FF, 0x07FF, 0x0FFF,
            0x1FFF, 0x3FFF, 0x7FFF, 0xFFFF
        };

        /// <summary>
        /// Bytes of the current sub-block. AddChar flushes at 254.
        /// </summary>
        byte[] accum = new byte[256];
        
        private static readonly int BITS = 12;
        private static readonly int HSIZE = 5003;
        
        /// <summary>
        /// Initializes a new LZWEncoder
        /// </summary>
        /// <param name="width">The width.</param>
        /// <param name="height">The height.</param>
        /// <param name="pixels">The pixels.</param>
        /// <param name="color_depth">The color_depth.</param>
        public LZWEncoder(int width, int height, byte[] pixels, int color_depth) {
            _imgW = width;
            _imgH = height;
            _pixels = pixels;
            // GIF requires a minimum code size of at least 2, so a depth of 1 becomes 2 and 8
            // stays 8.
            _initCodeSize = Math.Max(2, color_depth);
        }

        // Add a character to the end of the current packet, and
        // flush the packet if it is full.    
        private void AddChar(byte c, Stream outs) {
            accum[a_count++] = c;
            if (a_count >= 254)
                flush_char(outs);
        }
        
        void cl_hash(int hsize) {
            // A slot of -1 marks it empty; the probe loop in Compress stops at the first negative
            // slot.
            for (int i = 0; i < hsize; ++i) 
                htab[i] = -1;
        }

        private void Compress(int init_bits, Stream outs) {
            int fcode;
            int i, c, ent, disp, hsize_reg, hshift;

            // Set up the globals:    g_init_bits
            g_init_bits = init_bits;

            // Set up the necessary values
            clear_flg = false;
            n_bits = g_init_bits;
            maxcode = MaxCode(n_bits);

            // With init_bits 9 this gives ClearCode 256, EOFCode 257 and the first free code 258.
            ClearCode = 1 << (init_bits - 1);
            EOFCode = ClearCode + 1;
            free_ent = ClearCode + 2;

            a_count = 0;

            ent = NextPixel();

            hshift = 0;
            // hsize 5003 doubles to 10006, 20012 and 40024 before passing 65536, so hshift = 8 - 4
            // = 4. Then (c << 4) ^ ent stays below 4096, inside the table.
            for (fcode = hsize; fcode < 65536; fcode *= 2)
                ++hshift;
            hshift = 8 - hshift; // set hash code range bound

            hsize_reg = hsize;
            cl_hash(hsize_reg); // clear hash table

            Output(ClearCode, outs);

            while ((c = NextPixel()) != EOF) {
                // Key for the string "prefix code ent followed by pixel c". ent is below 4096, so
                // the key is unique.
                fcode = (c << maxbits) + ent;
                i = (c << hshift) ^ ent; // xor hashing

                // A hit means this string is already in the table, so its code becomes the new
                // prefix and the next pixel is read.
                if (htab[i] == fcode) {
                    ent = codetab[i];
                    continue;
                } else if (htab[i] >= 0) // non-empty slot
                {
                    // Secondary probe: it steps back by hsize - i (or 1 when i is 0) and wraps
                    // around until it finds the key or an empty slot. That empty slot is where a
                    // new entry goes.
                    disp = hsize_reg - i; // secondary hash
                    if (i == 0)
                        disp = 1;
                    bool found = false;
                    do {
                        if ((i -= disp) < 0)
                            i += hsize_reg;

                        if (htab[i] == fcode) {
                            ent = codetab[i];
                            found = true;
                            break;
                        }
                    } while (htab[i] >= 0);
                    if (found)
                        continue;
                }
                // On a miss, the longest known prefix is emitted and a new string starts with c.
                Output(ent, outs);
                ent = c;
                // The slot i found by the probe takes the new code. Once 4096 codes exist,
                // cl_block resets the table instead.
                if (free_ent < 1 << maxbits) {
                    codetab[i] = free_ent++; // code -> hashtable
                    htab[i] = fcode;
                } else
                    cl_block(outs);
            }
            // Put out the final code.
            Output(ent, outs);
            Output(EOFCode, outs);
        }

        /// <summary>
        /// Encodes to the specified File
        /// </summary>
        /// <param name="os">The os.</param>
        public void Encode(Stream os) {
            // The decoder reads this byte as the minimum code size; Compress uses one more bit as
            // its starting width.
            os.WriteByte(Convert.ToByte(_initCodeSize)); // write "initial code size" byte

            _remaining = _imgW * _imgH; // reset navigation variables
            _curPixel = 0;

            Compress(_initCodeSize + 1, os); // compress and write the pixel data

            os.WriteByte(0);
        }

        // Flush the packet to disk, and reset the accumulator
        private void flush_char(Stream outs) {
            if (a_count > 0) {
                // The length byte comes first, so each sub-block is at most 254 bytes.
                outs.WriteByte(Convert.ToByte(a_count));
                outs.Write(accum, 0, a_count);
                a_count = 0;
            }
        }

        /// <summary>
        /// When n_bits reaches 12, maxcode becomes 4096. free_ent never exceeds that, so the width
        /// stays at 12.
        /// </summary>
        private int maxmaxcode = 1 << BITS;

        // reset code table
        private void cl_block(Stream outs) {
            cl_hash(hsize);
            free_ent = ClearCode + 2;
            // The clear code is written before the width resets, because Output only acts on
            // clear_flg after packing the code.
            clear_flg = true;

            Output(ClearCode, outs);
        }

        /// <summary>
        /// Parallel arrays: htab holds the key and codetab the code assigned to that key.
        /// </summary>
        private int[] htab = new int[HSIZE];
        private int[] codetab = new int[HSIZE];

        private int MaxCode(int n_bits) {
            return (1 << n_bits) - 1;
        }

        // Return the next pixel from the image
        private int NextPixel() {
            if (_remaining == 0)
                return EOF;
            --_remaining;
            // If the array is shorter than width × height, the missing pixels are sent as 0xFF.
            if (_curPixel < _pixels.Length) {
                int pix = _pixels[_curPixel++];
                return pix & 0xff;
            }
            return 0xff;
        }

        private void Output(int code, Stream outs) {
            // Drops stale high bits so that only the cur_bits pending bits remain. Example: 3
            // pending bits plus a 9-bit code give 12 bits, so one byte goes out and 4 bits stay
            // pending.
            cur_accum &= masks[cur_bits];

            if (cur_bits > 0)
                cur_accum |= (code << cur_bits);
            else
                cur_accum = code;

            cur_bits += n_bits;

            while (cur_bits >= 8) {
                AddChar((byte)(cur_accum & 0xff), outs);
                cur_accum >>= 8;
                cur_bits -= 8;
            }

            // The width grows after a code is written. At 9 bits maxcode is 511, so once free_ent
            // reaches 512 the next code uses 10 bits.
            if (free_ent > maxcode || clear_flg) {
                if (clear_flg) {
                    maxcode = MaxCode(n_bits = g_init_bits);
                    clear_flg = false;
                } else {
                    ++n_bits;
                    if (n_bits == maxbits) 
                        maxcode = maxmaxcode;
                    else
                        maxcode = MaxCode(n_bits);
                }
            }
            
            if (code == EOFCode) {
                // After EOFCode, any pending bits are written as one last byte padded with zeros,
                // and the open sub-block is flushed.
                while (cur_bits > 0) {
                    AddChar((byte)(cur_accum & 0xff), outs);
                    cur_accum >>= 8;
                    cur_bits -= 8;
                }
                flush_char(outs);
            }
        }
    }
}
