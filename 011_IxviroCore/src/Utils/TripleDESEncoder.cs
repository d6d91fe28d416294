using System;
using System.Security.Cryptography;
using System.Text;
using System.IO;

namespace Ixviro.Core.Utils
{
	/// <summary>
	/// Tripple DES Verschlüsselung und -Entschlüsselung
	/// </summary>
	public class TripleDESEncoder
	{
		#region Member Variables
		// Objekt für Tripple DES Ver- und -Entschlüsselung.
		private TripleDESCryptoServiceProvider objDes       = new TripleDESCryptoServiceProvider();
		// Objekt für UTF8-Kodierung und -Dekodierung. 
		private UTF8Encoding                   objUTF8      = new UTF8Encoding();
		// Eigenschaft Key.
		private byte[]                         bytKey;
		// Eigenschaft IV.
		private byte[]                         bytIv;
		#endregion

		#region Properties

		/// <summary>
		/// Eigenschaft Key.
		/// </summary>
		public byte[] Key
		{
			// Not validated here. A wrong length surfaces only when an encryptor or decryptor is
			// created.
			get { return bytKey;  }
			set { bytKey = value; }
		}

		/// <summary>
		/// Eigenschaft IV.
		/// </summary>
		public byte[] Iv
		{
			get { return bytIv;  }
			set { bytIv = value; }
		}
		#endregion

		#region construct/destruction
    /// <summary>
    /// Key and IV are held by reference and read on every call, so later changes affect the next
    /// call.
    /// </summary>
    public TripleDESEncoder(byte[] key, byte[] iV)
		{
			Key = key;
			Iv = iV;
		}
		#endregion

		#region Private functions
		/// <summary>
		/// Verschlüsseln oder Entschlüsseln der Nutzdaten.
		/// </summary>
		/// <param name="bytExchange">Nutzdaten die entschlüsselt bzw. verschlüsselt werden sollen.</param>
		/// <param name="func">Methode zur Ent- bzw. Verschlüsselung.</param>
		/// <returns>
		/// Verschlüsselte bzw. nutzbare Daten.
		/// </returns>
		private byte[] Exchange(byte[] bytExchange, ICryptoTransform func)
		{
			using (MemoryStream stm = new MemoryStream())
			using (CryptoStream cs = new CryptoStream(stm,func, CryptoStreamMode.Write))
			{
				cs.Write(bytExchange, 0, bytExchange.Length);
				// Writes the padded final block. Without it, the last partial block would be
				// missing from the stream. Default PKCS7 padding makes 5 bytes become 8, and 8
				// bytes become 16.
				cs.FlushFinalBlock();

				// The write left the position at the end, so it is rewound before reading the
				// result.
				stm.Position = 0;
				byte[] result = new byte[stm.Length];
				stm.Read(result, 0, result.Length);

				return result;
			}
		}
		#endregion

		#region public functions
		/// <summary>
		/// Nutzdaten entschlüsseln.
		/// </summary>
		/// <param name="bytes">Zu entschlüsselnde Nutzdaten (byte-array).</param>
		/// <returns>byte-array im Klartext</returns>
		public byte[] Decrypt(byte[] bytes)
		{
			return Exchange(bytes, objDes.CreateDecryptor(Key, Iv));
		}

		/// <summary>
		/// Nutzdaten verschlüsseln.
		/// </summary>
		/// <param name="bytes">Zu verschlüsselnde Nutzdaten (byte-array).</param>
		/// <returns>Verschlüsseltes byte-array</returns>
		public byte[] Encrypt(byte[] bytes)
		{
			return Exchange(bytes, objDes.CreateEncryptor(Key, Iv));
		}

		/// <summary>
		/// Nutzdaten entschlüsseln.
		/// </summary>
		/// <param name="text">Zu entschlüsselnde Nutzdaten (Base64-String).</param>
		/// <returns>String im Klartext</returns>
		public string Decrypt(string text)
		{
			// Throws FormatException when the text is not valid Base64.
			byte[] tmpText = Convert.FromBase64String(text);
			byte[] bytOut = Exchange(tmpText, objDes.CreateDecryptor(Key, Iv));
			return objUTF8.GetString(bytOut);
		}

		/// <summary>
		/// Nutzdaten verschlüsseln.
		/// </summary>
		/// <param name="text">Zu verschlüsselnde Nutzdaten (String).</param>
		/// <returns>Verschlüsselte Nutzdaten</returns>
		public string Encrypt(string text)
		{
			byte[] bytClear = objUTF8.GetBytes(text);
			byte[] bytOut = Exchange(bytClear, objDes.CreateEncryptor(Key, Iv));
			// Base64 grows the output by a third, e.g. 16 bytes become 24 characters.
			return Convert.ToBase64String(bytOut);
		}
		#endregion
	}
}
