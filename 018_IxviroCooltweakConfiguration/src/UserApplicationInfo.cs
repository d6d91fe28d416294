/*
 * Holds per-user application state: three optional last-use timestamps, a licence path and a list
 * of PrivateEntryInfo entries. The state converts to and from a UserApplicationInfo XML element.
 * Timestamps are stored as DateTime tick counts in attributes, with an empty attribute meaning no
 * value. The licence path is a CDATA child, and the entries are children of an ApplicationData
 * element. Only version 1 is supported for saving and for reading entries.
 */
using System;
using System.Collections.Generic;
using System.Xml.Linq;

using Ixviro.Core.Exceptions;


namespace Ixviro.Cooltweak.Configuration
{
    [Serializable]
    public class UserApplicationInfo : SettingsInfo
    {
        public Nullable<DateTime>   EngineLastUseDate { get; set; }

        public Nullable<DateTime>   EditorLastUseDate { get; set; }

        public Nullable<DateTime>   LiveEditorLastUseDate { get; set; }

        public string               LicencePath { get; set; }


        public IList<PrivateEntryInfo>  EncryptedData
        {
            get { return this.encryptedData; }
        }
        /// <summary>
        /// The field is readonly, so the list instance is never replaced; EncryptedData hands out
        /// this same list, and callers fill it directly.
        /// </summary>
        protected readonly IList<PrivateEntryInfo> encryptedData = new List<PrivateEntryInfo>();


        public UserApplicationInfo()
            : base()
        {
        }

        public UserApplicationInfo(XElement node, Int32 version)
            : base(node, version)
        {
        }

        protected override void LoadFromXmlNodeInternal(XElement node, int version)
        {
            XAttribute attribute;
            XElement   element;

            // Only these two dates are reset here; LiveEditorLastUseDate is assigned in both
            // branches below.
            this.EngineLastUseDate      = null;
            this.EditorLastUseDate      = null;

            attribute = node.Attribute(XName.Get("EngineLastUseDate"));

            if ((attribute != null) && (!string.IsNullOrEmpty(attribute.Value)))
            { this.EngineLastUseDate = new DateTime(long.Parse(attribute.Value)); }

            attribute = node.Attribute(XName.Get("EditorLastUseDate"));

            if ((attribute == null) || (string.IsNullOrEmpty(attribute.Value)))
            {  this.EditorLastUseDate = null; }
            else
            {  this.EditorLastUseDate = new DateTime(long.Parse(attribute.Value)); }

            attribute = node.Attribute(XName.Get("LiveEditorLastUseDate"));

            if ((attribute == null) || (string.IsNullOrEmpty(attribute.Value)))
            {  this.LiveEditorLastUseDate = null; }
            else
            {  this.LiveEditorLastUseDate = new DateTime(long.Parse(attribute.Value)); }

            element = node.Element(XName.Get("LicencePath"));

            // When the element is missing or empty, LicencePath keeps the value it had before
            // loading.
            if ((element != null) && (!string.IsNullOrEmpty(element.Value)))
            { this.LicencePath = element.Value; }

            element = node.Element(XName.Get("ApplicationData"));

            // Without ApplicationData the entries are left untouched and the version is never
            // checked, so any version loads.
            if (element == null)
            { return; }

            if (version == 1)
            {
                // The list is cleared first so that reloading replaces the entries rather than
                // appending to them.
                this.EncryptedData.Clear();

                foreach (XElement current in element.Elements(XName.Get(Constants.XMLNODE_SIZEENTRY)))
                { this.EncryptedData.Add(new PrivateEntryInfo(current, version)); }

                return;
            }
            throw new Core.Exceptions.InvalidArgumentException("Version", string.Format("Version {0} incorrecte.", version));
        }

        protected override XElement SaveToXmlNodeInternal(Int32 version)
        {
            XElement returnValue;
            XElement applicationData;

            if (version == 1)
            {
                // Null dates become empty attributes, which loading reads back as null. A null
                // LicencePath is saved as empty CDATA, which loading leaves unassigned.
                returnValue = new XElement(XName.Get("UserApplicationInfo"),
                                               new XAttribute(XName.Get("EngineLastUseDate"), this.EngineLastUseDate.HasValue ? this.EngineLastUseDate.Value.Ticks.ToString() : string.Empty),
                                               new XAttribute(XName.Get("EditorLastUseDate"), this.EditorLastUseDate.HasValue ? this.EditorLastUseDate.Value.Ticks.ToString() : string.Empty),
                                               new XAttribute(XName.Get("LiveEditorLastUseDate"), this.LiveEditorLastUseDate.HasValue ? this.LiveEditorLastUseDate.Value.Ticks.ToString() : string.Empty),
                                               new XElement(XName.Get("LicencePath"), new XCData(this.LicencePath ?? "")));

                // ApplicationData is always written, even for an empty list, so reloading the
                // result clears any existing entries.
                applicationData = new XElement(XName.Get("ApplicationData"));

                foreach (PrivateEntryInfo current in this.EncryptedData)
                { applicationData.Add(current.SaveToXmlNode(version)); }

                returnValue.Add(applicationData);

                return returnValue;
            }
            throw new Core.Exceptions.InvalidArgumentException("version", string.Format("Version {0} incorrecte.", version));
        }
    }
}
