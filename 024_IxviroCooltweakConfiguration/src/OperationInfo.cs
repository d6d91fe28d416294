/*
 * Defines the shared base for operation settings: every operation carries a type, a parameter
 * mode, a condition string and an encoding version, and is identified by a per-instance Guid.
 * LoadOperationFromXmlNode is the factory. It reads the operatorType attribute of an operator
 * element, builds the matching subclass, applies mode and version, and hands the node to that
 * subclass's LoadFromXmlNodeInternal. Subclasses call GetBaseXmlNodeInternal when saving and
 * LoadBaseXmlNodeInternal when loading, so the common attributes are written and read in one
 * place. Clone is a save followed by that factory, and Validate skips the subclass checks in Live
 * mode.
 */
using System;
using System.Collections.Generic;
using System.Dynamic;
using System.Linq;
using System.Xml.Linq;
using Ixviro.Core;
using Ixviro.Core.Enums;
using Ixviro.Core.Exceptions;
using Ixviro.Media.Imaging;

namespace Ixviro.Cooltweak.Configuration
{
    [Serializable]
    public abstract class OperationInfo : SettingsInfo, IEquatable<OperationInfo>
    {
        #region Init
        /// <summary>
        /// InitializeInternal is called from here. By then the subclass's field initializers have
        /// run, but its constructor body has not.
        /// </summary>
        protected OperationInfo(OperationTypes type)
        {
            this.OperationType = type;
            this.InitializeInternal();
        }
        /// <summary>
        /// The base constructor runs before these two lines, so OperationType and the flags set by
        /// InitializeInternal are still unassigned while base(node, version) executes.
        /// </summary>
        protected OperationInfo(OperationTypes type, XElement node, int version) : base(node, version)
        {
            this.OperationType = type;
            this.InitializeInternal();
        }
        #endregion

        #region Hide
        /// <summary>
        /// Assigned once per instance, so every constructed or cloned operation gets a distinct
        /// identity for Equals.
        /// </summary>
        private readonly Guid internalId = Guid.NewGuid();

        /// <summary>
        /// Starts at 1; the Version setter keeps it between 1 and LatestEncodingVersion.
        /// </summary>
        protected int version = 1;

        public Guid InternalId
        {
            get { return internalId; }
        }
        #endregion

        #region IOperatorParameters Members

        #region Properties
        /// <summary>
        /// Highest encoding version this type writes. Clone saves at this version, and the factory
        /// resets Version to it after loading.
        /// </summary>
        public virtual int LatestEncodingVersion 
        {
            get { return 1; }
        }

        public int Version
        {
            get { return this.version; }
            // Clamps into 1..LatestEncodingVersion. With the default latest of 1, setting 5 gives
            // min(5, 1) = 1, and setting 0 or a negative gives 1.
            set
            {
                value = value > 1 ? value : 1; 
                this.version = value < this.LatestEncodingVersion ? value : this.LatestEncodingVersion;
            }
        }

        public OperationTypes OperationType { get; protected set; }

        public bool IsExtraction { get; protected set; }

        public bool IsMultipleFileProcess { get; protected set; }

        public bool IsMultipleInstanceAllowed { get; protected set; }

        public OperationParametersDefinitionModes ParameterMode { get; set; }

        /// <summary>
        /// Read from the conditions attribute. LoadBaseXmlNodeInternal resets it to empty, and
        /// saving writes null as an empty string.
        /// </summary>
        public string Conditions { get; set; }

        public bool IsValid
        {
            // Runs Validate on every read; nothing is cached.
            get { return this.Validate().IsValid; }
        }
        #endregion

        #region Methods
        public bool IsSupportedFormat(FileFormats format)
        {
            // Asks the subclass to filter a one-element list and checks that the answer contains
            // the format. A null answer counts as unsupported, and a subclass that ignores the
            // argument decides by its own list.
            var formats = this.GetSupportedFormats(new List<FileFormats>{format});
            return formats != null && formats.Contains(format);
        }
        #endregion
        #endregion

        #region IEquatable<IOperatorParameters> Members
        public bool Equals(OperationInfo other)
        {
            if (other == null) return false;

            // Compares identity only: two operations with identical settings, such as an operation
            // and its Clone, are not equal because each has its own InternalId.
            return this.InternalId == other.InternalId;
        }
        #endregion
        
        #region Cloning & Serialization
        public OperationInfo Clone()
        {
            // Round-trips through XML at the latest version, so the copy is a new instance of the
            // same subclass with a new InternalId. Anything not written to the node is not carried
            // over.
            var node = this.SaveToXmlNode(this.LatestEncodingVersion);
            
            return LoadOperationFromXmlNode(node, this.LatestEncodingVersion);
        }

