using System;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using Ixviro.Core.Enums;
using Ixviro.Core.Exceptions;
using Ixviro.Core.Utils;
using System.Web;
using System.IO;

namespace Ixviro.Core
{
    /// <summary>
    /// Provides static method for retrieving cryptic evaluations of the 
    /// underlying ( & given) string text.
    /// </summary>
    public static class CryptographyUtils
    {
        /// <summary>
        /// Supported hash algorithms
        /// </summary>
        public enum HashAlgorithms
        {
            MD5 = 0,
            SHA256 = 1,
            SHA512 = 2
        }

        /// <summary>
        /// Hashes the current configured text instance
        /// </summary>
        /// <param name="text"></param>
        /// <param name="algorithm"></param>
        /// <returns></returns>
        /// <exception cref="InvalidArgumentException">Thrown when the <paramref name="algorithm"/> is not set/known</exception>
        public static string GetHash(this String text, HashAlgorithms algorithm)
        {
            // Each call creates a new hasher for the chosen algorithm.
            HashAlgorithm hasher = null;
            switch (algorithm)
            {
                case HashAlgorithms.MD5:
                    hasher = MD5.Create();
                    break;
                case HashAlgorithms.SHA256:
                    hasher = SHA256.Create();
                    break;
                case HashAlgorithms.SHA512:
                    hasher = SHA512.Create();
                    break;
                default:
                    throw new Ixviro.Core.Exceptions.InvalidArgumentException("Unrecognized hash algorithm", string.Format("{0} algoritması desteklenmiyor (ya da yok).", algorithm));
            }
            StringBuilder builder = new StringBuilder();
            // Encoding.Default depends on the platform, so text with non-ASCII characters may hash
            // differently on another machine. Null text throws here.
            byte[] data = hasher.ComputeHash(Encoding.Default.GetBytes(text));
            for (int i = 0; i < data.Length; i++)
            {
                byte b = data[i];
                // Two lowercase hex digits per byte: 32 characters for MD5, 64 for SHA256, 128 for
                // SHA512.
                builder.Append(string.Format("{0,2:x2}", b));
            }
            return builder.ToString();
        }

        /// <summary>
        /// Hashes the given text using MD5
        /// </summary>
        /// <param name="text"></param>
        /// <returns></returns>
        /// <remarks>
        /// Text is hashed in Windows1255 encoding
        /// </remarks>
        public static string GetMD5(this string text)
        {
            // Characters missing from Windows-1255 are replaced before hashing, so different texts
            // can give the same hash.
            return GetMD5(text, Encoding.GetEncoding("Windows-1255"));
        }

        /// <summary>
        /// Hashes the given text using MD5
        /// </summary>
        /// <param name="text">String to be hashed</param>
        /// <param name="encoding">Text encoding</param>
        /// <returns>
        /// Hashed string if text is not null.
        /// Otherwise null.
        /// </returns>
        /// <exception cref="Ixviro.Core.Exceptions.WrappedErrorException">Thrown when an error occured during the computation of the hash</exception>
        public static string GetMD5(this string text, Encoding encoding)
        {
            // Null and empty text return null, not the hash of an empty input.
            if (string.IsNullOrEmpty(text))
                return null;

            var md5 = MD5.Create();
            // GetBytes runs outside the try block, so encoding errors are not wrapped.
            var inputBytes = encoding.GetBytes(text);

            try
            {
                var hash = md5.ComputeHash(inputBytes);
                var sb = new StringBuilder();

                foreach (var b in hash)
                    sb.Append(b.ToString("x2").ToLower());

                return sb.ToString();
            }
            catch (Exception ex)
            {
                var e = new Ixviro.Core.Exceptions.WrappedErrorException("Computing hash for given text is currently not possible.", "Error during the computation of the requested hash", ex, TaskDescriptions.Cryptography);
                // The text itself travels in the exception data.
                e.Data.Add("@Text", text);
                e.Data.Add("@Encoding", encoding);
                throw e;
            }
        }

        /// <summary>
        /// Generates MD5 hash for the file at the underlying path
        /// </summary>
        /// <param name="filePath">File path for which MD5 hash value is requested</param>
        /// <returns>MD5 hash representation of the file</returns>
        public static string GetFileMD5(this string filePath)
        {
            // An empty path returns an empty string instead of throwing.
            if (string.IsNullOrEmpty(filePath))
                return string.Empty;
            using (var file = System.IO.File.OpenRead(filePath))
            {
                byte[] hash = System.Security.Cryptography.MD5.Create().ComputeHash(file);
                // Uppercase hex with the dashes of BitConverter removed, unlike the lowercase
                // output of GetMD5.
                return BitConverter.ToString(hash).Replace("-", string.Empty);
            }
        }

