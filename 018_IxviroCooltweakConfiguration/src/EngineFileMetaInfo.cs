/*
 * Holds the settings for one file: a wrapped FileMetaInfo, a list of metadata override sections
 * and a list of operation overrides, and moves them to and from version 1 XML. The root element
 * carries the file path as text or CDATA. An Engines child holds one element per override section,
 * and an Operations child holds operations built by OperationInfo. Each nested section maps
 * MetaCommonProperties keys to text values and can be tied to one frame index.
 * ApplyMetaDataOverrides writes those values into the file's metadata, converting each one through
 * MetadataSerializer for every matching metadata definition, and traces and skips failures instead
 * of throwing.
 */
namespace Ixviro.Cooltweak.Configuration
{
    using System;
    using System.Linq;
    using System.Xml.Linq;
    using System.Collections.Generic;
    using Ixviro.Media.Metadata;
    using System.IO;
    using Ixviro.Core.Exceptions;
    using Ixviro.Core.Enums;
    using Ixviro.Media;
    using Ixviro.Core;
    using Ixviro.Cooltweak.Web;
    
    
    [System.Serializable()]
    public class EngineFileMetaInfo : SettingsInfo
    {
        
        /// <summary>
        /// Assigned only through the File setter in this class, which rejects null.
        /// </summary>
        private FileMetaInfo @file;

        /// <summary>
        /// Readonly and created once: the property setter refills this same list instead of
        /// replacing it, so a list reference taken from the getter stays live.
        /// </summary>
        private readonly IList<EngineFileMetaInfo.EngineFileMetaSectionInfo> metaDataOverrides = new List<EngineFileMetaInfo.EngineFileMetaSectionInfo>();

        /// <summary>
        /// Same pattern as metaDataOverrides: one list instance for the object's lifetime, which
        /// the setter refills.
        /// </summary>
        private readonly IList<OperationInfo> operationOverrides = new List<OperationInfo>();

        /// <summary>
        /// Gets or sets the value of the File property.
        /// </summary>
        public FileMetaInfo File
        {
            get
            {
                return @file;
            }
            set
            {
                if ((value == null))
                {
                    throw new InvalidArgumentException("File", "File cannot be null.");
                }
                @file = value;
            }
        }
        
