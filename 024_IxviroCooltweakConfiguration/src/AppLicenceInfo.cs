/*
 * Reads one licence description from XML: an optional label, an optional purchase event, a
 * generate event and a set of limitations. Each child element is handed to its own SettingsInfo
 * subclass along with the same version number. The object can only be loaded, because saving
 * throws. Its properties have private setters, so their values come only from the XML, and IsValid
 * reports whether the two required parts were found.
 */
using System;
using System.Linq;
using System.Xml.Linq;

using Ixviro.Core.Data;
using Ixviro.Core.Exceptions;

namespace Ixviro.Cooltweak.Configuration {
    [Serializable]
    public class AppLicenceInfo : SettingsInfo {
        /// <summary>
        /// These fields stay null until loading finds the matching child element, and loading never
        /// resets them to null.
        /// </summary>
        private string label;
        private AppLicenceEventInfo purchaseEvent;
        private AppLicenceEventInfo generateEvent;
        private AppLicenceLimitationsInfo limitations;

        public AppLicenceInfo() {
        }

        public AppLicenceInfo(XElement node, int version)
            : base(node, version) {
        }

        public string Label {
            get { return label; }
            private set { label = value; }
        }

        public AppLicenceEventInfo PurchaseEvent {
            get { return purchaseEvent; }
            private set { purchaseEvent = value; }
        }

        public AppLicenceEventInfo GenerateEvent {
            get { return generateEvent; }
            private set { generateEvent = value; }
        }

        public AppLicenceLimitationsInfo Limitations {
            get { return limitations; }
            private set { limitations = value; }
        }

        /// <summary>
        /// Label and PurchaseEvent are optional. The licence counts as valid only when both a
        /// GenerateEvent element and a Limitations element were present in the loaded XML.
        /// </summary>
        public bool IsValid() {
            return this.GenerateEvent != null && this.Limitations != null;
        }

        #region SettingsInfo Members

        protected override void LoadFromXmlNodeInternal(XElement node, int version) {
            // Only version 1 is read; any other number throws before any field is assigned.
            if(version == 1) {
                XElement labelElement = node.Element(XName.Get("Label"));
                if(labelElement != null) {
                    // An empty Label element yields an empty string, while a missing one leaves
                    // Label null.
                    this.Label = labelElement.Value;
                }
                XElement purchaseEventElement = node.Element(XName.Get("PurchaseEvent"));
                if(purchaseEventElement != null) {
                    this.PurchaseEvent = new AppLicenceEventInfo(purchaseEventElement, version);
                }
                XElement generateEventElement = node.Element(XName.Get("GenerateEvent"));
                if(generateEventElement != null) {
                    this.GenerateEvent = new AppLicenceEventInfo(generateEventElement, version);
                }

                XElement limitationsElement = node.Element(XName.Get("Limitations"));
                if(limitationsElement != null) {
                    this.Limitations = new AppLicenceLimitationsInfo(limitationsElement, version);
                }
                return;
            }
            throw new InvalidArgumentException("version", string.Format("Specified version number could not be parsed. Version number(s) supported: {0}.", version));
        }

        /// <summary>
        /// Always throws, so this type can be read from XML but never written back to it.
        /// </summary>
        protected override XElement SaveToXmlNodeInternal(int version) {
            throw new InvalidArgumentException("Only loading the setting information from xml is supported", "This object cannot be saved in this version of the application.");
        }

        #endregion
    }
}