        /// <summary>
        /// Hashes the given text using SHA256
        /// </summary>
        /// <param name="text"></param>
        /// <returns></returns>
        public static string GetSHA256(this string text)
        {
            // Null text throws when its bytes are taken.
            var sha256 = SHA256.Create();
            var hash = new StringBuilder();
            byte aNameByte;
            var bytes = sha256.ComputeHash(Encoding.Default.GetBytes(text));
            string pseudoUnicodeData = Encoding.Default.GetString(bytes);
            for (int i = 0; i < pseudoUnicodeData.Length; i++)
            {
                aNameByte = (byte) pseudoUnicodeData[i];
                hash.Append(string.Format("{0,2:x2}", aNameByte));
            }
            return hash.ToString();
        }

        #region TripleDESEncode()

        /// <summary>
        /// A new encoder is built on every call; decoding needs the same key and iv that were used
        /// to encode.
        /// </summary>
        public static string TripleDESEncode(this String data, byte[] key, byte[] iv)
        {
            var instance = new TripleDESEncoder(key, iv);
            return instance.Encrypt(data);
        }

        #endregion

        #region TripleDESDecode()

        public static string TripleDESDecode(this String data, byte[] key, byte[] iv)
        {
            var instance = new TripleDESEncoder(key, iv);
            return instance.Decrypt(data);
        }

        #endregion

        #region Reverse()

        /// <summary>
        /// Reverses the text, returning the last char of the text at first, followed by previous and so on.
        /// </summary>
        /// <param name="text"></param>
        /// <returns></returns>
        /// <remarks>
        /// Text is recalculated at each iteration, therefore it is not recommended to use method 
        /// intensively for large texts.
        /// </remarks>
        public static string Reverse(this string text)
        {
            // Null and empty are returned unchanged.
            if (string.IsNullOrEmpty(text))
                return text;

            string result = null;
            // Works per char, so a surrogate pair is split and its halves swapped. "abc" gives
            // "cba".
            foreach (char character in text)
                result = character + result;
            return result;
        }
        #endregion

        #region HtmlEncode/XmlAttributeEncode

        /// <summary>
        /// HTML encodes the text
        /// </summary>
        /// <param name="text"></param>
        /// <returns></returns>
        public static string HtmlEncode(this string text)
        {
            if (string.IsNullOrEmpty(text))
                return text;
            return HttpUtility.HtmlEncode(text).Replace("\'", "&amp;#39;");
        }

        /// <summary>
        /// XML attribute encodes the text
        /// </summary>
        /// <param name="text"></param>
        /// <returns></returns>
        public static string XmlAttributeEncode(this string text)
        {
            if (string.IsNullOrEmpty(text))
                return text;
            // Single quotes are removed, not encoded: "O'Neil" becomes "ONeil".
            return HttpUtility.HtmlEncode(text).Replace("\"", "&quot;").Replace("\'", string.Empty);
        }

        /// <summary>
        /// Xml/Html/Sgml decoding
        /// </summary>
        /// <param name="text"></param>
        /// <returns></returns>
        public static string HtmlDecode(this string text)
        {
            if (string.IsNullOrEmpty(text))
                return text;
            return HttpUtility.HtmlDecode(text);
        }
        #endregion

        #region LiquidRichTextCompress()

        /// <summary>
        /// Compresses the underlying text as HTML data
        /// </summary>
        /// <param name="text"></param>
        /// <returns></returns>
        public static string LiquidRichTextCompress(this string text)
        {
            return Ixviro.Core.Utils.LiquidRichTextUtils.HtmlCompressData(text);
        }

        #endregion

        #region LiquidRichTextDeflate()

        /// <summary>
        /// Deflates the underlying text as HTML data
        /// </summary>
        /// <param name="text"></param>
        /// <returns></returns>
        public static string LiquidRichTextDeflate(this string text)
        {
            return Ixviro.Core.Utils.LiquidRichTextUtils.HtmlDeflateData(text);
        }

        #endregion

        #region ToBase64

        /// <summary>
        /// Returns the base64 representation of the string
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        public static string ToBase64(this string value)
        {
            // UTF-8 unless an encoding is given; decoding with FromBase64 must use the same
            // encoding.
            return value.ToBase64(Encoding.UTF8);
        }

        /// <summary>
        /// Returns the base64 representation of the string
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        public static string ToBase64(this string value, System.Text.Encoding encoding)
        {
            // Null and empty come back as given, without encoding.
            if (string.IsNullOrEmpty(value))
                return value;
            return Convert.ToBase64String(encoding.GetBytes(value));
        }
        #endregion

        #region FromBase64

        /// <summary>
        /// Returns the string representation of the base64string
        /// </summary>
        /// <param name="base64string"></param>
        /// <returns></returns>
        public static string FromBase64(this string base64string)
        {
            return base64string.FromBase64(Encoding.UTF8);
        }

        /// <summary>
        /// Returns the string representation of the base64string
        /// </summary>
        /// <param name="base64string"></param>
        /// <returns></returns>
        public static string FromBase64(this string base64string, System.Text.Encoding encoding)
        {
            if (string.IsNullOrEmpty(base64string))
                return base64string;
            // Input that is not valid base64 throws FormatException.
            return encoding.GetString(Convert.FromBase64String(base64string));
        }
        #endregion
    }
}