        public static OperationInfo LoadOperationFromXmlNode(XElement node, int version)
        {
            // Only version 1 is read. Any other version, and any node whose operator type is not
            // built below, ends at the exception at the bottom.
            if (version == 1)
            {
                OperationInfo info = null;

                var attribute = node.Attribute(XName.Get("operatorType"));
                if (attribute != null && !string.IsNullOrEmpty(attribute.Value))
                {
                    // None is passed to ConvertTo, and None has no case here, so it leaves info
                    // null just like an unrecognised or missing type.
                    switch(attribute.Value.ConvertTo<OperationTypes>(OperationTypes.None))
                    {
                        case OperationTypes.Resize:
                            info = new ResizeOperationInfo();
                            break;
                        case OperationTypes.Conversion:
                            info = new ConvertOperationInfo();
                            break;
                        case OperationTypes.Watermark:
                            info = new WatermarkOperationInfo();
                            break;
                        case OperationTypes.PixelShader:
                            info = new PixelShaderOperationInfo();
                            break;
                        case OperationTypes.Geometry:
                            info = new GeometryOperationInfo();
                            break;
                        case OperationTypes.ResourceExtraction:
                            info = new ResourceExtractionOperationInfo();
                            break;
                        case OperationTypes.FacebookPublish:
                            info = new FacebookPublishOperationInfo();
                            break;
                        case OperationTypes.PicasaPublish:
                            info = new PicasaPublishOperationInfo();
                            break;
                        case OperationTypes.FlickrPublish:
                            info = new FlickrPublishOperationInfo();
                            break;
                        case OperationTypes.TwitterPublish:
                            info = new TwitterPublishOperationInfo();
                            break;
                        case OperationTypes.Web500pxPublish:
                            info = new Web500pxPublishOperationInfo();
                            break;
                    }
                }

                if (info != null)
                {
                    attribute = node.Attribute(XName.Get("mode"));
                    if (attribute != null && !string.IsNullOrEmpty(attribute.Value))
                    {
                        info.ParameterMode = attribute.Value.ConvertTo<OperationParametersDefinitionModes>();
                    }
                    // The node's own version attribute goes through the clamping setter.
                    // Subclasses switch on this.Version inside LoadFromXmlNodeInternal, so it must
                    // be set before that call. Int32.Parse throws FormatException on non-numeric
                    // text.
                    attribute = node.Attribute(XName.Get("version"));
                    if (attribute != null && !string.IsNullOrEmpty(attribute.Value))
                    {
                        info.Version = System.Int32.Parse(attribute.Value);
                    }

                    info.LoadFromXmlNodeInternal(node, version);

                    // After loading, the instance is marked at the latest version so that a later
                    // save uses the current encoding.
                    info.Version = info.LatestEncodingVersion;

                    return info;
                }
            }

            throw new InvalidArgumentException("node", string.Format(Resources.Errors.InvalidVersion, version)) { Data = { { "node", node }, { "version", version } } };
        }
        #endregion

        #region Helpers
        protected void LoadBaseXmlNodeInternal(XElement node, int version)
        {
            // The reset happens before the version check, so Conditions is empty even when an
            // unsupported version throws, and stays empty when the attribute is missing or empty.
            this.Conditions = string.Empty;

            if (version == 1)
            {
                
                var attribute = node.Attribute(XName.Get("conditions"));
                if (attribute != null && !string.IsNullOrEmpty(attribute.Value))
                {
                    this.Conditions = attribute.Value;
                }
            }
            else
            {
                throw new InvalidArgumentException("version", string.Format(Resources.Errors.InvalidVersion, version));
            }
        }

        protected XElement GetBaseXmlNodeInternal(int version)
        {
            if (version == 1)
            {
                // Attribute names match what LoadOperationFromXmlNode and LoadBaseXmlNodeInternal
                // read back. Enums are written by name, and subclasses add their own child
                // elements to this operator element.
                var result = new XElement(XName.Get("operator")
                                         ,new XAttribute(XName.Get("operatorType"), ((OperationTypes)this.OperationType).ToString())
                                         ,new XAttribute(XName.Get("mode"), ((OperationParametersDefinitionModes)this.ParameterMode).ToString())
                                         ,new XAttribute(XName.Get("version"), this.Version.ToString())
                                         ,new XAttribute(XName.Get("conditions"), this.Conditions ?? string.Empty)
                                         );

                return result;
            }

            throw new InvalidArgumentException("version", string.Format(Resources.Errors.InvalidVersion, version));
        }
        #endregion


        #region Abstracts
        public abstract bool IsWorkflowWindowItem { get;}

        public abstract IList<FileFormats> GetSupportedFormats(IList<FileFormats> formats);

        public abstract string GetStatsData();

        /// <summary>
        /// In Live mode nothing is checked and an empty, valid status is returned; otherwise the
        /// subclass's ValidateInternal decides.
        /// </summary>
        public virtual OperatorValidationStatus Validate()
        {
            if (this.ParameterMode == OperationParametersDefinitionModes.Live) return new OperatorValidationStatus();
            return this.ValidateInternal();
        }

        protected abstract OperatorValidationStatus ValidateInternal();
        /// <summary>
        /// Called from both constructors; the shown subclasses set IsExtraction,
        /// IsMultipleFileProcess and IsMultipleInstanceAllowed here.
        /// </summary>
        protected abstract void InitializeInternal();

        #endregion
    }
}
