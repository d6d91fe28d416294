/*
 * Holds the settings of a geometry operation, a background color plus one GeometryInfo per
 * orientation condition, and maps them to and from a version 1 XML layout. LoadFromXmlNodeInternal
 * and SaveToXmlNodeInternal mirror each other: an Options element carries the BackgroundColor
 * attribute and wraps an Equipments element, and that element holds one Parameters element per
 * dictionary entry. Each of those elements has a Position attribute naming the condition and
 * contains the saved GeometryInfo. The base class helpers LoadBaseXmlNodeInternal and
 * GetBaseXmlNodeInternal handle the shared part before this class adds its own nodes.
 */
namespace Ixviro.Cooltweak.Configuration
{
    #region Using Directives

    using System;
    using System.Collections.Generic;
    using System.Windows.Media;
    using System.Xml.Linq;
    using Core;
    using Core.Exceptions;

    #endregion

    [Serializable]
    public class GeometryOperationInfo : OperationInfo
    {
        #region Constructors

        /// <summary>
        /// Runs once before the first use of the type, so the Geometry operation type gets its
        /// supported image formats registered before any instance is created or loaded.
        /// </summary>
        static GeometryOperationInfo()
        {
            OperationInfo.AddSupportedProcessingFormat(
                OperationTypes.Geometry, InstallSettings.SupportedProcessingImageFileFormats);
        }

        #endregion

        #region Fields

        /// <summary>
        /// Readonly, so this one dictionary lives as long as the instance; loading clears and
        /// refills it instead of replacing it.
        /// </summary>
        protected readonly IDictionary<GeometryConditions, GeometryInfo> conditionalParameters = 
            new Dictionary<GeometryConditions, GeometryInfo>();

        #endregion

        #region Enumerators

        /// <summary>
        /// The names of these values are what is stored in the Position attribute, so renaming a
        /// member breaks files saved earlier.
        /// </summary>
        public enum GeometryConditions
        {
            Default = 0,

            IsHorizontal = 1,

            IsVertical = 2,
        }

        #endregion

        #region Properties

        public Color BackgroundColor { get; set; }

        /// <summary>
        /// Returns the live field rather than a copy, so callers add or remove conditions on this
        /// instance directly.
        /// </summary>
        public IDictionary<GeometryConditions, GeometryInfo> ConditionalParameters
        {
            get { return conditionalParameters; }
        }

        public override bool IsWorkflowWindowItem
        {
            get { return false; }
        }

        #endregion

        #region Constructors

        /// <summary>
        /// constructor
        /// </summary>
        public GeometryOperationInfo()
            : base(OperationTypes.Geometry)
        {
        }

        /// <summary>
        /// constructor
        /// </summary>
        public GeometryOperationInfo(XElement node, int version)
            : base(OperationTypes.Geometry, node, version)
        {
        }

        #endregion

        #region Methods

        public override string GetStatsData()
        {
            return GeometryStatsData.QueryExecutions;
        }

        protected override void InitializeInternal()
        {
            // Marks the operation as processing one file at a time, while letting a workflow hold
            // several geometry operations.
            IsExtraction = false;
            IsMultipleFileProcess = false;
            IsMultipleInstanceAllowed = true;
        }

