/*
 * Holds the settings of a pixel shader operation, a shader type plus a name-to-value parameter
 * table, maps them to and from a version 1 XML layout, and reports validation errors. Loading
 * resets both values, lets the base class read the shared part, and then reads a Trash element.
 * That element carries the shader type in its Instances attribute and wraps an Equipments element
 * of Parameters entries. Saving builds the same shape on top of GetBaseXmlNodeInternal, and
 * ValidateInternal rejects the None and External shader types.
 */
namespace Ixviro.Cooltweak.Configuration
{
    #region Using Directives

    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Xml.Linq;
    using Core;
    using Core.Exceptions;

    #endregion

    [Serializable]
    public class PixelShaderOperationInfo : OperationInfo
    {
        #region Constructors

        /// <summary>
        /// Runs once before the first use of the type and registers the supported image formats for
        /// the PixelShader operation type.
        /// </summary>
        static PixelShaderOperationInfo()
        {
            OperationInfo.AddSupportedProcessingFormat(
                OperationTypes.PixelShader, InstallSettings.SupportedProcessingImageFileFormats);
        }

        #endregion

        #region Fields

        /// <summary>
        /// Not readonly; the Parameters property returns whatever instance this field holds at the
        /// time of the call.
        /// </summary>
        protected IDictionary<string, object> parameters = new Dictionary<string, object>();

        #endregion

        #region Enumerators

        /// <summary>
        /// Cast to int and used as the error keys in ValidateInternal.
        /// </summary>
        public enum ErrorCodes
        {
            NoShader = 1,

            ExternalShader = 2,
        }

        public enum PixelShaderTypes
        {
            None = 0,

            External = 1,

            Monochrome = 10,

            /// <summary>
            /// Named by the engine's shader factory, which has no effect for them.
            /// </summary>
            ChromaticAbberation = 11,

            Swirler = 12,
        }

        #endregion

        #region Properties

        /// <summary>
        /// Stored in XML by member name, so renaming a member breaks files saved earlier.
        /// </summary>
        public PixelShaderTypes PixelShaderType { get; set; }

        public IDictionary<string, object> Parameters
        {
            get { return parameters; }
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
        public PixelShaderOperationInfo()
            : base(OperationTypes.PixelShader)
        {
        }

        /// <summary>
        /// constructor
        /// </summary>
        public PixelShaderOperationInfo(XElement node, int version)
            : base(OperationTypes.PixelShader, node, version)
        {
        }

        #endregion

        #region Methods

        public override string GetStatsData()
        {
            return PixelShaderStatsData.LogFiles;
        }

        protected override void InitializeInternal()
        {
            IsExtraction = false;
            IsMultipleFileProcess = false;
            IsMultipleInstanceAllowed = true;
        }

        protected override void LoadFromXmlNodeInternal(XElement node, int version)
        {
            // Resets both values first, so a reload that lacks a node keeps no value from an
            // earlier load.
            PixelShaderType = PixelShaderTypes.None;
            Parameters.Clear();
            LoadBaseXmlNodeInternal(node, version);

            // Switches on the Version property, not on the version argument; only 1 is supported.
            switch (Version)
            {
                case 1:
                    {
                        var outerNode = node.Element(OperationNodeNames.Trash);
                        if (outerNode == null)
                        {
                            // A missing Trash element throws except in Live mode, where the type
                            // stays None and the parameters stay empty.
                            if (ParameterMode != OperationParametersDefinitionModes.Live)
                            {
                                throw new InvalidArgumentException("Ixviro.Cooltweak.Configuration.PixelShaderOperationInfo.LineXmlNodeNotFoundExceptionMessage", OperationNodeNames.Description);
                            }

                            return;
                        }

                        var shaderTypeAttribute = outerNode.Attribute(OperationNodeNames.Instances);
                        if (shaderTypeAttribute != null && !string.IsNullOrEmpty(shaderTypeAttribute.Value))
                        {
                            // A missing or empty Instances attribute leaves the type as None,
                            // which validation later reports as NoShader.
                            PixelShaderType = ConvertionExtensions.ConvertTo<PixelShaderTypes>(shaderTypeAttribute.Value);
                        }

                        var parametersNode = outerNode.Element(OperationNodeNames.Equipments);
                        if (parametersNode == null)
                        {
                            return;
                        }

                        // Each entry is keyed by its Equipments attribute, and entries without one
                        // are skipped. Add throws when two entries share a name.
                        foreach (XElement item in parametersNode.Elements(OperationNodeNames.Parameters))
                        {
                            XAttribute nameAttribute = item.Attribute(OperationNodeNames.Equipments);
                            if (nameAttribute != null && !string.IsNullOrEmpty(nameAttribute.Value))
                            {
                                // item.Value is the element's text, so every loaded value is a
                                // string. An integer 5 saved earlier comes back as the string "5".
                                Parameters.Add(nameAttribute.Value, item.Value);
                            }
                        }

                        break;
                    }
                default:
                    {
                        throw new InvalidArgumentException("Ixviro.Cooltweak.Configuration.PixelShaderOperationInfo.InvalidLoadMethodExceptionMessage", string.Format("Ixviro.Cooltweak.Configuration.Strings.OperationLoadNotSupportExceptionMessage", Version, OperationType));
                    }
            }
        }

        protected override XElement SaveToXmlNodeInternal(int version)
        {
            XElement outerNode, settingsNode, parametersNode;
            switch (Version)
            {
                case 1:
                    {
                        outerNode = GetBaseXmlNodeInternal(version);
                        settingsNode = new XElement(OperationNodeNames.Trash,
                                         new XAttribute(OperationNodeNames.Instances, (PixelShaderType).ToString()));
                        parametersNode = new XElement(OperationNodeNames.Equipments);
                        foreach (var items in Parameters)
                        {
                            parametersNode.Add(
                                new XElement(OperationNodeNames.Parameters, new XAttribute(OperationNodeNames.Equipments, items.Key), new XCData(string.Concat(items.Value))));
                        }
                        settingsNode.Add(parametersNode);
                        outerNode.Add(settingsNode);
                        break;
                    }
                default:
                    {
                        throw new InvalidArgumentException(("Ixviro.Cooltweak.Configuration.PixelShaderOperationInfo.InvalidSaveMethodExceptionMessage"), string.Format("Ixviro.Cooltweak.Configuration.Strings.OperationSaveNotSupportExceptionMessage", Version, OperationType));
                    }
            }
            return outerNode;
        }

        protected override OperatorValidationStatus ValidateInternal()
        {
            var result = new OperatorValidationStatus();
            // None and External are separate values, so at most one of the two errors is added;
            // Monochrome, ChromaticAbberation and Swirler pass with no errors.
            if (PixelShaderType == PixelShaderTypes.None)
            {
                result.Errors.Add((int)ErrorCodes.NoShader, PixelShaderValidationMessages.History);
            }

            if (PixelShaderType == PixelShaderTypes.External)
            {
                result.Errors.Add((int)ErrorCodes.ExternalShader, PixelShaderValidationMessages.Changeset);
            }
            return result;
        }

        #endregion
    }
}
