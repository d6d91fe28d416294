/*
 * Defines the settings for publishing to 500px, and they are kept only as XML. Construction sets
 * the operation type, and InitializeInternal marks the operation as non-extracting and multi-file,
 * with several instances allowed. Version 1 is the only XML layout it reads or writes, and that
 * layout carries an empty Body element. Input formats are narrowed to JPEG and PNG, and validation
 * never reports anything.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using Ixviro.Core.Enums;
using Ixviro.Core.Exceptions;

namespace Ixviro.Cooltweak.Configuration
{
    [Serializable]
    public class Web500pxPublishOperationInfo : OperationInfo
    {
        #region Constructors

        public Web500pxPublishOperationInfo() : base(OperationTypes.Web500pxPublish) { }
        public Web500pxPublishOperationInfo(XElement node, int version) : base(OperationTypes.Web500pxPublish, node, version) { }

        #endregion

        #region Fields

        /// <summary>
        /// 50 * 1024 * 1024 = 52,428,800 bytes.
        /// </summary>
        public const long MaxPhotoByteWeight = 50 * 1024 * 1024;      // 50 MB

        /// <summary>
        /// Shared by all instances, and GetSupportedFormats returns this list itself when no filter
        /// is given.
        /// </summary>
        private static readonly IList<FileFormats> _SupportedFormats = new List<FileFormats>() { FileFormats.Jpeg, FileFormats.Png };

        #endregion

        #region Overridden and overrideable members

        public override bool IsWorkflowWindowItem
        {
            get { return true; }
        }

        public override string GetStatsData()
        {
            return null;
        }

        protected override void InitializeInternal()
        {
            IsExtraction = false;
            IsMultipleFileProcess = true;
            IsMultipleInstanceAllowed = true;
        }

        protected override void LoadFromXmlNodeInternal(XElement node, int version)
        {
            Conditions = string.Empty;

            LoadBaseXmlNodeInternal(node, version);

            XElement element;

            // The branch depends on the Version property after the base load, not on the version
            // argument.
            switch (Version)
            {
                case 1:
                    element = node.Element(XName.Get(Strings.Node_Body));
                    // The Body element must be present unless parameters are defined Live. Nothing
                    // inside it is read.
                    if (element == null && ParameterMode != OperationParametersDefinitionModes.Live)
                        throw new InvalidArgumentException("node", Strings.Exception_OperationEmptyBody);

                    break;

                default:
                    throw new InvalidArgumentException(Strings.Exception_UnSupportedXmlNodeVersion, string.Format(Strings.Exception_UnSupportedXmlNodeVersion_Detail_1, Version, OperationType));
            }
        }

        protected override XElement SaveToXmlNodeInternal(int version)
        {
            XElement node, childNode;

            // Here too the branch uses the Version property rather than the version argument.
            switch (Version)
            {
                case 1:
                    node = base.GetBaseXmlNodeInternal(version);

                    // Writing an empty Body keeps the node loadable when parameters are not
                    // defined Live.
                    childNode = new XElement(XName.Get(Strings.Node_Body));
                    node.Add(childNode);

                    return node;

                default:
                    throw new InvalidArgumentException(Strings.Exception_UnSupportedXmlNodeVersion, string.Format(Strings.Exception_UnSupportedXmlNodeVersion_Detail_1, Version, OperationType));
            }
        }

        public override IList<FileFormats> GetSupportedFormats(IList<FileFormats> formats)
        {
            if (formats != null)
                return _SupportedFormats.Intersect(formats).ToList();

            return _SupportedFormats;
        }

        protected override OperatorValidationStatus ValidateInternal()
        {
            // No checks are added, so the status is always the default one.
            OperatorValidationStatus status = new OperatorValidationStatus();

            return status;
        }

        #endregion
    }
}
