namespace Ixviro.Core
{
    #region Using Directives

    using System;
    using System.IO;
    using System.Security;
    using System.Text;
    using System.Security.Cryptography;
    using System.Web;
    using System.Runtime.InteropServices;

    using Ixviro.Core.Enums;
    using Ixviro.Core.Exceptions;
    using Ixviro.Core.Utils;

    #endregion

    /// <summary>
    /// Contains all the cryptography operations.
    /// </summary>
    public static class CryptographyUtils
    {
        /// <summary>
        /// Gets the MD5 result of a string.
        /// </summary>
        /// <param name="text">The text.</param>
        public static string GetMD5(this string text)
        {
            // The parameterless overload hashes the bytes of the ISO-8859-9 code page, so
            // characters outside it map to a replacement byte and the digest differs from a UTF-8
            // hash of the same text.
            return GetMD5(text, Encoding.GetEncoding("ISO-8859-9"));
        }

       
        /// <summary>
        /// Gets the MD5 result of a string.
        /// </summary>
        /// <param name="text">The text.</param>
        /// <param name="encoding">Encoding to use over data.</param>
        public static string GetMD5(this string text, Encoding encoding)
        {
            // Null and empty input both give null, whereas GetFileMD5 gives an empty string for an
            // empty path.
            if (string.IsNullOrEmpty(text)) return null;

            MD5 cryptographyService = MD5.Create();
            byte[] bytesFromText = encoding.GetBytes(text);
            try
            {
                byte[] bytesFromMD5 = cryptographyService.ComputeHash(bytesFromText);
                StringBuilder stringBuilder = new StringBuilder();
                foreach (byte bFromMD5 in bytesFromMD5)
                {
                    // Each byte becomes two lowercase hex digits, so the result is always 32
                    // characters, e.g. byte 0xAB gives "ab".
                    stringBuilder.Append(bFromMD5.ToString("X2").ToLower());
                }
                return stringBuilder.ToString();
            }
            catch (Exception exception)
            {
                // The input text and the encoding are attached to the wrapped exception's Data so
                // the failing value travels with the error.
                throw new WrappedErrorException("MD5 efilemsi", "Girdi verisinden MD5 \"Message Digest\" çıktısı alınırken beklenmeyen bir hata oluştu", exception, TaskDescriptions.Cryptography)
                {
                    Data =
                        {
                            { "GİRDİ", text }, 
                            { "ENCODING", encoding }
                        }
                };
            }
        }


        /// <summary>
        /// Computes the MD5 result of a file with binary-read.
        /// </summary>
        /// <param name="filePath">The source file path of the file.</param>
        public static string GetFileMD5(this string filePath)
        {
            // An empty path gives an empty string, not null.
            if (string.IsNullOrEmpty(filePath)) return string.Empty;

            using (FileStream fileStream = File.OpenRead(filePath))
            {
                // BitConverter emits uppercase pairs separated by dashes; removing the dashes
                // leaves 32 uppercase hex characters, unlike the lowercase output of GetMD5.
                return BitConverter.ToString(MD5.Create().ComputeHash(fileStream)).Replace("-", "");
            }
        }


        /// <summary>
        /// Gets the SHA256 result of a string.
        /// </summary>
        /// <param name="text">The text.</param>
        public static string GetSHA256(this string text)
        {
            SHA256 cryptographyService = SHA256.Create();
            // Encoding.Default is the machine's ANSI code page, so the same text can hash
            // differently on machines with different code pages.
            byte[] bytesFromText = Encoding.Default.GetBytes(text);
            byte[] bytesFromSHA256 = cryptographyService.ComputeHash(bytesFromText);
            // The hash bytes are decoded to text and each character is cast back to a byte, so the
            // output depends on how the default code page maps each byte value.
            string output = Encoding.Default.GetString(bytesFromSHA256);
            StringBuilder stringBuilder = new StringBuilder();

            for (int i = 0; i < output.Length; i++)
            {
                char currentCharacter = output[i];
                // Every value is prefixed with a dash, so the result starts with "-" and holds
                // decimal numbers, e.g. bytes 5 and 200 give "-5-200".
                stringBuilder.Append("-" + (byte) currentCharacter);
            }
            return stringBuilder.ToString();
        }


