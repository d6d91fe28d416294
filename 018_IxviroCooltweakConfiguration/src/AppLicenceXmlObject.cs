/*
 * Holds one licence's details taken from a decrypted licence element: its numeric id, application
 * token, application Guid, label, and nested purchase event, generate event and limits objects.
 * The nested objects are read with the same version number. Loading accepts only version 1 and an
 * element named licence. Every other attribute or child is optional and keeps its default when
 * absent, so IsValid is what reports whether the required parts were found.
 */
using System;
using System.Xml.Linq;
using Ixviro.Core;
using Ixviro.Core.Exceptions;

namespace Ixviro.Cooltweak.Configuration
{
    [Serializable()]
    public class AppLicenceXmlObject : BaseXmlObject
    {
        public Int64 LicenceId { get; set; }
        public string ApplicationToken { get; set; }
        public Guid ApplicationId { get; set; }
        public string Label { get; set; }

        public AppLicenceEventXmlObject PurchaseEvent { get; set; }
        public AppLicenceEventXmlObject GenerateEvent { get; set; }
        public AppLicenceLimitationsXmlObject Limitations { get; set; }

        public AppLicenceXmlObject(XElement node, Int32 version) : base(node, version) { }

        /// <summary>
        /// The label and purchase event may be missing. A licence is valid only with a positive id,
        /// a non-empty token, an application id other than Guid.Empty, a generate event and limits.
        /// </summary>
        public Boolean IsValid()
        {
            return (LicenceId > 0)
                && ( !String.IsNullOrEmpty(ApplicationToken) )
                && ( ApplicationId != Guid.Empty )
                && GenerateEvent != null
                && Limitations != null;

        }

        protected override void LoadFromXmlNodeInternal(XElement node, Int32 version)
        {
            if (version == 1)
            {
                if (node.Name != XName.Get("licence"))
                {
                    throw new InvalidArgumentException("XmlNode", string.Format("Invalid node name: {0}", node.Name));
                }

                // Int64.Parse throws on non-numeric text, so a present but malformed id fails the
                // load instead of leaving LicenceId at 0.
                XAttribute idAttribute = node.Attribute(XName.Get("id"));
                if (idAttribute != null)
                {
                    this.LicenceId = Int64.Parse(idAttribute.Value);
                }

                XAttribute tokenAttribute = node.Attribute(XName.Get("token"));
                if (tokenAttribute != null)
                {
                    this.ApplicationToken = tokenAttribute.Value;
                }

                XAttribute applicationIdAttribute = node.Attribute(XName.Get("application_id"));
                if (applicationIdAttribute != null)
                {
                    // The Guid constructor throws a FormatException when the text is not in a
                    // recognised Guid format.
                    this.ApplicationId = new Guid(applicationIdAttribute.Value);
                }

                // The label is the full text content of the application child element, not an
                // attribute.
                XElement applicationNode = node.Element(XName.Get("application"));
                if (applicationNode != null)
                {
                    this.Label = applicationNode.Value;
                }

                // Each nested object is built only when its element exists and is given the same
                // version, so a missing generate_event or limits element later makes IsValid
                // false.
                XElement purchaseEventNode = node.Element(XName.Get("purchase_event"));
                if (purchaseEventNode != null)
                {
                    this.PurchaseEvent = new AppLicenceEventXmlObject(purchaseEventNode, version);
                }

                XElement generateEventNode = node.Element(XName.Get("generate_event"));
                if (generateEventNode != null)
                {
                    this.GenerateEvent = new AppLicenceEventXmlObject(generateEventNode, version);
                }

                XElement limitsNode = node.Element(XName.Get("limits"));
                if (limitsNode != null)
                {
                    this.Limitations = new AppLicenceLimitationsXmlObject(limitsNode, version);
                }
            }
            else
            {
                // Any version other than 1 is rejected here, just as the document loader does.
                throw new InvalidArgumentException("XmlNode", string.Format("Invalid version number: {0}", version));
            }
        }

        protected override XElement SaveToXmlNodeInternal(Int32 version)
        {
            throw new NotImplementedException();
        }
    }
}
