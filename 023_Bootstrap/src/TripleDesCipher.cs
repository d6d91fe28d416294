/*
 * Wraps the platform Triple DES provider to encrypt and decrypt byte arrays and text with a
 * caller-supplied key and IV. Text passes through UTF-8 and Base64 on the way in and out. Every
 * operation goes through one private routine that pushes the input through a CryptoStream into
 * memory. Each call builds a fresh encryptor or decryptor from the current Key and IV, so changing
 * those properties affects only later calls.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

class TripleDesCipher
{
    public byte[] Key { get; set; }
    public byte[] IV { get; set; }

    /// <summary>
    /// The provider's default CBC mode with PKCS7 padding applies, and creating a transform needs a
    /// 16- or 24-byte Key and an 8-byte IV.
    /// </summary>
    TripleDESCryptoServiceProvider tripleDes = CreateTripleDes();
    UTF8Encoding encoding = CreateUtf8();

    public TripleDesCipher(byte[] key, byte[] iV)
    {
        Key = key;
        IV = iV;
    }

    public byte[] Encrypt(byte[] toEncrypt) { return Transfrom(toEncrypt, CreateEncryptor(tripleDes, Key, IV)); }
    public byte[] Decrypt(byte[] toDecrypt) { return Transfrom(toDecrypt, CreateDecryptor(tripleDes, Key, IV)); }

    public string EncryptText(string toEncrypt)
    {
        var ut = EncodeText(encoding, toEncrypt);
        return ToBase64(Transfrom(ut, CreateEncryptor(tripleDes, Key, IV)));
    }

    /// <summary>
    /// Invalid Base64 throws FormatException, and a wrong key or IV usually surfaces as a
    /// CryptographicException for bad padding.
    /// </summary>
    public string DecryptText(string toDecrypt)
    {
        var ut = Transfrom(FromBase64(toDecrypt), CreateDecryptor(tripleDes, Key, IV));
        return DecodeText(encoding, ut);
    }

    byte[] Transfrom(byte[] toTransform, ICryptoTransform transform)
    {
        using (var ms = CreateMemoryStream())
        {
            using (var cs = CreateCryptoStream(ms, transform, CryptoStreamMode.Write))
            {
                WriteBytes(cs, toTransform, 0, toTransform.Length);
                // Without this call the last padded block stays buffered in the transform and the
                // output comes out truncated.
                FlushFinalBlock(cs);
                // The stream is rewound and read in full while the CryptoStream is still open,
                // since disposing that stream also closes the memory stream.
                SetPosition(ms, 0);
                var result = new byte[GetLength(ms)];
                ReadBytes(ms, result, 0, result.Length);
                return result;
            }
        }
    }

    internal static TripleDESCryptoServiceProvider CreateTripleDes()
    {
        return new TripleDESCryptoServiceProvider();
    }

    internal static UTF8Encoding CreateUtf8()
    {
        return new UTF8Encoding();
    }

    internal static ICryptoTransform CreateDecryptor(SymmetricAlgorithm symmetricAlgorithm, byte[] key, byte[] iv)
    {
        return symmetricAlgorithm.CreateDecryptor(key, iv);
    }

    internal static ICryptoTransform CreateEncryptor(SymmetricAlgorithm symmetricAlgorithm, byte[] key, byte[] iv)
    {
        return symmetricAlgorithm.CreateEncryptor(key, iv);
    }

    internal static byte[] FromBase64(string instance)
    {
        return Convert.FromBase64String(instance);
    }

    internal static string DecodeText(Encoding encoding, byte[] bytes)
    {
        return encoding.GetString(bytes);
    }

    internal static byte[] EncodeText(Encoding encoding, string str)
    {
        return encoding.GetBytes(str);
    }

    internal static string ToBase64(byte[] bytes)
    {
        return Convert.ToBase64String(bytes);
    }

    internal static MemoryStream CreateMemoryStream()
    {
        return new MemoryStream();
    }

    internal static CryptoStream CreateCryptoStream(Stream stream, ICryptoTransform transform, CryptoStreamMode mode)
    {
        return new CryptoStream(stream, transform, mode);
    }

    internal static void WriteBytes(Stream stream, byte[] src, int offset, int len)
    {
        stream.Write(src, offset, len);
    }

    internal static void FlushFinalBlock(CryptoStream cryptoStream)
    {
        cryptoStream.FlushFinalBlock();
    }

    internal static void SetPosition(Stream stream, long offset)
    {
        stream.Position = offset;
    }

    internal static long GetLength(Stream stream)
    {
        return stream.Length;
    }

    internal static int ReadBytes(Stream stream, byte[] dest, int offset, int len)
    {
        return stream.Read(dest, offset, len);
    }

    internal static void DisposeObject(IDisposable disposable)
    {
        disposable.Dispose();
    }
}
