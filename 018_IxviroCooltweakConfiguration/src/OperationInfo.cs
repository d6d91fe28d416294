/*
 * Abstract base for the settings of one processing operation. It holds the shared fields (type,
 * parameter mode, conditions and a clamped encoding version) and leaves validation, initialization
 * and per-type XML loading to subclasses. A static registry guarded by a lock maps each operation
 * type to the file formats it can process, and GetSupportedFormats filters that registry against a
 * caller's list. LoadOperationFromXmlNode reads the Type attribute, builds a default instance
 * through GetEmptyOperationInfo and then lets that instance read the rest of the node, while
 * GetBaseXmlNodeInternal writes the matching attributes. Clone reuses this save-and-load path, and
 * equality compares only a per-instance Guid created at construction.
 */
#region Imports

using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;


using Ixviro.Core;
using Ixviro.Core.Enums;
using Ixviro.Core.Exceptions;
using System.Windows.Media;

#endregion

namespace Ixviro.Cooltweak.Configuration {
    [Serializable]
    public abstract class OperationInfo : SettingsInfo, IEquatable<OperationInfo> {
        #region Private Fields

        private static readonly object _SupportedProcessingFormatsLock = new object();
        /// <summary>
        /// Shared by every subclass and instance, and every read and write takes
        /// _SupportedProcessingFormatsLock; the Add and Remove helpers below create a type's entry
        /// on first use.
        /// </summary>
        private static readonly IDictionary<OperationTypes, IList<FileFormats>> _SupportedProcessingFormats = new Dictionary<OperationTypes, IList<FileFormats>>();

        /// <summary>
        /// Created fresh on each construction, including loading from XML and Clone, and not among
        /// the attributes GetBaseXmlNodeInternal writes, so a reloaded or cloned operation compares
        /// unequal to its source.
        /// </summary>
        private readonly Guid internalId = Guid.NewGuid();
        protected int version = 1;

        #endregion

        #region Abstract Properties

        // Boolean test to determine that object in a workflow window item
        public abstract bool IsWorkflowWindowItem {
            get;
        }

        // return a string that can be shown instead classname in workflow item listbox
        public abstract string GetStatsData();

        #endregion

        #region Abstract Methods

        protected abstract OperatorValidationStatus ValidateInternal();

        /// <summary>
        /// Called from both constructors through Init, so it runs before any derived constructor
        /// body.
        /// </summary>
        protected abstract void InitializeInternal();

        #endregion

        protected OperationInfo(OperationTypes type) {
            Init(type);
        }

        /// <summary>
        /// Order matters here: the SettingsInfo base constructor loads the node first, and only
        /// afterwards does Init set OperationType and call InitializeInternal.
        /// </summary>
        protected OperationInfo(OperationTypes type, XElement node, int version)
            : base(node, version) {
            Init(type);
        }

        private void Init(OperationTypes type) {
            this.OperationType = type;
            InitializeInternal();
        }

        #region Public Properties

        public Guid InternalId {
            get { return this.internalId; }
        }

        /// <summary>
        /// The base value is 1. The Version setter clamps to it, and LoadOperationFromXmlNode and
        /// Clone encode or stamp with it, so a subclass that raises it changes all three.
        /// </summary>
        public virtual int LatestEncodingVersion {
            get { return 1; }
        }

        public int Version {
            get { return this.version; }
            // Clamps to the range 1..LatestEncodingVersion: with a latest of 3, setting 7 stores
            // 3, setting 2 stores 2, and 0 or a negative value stores 1.
            set {
                this.version = (value > 1) ?
                    (value < this.LatestEncodingVersion ? value : this.LatestEncodingVersion) :
                    1;
            }
        }

        public OperationTypes OperationType {
            get;
            protected set;
        }

        public bool IsExtraction {
            get;
            protected set;
        }

        public bool IsMultipleFileProcess {
            get;
            protected set;
        }

        // Is multiple instances of operation supported?
        public bool IsMultipleInstanceAllowed {
            get;
            protected set;
        }

        /// <summary>
        /// Live makes Validate skip ValidateInternal. The mode is saved and loaded as the
        /// Parameters attribute, and defaults to Static when that attribute is absent.
        /// </summary>
        public OperationParametersDefinitionModes ParameterMode {
            get;
            set;
        }

        public string Conditions {
            get;
            set;
        }

        /// <summary>
        /// Runs Validate again on every read and caches nothing, so it follows later changes to the
        /// settings.
        /// </summary>
        public bool IsValid {
            get { return Validate().IsValid; }
        }

        #endregion

        #region Protected Static Methods

        /// <summary>
        /// For a registered type this returns the registry's own list, not a copy, so changes made
        /// by a caller alter the shared entry. An unregistered type gets a new empty list that is
        /// not stored.
        /// </summary>
        protected static IList<FileFormats> GetSupportedProcessingFormats(OperationTypes operation) {
            lock (_SupportedProcessingFormatsLock) {
                IList<FileFormats> list = null;
                _SupportedProcessingFormats.TryGetValue(operation, out list);
                return list ?? new List<FileFormats>();
            }
        }