        /// <summary>
        /// Encrypts a specified plain-text data with a 3DES algorithm using given key and initialization vector. 
        /// This method requires the same key and initialization vector which are used for encryption to decrypt data.
        /// </summary>
        /// <param name="data">Data to be encrypted.</param>
        /// <param name="key">Key which is used for encryption operation.</param>
        /// <param name="iv">Initialization vector which is used for encryption operation.</param>
        /// <returns>Encrypted data in hexadecimal format.</returns>
        public static string TripleDESEncode(this string data, byte[] key, byte[] iv)
        {
            return new TripleDESEncoder(key, iv).Encrypt(data);
        }


        /// <summary>
        /// Decrypts a specified ecrypted data with a 3DES algorithm using given key and initialization vector.
        /// </summary>
        /// <param name="data">Encrypted data in hexadecimal format.</param>
        /// <param name="key">Key which is used for encryption operation.</param>
        /// <param name="iv">Initialization vector which is used for encryption operation.</param>
        /// <returns>Decrypted (plain-text) data.</returns>
        public static string TripleDESDecode(this string data, byte[] key, byte[] iv)
        {
            return new TripleDESEncoder(key, iv).Decrypt(data);
        }


        /// <summary>
        /// Reverses the string text returns reversed text.
        /// </summary>
        /// <param name="text">Text to be reversed.</param>
        /// <returns>Reversed text result.</returns>
        public static string Reverse(this string text)
        {
            string reversed = null;
            if (!string.IsNullOrEmpty(text))
            {
                string textToReverse = text;
                for (int i = 0; i < textToReverse.Length; i++)
                {
                    // Prepending each character builds the reversed string in O(n²) time;
                    // surrogate pairs are split and come out in swapped order.
                    reversed = (textToReverse[i]) + reversed;
                }
                return reversed;
            }
            // Null and empty input are returned unchanged.
            return text;
        }


        /// <summary>
        /// Encode (mask) special characters in a text
        /// to transmit it on the HTML form without distorting 
        /// them since HTML communication protocol is 
        /// sensitive on some of them.
        /// For instance: Scripts, Wrong succession of 
        /// operators can cause HTTP 500 error
        /// </summary>
        /// <param name="text">Text to be encoded.</param>
        /// <returns>Result that HTML special characters are encoded.</returns>
        public static string HtmlEncode(this string text)
        {
            if (string.IsNullOrEmpty(text)) return text;
            // Restoring "&amp;" to "&" means a literal ampersand is left raw and text that already
            // contains entities is not encoded twice; the result cannot be decoded back exactly.
            return HttpUtility.HtmlEncode(text).Replace("&amp;", "&");
        }


        /// <summary>
        /// Encode (mask) special characters in attribute values in a text string.
        /// </summary>
        /// <param name="text">Text to be encoded.</param>
        /// <returns>Result that HTML attribute special characters are encoded.</returns>
        /// <remarks>For example, the inner parts of OnXXXX="(HERE)" or other HTML controls
        /// , attributes can get be effected by this method.</remarks>
        public static string XmlAttributeEncode(this string text)
        {
            if (string.IsNullOrEmpty(text)) return text;
            // As in HtmlEncode, "&amp;" is restored to "&", so an ampersand in the input is kept
            // raw in the output.
            return HttpUtility.HtmlEncode(text).Replace("\"", "&quot;").Replace("&amp;", "&");
        }


        /// <summary>
        /// Decode special characters that are encoded to HTML-friendly characters.
        /// </summary>
        /// <param name="text">Text to be decoded.</param>
        /// <returns>Decoded result in response to HtmlEncode().</returns>
        public static string HtmlDecode(this string text)
        {
            if (string.IsNullOrEmpty(text)) return text;
            return HttpUtility.HtmlDecode(text);
        }


        /// <summary>
        /// Applies the Liquid Rich-Text data compression mechanism.
        /// </summary>
        /// <param name="text">Liquid Rich-Text data to be compressed.</param>
        /// <returns>Compressed text data.</returns>
        public static string LiquidRichTextCompress(this string text)
        {
            return LiquidRichTextUtils.HtmlCompressData(text);
        }


        /// <summary>
        /// Applies the Liquid Rich-Text data decompression mechanism.
        /// </summary>
        /// <param name="text">Liquid Rich-Text data to be decompressed.</param>
        /// <returns>Decompressed (original) text data.</returns>
        public static string LiquidRichTextDeflate(this string text)
        {
            return LiquidRichTextUtils.HtmlDeflateData(text);
        }


        /// <summary>
        /// Encodes a text to Bse64
        /// </summary>
        /// <param name="value">Text to be encoded.</param>
        /// <returns>Result of the text that encoded to Base64.</returns>
        public static string ToBase64(this string value)
        {
            return ToBase64(value, Encoding.UTF8);
        }


