/*
 * Reads a licence document, checks its root element, version and user attributes, and confirms a
 * validation hash recomputed from those values before decrypting the user data with Triple DES.
 * LoadFromXmlDocumentInternal fills the private properties ValidationHash, UserTokenId, Key and
 * Data, and sets Version. CreateValidationHash and ProcessData only read that state, so they give
 * meaningful results only after a load has filled it. ProcessData derives the Triple DES key and
 * IV from the token and key, parses the decrypted XML into an AppLicenceXmlObject and hands it out
 * through the Loaded event. GetUserToken runs ProcessData again, so each call decrypts again and
 * raises Loaded again.
 */
using System;
using System.Linq;
using System.Xml;
using System.Xml.Linq;
using Ixviro.Core;
using Ixviro.Core.Exceptions;
using Ixviro.Core.Utils;
using Ixviro.Cooltweak.Configuration.Tools;

namespace Ixviro.Cooltweak.Configuration
{
    [Serializable()]
    public class AppLicenceXmlDocumentObject : BaseXmlDocumentObject
    {
        /// <summary>
        /// Raised by ProcessData with the decrypted AppLicenceXmlObject as the payload, at the end
        /// of every successful load and on every GetUserToken call.
        /// </summary>
        public event EventHandler<EventArgs<object>> Loaded;

        public string UserTokenId { get; private set; }

        private string ValidationHash { get; set; }

        private string Key { get; set; }

        private string Data { get; set; }
        
        ///<summary>
        /// Initialises the <see cref="Ixviro.Cooltweak.Configuration.AppLicenceXmlDocumentObject"/> class.
        ///</summary>
        ///<param name="document">Document.</param> 
        public AppLicenceXmlDocumentObject(XDocument document) : base(document) { }

        /// <summary>
        /// Decrypts the data again before returning the token, so it throws if Key, UserTokenId or
        /// Data is empty, and Loaded subscribers are notified once more.
        /// </summary>
        public String GetUserToken()
        {
            ProcessData();

            return UserTokenId;
        }

        protected override void LoadFromXmlDocumentInternal(XDocument document)
        {
            PerfContext pTracer = Perf.StartTimer("AppLicenceXmlDocumentObject.Load");
            Perf.TraceFeature("Xml Operation", pTracer.Context);

            // State is reset before parsing so that values from an earlier document never survive
            // a reload of a different one.
            Version = 1;
            ValidationHash = null;
            UserTokenId = null;
            Key = null;
            Data = null;

            XElement documentRoot = document.Root;

            if (documentRoot.Name != XName.Get("current_user"))
            {
                throw new InvalidFileFormatException(
                    "licence.xml", 
                    String.Format(
                        "not a valid licence file: {0}",
                        documentRoot.Name
                        )
                    );
            }

            // The placeholder -1 is never kept: the check below rejects a missing attribute,
            // non-integer text such as "v1", and any value under 1 such as "0".
            Int32 documentVersion = -1;
            XAttribute documentVersionAttribute = documentRoot.Attribute(XName.Get("version"));
            if (documentVersionAttribute == null
                || !Int32.TryParse(documentVersionAttribute.Value, out documentVersion)
                || documentVersion < 1
            )
            {
                throw new InvalidFileFormatException(
                    "licence.xml",
                    "licence file has no valid version."
                    );
            }
            Version = documentVersion;

            // Only the version 1 layout is understood; any other positive version reaches the else
            // branch and throws.
            if (Version == 1)
            {
                XAttribute hashAttribute = documentRoot.Attribute(XName.Get("validation_hash"));
                if (hashAttribute == null || String.IsNullOrEmpty(hashAttribute.Value))
                {
                    throw new InvalidFileFormatException(
                        "licence.xml",
                        "licence file has no validation_hash node."
                        );
                }
                ValidationHash = hashAttribute.Value;

                XElement userNode = documentRoot.Element(XName.Get("user"));
                if (userNode == null)
                {
                    throw new InvalidFileFormatException(
                        "licence.xml",
                        "The licence file has no user node."
                        );
                }

                XAttribute userTokenAttribute = userNode.Attribute(XName.Get("id"));
                if (userTokenAttribute == null || String.IsNullOrEmpty(userTokenAttribute.Value))
                {
                    throw new InvalidFileFormatException(
                        "licence.xml",
                        "The licence file has no user id."
                        );
                }
                UserTokenId = userTokenAttribute.Value;

                XAttribute keyAttribute = userNode.Attribute(XName.Get("key"));
                if (keyAttribute == null || String.IsNullOrEmpty(keyAttribute.Value))
                {
                    throw new InvalidFileFormatException(
                        "licence.xml",
                        "The licence file has no user key."
                        );
                }
                Key = keyAttribute.Value;

                // XElement.Value joins all text inside the user element; this text is the
                // encrypted payload that ProcessData decrypts.
                Data = userNode.Value;
                if (String.IsNullOrEmpty(Data))
                {
                    throw new InvalidFileFormatException(
                        "licence.xml",
                        "The licence file has no user\\data node."
                        );
                }
            }else
            {
                throw new InvalidFileFormatException(
                    "Load()", 
                    String.Format(
                        "Invalid File Version: v{0} is not supported.", 
                        Version
                        )
                    );
            }

            // The stored hash must equal one recomputed from the parsed version, user id, key and
            // data, so a change to any of these values fails the load.
            if (ValidationHash != this.CreateValidationHash())
            {
                throw new InvalidFileFormatException(
                    "licence.xml", 
                    "The licence file has a mismatch between Validation Hash and file content."
                    );
            }

            ProcessData();

            Perf.EndTimer(pTracer);
        }

