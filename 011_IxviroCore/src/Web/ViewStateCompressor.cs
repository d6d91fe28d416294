/*
 * Shrinks ASP.NET view state by gzip-compressing the bytes that LosFormatter produces, and
 * restores it by undoing the same steps in reverse. CompressViewState serializes to LosFormatter's
 * base64 text, decodes that to bytes, gzips them and base64-encodes the result.
 * DecompressViewstate decodes, inflates under a size cap, re-encodes to base64 and hands that text
 * to LosFormatter. Both methods build the formatter with the same arguments, so text written by
 * one is read back by the other.
 */
using System;
using System.IO;
using System.Web.UI;
using System.IO.Compression;

namespace Ixviro.Core.Web
{
    public class ViewStateCompressor
    {
        /// <summary>
        /// Most bytes a posted view state may inflate to, far above any page's view state; a value
        /// that inflates beyond it is refused as invalid data before it fills memory.
        /// </summary>
        private const int MaxDecompressedLength = 16 * 1024 * 1024;

        public static object DecompressViewstate(string base64String)
        { 
            var formatter = new LosFormatter(true, string.Empty);
            // Malformed base64 throws FormatException here, and input that is not gzip data makes
            // decompress throw.
            var compressedBytes = Convert.FromBase64String(base64String);
            compressedBytes = decompress(compressedBytes);
            // LosFormatter.Deserialize takes base64 text, so the inflated bytes are encoded again
            // before it is called.
            var outputBase64String = Convert.ToBase64String(compressedBytes);
            return formatter.Deserialize(outputBase64String);
        }
        public static string CompressViewState(object viewstate)
        {
            var formatter = new LosFormatter(true, string.Empty);
            using (var stringWriter = new StringWriter())
            {
                formatter.Serialize(stringWriter, viewstate);
                string viewStateString = stringWriter.ToString();
                // LosFormatter writes base64 text; decoding it first means gzip works on the raw
                // bytes rather than on the larger text.
                var uncompressedBytes = Convert.FromBase64String(viewStateString);
                var compressedBytes = compress(uncompressedBytes);
                return Convert.ToBase64String(compressedBytes);
            }
        }
        private static byte[] compress(byte[] data)
        {
            byte[] compressedContent;
            using (var compressedStream = new MemoryStream())
            {
                // leaveOpen keeps compressedStream usable; disposing the GZipStream writes the
                // gzip footer, so ToArray must run after this block ends.
                using (var compressionStream = new GZipStream(compressedStream, CompressionMode.Compress, true))
                {
                    compressionStream.Write(data, 0, data.Length);
                }
                compressedContent = compressedStream.ToArray();
            }

            return compressedContent;
        }
        private static byte[] decompress(byte[] compressedContent)
        {
            byte[] decompressedContent = null;
            using (var memoryStream = new MemoryStream())
            {
                memoryStream.Write(compressedContent, 0, compressedContent.Length);
                // Rewinding to the start lets GZipStream read the bytes just written.
                memoryStream.Position = 0;
                using (var compressionStream = new GZipStream(memoryStream, CompressionMode.Decompress, true))
                {
                    using (var decompressedStream = new MemoryStream())
                    {
                        var buffer = new byte[1024];
                        int count = -1;
                        count = compressionStream.Read(buffer, 0, buffer.Length);
                        while (count > 0)
                        {
                            // The check runs before writing, so the cap of 16,777,216 bytes can be
                            // reached but never passed: with 16,776,704 bytes held, a 1,024-byte
                            // chunk would total 16,777,728 and throws.
                            if (decompressedStream.Length + count > MaxDecompressedLength)
                            {
                                throw new InvalidDataException("The view state inflates beyond the most it may hold.");
                            }
                            decompressedStream.Write(buffer, 0, count);
                            count = compressionStream.Read(buffer, 0, buffer.Length);
                            continue;
                        }
                        compressionStream.Close();
                        decompressedContent = decompressedStream.ToArray();
                    }
                }
            }

            return decompressedContent;
        }

    }
}