        /// <summary>
        /// Creates the type's list on first use and ignores a format that is already present, so
        /// repeated registration keeps one entry per format.
        /// </summary>
        protected static void AddSupportedProcessingFormat(OperationTypes operation, FileFormats format) {
            lock (_SupportedProcessingFormatsLock) {
                if (!_SupportedProcessingFormats.ContainsKey(operation))
                    _SupportedProcessingFormats.Add(operation, new List<FileFormats>());
                if (!_SupportedProcessingFormats[operation].Contains(format))
                    _SupportedProcessingFormats[operation].Add(format);
            }
        }

        protected static void AddSupportedProcessingFormat(OperationTypes operation, IEnumerable<FileFormats> formats) {
            // A null sequence is ignored. Each format takes the lock separately, so a batch is not
            // added as one step.
            if (formats == null) return;
            foreach (var format in formats)
                AddSupportedProcessingFormat(operation, format);
        }

        /// <summary>
        /// Removing from an unregistered type still creates an empty entry for it; removing a
        /// format that is not present has no effect.
        /// </summary>
        protected static void RemoveSupportedProcessingFormat(OperationTypes operation, FileFormats format) {
            lock (_SupportedProcessingFormatsLock) {
                if (!_SupportedProcessingFormats.ContainsKey(operation))
                    _SupportedProcessingFormats.Add(operation, new List<FileFormats>());
                if (_SupportedProcessingFormats[operation].Contains(format))
                    _SupportedProcessingFormats[operation].Remove(format);
            }
        }

        #endregion

        /// <summary>
        /// A null list, or a single-item list holding FileFormats.All, returns every registered
        /// format as the registry's own list. Otherwise the result is a new list of the registered
        /// formats that were also requested, in registration order and without duplicates:
        /// registered X and Y with Y and Z requested gives Y.
        /// </summary>
        public virtual IList<FileFormats> GetSupportedFormats(IList<FileFormats> formats) {
            var result = GetSupportedProcessingFormats(this.OperationType);
            if (formats == null) return result;
            if (formats.Count == 1 && formats[0] == FileFormats.All) return result;
            return result.Intersect(formats).ToList();
        }

        /// <summary>
        /// Passing FileFormats.All takes the all-formats shortcut above, so this reports true only
        /// if All itself was registered for this type.
        /// </summary>
        public bool IsSupportedFormat(FileFormats format) {
            var availableFormats = GetSupportedFormats(new List<FileFormats>() { format });
            return availableFormats != null && availableFormats.Contains(format);
        }

        /// <summary>
        /// Round-trips through XML at LatestEncodingVersion, so only what the subclass saves
        /// survives, and the copy gets a new InternalId.
        /// </summary>
        public OperationInfo Clone() {
            return LoadOperationFromXmlNode(this.SaveToXmlNode(this.LatestEncodingVersion), this.LatestEncodingVersion);
        }

        #region Public Static Methods

        /// <summary>
        /// Passes 1 as the fallback value for the Version attribute.
        /// </summary>
        public static int ExtractOperationVersionFromXmlNode(XElement node) {
            return node.GetAttributeValue<int>("Version", 1);
        }

        /// <summary>
        /// Only encoding version 1 is understood. Any other version, a missing or empty Type
        /// attribute, or a type GetEmptyOperationInfo does not map all end in the same
        /// InvalidArgumentException, with the node and version attached in Data.
        /// </summary>
        public static OperationInfo LoadOperationFromXmlNode(XElement node, int version) {
            OperationInfo operation = null;

            if (version == 1) {
                var typeAttribute = node.Attribute("Type");

                if (typeAttribute != null && !string.IsNullOrEmpty(typeAttribute.Value)) {
                    // The Type text is converted with OperationTypes.None as the fallback; None
                    // has no case in GetEmptyOperationInfo, so it yields null here.
                    operation = GetEmptyOperationInfo(typeAttribute.Value.ConvertTo<OperationTypes>(OperationTypes.None));
                    if (operation != null) {
                        // Read first: a step's load accepts missing parameters in Live mode.
                        operation.ParameterMode = node.GetAttributeValue<OperationParametersDefinitionModes>("Parameters", OperationParametersDefinitionModes.Static);
                        // Calls the subclass loader directly instead of
                        // SettingsInfo.LoadFromXmlNode, so its exceptions reach the caller without
                        // being wrapped.
                        operation.LoadFromXmlNodeInternal(node, version);
                        // The stored attribute is clamped first but then overwritten on the next
                        // line, so a loaded operation always reports LatestEncodingVersion.
                        operation.Version = node.GetAttributeValue<int>("Version", 1);
                        operation.Version = operation.LatestEncodingVersion;
                        return operation;
                    }
                }
            }

            var exception = new InvalidArgumentException("version", string.Format("Invalid version {0}", version));
            exception.Data.Add("node", node);
            exception.Data.Add("version", version);
            throw exception;
        }

