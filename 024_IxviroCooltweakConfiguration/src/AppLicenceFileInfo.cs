/*
 * Parses a licence file held as an XML document into an intermediate object and passes it to
 * CryptographyManager.LoadLicenceFile, whose AppLicenceInfo result is returned. LoadFromXml first
 * checks the licence-config root and the scheme-v version. For version 1 it copies the root's
 * version attribute into ValidationHash, and the key-data element's uid, key and text into
 * UserTokenId, Key and Data. Each missing or empty piece throws InvalidFileFormatException, so
 * only a fully populated object reaches the cryptography step. Properties have private setters and
 * are set only inside LoadFromXml.
 */
using System;
using System.Linq;
using System.Xml.Linq;
using Ixviro.Core;
using Ixviro.Core.Exceptions;
using Ixviro.Cooltweak.Configuration.Tools;

namespace Ixviro.Cooltweak.Configuration
{
    /// <summary>
    /// Represent a file for storing licence informations.
    /// </summary>
    [Serializable]
    public class AppLicenceFileInfo
    {
        #region Public Methods

        /// <summary>
        /// Loads the licence <see cref="AppLicenceFileInfo"/> info from file.
        /// </summary>
        /// <param name="xmlDoc">The XML document.</param>
        /// <returns></returns>
        /// <exception cref="InvalidFileFormatException">
        /// </exception>
        public static AppLicenceInfo LoadFromXml(XDocument xmlDoc)
        {
            // The instance is built here and only passed on; callers get the AppLicenceInfo from
            // the cryptography step, not this object.
            var fileinfo = new AppLicenceFileInfo();

            var rootNode = xmlDoc.Root;

            // A document without a root element gives a null Root; that case and a wrong root name
            // are both rejected before any attribute is read.
            if (rootNode == null || rootNode.Name != XName.Get("licence-config"))
            {
                throw new InvalidFileFormatException("File", "Invalid format");
            }

            var schemaVersion = -1;

            var schemaVersionAttr = rootNode.Attribute(XName.Get("scheme-v"));

            // The checks short-circuit, so a failed TryParse throws before schemaVersion is used;
            // text like "0" or "-3" parses but fails the less-than-1 test.
            if (schemaVersionAttr == null || !int.TryParse(schemaVersionAttr.Value, out schemaVersion) || schemaVersion < 1)
            {
                throw new InvalidFileFormatException("File Info", "Missing scheme version");
            }

            fileinfo.Version = schemaVersion;

            // Only version 1 is handled; a value such as 2 passes the earlier check and then
            // throws in the default branch, so each new schema version needs its own case.
            switch (schemaVersion)
            {
                case 1:
                    {
                        #region Schema Version Check

                        // The root's version attribute is stored as ValidationHash; its text is
                        // kept as is, not parsed as a number.
                        var licenceVersionAttr = rootNode.Attribute(XName.Get("version"));
                        if (licenceVersionAttr != null && !String.IsNullOrEmpty(licenceVersionAttr.Value))
                        {
                            fileinfo.ValidationHash = licenceVersionAttr.Value;
                        }
                        else
                        {
                            throw new InvalidFileFormatException("Invalid scheme version", "Missing information");
                        }

                        #endregion

                        #region KeyData

                        var keyDataElement = rootNode.Element(XName.Get("key-data"));

                        if (keyDataElement == null)
                        {
                            throw new InvalidFileFormatException("Missing element", "Missing licence key data");
                        }

                        // The uid and key attributes are read from key-data, not from the root,
                        // and each must be present and non-empty.
                        var userIdAttr = keyDataElement.Attribute(XName.Get("uid"));

                        if (userIdAttr != null && !String.IsNullOrEmpty(userIdAttr.Value))
                        {
                            fileinfo.UserTokenId = userIdAttr.Value;
                        }
                        else
                        {
                            throw new InvalidFileFormatException("Missing key id", "Missing user id");
                        }

                        var keyAttr = keyDataElement.Attribute(XName.Get("key"));

                        if (keyAttr != null && !String.IsNullOrEmpty(keyAttr.Value))
                        {
                            fileinfo.Key = keyAttr.Value;
                        }
                        else
                        {
                            throw new InvalidFileFormatException("Missing licence key", "Missing licence key value");
                        }

                        // Data is the concatenated text content of key-data; whitespace-only text
                        // passes the empty check below.
                        fileinfo.Data = keyDataElement.Value;

                        if (string.IsNullOrEmpty(fileinfo.Data))
                        {
                            throw new InvalidFileFormatException("Missing licence version", "Version info is missing");
                        }

                        #endregion
                    }
                    break;
                default:
                    throw new InvalidFileFormatException("Scheme", string.Format("Version \"{0}\" is not supported", schemaVersion));
            }
            // Reached only after every version 1 field is set; nothing here catches exceptions
            // from the cryptography step, so they reach the caller.
            return CryptographyManager.LoadLicenceFile(fileinfo);
        }

        #endregion

        #region Properties

        #region Version

        /// <summary>
        /// Gets the schema version.
        /// </summary>
        /// <value>The version.</value>
        public int Version { get; private set; }

        #endregion

        #region DataHash

        /// <summary>
        /// Gets the data hash.
        /// </summary>
        /// <value>The data hash.</value>
        public string ValidationHash { get; private set; }

        #endregion

        #region UserTokenId

        /// <summary>
        /// Gets the userToken identifier.
        /// </summary>
        /// <value>The userToken identifier.</value>
        public string UserTokenId { get; private set; }

        #endregion

        #region Key

        /// <summary>
        /// Gets the key.
        /// </summary>
        /// <value>The key.</value>
        public string Key { get; private set; }

        #endregion

        #region Data

        /// <summary>
        /// Gets the data.
        /// </summary>
        /// <value>The data.</value>
        public string Data { get; private set; }

        #endregion

        #endregion
    }
}