        /// <summary>
        /// Gets or sets the value of the MetaDataOverrides property.
        /// </summary>
        [System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Usage", "CA1819:PropertiesShouldNotReturnArrays")]
        public IList<EngineFileMetaInfo.EngineFileMetaSectionInfo> MetaDataOverrides
        {
            get
            {
                return this.metaDataOverrides;
            }
            set
            {
                // Clears first, so assigning null empties the list, and null items in the assigned
                // sequence are dropped.
                this.metaDataOverrides.Clear();
                if ((value != null))
                {
                    foreach (EngineFileMetaInfo.EngineFileMetaSectionInfo item in value)
                    {
                        if ((item != null))
                        {
                            this.metaDataOverrides.Add(item);
                        }
                    }
                }
            }
        }
        
        /// <summary>
        /// Gets or sets the value of the OperationOverrides property.
        /// </summary>
        [System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Usage", "CA1819:PropertiesShouldNotReturnArrays")]
        public IList<OperationInfo> OperationOverrides
        {
            get
            {
                return this.operationOverrides;
            }
            set
            {
                // Same rules as MetaDataOverrides: a null assignment empties the list, and null
                // items are skipped.
                this.operationOverrides.Clear();
                if ((value != null))
                {
                    foreach (OperationInfo item in value)
                    {
                        if ((item != null))
                        {
                            this.operationOverrides.Add(item);
                        }
                    }
                }
            }
        }
        
        /// <summary>
        /// Gets the value of the Name property.
        /// </summary>
        public string Name
        {
            get
            {
                // Returns null when the wrapped FileMetaInfo carries no file, for example one
                // built empty by the XML loader before a path is found.
                if ((File.File != null))
                {
                    return File.File.Name;
                }
                return null;
            }
        }
        
        /// <summary>
        /// Gets the value of the FullName property.
        /// </summary>
        public string FullName
        {
            get
            {
                if ((File.File != null))
                {
                    return File.File.FullName;
                }
                return null;
            }
        }
        
        /// <summary>
        /// Gets the value of the Format property.
        /// </summary>
        public FileFormat Format
        {
            get
            {
                return File.Format;
            }
        }
        
        /// <summary>
        /// Gets the value of the MetaData property.
        /// </summary>
        public FileMetaData MetaData
        {
            get
            {
                return File.MetaData;
            }
        }
        
        /// <summary>
        /// Initializes a new instance of the <see cref="EngineFileMetaInfo"/> class.
        /// </summary>
        /// <param name="file">A <see cref="FileMetaInfo"/> containing file information.</param>
        public EngineFileMetaInfo(FileMetaInfo file) : 
                this(file, null, null)
        {
        }
        
        /// <summary>
        /// Initializes a new instance of the <see cref="EngineFileMetaInfo" /> class.
        /// </summary>
        /// <param name="file">A <see cref="FileMetaInfo" /> containing file information.</param>
        /// <param name="metaOverrides">An <see cref="System.Collections.Generic.IList{T}" /> containing MetaDataOverrides.</param>
        /// <param name="opOverrides">An <see cref="System.Collections.Generic.IList{T}" /> containing OperationOverrides.</param>
        public EngineFileMetaInfo(FileMetaInfo file, IList<EngineFileMetaInfo.EngineFileMetaSectionInfo> metaOverrides, IList<OperationInfo> opOverrides)
        {
            // Goes through the File property, so a null file throws InvalidArgumentException
            // before either list is touched.
            this.File = file;
            MetaDataOverrides.Clear();
            // Items are copied one by one into the existing lists, without the null filtering that
            // the property setters apply.
            if (((metaOverrides != null) 
                        && (0 < Enumerable.Count(metaOverrides))))
            {
                foreach (EngineFileMetaInfo.EngineFileMetaSectionInfo item in metaOverrides)
                {
                    MetaDataOverrides.Add(item);
                }
            }
            OperationOverrides.Clear();
            if (((opOverrides != null) 
                        && (0 < Enumerable.Count(opOverrides))))
            {
                foreach (OperationInfo item_1 in opOverrides)
                {
                    OperationOverrides.Add(item_1);
                }
            }
        }
        
        /// <summary>
        /// Field initializers run before the base constructor, so both override lists already exist
        /// while the base constructor executes.
        /// </summary>
        public EngineFileMetaInfo(XElement node, int version) : 
                base(node, version)
        {
        }
        
        /// <summary>
        /// Applies the meta data overrides.
        /// </summary>
        public void ApplyMetaDataOverrides()
        {
            string text = default(string);
            // With no sections there is nothing to do, so a file whose metadata is missing passes
            // through without error.
            if ((this.MetaDataOverrides.Count == 0))
            {
                return;
            }
            // Once at least one override exists, the file, its metadata and its format must all be
            // present, or the call throws before anything is written.
            if (((File == null) 
                        || (File.MetaData == null) 
                        || (File.Format == null)))
            {
                throw new InvalidArgumentException("MetaData", "MetaData cannot be empty.");
            }
            foreach (EngineFileMetaInfo.EngineFileMetaSectionInfo info in this.MetaDataOverrides)
            {
                foreach (KeyValuePair<MetaCommonProperties, string> data in info.MetaData)
                {
                    // A GPS override is first parsed as a GeoLocation and written with
                    // SetGpsLocation. On success the key is finished. On failure the error is
                    // traced and control falls through to the generic definition path below.
                    if ((data.Key == MetaCommonProperties.GpsLocation))
                    {
                        try
                        {
                            File.MetaData.SetGpsLocation(new Ixviro.Media.Metadata.Gps.GeoLocation(data.Value));
                            continue;
                        }
                        catch (Exception ex)
                        {
                            ErrorManager.TraceErrorAsync(new WrappedErrorException("Invalid meta data override value.", string.Format("Cannot write value {0}, for frame {1}", data.Value, info.FrameIndex), ex), ErrorGravities.Error);
                        }
                    }
                    // Definitions come back in priority order. A key with no definitions is
                    // skipped silently.
                    IList<MetadataItemDefinition> definitions = MetadataDefinitions.GetMetadataDefinitionByPriority(data.Key);
                    if (((definitions == null) 
                                || (definitions.Count == 0)))
                    {
                        continue;
                    }
                    // The value is written once for each definition, not only to the first. Each
                    // definition gets its own conversion, and when one fails the error is traced
                    // and the remaining definitions are still tried.
                    foreach (MetadataItemDefinition definition in definitions)
                    {
                        // A fresh MetadataItemValue for each definition, so a failed conversion
                        // leaves no half-set value to carry over to the next one.
                        MetadataItemValue value = new MetadataItemValue();
                        value.Definition = definition;
                        MetadataItemValue itemValue = value;
                        try
                        {
                            MetaCommonDataTypes dataType = MetadataDefinitions.GetMetaCommonDataTypes(data.Key);
                            // Two-step conversion: the stored text is first read as the key's
                            // common data type, then rendered as the native text this definition
                            // expects, which SetValueFromText parses.
                            object originalValue = MetadataSerializer.Deserialize(dataType, data.Value);
                            text = MetadataSerializer.SerializeToNativeValue(definition, dataType, originalValue);
                            itemValue.SetValueFromText(text);
                            // The section's FrameIndex is passed as it is, null included.
                            File.MetaData.SetMetadataValue(info.FrameIndex, itemValue);
                            continue;
                        }
                        catch (Exception exception)
                        {
                            ErrorManager.TraceErrorAsync(new WrappedErrorException("Invalid meta data override value.", string.Format("Cannot write value {1} for {0}, for query {2}, for frame {3}", data.Key, data.Value, definition.Query, info.FrameIndex), exception), ErrorGravities.Error);
                            continue;
                        }
                    }
                }
            }
        }
        
        /// <summary>
        /// Loads self from the provided <see cref="XElement"/>, with the version provided.
        /// </summary>
        /// <param name="version">Version to load from.</param>
        /// <param name="node">Node containing setting information.</param>
        protected override void LoadFromXmlNodeInternal(XElement node, int version)
        {
            XElement elem = default(XElement);
            XText text = default(XText);
            // State is reset before the version check, so an unsupported version throws and leaves
            // an empty file and empty override lists behind.
            this.File = new FileMetaInfo();
            MetaDataOverrides.Clear();
            OperationOverrides.Clear();
            if ((version != 1))
            {
                throw new InvalidArgumentException("Unsupported version.", string.Format("{0} is not a supported version.", version));
            }
            // node.Value joins all descendant text, so this test can pass when only child elements
            // hold text. The path is then taken from the first direct text or CDATA child, and if
            // there is none, File stays the empty FileMetaInfo.
            if (!string.IsNullOrEmpty(node.Value))
            {
                text = (from t in node.Nodes().Where(delegate(XNode n)
                {
                    if (n.NodeType != System.Xml.XmlNodeType.CDATA)
                    {
                        return n.NodeType == System.Xml.XmlNodeType.Text;
                    }
                    return true;
                }) select t as XText).FirstOrDefault();
                if ((text != null))
                {
                    File = new FileMetaInfo(text.Value);
                }
            }
            // Every child of Engines is read as a section whatever its name. A section that throws
            // while loading, for example on a FrameIndex that does not convert, is dropped without
            // logging.
            elem = node.Element(XName.Get("Engines"));
            if ((elem != null))
            {
                foreach (XElement sectionNode in elem.Elements())
                {
                    try
                    {
                        EngineFileMetaInfo.EngineFileMetaSectionInfo item = new EngineFileMetaInfo.EngineFileMetaSectionInfo();
                        item.LoadFromXmlNode(sectionNode, version);
                        MetaDataOverrides.Add(item);
                    }
                    catch (Exception)
                    {
                    }
                }
            }
            // Operations load the same way: each is built by
            // OperationInfo.LoadOperationFromXmlNode and dropped silently when it fails.
            XElement container = node.Element(XName.Get("Operations"));
            if ((container != null))
            {
                foreach (XElement operationNode in container.Elements())
                {
                    try
                    {
                        OperationInfo operation = OperationInfo.LoadOperationFromXmlNode(operationNode, version);
                        OperationOverrides.Add(operation);
                    }
                    catch (Exception)
                    {
                    }
                }
            }
        }
        
        /// <summary>
        /// Saves self to an <see cref="XElement"/>.
        /// </summary>
        /// <returns>The <see cref="XElement"/> containing the information.</returns>
        /// <param name="version">Version to save at.</param>
        protected override XElement SaveToXmlNodeInternal(int version)
        {
            XElement elem = default(XElement);
            XElement dest = default(XElement);
            if ((version == 1))
            {
                // The path is written as CDATA. With no file, or no path inside it, an empty
                // string is written instead.
                elem = new XElement(XName.Get("File"), new XCData((((File == null) 
                                || (File.File == null)) 
                            ? string.Empty : File.File.FullName)));
                // The Engines child is written only when at least one metadata override exists,
                // the Operations child when either list has one.
                if ((MetaDataOverrides.Count > 0))
                {
                    dest = new XElement(XName.Get("Engines"));
                    foreach (EngineFileMetaInfo.EngineFileMetaSectionInfo info in this.MetaDataOverrides)
                    {
                        dest.Add(info.SaveToXmlNode(version));
                    }
                    elem.Add(dest);
                }
                if ((MetaDataOverrides.Count > 0) || (OperationOverrides.Count > 0))
                {
                    dest = new XElement(XName.Get("Operations"));
                    foreach (OperationInfo operation in OperationOverrides)
                    {
                        dest.Add(operation.SaveToXmlNode(version));
                    }
                    elem.Add(dest);
                }
                return elem;
            }
            // Only version 1 is written. Any other version throws, which matches the loader.
            throw new InvalidArgumentException("Unsupported version.", string.Format("{0} is not a supported version.", version));
        }
        
        /// <summary>
        /// Defines metadata overrides for a specific frame, or overrides for all frames.
        /// </summary>
        [Serializable()]
        public class EngineFileMetaSectionInfo : SettingsInfo
        {
            
            /// <summary>
            /// Keys are unique, so each property has at most one value per section.
            /// </summary>
            private readonly IDictionary<MetaCommonProperties, string> metaData = new Dictionary<MetaCommonProperties, string>();

            /// <summary>
            /// Gets or sets the value of the FrameIndex property.
            /// </summary>
            public int? FrameIndex
            {
                get;
                set;
            }
            
            /// <summary>
            /// Gets the value of the MetaData property.
            /// </summary>
            internal IDictionary<MetaCommonProperties, string> MetaData
            {
                get
                {
                    return this.metaData;
                }
            }
            
            /// <summary>
            /// Sets the value of the provided property.
            /// </summary>
            /// <param name="property">Property to set value for.</param>
            /// <param name="value">Value to set.</param>
            public void SetMetaValue(MetaCommonProperties property, string value)
            {
                // The value is normalized through MetadataSerializer for the property's common
                // data type before it is stored, and an existing entry for the same property is
                // overwritten.
                string objValue = MetadataSerializer.Serialize(MetadataDefinitions.GetMetaCommonDataTypes(property), value);
                if (MetaData.ContainsKey(property))
                {
                    MetaData[property] = objValue;
                    return;
                }
                MetaData.Add(property, objValue);
            }
            
            protected override void LoadFromXmlNodeInternal(XElement node, int version)
            {
                XAttribute frameIndexAttr = default(XAttribute);
                // Reset before the version check, as in the outer loader, so a rejected version
                // leaves an empty section.
                this.FrameIndex = default(int?);
                MetaData.Clear();
                if ((version != 1))
                {
                    throw new InvalidArgumentException("Unsupported version.", string.Format("{0} is not a supported version.", version));
                }
                frameIndexAttr = node.Attribute(XName.Get("FrameIndex"));
                // A missing or empty FrameIndex attribute leaves the index null. Any other text
                // must convert to an int, and a conversion failure is not caught here, so it
                // reaches the caller.
                if ((null != frameIndexAttr))
                {
                    if (string.IsNullOrEmpty(frameIndexAttr.Value))
                    {
                        this.FrameIndex = default(int?);
                    }
                    else
                    {
                        this.FrameIndex = new int?(frameIndexAttr.Value.ConvertTo<int>());
                    }
                }
                // Each child element name is converted to a MetaCommonProperties value. The text
                // is stored as read, without the serializer pass that SetMetaValue applies. A
                // repeated name keeps the last value, and a name that fails to convert is logged
                // and skipped.
                foreach (XElement propertyNode in node.Elements())
                {
                    try
                    {
                        MetaCommonProperties prop = (propertyNode.Name.LocalName.ConvertTo<MetaCommonProperties>());
                        if (MetaData.ContainsKey(prop))
                        {
                            MetaData[prop] = propertyNode.Value;
                        }
                        else
                        {
                            MetaData.Add(prop, propertyNode.Value);
                        }
                    }
                    catch (Exception exception)
                    {
                        LogManager.LogError("EngineFileMetaInfo/MetaSection", exception, string.Format("Cannot read MetaDataOverride N for {0}.", propertyNode.Name.LocalName));
                    }
                }
            }
            
            protected override XElement SaveToXmlNodeInternal(int version)
            {
                XElement retval = default(XElement);
                int? frameIndex = default(int?);
                if ((version == 1))
                {
                    retval = new XElement(XName.Get("MetaDataOverride"));
                    frameIndex = FrameIndex;
                    // The attribute is written only when an index is set. For example, FrameIndex
                    // 3 gives FrameIndex="3", and a null index is omitted and so reloads as null.
                    if (frameIndex.HasValue)
                    {
                        frameIndex = this.FrameIndex;
                        retval.Add(new XAttribute(XName.Get("FrameIndex"), frameIndex.Value));
                    }
                    foreach (KeyValuePair<MetaCommonProperties, string> pair in MetaData)
                    {
                        // Element names come from the enum's ToString, the form the loader
                        // converts back into a key. A null value is saved as empty CDATA.
                        retval.Add(new XElement(XName.Get(pair.Key.ToString()), new XCData((pair.Value ?? string.Empty))));
                    }
                    return retval;
                }
                // Only version 1 has a layout. Other versions throw the same exception the loader
                // uses.
                throw new InvalidArgumentException("Unsupported version.", string.Format("{0} is not a supported version.", version));
            }
        }
    }
}