        protected override void LoadFromXmlNodeInternal(XElement node, int version)
        {
            // Resets both values before reading, so a reload never keeps a color or condition left
            // over from an earlier load when the XML omits it.
            BackgroundColor = Colors.Transparent;
            ConditionalParameters.Clear();
            LoadBaseXmlNodeInternal(node, version);

            // Switches on the Version property rather than the version argument; any value other
            // than 1 falls through to the exception below.
            switch (Version)
            {
                case 1:
                    {
                        var outerNode = node.Element(OperationNodeNames.Options);
                        if (outerNode == null)
                        {
                            // A missing Options element is an error in every mode except Live,
                            // where the operation keeps its transparent color and empty
                            // conditions.
                            if (ParameterMode != OperationParametersDefinitionModes.Live)
                            {
                                throw new InvalidArgumentException("Ixviro.Cooltweak.Configuration.GeometryOperationInfo.LineXmlNodeNotFoundExceptionMessage", "Line");
                            }

                            return;
                        }

                        var backgroundColorAttribute = outerNode.Attribute(OperationNodeNames.BackgroundColor);
                        // A missing or empty attribute leaves the color transparent.
                        if (backgroundColorAttribute != null && !string.IsNullOrEmpty(backgroundColorAttribute.Value))
                        {
                            BackgroundColor = ColorExtensions.GetColor(backgroundColorAttribute.Value);
                        }

                        // Without an Equipments element the operation loads with no conditional
                        // parameters.
                        var conditionsNode = outerNode.Element(OperationNodeNames.Equipments);
                        if (conditionsNode == null)
                        {
                            return;
                        }

                        foreach (XElement item in conditionsNode.Elements(OperationNodeNames.Parameters))
                        {
                            XAttribute attrConditionNode = item.Attribute(OperationNodeNames.Position);
                            // Entries without a Position value or without a geometry child are
                            // skipped silently, not rejected.
                            if (attrConditionNode == null || string.IsNullOrEmpty(attrConditionNode.Value))
                            {
                                continue;
                            }

                            XElement geometryNode = item.Element(OperationNodeNames.GeometryInfo);
                            if (geometryNode == null)
                            {
                                continue;
                            }

                            // Dictionary.Add throws on a key it already holds, so two entries with
                            // the same Position, for example two IsHorizontal, abort the load.
                            ConditionalParameters.Add(
                                ConvertionExtensions.ConvertTo<GeometryConditions>(attrConditionNode.Value),
                                new GeometryInfo(geometryNode, version));
                        }

                        break;
                    }
                default:
                    {
                        throw new InvalidArgumentException("Ixviro.Cooltweak.Configuration.GeometryOperationInfo.InvalidLoadMethodExceptionMessage", string.Format("Ixviro.Cooltweak.Configuration.Strings.OperationLoadNotSupportExceptionMessage", Version, OperationType));
                    }
            }
        }

        protected override XElement SaveToXmlNodeInternal(int version)
        {
            XElement outerNode, optionsNode, conditionsNode;
            switch (Version)
            {
                case 1:
                    {
                        outerNode = GetBaseXmlNodeInternal(version);
                        // The color is written in ARGB hex form, which the load path reads back
                        // through ColorExtensions.GetColor.
                        optionsNode = new XElement(OperationNodeNames.Options,
                                         new XAttribute(OperationNodeNames.BackgroundColor, (BackgroundColor).ToString(Ixviro.Core.Enums.ColorFormats.ArgbHex)));
                        conditionsNode = new XElement(OperationNodeNames.Equipments);

                        foreach (KeyValuePair<GeometryConditions, GeometryInfo> item in ConditionalParameters)
                        {
                            // Enum ToString writes the member name, for example IsVertical, not
                            // its number 2.
                            conditionsNode.Add(
                                new XElement(
                                    OperationNodeNames.Parameters,
                                    new XAttribute(OperationNodeNames.Position, item.Key.ToString()),
                                    item.Value.SaveToXmlNode(version)));
                        }

                        // Equipments is nested in Options even when it is empty, so an operation
                        // with no conditions still round-trips as an empty Equipments element.
                        optionsNode.Add(conditionsNode);
                        outerNode.Add(optionsNode);
                        break;
                    }
                default:
                    {
                        throw new InvalidArgumentException(("Ixviro.Cooltweak.Configuration.GeometryOperationInfo.InvalidSaveMethodExceptionMessage"), string.Format("Ixviro.Cooltweak.Configuration.Strings.OperationSaveNotSupportExceptionMessage", Version, OperationType));
                    }
            }
            return outerNode;
        }

        /// <summary>
        /// This class adds no checks of its own, so the status it returns has no errors.
        /// </summary>
        protected override OperatorValidationStatus ValidateInternal()
        {
            return new OperatorValidationStatus();
        }

        #endregion
    }
}
