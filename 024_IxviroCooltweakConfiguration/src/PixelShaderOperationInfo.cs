/*
 * Configures a pixel shader step: a shader type and a string-keyed parameter dictionary, stored in
 * a shader element inside the shared operator element. Loading clears both, reads the base
 * attributes, then reads the shader type and each option that has a non-empty id. Saving writes
 * them back with the values in CDATA. Validation rejects None and External, so of the listed types
 * only Monochrome passes outside Live mode. The operation handles one file at a time, may appear
 * several times, and reports the same five formats whatever is asked.
 */
using System;
using System.Collections.Generic;
using System.Dynamic;
using System.Xml.Linq;

using Ixviro.Core;
using Ixviro.Core.Enums;
using Ixviro.Core.Exceptions;
using Ixviro.Media.Imaging;

namespace Ixviro.Cooltweak.Configuration
{
    [Serializable]
    public class PixelShaderOperationInfo : OperationInfo
    {
        #region Const
        public enum PixelShaderTypes : int
        {
            None = 0,
            External = 1,

            Monochrome = 10,
        }

        /// <summary>
        /// Codes that ValidateInternal places in OperatorValidationStatus.ErrorCodes.
        /// </summary>
        public enum ErrorCodes : int
        {
            NoShader = 1,
            ExternalShader = 2
        }
        #endregion

        #region Init
        public PixelShaderOperationInfo() : base(OperationTypes.PixelShader)
        {
        }
        public PixelShaderOperationInfo(XElement node, int version)
            : base(OperationTypes.PixelShader, node, version)
        {
        }
        #endregion
        
        #region Hide
        /// <summary>
        /// Owned by this instance and exposed only through a getter. Callers change its contents,
        /// and loading clears it.
        /// </summary>
        protected IDictionary<string, object> parameters = new Dictionary<string, object>();
        #endregion

        private static readonly IList<FileFormats> _SupportedFormats = new List<FileFormats> { FileFormats.Tiff, FileFormats.Jpeg, FileFormats.Gif, FileFormats.Png, FileFormats.Bmp };
        #region IShaderOperatorInfo Members
        #region Properties
        public PixelShaderOperationInfo.PixelShaderTypes PixelShaderType { get; set; }

        public IDictionary<string, object> Parameters
        {
            get { return this.parameters; }
        }
        #endregion
        #endregion

        public override bool IsWorkflowWindowItem
        {
            get { return false; }
        }
        public override string GetStatsData()
        {
            // Returns a fixed template string; nothing from this instance is read here.
            return "Shader=$ExportField:PixelShaderType$; Parameters=$ExportExpression:aggregate(ParameterField, (result, item) => (result != \"\") ? (result + \", \" + item.Key + \":\" + item.Value) : (item.Key + \":\" + item.Value))$";
        }

        protected override void InitializeInternal()
        {
            this.IsExtraction = false;
            this.IsMultipleFileProcess = false;
            this.IsMultipleInstanceAllowed = true;
        }

        #region Cloning & Serialization
        protected override void LoadFromXmlNodeInternal(XElement node, int version)
        {
            this.PixelShaderType = PixelShaderTypes.None;
            // Both are reset before anything else, so a Live node without a shader element leaves
            // type None and no parameters.
            this.Parameters.Clear();
            this.LoadBaseXmlNodeInternal(node, version);

            // this.Version was set by the factory from the node before this call.
            switch (this.Version)
            {
                case 1:
                    var child = node.Element(XName.Get("shader"));
                    if ((child == null) && (this.ParameterMode != OperationParametersDefinitionModes.Live))
                    {
                        throw new InvalidArgumentException("node", Resources.PixelShaderOperator.NoShader);
                    }

                    if (child == null) return;

                    var attribute = child.Attribute(XName.Get("type"));
                    if (attribute != null && !string.IsNullOrEmpty(attribute.Value))
                    {
                        this.PixelShaderType = attribute.Value.ConvertTo<PixelShaderOperationInfo.PixelShaderTypes>();
                    }

                    var subchild = child.Element(XName.Get("parameters"));
                    if (subchild != null)
                    {
                        foreach (var element in subchild.Elements(XName.Get("option")))
                        {
                            attribute = element.Attribute(XName.Get("id"));
                            if (attribute != null && !string.IsNullOrEmpty(attribute.Value))
                            {
                                // Dictionary.Add throws ArgumentException on a repeated id. Values
                                // are stored as the element's text, so they are always strings
                                // after loading.
                                this.Parameters.Add(attribute.Value, element.Value);
                            }
                        }
                    }
                    break;
                default:
                    throw new InvalidArgumentException("version", string.Format(Resources.Errors.InvalidVersionForOperation, this.Version, this.OperationType));
            }
        }

        protected override XElement SaveToXmlNodeInternal(int version)
        {
            switch (this.Version)
            {
                case 1:
                    var result = this.GetBaseXmlNodeInternal(version);
                    var shader = new XElement(XName.Get("shader")
                                            ,new XAttribute(XName.Get("type"), ((PixelShaderTypes)this.PixelShaderType).ToString()));
                    var parameters = new XElement(XName.Get("parameters"));
                    shader.Add(parameters);
                    foreach (var p in this.Parameters)
                    {
                        // p.Value + string.Empty writes null as empty CDATA and any other object
                        // as its ToString text. A value that was not a string comes back as a
                        // string on the next load.
                        parameters.Add(new XElement(XName.Get("option")
                                                   ,new XAttribute(XName.Get("id"), p.Key)
                                                   ,new XCData(p.Value + string.Empty)));
                    }
                    
                    result.Add(shader);

                    return result;
                default:
                    throw new InvalidArgumentException("version", string.Format(Resources.Errors.InvalidVersionForOperation, this.Version, this.OperationType));
            }
        }
        #endregion

        #region Methods
        public override IList<FileFormats> GetSupportedFormats(IList<FileFormats> formats)
        {
            // The argument is ignored, so IsSupportedFormat returns true exactly for these five
            // formats.
            return _SupportedFormats;
        }
        #endregion
        
        #region Overrides
        protected override OperatorValidationStatus ValidateInternal()
        {
            var result = new OperatorValidationStatus();
            // Example: None adds code 1, External adds code 2, and Monochrome adds nothing,
            // leaving the status valid.
            if (this.PixelShaderType == PixelShaderTypes.None)
            {
                result.ErrorCodes.Add((int)ErrorCodes.NoShader);
            }
            else if (this.PixelShaderType == PixelShaderTypes.External)
            {
                result.ErrorCodes.Add((int)ErrorCodes.ExternalShader);
            }
            return result;
        }
        #endregion
    }
}
