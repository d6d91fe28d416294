/*
 * Configures an image resize step: target width and height as unit-bearing dimensions, plus a
 * resizing mode, crop location, scaling option and interpolation mode. These settings are stored
 * as a resizeOptions child, holding dimension elements, inside the XML node the base OperationInfo
 * builds and reads, and only version 1 is handled. ValidateInternal reports missing or
 * non-positive dimensions by error code. The static unit limits and the pixel helpers bound
 * dimension values or convert them through SizeUnitManager. The operation limits itself to a fixed
 * list of bitmap, GIF and JPEG formats.
 */
using System;
using System.Collections.Generic;
using Ixviro.Core;
using Ixviro.Core.Enums;
using Ixviro.Core.Exceptions;
using Ixviro.Core.Serializers;
using Ixviro.Core.Serializers.Xml;
using Ixviro.Media.Processors;
using System.Xml.Linq;
using System.Linq;

namespace Ixviro.Cooltweak.Configuration
{
    using Ixviro.Cooltweak.DependanceObjects;

    [Serializable]
    public class ResizeOperationInfo : OperationInfo
    {
        #region Constructors

        public ResizeOperationInfo()
            : base(OperationTypes.Resize)
        { }

        public ResizeOperationInfo(XElement node, int version)
            : base(OperationTypes.Resize, node, version)
        { }

        #endregion

        #region Enums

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
        /// Added to OperatorValidationStatus.ErrorCodes as ints; width and height are checked
        /// independently, so both codes can be reported at once.
        /// </summary>
        public enum ErrorCodes
        {
            InvalidWidth = 1,
            InvalidHeight = 2,
        }

        #endregion

        #region Class Public Properties

        /// <summary>
        /// GetSupportedFormats returns this same list instance when no format list is passed.
        /// </summary>
        private static readonly IList<FileFormats> _SupportedFormats = new List<FileFormats> { FileFormats.Bmp, FileFormats.Gif, FileFormats.Jpg, FileFormats.Bitmap, FileFormats.Jpeg };

        #endregion

        #region Public Properties

        public DimensionInfo Width
        {
            get;
            set;
        }

        public DimensionInfo Height
        {
            get;
            set;
        }

        public ResizingModes ResizingMode
        {
            get;
            set;
        }

        public CropLocations CropLocation
        {
            get;
            set;
        }

        public ScalingOptions ScalingOption
        {
            get;
            set;
        }

        public InterpolationModes InterpolationMode
        {
            get;
            set;
        }

        public override bool IsWorkflowWindowItem
        {
            get
            {
                return false;
            }
        }

        #endregion

        #region Class Public Methods

        public override string GetStatsData()
        {
            // Enums are emitted as their integer values and dimensions as pixel counts, with 0
            // when a dimension or its value is missing; ScalingOption appears under two property
            // names.
            var statsData = new
                                {
                                    ResizingMode = (int)this.ResizingMode,
                                    ScalingOption = (int)this.ScalingOption,
                                    CropLocation = (int)this.CropLocation,
                                    InterpolationMode = (int)this.InterpolationMode,
                                    ScalingMode = (int)this.ScalingOption,
                                    Width = (this.Width != null && this.Width.Value.HasValue ? SizeUnitManager.ConvertToPixel(this.Width.Value.Value, this.Width.Unit) : 0),
                                    Height = (this.Height != null && this.Height.Value.HasValue ? SizeUnitManager.ConvertToPixel(this.Height.Value.Value, this.Height.Unit) : 0)
                                };
            return statsData.JSonSerialize(JSonSerializeOptions.NoMeta);
        }

        /// <summary>
        /// Marks the resize as a single-file, single-instance operation that is not an extraction.
        /// </summary>
        protected override void InitializeInternal()
        {
            this.IsExtraction = false;
            this.IsMultipleFileProcess = false;
            this.IsMultipleInstanceAllowed = false;
        }

        protected override void LoadFromXmlNodeInternal(XElement node, int version)
        {
            // Reset before loading so no dimension or mode survives from an earlier load;
            // ScalingOption is not reset and keeps its current value when its attribute is absent.
            this.Width = null;
            this.Height = null;
            this.ResizingMode = ResizingModes.Fixed;
            this.CropLocation = CropLocations.Start;
            this.InterpolationMode = InterpolationModes.Cubic;

            // The base part of the node is loaded first; the switch below then tests the Version
            // property, not the version argument.
            this.LoadBaseXmlNodeInternal(node, version);

            switch (this.Version)
            {
                case 1:
                    var node1 = node.Element(XName.Get("resizeOptions"));
                    // In Live parameter mode a missing resizeOptions element is allowed and leaves
                    // the defaults set above; in any other mode it is an error.
                    if (node1 == null && this.ParameterMode != OperationParametersDefinitionModes.Live)
                    {
                        throw new InvalidArgumentException("node", "Unable to load, the resizeOptions node is missing from the OperationInfo.");
                    }
                    if (node1 == null)
                    {
                        return;
                    }
                    var resizingModeAttribute = node1.Attribute(XName.Get("resizingMode"));
                    if (resizingModeAttribute != null && !string.IsNullOrEmpty(resizingModeAttribute.Value))
                    {
                        this.ResizingMode = resizingModeAttribute.Value.ConvertTo<ResizingModes>();
                    }
                    var cropLocationAttribute = node1.Attribute(XName.Get("cropLocation"));
                    if (cropLocationAttribute != null && !string.IsNullOrEmpty(cropLocationAttribute.Value))
                    {
                        this.CropLocation = cropLocationAttribute.Value.ConvertTo<CropLocations>();
                    }
                    var scalingOptionAttribute = node1.Attribute(XName.Get("scalingOption"));
                    if (scalingOptionAttribute != null && !string.IsNullOrEmpty(scalingOptionAttribute.Value))
                    {
                        this.ScalingOption = scalingOptionAttribute.Value.ConvertTo<ScalingOptions>();
                    }
                    var interpolationModeAttribute = node1.Attribute(XName.Get("interpolationMode"));
                    if (interpolationModeAttribute != null && !string.IsNullOrEmpty(interpolationModeAttribute.Value))
                    {
                        this.InterpolationMode = interpolationModeAttribute.Value.ConvertTo<InterpolationModes>();
                    }

                    // Dimensions are matched by exact, case-sensitive name. Other names are
                    // ignored, and a later duplicate overwrites an earlier one.
                    foreach (var dimNode in node1.Elements(XName.Get("dimension")))
                    {
                        var dimInfo = new DimensionInfo(dimNode, version);
                        if (dimInfo.Name == "width")
                        {
                            this.Width = dimInfo;
                        }
                        else if (dimInfo.Name == "height")
                        {
                            this.Height = dimInfo;
                        }
                    }
                    break;
                default:
                    throw new InvalidArgumentException("version", "Invalid OperationInfo version {0}. Allowed versions for component {1} are (1).".FormatString(this.Version, this.OperationType));
            }
        }

