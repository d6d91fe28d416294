/*
 * Holds the decoded licence content: an optional label, a purchase event, a generate event and a
 * set of limitations, each read from a child element of a version-1 XML node. The event and
 * limitation objects are built from their child element and the same version number. As a result,
 * a version other than 1 is rejected here before any child is read. IsValid reports whether the
 * parts it depends on were found.
 */
using System.Xml.Linq;
using Ixviro.Core;
using Ixviro.Core.Exceptions;

namespace Ixviro.Cooltweak.Configuration
{
    [System.Serializable]
    public class AppLicenceInfo : SettingsInfo
    {
        public AppLicenceInfo()
        {
        }

        public AppLicenceInfo(XElement node, int version)
            : base(node, version)
        {
        }

        private string _Label;
        public string Label
        {
            get { return _Label; }
            private set { _Label = value; }
        }

        private AppLicenceEventInfo _PurchaseEvent;
        public AppLicenceEventInfo PurchaseEvent
        {
            get { return _PurchaseEvent; }
            private set { _PurchaseEvent = value; }
        }

        private AppLicenceEventInfo _GenerateEvent;
        public AppLicenceEventInfo GenerateEvent
        {
            get { return _GenerateEvent; }
            private set { _GenerateEvent = value; }
        }

        private AppLicenceLimitationsInfo _Limitations;
        public AppLicenceLimitationsInfo Limitations
        {
            get { return _Limitations; }
            private set { _Limitations = value; }
        }

        /// <summary>
        /// This is true only when both a generateEvent element and a limitations element were read.
        /// Label and PurchaseEvent may be null without affecting the result.
        /// </summary>
        public bool IsValid()
        {
            return (GenerateEvent != null && Limitations != null);
        }

        /// <summary>
        /// Each child element is optional here, so a missing one leaves its property null instead
        /// of throwing. The absence of generateEvent or limitations only shows later, through
        /// IsValid.
        /// </summary>
        protected override void LoadFromXmlNodeInternal(XElement node, int version)
        {
            if (version == 1)
            {
                XElement node_label = node.Element(XName.Get("label"));
                if (node_label != null)
                    Label = node_label.Value;

                //license-info/purchase-event
                XElement node_purchaseEvent = node.Element(XName.Get("purchaseEvent"));
                if (node_purchaseEvent != null)
                    PurchaseEvent = new AppLicenceEventInfo(node_purchaseEvent, version);

                //license-info/prepare-event
                XElement node_generateEvent = node.Element(XName.Get("generateEvent"));
                if (node_generateEvent != null)
                    GenerateEvent = new AppLicenceEventInfo(node_generateEvent, version);

                //license-info/limitations
                XElement node_limitations = node.Element(XName.Get("limitations"));
                if (node_limitations != null)
                    Limitations = new AppLicenceLimitationsInfo(node_limitations, version);
            }
            else
                throw new InvalidArgumentException("version", string.Format("غیر معتبر است {0}", version));
        }

        protected override XElement SaveToXmlNodeInternal(int version)
        {
            throw new InvalidArgumentException("version", "غیر معتبر است");
        }
    }
}