        /// <summary>
        /// Formats
        /// "version&lt;&gt;&lt;&gt;MD5(id)&lt;&gt;&lt;&gt;key&lt;&gt;&lt;&gt;SHA256(data)&lt;&gt;&lt;&gt;",
        /// keeps only characters whose code is even, passes the result through
        /// CryptographyUtils.Reverse and returns its MD5. For example '&lt;' (60) and '&gt;' (62)
        /// are kept, but a version of 1 ('1' is 49) is dropped entirely.
        /// </summary>
        private string CreateValidationHash()
        {
            PerfContext pTracer = Perf.StartTimer("AppLicenceXmlDocumentObject.CreateValidationHash()");
            Perf.TraceFeature("String Operation",pTracer.Context);
            try {
                return CryptographyUtils.GetMD5(
                    CryptographyUtils.Reverse(
                    string.Concat(
                            String.Format(
                                "{0}<><>{1}<><>{2}<><>{3}<><>",
                                this.Version,
                                CryptographyUtils.GetMD5(UserTokenId),
                                //user key
                                Key,
                                CryptographyUtils.GetSHA256(Data)
                            ).ToArray().Where(c => c % 2 == 0).ToArray()
                        )
                    )
                );
            }
            finally {
                Perf.EndTimer(pTracer);
            }
        }

        private void ProcessData()
        {
            PerfContext pTracer = Perf.StartTimer("ProcessData()");
            Perf.TraceFeature("String Operation",pTracer.Context);

            if (String.IsNullOrEmpty(Key)) throw new Ixviro.Core.Exceptions.InvalidOperationException("licence.xml", "Invalid Key");
            if (String.IsNullOrEmpty(UserTokenId)) throw new Ixviro.Core.Exceptions.InvalidOperationException("licence.xml", "Invalid User Token");
            if (String.IsNullOrEmpty(Data)) throw new Ixviro.Core.Exceptions.InvalidOperationException("licence.xml", "Invalid Data");

            Byte[] iv = new Byte[8];
            int w = 0;
            int k = 0;
            int keyLength = Key.Length;

            // Key holds length-prefixed decimal numbers: one digit gives how many digits follow.
            // For example "3123" yields byte 123 and "15" yields 5. Reading stops after 8 values
            // or at the end of the key, and IV bytes not reached stay zero. byte.Parse throws on a
            // non-digit, on a value above 255, and on an empty part when the prefix is 0.
            while (k < keyLength && w < 8)
            {
                byte partLength = byte.Parse(Key[k++].ToString() ?? "");
                string part = "";
                for (int i = 0; i < partLength && k < keyLength; i++)
                {
                    part += Key[k++].ToString();
                }
                iv[w++] = byte.Parse(part);
            }

            string tokenSha = CryptographyUtils.GetSHA256(UserTokenId);
            string tokenMd5 = CryptographyUtils.GetMD5(UserTokenId);

            // The password takes 24 bytes, a Triple DES key length, alternating tokenSha[0],
            // tokenMd5[1], tokenSha[1], tokenMd5[2] and so on. The cast keeps the low 8 bits of
            // each character.
            Byte[] password = new Byte[24];
            int p = 0;
            for(int i = 0; i < 12; i++) 
            {
                password[p++] = (byte)tokenSha[i];
                password[p++] = (byte)tokenMd5[i + 1];
            }

            // The decrypted text must be a single XML element, or XElement.Parse throws. The
            // element is read with this document's version.
            AppLicenceXmlObject licence = new AppLicenceXmlObject(
                XElement.Parse(
                    new TripleDESEncoder(password, iv).Decrypt(Data)
                ),
                this.Version
            );

            if (Loaded != null)
                Loaded(this, new EventArgs<object>(licence));

            Perf.EndTimer(pTracer);
        }


        protected override XDocument SaveToXmlDocumentInternal()
        {
            throw new NotImplementedException();
        }
    }
}