        /// <summary>
        /// Encodes a text to Bse64.
        /// </summary>
        /// <param name="value">Text to be encoded.</param>
        /// <param name="encoding">Encoding to use over data.</param>
        /// <returns>Result of the text that encoded to Base64.</returns>
        public static string ToBase64(this string value, Encoding encoding)
        {
            // Null and empty input are returned as given, so an empty string encodes to an empty
            // string.
            if (string.IsNullOrEmpty(value)) return value;
            return Convert.ToBase64String(encoding.GetBytes(value), Base64FormattingOptions.None);
        }


        /// <summary>
        /// Decodes a Base64-encoded string.
        /// </summary>
        /// <param name="base64string">Base64 encoded string to be decoded.</param>
        /// <returns>Decoded (original) value.</returns>
        public static string FromBase64(this string base64string)
        {
            return FromBase64(base64string, Encoding.UTF8);
        }


        /// <summary>
        /// Decodes a Base64-encoded string.
        /// </summary>
        /// <param name="base64string">Base64 encoded string to be decoded.</param>
        /// <param name="encoding">Encoding to use over data.</param>
        /// <returns>Decoded (original) value.</returns>
        public static string FromBase64(this string base64string, Encoding encoding)
        {
            if (string.IsNullOrEmpty(base64string)) return base64string;
            // Throws FormatException when the input is not valid Base64; the bytes are read with
            // the given encoding, which must match the one used to encode.
            return encoding.GetString(Convert.FromBase64String(base64string));
        }


        /// <summary>
        /// Every member must have a case in GetHash; a member without one falls to the default
        /// branch and throws.
        /// </summary>
        public enum HashAlgorithms
        {
            MD5,
            SHA256,
            SHA512
        }


        /// <summary>
        /// Produces a hashing value of given text based on given hash algorithm.
        /// </summary>
        /// <param name="text">Text that will be obtained hashing value from.</param>
        /// <param name="algorithm">Hashing algorithm value.</param>
        /// <returns>Obtained hashing value as a string with a DASH (-) separator.</returns>
        public static string GetHash(this string text, HashAlgorithms algorithm)
        {
            HashAlgorithm hashAlgorithm = null;
            switch (algorithm)
            {
                case HashAlgorithms.MD5:
                    hashAlgorithm = MD5.Create();
                    break;
                case HashAlgorithms.SHA256:
                    hashAlgorithm = SHA256.Create();
                    break;
                case HashAlgorithms.SHA512:
                    hashAlgorithm = SHA512.Create();
                    break;
                default:
                    throw new InvalidArgumentException("GetHashAlgorithm", string.Format("Unknown hash algorithm parameter has been supplied: \"{0}\".", algorithm));
            }
            StringBuilder stringBuilder = new StringBuilder();
            byte[] hashingValue = hashAlgorithm.ComputeHash(Encoding.Default.GetBytes(text));
            for (int i = 0; i < hashingValue.Length; i++)
            {
                // Each value is written in decimal behind a leading dash, e.g. "-12-255-0".
                stringBuilder.Append("-" + hashingValue[i]);
            }
            return stringBuilder.ToString();
        }


        public static SecureString ToSecureString(this string value)
        {
            if (value == null) return null;
            var securedString = new SecureString();
            foreach (char c in value)
                securedString.AppendChar(c);
            securedString.MakeReadOnly();
            return securedString;
        }

        /// <summary>
        /// Gets the securely-packed string value of a SecureString object.
        /// </summary>
        /// <param name="securedString">SecureString object.</param>
        /// <returns>Securely packaged text data of SecureString object</returns>
        public static string GetValue(this SecureString securedString)
        {
            if (securedString == null) return null;
            // An empty SecureString returns early so no unmanaged buffer is allocated for it.
            if (securedString.Length == 0) return string.Empty;
            IntPtr ptr = IntPtr.Zero;
            try
            {
                // The plain text is copied into unmanaged memory that the finally block zeroes and
                // frees.
                ptr = Marshal.SecureStringToGlobalAllocUnicode(securedString);
                return Marshal.PtrToStringUni(ptr);
            }
            finally
            {
                // Runs even if the copy to a managed string throws; the returned managed string
                // itself stays in memory until collected.
                Marshal.ZeroFreeGlobalAllocUnicode(ptr);
            }
        }
    }
}
