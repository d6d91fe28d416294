/*
 * Holds the settings of a conversion operation: the format the result should have and a set of
 * string parameters keyed by ParameterTypes. LoadFromXmlNodeInternal clears this state, lets the
 * base class read its own data, then reads a Format element; SaveToXmlNodeInternal builds the base
 * node and appends a matching Format element. Both accept only template version 1.
 * GetSupportedFormats uses the static table, keyed by TargetFormat, to work out which of a
 * caller's formats apply. ValidateInternal reports an error only when no target format is set.
 */
namespace Ixviro.Cooltweak.Configuration
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Xml.Linq;

    using Ixviro.Core;
    using Ixviro.Core.Enums;
    using Ixviro.Core.Exceptions;

    #region Class : ConvertOperationInfo

    [Serializable]
    public class ConvertOperationInfo : OperationInfo
    {
        #region [ Static Members ]

        /// <summary>
        /// Lookup table keyed by TargetFormat, as read in GetSupportedFormats. Jpeg, Png, Tiff and
        /// Gif each map to the same five formats, and Mp3 maps only to Undefined. Pdf has no key of
        /// its own, so a Pdf target finds no entry and yields null.
        /// </summary>
        private static readonly IDictionary<FileFormats, IList<FileFormats>> _SupportedFormats =
            new Dictionary<FileFormats, IList<FileFormats>>
                {
                    {
                        FileFormats.Jpeg,
                        new List<FileFormats>
                            {
                                FileFormats.Jpeg,
                                FileFormats.Png,
                                FileFormats.Tiff,
                                FileFormats.Pdf,
                                FileFormats.Gif,
                            }
                    },
                    {
                        FileFormats.Png,
                        new List<FileFormats>
                            {
                                FileFormats.Jpeg,
                                FileFormats.Png,
                                FileFormats.Tiff,
                                FileFormats.Pdf,
                                FileFormats.Gif,
                            }
                    },
                    {
                        FileFormats.Tiff,
                        new List<FileFormats>
                            {
                                FileFormats.Jpeg,
                                FileFormats.Png,
                                FileFormats.Tiff,
                                FileFormats.Pdf,
                                FileFormats.Gif,
                            }
                    },
                    {
                        FileFormats.Gif,
                        new List<FileFormats>
                            {
                                FileFormats.Jpeg,
                                FileFormats.Png,
                                FileFormats.Tiff,
                                FileFormats.Pdf,
                                FileFormats.Gif,
                            }
                    },
                    {
                        FileFormats.Mp3,
                        new List<FileFormats>
                            {
                                FileFormats.Undefined,
                            }
                    },
                };

        #endregion

        #region [ Members ]

        /// <summary>
        /// Created once and returned as is by Parameters, so callers edit this same instance, and
        /// what they add is written by SaveToXmlNodeInternal.
        /// </summary>
        protected readonly IDictionary<ParameterTypes, String> parameters = new Dictionary<ParameterTypes, String>();

        #endregion

        #region [ Properties : Public ]

        /// <summary>
        /// Dönüştürme işleminin sonucunda oluşacak dosyanın formatı.
        /// </summary>
        public FileFormats TargetFormat { get; set; }

        public override Boolean IsWorkflowWindowItem
        {
            get { return false; }
        }

        /// <summary>
        /// Dönüştürme işlemi sırasında kullanılacak parametreleri taşıyan listedir.
        /// </summary>
        public IDictionary<ParameterTypes, String> Parameters
        {
            get { return parameters; }
        }

        #endregion

        #region Constructors

        /// <summary>
        /// Yeni bir nesne oluşturur.
        /// </summary>
        public ConvertOperationInfo()
            : base(OperationTypes.Conversion)
        { }

        /// <summary>
        /// Yeni bir nesne oluşturur.
        /// </summary>
        /// <param name="node">Nesnenin oluşturulacağı XML verisini taşır.</param>
        /// <param name="version">Kullanılacak şablon versiyonu.</param>
        public ConvertOperationInfo(XElement node, Int32 version)
            : base(OperationTypes.Conversion, node, version)
        { }

        #endregion
        
        /// <summary>
        /// Returns the same fixed text whatever TargetFormat or Parameters hold.
        /// </summary>
        public override String GetStatsData()
        {
            return "Conversion";
        }

        #region [ Methods (8):  Protected (5) ]

        /// <summary>
        /// Nesne özelliklerini, belirtilen şablona göre başlangıç değerlerine ilklendirir.
        /// </summary>
        protected override void InitializeInternal()
        {
            base.IsExtraction = false;
            base.IsMultipleFileProcess = false;
            base.IsMultipleInstanceAllowed = false;
        }

        /// <summary>
        /// Nesne özelliklerini, belirtilen şablona göre XML verisinden oluşturur.
        /// </summary>
        /// <param name="node">Nesnenin oluşturulacağı XML verisini taşır.</param>
        /// <param name="version">Kullanılacak şablon versiyonu.</param>
        protected override void LoadFromXmlNodeInternal(XElement node, Int32 version)
        {
            // Resetting first means that values from an earlier load do not survive when the new
            // XML leaves an attribute or element out.
            Conditions = string.Empty;
            TargetFormat = FileFormats.Undefined;
            Parameters.Clear();

            // The base data is read before the checks below, which read Version and ParameterMode.
            LoadBaseXmlNodeInternal(node, version);

            // Tests the Version property, not the version argument passed in.
            if (Version == 1)
            {
                var node_Format = node.Element(XName.Get("Format"));

                // A missing Format element is accepted only in Live parameter mode. TargetFormat
                // then stays Undefined, and ValidateInternal reports that.
                if (node_Format == null && ParameterMode != OperationParametersDefinitionModes.Live)
                {
                    throw new InvalidArgumentException(@"node", "The format definition is missing.");
                }

                if (node_Format != null)
                {
                    var node_Format_TargetFormatAttr = node_Format.Attribute(XName.Get("TargetFormat"));

                    // An absent or empty attribute leaves TargetFormat as Undefined.
                    if (node_Format_TargetFormatAttr != null && String.IsNullOrEmpty(node_Format_TargetFormatAttr.Value) == false)
                    {
                        TargetFormat = node_Format_TargetFormatAttr.Value.ConvertTo<FileFormats>();
                    }

                    var node_Parameters = node_Format.Element(XName.Get("Parameters"));

                    if (node_Parameters != null)
                    {
                        foreach (var node_Parameter in node_Parameters.Elements(XName.Get("Parameter")))
                        {
                            var keyAttr = node_Parameter.Attribute(XName.Get("Key"));

                            // Parameter elements without a Key are skipped. A repeated key makes
                            // Dictionary.Add throw, which aborts the load after Parameters has
                            // been partly filled.
                            if (keyAttr != null)
                            {
                                // The element's text is the value, so the CDATA written on save
                                // reads back as plain text.
                                Parameters.Add(keyAttr.Value.ConvertTo<ParameterTypes>(), node_Parameter.Value);
                            }
                        }
                    }
                }

                return;
            }

            // Any Version other than 1 fails here, after the base data has already been loaded.
            throw new InvalidArgumentException(
                @"node", string.Format(
                             Properties.Resources.Configuration_InvalidInfoFormatVersion,
                             Version,
                             OperationType));
        }

        /// <summary>
        /// Nesne özelliklerini, belirtilen şablona göre XML verisine çevirir.
        /// </summary>
        /// <param name="version">Kullanılacak şablon versiyonu.</param>
        /// <returns>Nesne özelliklerini XML formatında barındırır.</returns>
        protected override XElement SaveToXmlNodeInternal(Int32 version)
        {
            if (Version == 1)
            {
                // The Format element is added as a child of the base node, which is the shape
                // LoadFromXmlNodeInternal expects to read back.
                var node = GetBaseXmlNodeInternal(version);
                var node_Format = new XElement(XName.Get("Format"), new XAttribute(XName.Get("TargetFormat"), TargetFormat.ToString()));
                var node_Parameters = new XElement(XName.Get("Parameters"));

                foreach (var parameter in Parameters)
                {
                    // A null value is written as empty CDATA, so after a save and reload it comes
                    // back as an empty string rather than null.
                    node_Parameters.Add(new XElement(XName.Get("Parameter"), new XAttribute("Key", parameter.Key.ToString()), new XCData(parameter.Value ?? string.Empty)));
                }

                node_Format.Add(node_Parameters);
                node.Add(node_Format);

                return node;
            }

            // Like the load path, this checks the Version property; the version argument only
            // reaches GetBaseXmlNodeInternal.
            throw new InvalidArgumentException(
                @"version", string.Format(
                                Properties.Resources.Configuration_InvalidInfoFormatVersion,
                                Version,
                                OperationType));
        }

        /// <summary>
        /// Returns null for a null or empty list, an Undefined target, or a target with no table
        /// entry. Otherwise it returns the table entry for TargetFormat, limited to the given
        /// formats. Example: target Png with formats [Gif, Mp3, Gif] gives [Gif]. Target Mp3 with
        /// [Jpeg] gives an empty list, not null.
        /// </summary>
        public override IList<FileFormats> GetSupportedFormats(IList<FileFormats> formats)
        {
            if (formats != null)
            {
                if (formats.Count == 0)
                {
                    return null;
                }

                if (TargetFormat == FileFormats.Undefined)
                {
                    return null;
                }

                IList<FileFormats> supportedFormats = new List<FileFormats>();

                if (_SupportedFormats.TryGetValue(TargetFormat, out supportedFormats) == false)
                {
                    return null;
                }

                // Intersect keeps the order of the table list and drops duplicates. The copy means
                // the shared static list is never handed out.
                return new List<FileFormats>(supportedFormats).Intersect(formats).ToList();
            }

            return null;
        }

        protected override OperatorValidationStatus ValidateInternal()
        {
            // A status with no errors is returned whenever a target format is set.
            var status = new OperatorValidationStatus();

            // An Undefined target is the only condition reported as an error.
            if (TargetFormat == FileFormats.Undefined)
            {
                // The error is keyed by the numeric value of ErrorCodes.UndefinedFormat, which is
                // 1.
                status.Errors.Add((Int32)ErrorCodes.UndefinedFormat, Properties.Resources.Com_UdnFormat);
            }

            return status;
        } 

        #endregion 

        #region [ Enums ]

        #region Enum : ErrorCodes

        /// <summary>
        /// Dönüştürme kuralı için olası hata kodları.
        /// </summary>
        public enum ErrorCodes
        {
            /// <summary>
            /// Tanımlanmamış format.
            /// </summary>
            UndefinedFormat = 1,
        } 

        #endregion

        #region Enum : ParameterTypes

        /// <summary>
        /// Dönüştürme işlemi sırasında kullanılacak parametrelerin isimlerini belirtir.
        /// </summary>
        public enum ParameterTypes
        {
            /// <summary>
            /// Jpeg sıkıştırma kalite parametresi.
            /// </summary>
            JpegQuality,

            /// <summary>
            /// Output file name pattern that the publishing operators give their conversion.
            /// </summary>
            OutputFileName,
        }

        #endregion 

        #endregion
    }

    #endregion
}