        /// <summary>
        /// Builds a fresh instance with default settings; a type without a case, None included,
        /// returns null.
        /// </summary>
        public static OperationInfo GetEmptyOperationInfo(OperationTypes operationType) {
            OperationInfo operation = null;

            switch (operationType) {
                // Resize defaults: a 1000 by 1000 pixel frame, InnerFramed mode, DownOnly scaling
                // and Cubic interpolation.
                case OperationTypes.Resize:
                    operation = new ResizeOperationInfo() {
                        Width = new DimensionInfo(Constants.WIDTH_OPTION_NAME, 1000.0, SizeUnits.Pixel),
                        Height = new DimensionInfo(Constants.HEIGHT_OPTION_NAME, 1000.0, SizeUnits.Pixel),
                        ResizingMode = ResizeOperationInfo.ResizingModes.InnerFramed,
                        ScalingOption = ResizeOperationInfo.ScalingOptions.DownOnly,
                        InterpolationMode = ResizeOperationInfo.InterpolationModes.Cubic
                    };
                    break;
                case OperationTypes.Conversion:
                    operation = new ConvertOperationInfo();
                    break;
                case OperationTypes.Watermark: {
                        var watermark = new WatermarkOperationInfo() {
                            DockLocation = WatermarkOperationInfo.DockLocations.Center,
                            Opacity = 70,
                            WatermarkPosition = WatermarkOperationInfo.WatermarkPositions.Dock,
                            WatermarkSource = WatermarkOperationInfo.WatermarkSources.Text,
                            TileMode = WatermarkOperationInfo.WatermarkTileModes.TileXY,
                            IsPatternAutoSized = true,
                            IsBackgroundEnabled = true,
                            BackgroundColor = Colors.Black,
                            BorderColor = Colors.Black,
                        };
                        watermark.TextFont.FontSize.Unit = SizeUnits.Pixel;
                        watermark.TextFont.FontSize.Value = 14.0;
                        watermark.TextFont.FamilyName = "Verdana";
                        watermark.TextFont.FontColor = Colors.White;
                        // Any exception while building the default text is swallowed, leaving Text
                        // as the WatermarkOperationInfo constructor set it.
                        try {
                            watermark.Text = string.Format("Copyright by {0} ({1})", Environment.UserName, DateTime.Now.Year);
                        }
                        catch { }
                        operation = watermark;
                        break;
                    }
                case OperationTypes.ScriptCommand:
                    operation = new ScriptCommandOperationInfo();
                    break;
                case OperationTypes.FacebookPublish:
                    operation = new FacebookPublishOperationInfo();
                    break;
                case OperationTypes.FlickrPublish:
                    operation = new FlickrPublishOperationInfo();
                    break;
                case OperationTypes.TwitterPublish:
                    operation = new TwitterPublishOperationInfo();
                    break;
                case OperationTypes.Web500pxPublish:
                    operation = new Web500pxPublishOperationInfo();
                    break;
                case OperationTypes.ResourceExtraction:
                    operation = new ResourceExtractionOperationInfo();
                    break;
                case OperationTypes.PicasaPublish:
                    operation = new PicasaPublishOperationInfo();
                    break;
                case OperationTypes.PixelShader:
                    operation = new PixelShaderOperationInfo();
                    break;
                case OperationTypes.Geometry:
                    operation = new GeometryOperationInfo();
                    break;
            }

            return (operation);
        }

        #endregion

        #region Protected Methods

        /// <summary>
        /// Conditions is cleared first, so an unsupported version that throws still leaves it
        /// empty. For version 1 a missing attribute gives null, not an empty string.
        /// </summary>
        protected void LoadBaseXmlNodeInternal(XElement node, int version) {
            this.Conditions = string.Empty;

            if (version == 1) {
                this.Conditions = node.GetAttributeValue<string>("Conditions", null);
                return;
            }

            throw new InvalidArgumentException("XElement", string.Format("Invalid encoding version {0}", version));
        }

        /// <summary>
        /// Writes the attributes that LoadOperationFromXmlNode and LoadBaseXmlNodeInternal read
        /// back. A null Conditions is saved as an empty string, so it loads back as empty rather
        /// than null.
        /// </summary>
        protected XElement GetBaseXmlNodeInternal(int version) {
            if (version == 1) {
                return new XElement("Operation", new object[] {
                    new XAttribute("Type", this.OperationType.ToString()),
                    new XAttribute("Parameters", this.ParameterMode.ToString()),
                    new XAttribute("Version", this.Version.ToString()),
                    new XAttribute("Conditions", this.Conditions ?? string.Empty)

                });


            }

            throw new InvalidArgumentException("Version", string.Format("Invalid encoding version {0}", version));
        }

        #endregion

        #region Utility Methods

        /// <summary>
        /// Live mode returns an empty status, which IsValid reports as valid, without calling
        /// ValidateInternal.
        /// </summary>
        public virtual OperatorValidationStatus Validate() {
            if (ParameterMode == OperationParametersDefinitionModes.Live) return new OperatorValidationStatus();
            return ValidateInternal();
        }

        #endregion

        #region IEquatable implementation

        /// <summary>
        /// Compares only InternalId, so two operations with identical settings are unequal, and
        /// null is never equal.
        /// </summary>
        public bool Equals(OperationInfo other) {
            if (other == null) return false;
            return this.InternalId == other.InternalId;
        }

        #endregion
    }
}
