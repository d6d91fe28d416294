/*
 * Stores application signature data in an XML document whose payload is encrypted with Triple DES
 * and guarded by a validation hash. SetData serializes an AppSignatureXmlObject and encrypts it
 * under a fresh random IV, which is written into Key. The save override then writes Key,
 * UserTokenId, the ciphertext and a hash over them. Loading checks the root, version, attributes
 * and data, then recomputes that hash and rejects the file if it differs. GetData rebuilds the IV
 * from Key and a key from UserTokenId, decrypts, and parses the result as XML.
 */
using System;
using System.Linq;
using System.Xml.Linq;
using Ixviro.Core;
using Ixviro.Core.Exceptions;
using Ixviro.Cooltweak.Configuration.Tools;
using Ixviro.Cooltweak.Web;
using Ixviro.Cooltweak.Web.Requests;

namespace Ixviro.Cooltweak.Configuration
{
	[Serializable]
	public class AppSignatureXmlDocumentObject
		: BaseXmlDocumentObject
	{
		/// <summary>
		/// Read from the root on load; on save it is recomputed from the current values rather than
		/// taken from this property.
		/// </summary>
		public string ValidationHash { get; private set; }

		public string UserTokenId { get; set; }

		public string Key { get; private set; }

		/// <summary>
		/// Holds the encrypted payload text, written into the application element as CDATA and
		/// hashed into ValidationHash.
		/// </summary>
		private string Data { get; set; }

		public AppSignatureXmlDocumentObject()
		{
			// The token comes from the proxy's API request data, so a new object can call SetData
			// without loading a file first.
			var apiData = ConfigurationManager
				.GetCooltweakProxy()
				.GetApiRequestData();

			UserTokenId = AppSignatureXmlObject.GetApplicationToken(apiData);
		}

		public AppSignatureXmlDocumentObject(XDocument document)
			: base(document)
		{

		}

		protected override void LoadFromXmlDocumentInternal(XDocument document)
		{
			// Clears every value first so that nothing from an earlier load survives into this
			// one.
			Version = 1;

			ValidationHash = null;
			UserTokenId = null;
			Key = null;
			Data = null;

			var root = document.Root;

			if (root.Name != XName.Get(XmlConstants.ApplicationSignatureRootNodeName))
				throw new InvalidFileFormatException(
					"AppSignature.xml",
					String.Format("The file should begin with '<{0} />' element.", document.Root.Name)
					);

			// Parsed into a local and copied to Version only after the lower bound check.
			int version = -1;

			var versionAttribute =
				root
				.Attribute(XName.Get(XmlConstants.ApplicationSignatureVersionAttributeName));

			if (versionAttribute == null)
				throw new InvalidFileFormatException(
					"AppSignature.xml",
					"The file should have a version attribute.");

			if (!int.TryParse(versionAttribute.Value, out version))
			{
				throw new InvalidFileFormatException(
					"AppSignature.xml",
					String.Format("The file version '{0}' is not supported or is corrupted.", Version)
					);
			}

			if (version < 1)
				throw new InvalidFileFormatException(
					"AppSignature.xml",
					String.Format("The file version '{0}' is not supported or is corrupted.", Version)
					);

			Version = version;

			if (Version != 1)
				throw new InvalidFileFormatException(
					"AppSignature.xml",
					String.Format("The file version '{0}' is not supported or is corrupted.", Version)
					);

			var app = root.Element(XName.Get(XmlConstants.ApplicationSignatureAppElementName));
			if (app == null)
				throw new InvalidFileFormatException(
					"AppSignature.xml",
					"The file should have the application element.");

			var tokenIdAttribute = app.Attribute(XName.Get(XmlConstants.ApplicationSignatureTokenIdAttributeName));
			if (tokenIdAttribute == null || string.IsNullOrEmpty(tokenIdAttribute.Value))
				throw new InvalidFileFormatException(
					"AppSignature.xml",
					"The application element should have a token id attribute.");

			UserTokenId = tokenIdAttribute.Value;

			var keyAttribute = app.Attribute(XName.Get(XmlConstants.ApplicationSignatureKeyAttributeName));
			if (keyAttribute == null || string.IsNullOrEmpty(keyAttribute.Value))
				throw new InvalidFileFormatException(
					"AppSignature.xml",
					"The application element should have a key attribute.");


			Key = keyAttribute.Value;

			var validationHashAttribute = root.Attribute(XName.Get(XmlConstants.ApplicationSignatureValidationHashAttribute));
			if (validationHashAttribute == null || string.IsNullOrEmpty(validationHashAttribute.Value))
			{
				throw new InvalidFileFormatException(
					"AppSignature.xml",
					"The file should have validation hash."
					);
			}

			ValidationHash = validationHashAttribute.Value;

			// Data is the element's text content, which the save override writes as CDATA.
			Data = app.Value;

			if (string.IsNullOrEmpty(Data))
			{
				throw new InvalidFileFormatException(
					"AppSignature.xml",
					"The application element has no data.");
			}

			// Runs last because the hash needs Version, UserTokenId, Key and Data, which are all
			// set by this point.
			if (ValidationHash != GetUserTokenIdHash())
			{
				throw new InvalidFileFormatException(
					"AppSignature.xml",
					"The file is corrupted.");
			}
		}

		protected override XDocument SaveToXmlDocumentInternal()
		{
			// Only version 1 has a layout; any other value falls through to the exception.
			if (Version == 1)
			{
				var rootNodeName = XmlConstants.ApplicationSignatureRootNodeName;
				const string versionAttributeName = XmlConstants.ApplicationSignatureVersionAttributeName;

				const string appNodeName = XmlConstants.ApplicationSignatureAppElementName;
				const string userTokenIdAttributeName = XmlConstants.ApplicationSignatureTokenIdAttributeName;
				const string keyAttributeName = XmlConstants.ApplicationSignatureKeyAttributeName;

				var appSignatureNode = new XElement(
					XName.Get(rootNodeName),
					new XAttribute(
							XName.Get(versionAttributeName),
							Version.ToString()));

				// The hash is computed from the values at save time, so Key and Data should
				// already be set by SetData or a load.
				string validationHash = GetUserTokenIdHash();

				appSignatureNode.Add(new XAttribute(
					XName.Get(XmlConstants.ApplicationSignatureValidationHashAttribute),
					validationHash));

				appSignatureNode.Add(
					new XElement(
					XName.Get(appNodeName),
					new XAttribute(XName.Get(userTokenIdAttributeName), UserTokenId),
					new XAttribute(XName.Get(keyAttributeName), Key),
					new XCData(Data)));

				return new XDocument(new XDeclaration
					(XmlConstants.SaveDeclarationVersion, XmlConstants.SaveDeclarationEncoding, XmlConstants.SaveDeclarationStandalone), appSignatureNode);
			}

			throw new InvalidArgumentException("version", string.Format("Version {0} is not supported.", Version));
		}

		public AppSignatureXmlObject GetData()
		{
			// Each of Key, UserTokenId and Data must be non-empty, because decryption derives the
			// IV from Key, the cipher key from UserTokenId, and reads the ciphertext from Data.
			if (string.IsNullOrEmpty(Key))
				throw new Ixviro.Core.Exceptions.InvalidOperationException("Key is null or empty", "Call .LoadFromFile() method to load the object from xml");

			if (string.IsNullOrEmpty(UserTokenId))
				throw new Ixviro.Core.Exceptions.InvalidOperationException("UserTokenId is null or empty", "Call .LoadFromFile() method to load the object from xml");

			if (string.IsNullOrEmpty(Data))
				throw new Ixviro.Core.Exceptions.InvalidOperationException("Data is null or empty", "Call .LoadFromFile() method to load the object from xml");

			return new AppSignatureXmlObject(XElement.Parse(Decrypt()), Version);
		}

		public void SetData(AppSignatureXmlObject data)
		{
			if (string.IsNullOrEmpty(UserTokenId))
				throw new Ixviro.Core.Exceptions.InvalidOperationException("UserTokenId is null or empty", "Call .LoadFromFile() method to load the object from xml");

			if (data == null)
				throw new Ixviro.Core.Exceptions.InvalidOperationException("Parameter is null", "Parameter can't be null");

			// Replaces both Key and Data, so any previously loaded values are lost.
			Encrypt(data);
		}

		private string GetUserTokenIdHash()
		{
			// Concatenates the version, the MD5 of UserTokenId, Key and the SHA-256 of Data;
			// changing any one of them changes the result.
			var combined = String.Format("{0}{1}{2}{3}", Version, Ixviro.Core.CryptographyUtils.GetMD5(UserTokenId),
														 Key, Ixviro.Core.CryptographyUtils.GetSHA256(Data));

			// Keeps only characters with odd codes, for example '1' (49) is kept and '0' (48) is
			// dropped.
			var odds = new string(combined.Where(c => c % 2 == 1).ToArray());

			var hash = Ixviro.Core.CryptographyUtils.GetMD5(Ixviro.Core.CryptographyUtils.Reverse(odds));

			return hash;
		}

		private string Decrypt()
		{
			var perf = Perf.StartTimer("AppSignatureXmlDocumentObject.Decrypt");

			Perf.TraceFeature("AppSignatureXmlDocumentObject.Decrypt.Description", perf.Context);

			// Key is a series of groups, each a single digit giving the length of the decimal
			// number that follows it, and each group yields one IV byte.
			var index = 0;
			var ivIndex = 0;
			var keyLength = 24;
			// 24 / 3 gives an 8-byte IV, matching the 8 random bytes made in Encrypt.
			var ivLength = keyLength / 3;
			var length = Key.Length;

			var initVector = new byte[ivLength];

			while (index < FI(length) && ivIndex < FI(ivLength))
			{
				var part = "";
				// For example "17" gives length 1 and value 7, and "3200" gives length 3 and value
				// 200.
				var partLength = B(Key[index].ToString());
				index = FI(ADV(index));

				for (int i = 0; i < FI(partLength) && index < FI(length); i = FI(ADV(i)))
				{
					part += C(Key, FI(index));
					index = ADV(FI(index));
				}

				initVector[ivIndex] = B(part);
				ivIndex = FI(ADV(FI(ivIndex)));
			}

			var key = new byte[keyLength];
			var sha = Ixviro.Core.CryptographyUtils.GetSHA256(UserTokenId);
			var md5 = Ixviro.Core.CryptographyUtils.GetMD5(UserTokenId);
			index = 0;

			// The loop body advances i itself as well as in the header, and alternates characters
			// from the SHA-256 and MD5 text of UserTokenId.
			for (int i = 0; i < keyLength / 2; i++)
			{
				key[index] = (byte)C(sha, i);
				index = ADV(FI(index));
				i = FI(ADV(i));

				key[index] = (byte)md5[i];
				index = ADV(FI(index));
			}

			var data = new Ixviro.Core.Utils.TripleDESEncoder(key, initVector)
				.Decrypt(Data);

			Perf.EndTimer(perf);
			return data;
		}

		private void Encrypt(AppSignatureXmlObject appData)
		{
			var perf = Perf.StartTimer("AppSignatureXmlDocumentObject.Encrypt");

			Perf.TraceFeature("AppSignatureXmlDocumentObject.Encrypt.odds", perf.Context);

			byte[] key01 = null;
			byte[] key02 = null;

			// The serialized XML is the plaintext to be encrypted, despite the variable's name.
			string initVector = appData.SaveToXmlNode(Version).ToString();

			// Eight random bytes serve as the IV and are recorded in Key so that Decrypt can
			// rebuild them.
			var randomBytes = new byte[8];

			using (var random = new System.Security.Cryptography.RNGCryptoServiceProvider())
			{
				random.GetBytes(randomBytes);
			}

			Key = null;

			key01 = new byte[8];

			for (int i = 0; i < 8; i++)
			{
				byte b = randomBytes[i];
				key01[i] = (byte)b;

				// Writes each byte as its digit count followed by its decimal value, for example
				// 200 becomes "3200".
				Key = Key + b.ToString().Length + b;
			}

			key02 = new byte[24];

			var initKey = Ixviro.Core.CryptographyUtils.GetSHA256(UserTokenId);
			var key = Ixviro.Core.CryptographyUtils.GetMD5(UserTokenId);

			int j = 0;
			// Fills all 24 key bytes by alternating SHA-256 character i and MD5 character i + 1,
			// for i from 0 to 11.
			for (int i = 0; i < 12; i++)
			{
				key02[j++] = (byte)initKey[i];

				key02[j++] = (byte)key[i + 1];
			}

			Data = new Ixviro.Core.Utils.TripleDESEncoder
				(key02, key01)
				.Encrypt(initVector);

			Perf.EndTimer(perf);
		}

		/// <summary>
		/// Returns its argument unchanged.
		/// </summary>
		private int FI(int i)
		{
			return i;
		}

		/// <summary>
		/// Returns i + 1; the caller's variable is not changed.
		/// </summary>
		private int ADV(int i)
		{
			return FI(i = i + 1);
		}

		/// <summary>
		/// Returns i - 1.
		/// </summary>
		private int RDC(int i)
		{
			return FI(i = i - 1);
		}

		private bool LT(int i, int j)
		{
			return FI(i) < FI(j);
		}

		private bool GT(int i, int j)
		{
			return FI(i) > FI(j);
		}

		/// <summary>
		/// Parses decimal text, so byte.Parse throws on non-digits or on values above 255.
		/// </summary>
		private byte B(string c)
		{
			return byte.Parse(c);
		}

		/// <summary>
		/// Returns the character at index i of s.
		/// </summary>
		private char C(string s, int i)
		{
			return s[FI(i)];
		}
	}
}
