/*
 * Describes a TumblrPublish operation: it fixes the processing flags, accepts PDF, JPEG and PNG
 * input, and reads and writes its settings as XML. Loading and saving both let the base class
 * handle the common part first. For format version 1 they then handle an empty Data child, and
 * they reject any other version. The Data element carries no content in either direction, and
 * validation adds no checks of its own.
 */
using Ixviro.Core;
using Ixviro.Core.Enums;
using Ixviro.Core.Exceptions;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;

namespace Ixviro.Cooltweak.Configuration
{
    /// <summary>
    /// Tumblr Yayınla
    /// </summary>
    [Serializable]
    public class TumblrPublishOperationInfo : OperationInfo
    {
        public TumblrPublishOperationInfo() : base(OperationTypes.TumblrPublish) { }
        public TumblrPublishOperationInfo(XElement node, int version) : base(OperationTypes.TumblrPublish, node, version) { }

        #region Öğe Özellikleri

        /// <summary>
        /// Shared by all instances; the order in this list is the order GetSupportedFormats
        /// returns.
        /// </summary>
        private static readonly IList<FileFormats> _SupportedFormats = new List<FileFormats>() { FileFormats.Pdf, FileFormats.Jpeg, FileFormats.Png };

        public override bool IsWorkflowWindowItem
        {
            get { return true; }
        }

        #endregion

        #region Üst Sınıf Üyeleri

        public override string GetStatsData()
        {
            return null;
        }

        /// <summary>
        /// Marks the operation as non-extracting, able to take several files in one run, and not
        /// allowed to have more than one instance.
        /// </summary>
        protected override void InitializeInternal()
        {
            IsExtraction = false;
            IsMultipleFileProcess = true;
            IsMultipleInstanceAllowed = false;
        }

        /// <summary>
        /// Conditions is reset and the base part is loaded before the switch; the switch then tests
        /// the Version property, not the version argument.
        /// </summary>
        protected override void LoadFromXmlNodeInternal(XElement node, int version)
        {
            Conditions = string.Empty;
            LoadBaseXmlNodeInternal(node, version);

            switch (Version)
            {
                case 1:

                    #region sürüm 1

                    XElement dataNode = node.Element(XName.Get("Data"));
                    // A missing Data child is an error except in Live parameter mode, where the
                    // node is accepted without it.
                    if (dataNode == null && ParameterMode != OperationParametersDefinitionModes.Live)
                    {
                        throw new InvalidArgumentException("Data alanı belirtilmemiştir.", "node");
                    }
                    // Reached only in Live mode with no Data child. Nothing more is read in either
                    // case, so this return and the break below end the load the same way.
                    if (dataNode == null)
                    {
                        return;
                    }

                    #endregion
                    break;
                // Any Version other than 1 throws, and the message names both the version and the
                // operation type.
                default:
                    throw new InvalidArgumentException(Configuration.InvalidXmlNodeFormat, string.Format("{0} sürümü için tanımlı metod bulunamadı: {1}", Version, OperationType));
            }
        }

        /// <summary>
        /// Writes the base node and appends an empty Data element, which the loader requires
        /// outside Live mode. Like the loader, it branches on the Version property; the version
        /// argument is only passed on to GetBaseXmlNodeInternal.
        /// </summary>
        protected override XElement SaveToXmlNodeInternal(int version)
        {
            switch (Version)
            {
                case 1:

                    #region sürüm 1

                    XElement result = GetBaseXmlNodeInternal(version);
                    XElement dataNode = new XElement(XName.Get("Data"));
                    result.Add(dataNode);
                    return result;

                #endregion

                default:
                    throw new InvalidArgumentException(Configuration.InvalidXmlNodeFormat, string.Format("{0} sürümü için tanımlı metod bulunamadı: {1}", Version, OperationType));
            }
        }

        /// <summary>
        /// With a filter, returns a new list of the supported formats that also appear in it, in
        /// this class's order and without duplicates: {Png, Gif, Pdf} gives {Pdf, Png}. With null,
        /// it returns the shared static list itself, so a change to that list would affect every
        /// later call.
        /// </summary>
        public override IList<FileFormats> GetSupportedFormats(IList<FileFormats> formats)
        {
            if (formats != null)
            {
                return _SupportedFormats.Intersect(formats).ToList();
            }
            return _SupportedFormats;
        }

        /// <summary>
        /// Adds no checks; the status is returned exactly as newly constructed.
        /// </summary>
        protected override OperatorValidationStatus ValidateInternal()
        {
            OperatorValidationStatus status = new OperatorValidationStatus();
            return status;
        }

        #endregion
    }
}