        protected override XElement SaveToXmlNodeInternal(int version)
        {
            switch (this.Version)
            {
                case 1:
                    // The resize element is appended inside the node built by the base, which is
                    // the same node that LoadFromXmlNodeInternal searches for resizeOptions.
                    var nodeBase = base.GetBaseXmlNodeInternal(version);

                    var newNode = new XElement(XName.Get("resizeOptions"),
                                                        new XAttribute(XName.Get("resizingMode"), this.ResizingMode.ToString()),
                                                        new XAttribute(XName.Get("scalingOption"), this.ScalingOption.ToString()),
                                                        new XAttribute(XName.Get("interpolationMode"), this.InterpolationMode.ToString()),
                                                        new XAttribute(XName.Get("cropLocation"), this.CropLocation.ToString()));


                    // Unset dimensions are left out; loading such a node leaves them null, which
                    // ValidateInternal then flags.
                    if (this.Width != null)
                    {
                        newNode.Add(this.Width.SaveToXmlNode(version));
                    }
                    if (this.Height != null)
                    {
                        newNode.Add(this.Height.SaveToXmlNode(version));
                    }
                    nodeBase.Add(newNode);
                    return nodeBase;

                default:
                    throw new InvalidArgumentException("version", "Invalid OperationInfo version {0}. Allowed versions for component {1} are (1).".FormatString(this.Version, this.OperationType));
            }
        }

        public override IList<FileFormats> GetSupportedFormats(IList<FileFormats> formats)
        {
            if (formats != null)
            {
                // The result keeps the order of _SupportedFormats and holds only formats present
                // in both lists; an empty input list gives an empty result.
                return _SupportedFormats.Intersect(formats).ToList();
            }
            return _SupportedFormats;
        }

        protected override OperatorValidationStatus ValidateInternal()
        {
            var result = new OperatorValidationStatus();
            // A null Width, a Width with no Value or a non-positive value is flagged.
            if (this.Width == null || this.Width.Value == null || this.Width.Value <= 0.0)
            {
                result.ErrorCodes.Add((int)ErrorCodes.InvalidWidth);
            }
            if (this.Height == null || this.Height.Value == null || this.Height.Value <= 0.0)
            {
                result.ErrorCodes.Add((int)ErrorCodes.InvalidHeight);
            }
            return result;
        }

        #endregion

        #region Helpers

        /// <summary>
        /// Returns min limit of the given unit.
        /// </summary>
        public static double GetUnitMinValue(SizeUnits unit)
        {
            // Inch and Percent allow fractional minimums; every other unit, pixel included, has a
            // minimum of 1.
            switch (unit)
            {
                case SizeUnits.Inch:
                    return 0.0001;
                case SizeUnits.Percent:
                    return 0.001;
                default:
                    return 1;
            }
        }

        /// <summary>
        /// Returns max limit of the given unit.
        /// </summary>
        public static double GetUnitMaxValue(SizeUnits unit)
        {
            // Units not listed here get double.MaxValue, which leaves them no effective upper
            // bound.
            switch (unit)
            {
                case SizeUnits.Pixel:
                    return 50000;
                case SizeUnits.Dot:
                    return 37640;
                case SizeUnits.Millimetre:
                    return 13229;
                case SizeUnits.Picas:
                    return 3136;
                case SizeUnits.Twip:
                    return 750000;
                case SizeUnits.Inch:
                    return 393.7;
                case SizeUnits.Percent:
                    return 10000;
                default:
                    return double.MaxValue;
            }
        }

        public int GetPixelWidth()
        {
            // Converted through the unit's resolution, as in GetStatsData; -1 means unset. A percent
            // would need the image size, which is not given here.
            return ((this.Width != null && this.Width.Value.HasValue) ? SizeUnitManager.ConvertToPixel(this.Width.Value.Value, this.Width.Unit) : -1);
        }

        public int GetPixelHeight()
        {
            // Same conversion as GetPixelWidth, returning -1 when the height or its value is
            // unset.
            return ((this.Height != null && this.Height.Value.HasValue) ? SizeUnitManager.ConvertToPixel(this.Height.Value.Value, this.Height.Unit) : -1);
        }

        #endregion
    }
}
