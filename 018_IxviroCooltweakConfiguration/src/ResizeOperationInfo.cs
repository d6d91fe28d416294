/*
 * Describes a resize step through its target width and height, its mode enums and whether it is
 * shown as a workflow window item. For version 1 it reads and writes these settings under a value
 * element nested in the base XML node, and throws for any other version. Validation requires both
 * dimensions to have positive values. Dimensions are turned into pixels for the usage stats and,
 * with percentages resolved against a source size, for processing. The static constructor
 * registers the supported image formats for the Resize type once, before the class is first used.
 */
namespace Ixviro.Cooltweak.Configuration
{
    #region Using Directives
    using System;
    using System.Collections.Generic;
    using System.Xml.Linq;

    using Ixviro.Core;
    using Ixviro.Cooltweak.Web;
    using Ixviro.Core.Serializers;
    using Ixviro.Core.Exceptions;
    #endregion

    [Serializable]
    public class ResizeOperationInfo
        : OperationInfo
    {
        #region Types

        /// <summary>
        /// Enum members are saved to XML by name through ToString and sent to the stats as their
        /// integer values, so renaming a member changes the saved text and reordering one changes
        /// the stats numbers.
        /// </summary>
        public enum ResizingModes
        {
            Fixed,
            
            InnerFramed,
            
            OuterFramed
        }


        public enum CropLocations
        {
            Start,
            
            Center,
            
            End
        }


        public enum ScalingOptions
        {
            UpAndDown,
            
            DownOnly,
            
            UpOnly
        }


        public enum InterpolationModes
        {
            Cubic,

            Fant
        }


        /// <summary>
        /// These explicit values are the keys that ValidateInternal stores its errors under, one
        /// for each dimension.
        /// </summary>
        public enum ErrorCodes
        {
            InvalidWidth = 1,

            InvalidHeight = 2
        }

        #endregion

        #region Properties

        /// <summary>
        /// Gets or sets the target width.
        /// </summary>
        public DimensionInfo Width { get; set; }

        /// <summary>
        /// Gets or sets the target height.
        /// </summary>
        public DimensionInfo Height { get; set; }

        /// <summary>
        /// Gets or sets the resizing mode.
        /// </summary>
        public ResizingModes ResizingMode { get; set; }

        /// <summary>
        /// Gets or sets the anchor used when cropping.
        /// </summary>
        public CropLocations CropLocation { get; set; }

        /// <summary>
        /// Gets or sets the allowed scaling direction.
        /// </summary>
        public ScalingOptions ScalingOption { get; set; }

        /// <summary>
        /// Gets or sets the interpolation mode.
        /// </summary>
        public InterpolationModes InterpolationMode { get; set; }

        /// <summary>
        /// Gets whether the operation is shown as a workflow window item.
        /// </summary>
        public override bool IsWorkflowWindowItem
        {
            get
            {
                return false;
            }
        }

        #endregion

        #region Constructors

        /// <summary>
        /// Runs once, before the first instance or static member is used, so the Resize format list
        /// is in place before any matching.
        /// </summary>
        static ResizeOperationInfo()
        {

            // Store the supported processing file formats for matching
            OperationInfo.AddSupportedProcessingFormat(OperationTypes.Resize, InstallSettings.SupportedProcessingImageFileFormats);

        }

        public ResizeOperationInfo( )
            : base(OperationTypes.Resize)
        {
        }

        public ResizeOperationInfo(XElement node, int version)
            : base(OperationTypes.Resize, node, version)
        {
        }

        #endregion

        #region Override Methods

        /// <summary>
        /// Builds an anonymous object and serializes it without meta data: the enums become
        /// integers and each dimension becomes a pixel count. A dimension that is missing or has no
        /// value is sent as 0, so the entries stay comparable when aggregated.
        /// </summary>
        public override string GetStatsData()
        {
            return new
            {
                ResizingMode = (int)this.ResizingMode,
                ScalingOption = (int)this.ScalingOption,
                CropLocation = (int)this.CropLocation,
                InterpolationMode = (int)this.InterpolationMode,
                // Calculate and store as pixels in order to aggregate
                Width = this.Width != null && this.Width.Value != null ? SizeUnitManager.ConvertToPixel(this.Width.Value.Value, this.Width.Unit) : 0,
                Height = this.Height != null && this.Height.Value != null ? SizeUnitManager.ConvertToPixel(this.Height.Value.Value, this.Height.Unit) : 0
            }.JSonSerialize(JSonSerializeOptions.NoMeta);
        }
        #endregion

        #region Processing Methods

        protected override void InitializeInternal()
        {
            // A resize is not an extraction, works on a single file and does not allow multiple
            // instances.
            this.IsExtraction = false;
            this.IsMultipleFileProcess = false;
            this.IsMultipleInstanceAllowed = false;
        }

        protected override void LoadFromXmlNodeInternal(XElement node, int version)
        {

            // Default settings for live editing
            this.Width = null;
            // Settings are reset before loading, so any attribute or dimension missing from the
            // node keeps these values and nothing carries over from an earlier load.
            this.Height = null;
            this.ResizingMode = ResizingModes.Fixed;
            this.CropLocation = CropLocations.Start;
            this.InterpolationMode = InterpolationModes.Cubic;

            // Load the base settings
            this.LoadBaseXmlNodeInternal(node, version);

            // The branch tests the Version property, read after the base settings have loaded, not
            // the version argument passed in.
            Int32 nVersion;
            nVersion = this.Version;
            if (nVersion == 1)
            {
                XElement valueNode;
                valueNode = node.Element(ResizeNodeNames.Value);
                // A missing value element only fails outside Live parameter mode; in Live mode the
                // defaults set above stand.
                if (valueNode == null && this.ParameterMode != OperationParametersDefinitionModes.Live)
                {
                    throw new InvalidArgumentException("node", "The value definition of the operation is missing.");
                }

                if (valueNode != null)
                {
                    XAttribute resizingModeAttr;
                    resizingModeAttr = valueNode.Attribute(ResizeNodeNames.ResizingMode);
                    // Each attribute is applied only when it is present and not empty; otherwise
                    // the default set above is kept.
                    if (resizingModeAttr != null && !string.IsNullOrEmpty(resizingModeAttr.Value))
                    {
                        this.ResizingMode = ConvertionExtensions.ConvertTo<ResizingModes>(resizingModeAttr.Value);
                    }

                    XAttribute cropAnchorAttr;
                    cropAnchorAttr = valueNode.Attribute(ResizeNodeNames.CropAnchor);
                    if (cropAnchorAttr != null && !string.IsNullOrEmpty(cropAnchorAttr.Value))
                    {
                        this.CropLocation = ConvertionExtensions.ConvertTo<CropLocations>(cropAnchorAttr.Value);
                    }

                    XAttribute resizingOptionAttr;
                    resizingOptionAttr = valueNode.Attribute(ResizeNodeNames.ResizingOption);
                    if (resizingOptionAttr != null && !string.IsNullOrEmpty(resizingOptionAttr.Value))
                    {
                        this.ScalingOption = ConvertionExtensions.ConvertTo<ScalingOptions>(resizingOptionAttr.Value);
                    }

                    XAttribute interpolationModeAttr;
                    interpolationModeAttr = valueNode.Attribute(ResizeNodeNames.InterpolationMode);
                    if (interpolationModeAttr != null && !string.IsNullOrEmpty(interpolationModeAttr.Value))
                    {
                        this.InterpolationMode = ConvertionExtensions.ConvertTo<InterpolationModes>(interpolationModeAttr.Value);
                    }

                    IEnumerable<XElement> enm;
                    // Each dimension element becomes a DimensionInfo whose name picks the target.
                    // Names other than height and width are ignored, and when a name repeats, the
                    // last element wins.
                    enm = valueNode.Elements(ResizeNodeNames.Dimension);
                    foreach (XElement dimNode in enm)
                    {
                        DimensionInfo di;
                        di = new DimensionInfo(dimNode, version);
                        if (di.Name == ResizeDimensionNames.Height)
                        {
                            this.Height = di;
                        }
                        else if (di.Name == ResizeDimensionNames.Width)
                        {
                            this.Width = di;
                        }
                    }
                }

                // Version 1 ends here; every other version falls through to the exception below.
                return;
            }

            // Not a valid version
            throw new InvalidArgumentException("Version", string.Format(Properties.Resources.ExCantCreateVersionDataForOperation, this.Version, this.OperationType));

        }

        /// <summary>
        /// All four enum attributes are always written. A dimension is added only when it is set,
        /// so loading a saved node where it was null leaves it null again. Versions other than 1
        /// throw.
        /// </summary>
        protected override XElement SaveToXmlNodeInternal(int version)
        {

            Int32 nVersion;
            nVersion = this.Version;
            if (nVersion == 1)
            {
                XElement outNode;
                XElement valueNode;

                outNode = this.GetBaseXmlNodeInternal(version);

                valueNode = new XElement(ResizeNodeNames.Value,
                    new XAttribute(ResizeNodeNames.ResizingMode, this.ResizingMode.ToString()),
                    new XAttribute(ResizeNodeNames.ResizingOption, this.ScalingOption.ToString()),
                    new XAttribute(ResizeNodeNames.InterpolationMode, this.InterpolationMode.ToString()),
                    new XAttribute(ResizeNodeNames.CropAnchor, this.CropLocation.ToString()));

                if (this.Width != null)
                {
                    valueNode.Add(this.Width.SaveToXmlNode(version));
                }

                if (this.Height != null)
                {
                    valueNode.Add(this.Height.SaveToXmlNode(version));
                }

                outNode.Add(valueNode);

                return outNode;
            }

            // Not a valid version
            throw new InvalidArgumentException("Version", string.Format(Properties.Resources.ExCantCreateVersionDataForOperation, this.Version, this.OperationType));
        }

        /// <summary>
        /// Each dimension adds at most one error, and a missing dimension gets the same code and
        /// message as a null or non-positive value. Example: a width of 0 plus no height returns
        /// both InvalidWidth and InvalidHeight; an empty status means valid.
        /// </summary>
        protected override OperatorValidationStatus ValidateInternal()
        {
            // Validate
            OperatorValidationStatus osVal;
            osVal = new OperatorValidationStatus();

            // Required
            if (this.Width == null)
            {
                osVal.Errors.Add((Int32)ErrorCodes.InvalidWidth, Properties.Resources.ExODSInvalidWidth);
            }
            // Error
            else if (this.Width.Value == null || this.Width.Value <= 0)
            {
                osVal.Errors.Add((Int32)ErrorCodes.InvalidWidth, Properties.Resources.ExODSInvalidWidth);
            }

            // Required
            if (this.Height == null)
            {
                osVal.Errors.Add((Int32)ErrorCodes.InvalidHeight, Properties.Resources.ExODSInvalidHeight);
            }
            // Error
            else if (this.Height.Value == null || this.Height.Value <= 0)
            {
                osVal.Errors.Add((Int32)ErrorCodes.InvalidHeight, Properties.Resources.ExODSInvalidHeight);
            }

            return osVal;
        }

        /// <summary>
        /// Gets the minimum value of a specific unit type.
        /// </summary>
        public static double GetUnitMinValue(SizeUnits unit)
        {
            // Inch and Percent have fractional minimums, and every other unit falls back to 1.
            switch (unit)
            {
                case SizeUnits.Inch:
                    return 0.0001;
                case SizeUnits.Percent:
                    return 0.001;
            }

            return 1;
        }

        /// <summary>
        /// Gets the maximum value of a specific unit type.
        /// </summary>
        public static double GetUnitMaxValue(SizeUnits unit)
        {
            // Any unit not listed here gets double.MaxValue, which leaves it with no upper bound.
            switch (unit)
            {
                case SizeUnits.Pixel:
                    return 50000;
                case SizeUnits.Millimetre:
                    return 13229;
                case SizeUnits.Inch:
                    return 393.7;
                case SizeUnits.Percent:
                    return 10000;
                case SizeUnits.Picas:
                    return 3136;
                case SizeUnits.Dot:
                    return 37640;
                case SizeUnits.Twip:
                    return 750000;
            }

            return double.MaxValue;
        }

        /// <summary>
        /// The width in pixels: a percentage of the source width, any other unit converted by the
        /// unit resolutions; -1 when there is no width or no value.
        /// </summary>
        public Int32 GetPixelWidth(Double sourceWidth)
        {
            // A percentage is applied to the source width and truncated by the cast: source 1920
            // at 33.3 gives 639.36, which becomes 639. Other units go through SizeUnitManager
            // without the source size. The -1 return lets callers tell a missing width apart from
            // any converted size.
            if (this.Width != null)
            {
                Double? value;

                value = this.Width.Value;
                if (value.HasValue)
                {
                    return this.Width.Unit == SizeUnits.Percent ? (Int32)(sourceWidth * value.Value / 100.0) : SizeUnitManager.ConvertToPixel(value.Value, this.Width.Unit);
                }
            }
            return -1;
        }

        /// <summary>
        /// Same as the width accessor, against the source height; -1 when the height or its value
        /// is missing.
        /// </summary>
        public Int32 GetPixelHeight(Double sourceHeight)
        {
            // Example: a source height of 1080 at 25 percent gives 270 pixels; a missing height or
            // value returns -1.
            if (this.Height != null)
            {
                Double? value;

                value = this.Height.Value;
                if (value.HasValue)
                {
                    return this.Height.Unit == SizeUnits.Percent ? (Int32)(sourceHeight * value.Value / 100.0) : SizeUnitManager.ConvertToPixel(value.Value, this.Height.Unit);
                }
            }
            return -1;
        }

        #endregion
    }
}
