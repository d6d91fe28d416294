/*
 * Describes a TwitterPublish operation with the same shape as the other publish operations. It is
 * non-extracting, takes multiple files, allows a single instance, and accepts PDF, JPEG and PNG.
 * XML loading and saving defer the shared part to the base class. For format version 1 they then
 * check for or write an empty Data child, and any other version throws.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using Ixviro.Core;
using Ixviro.Core.Enums;
using Ixviro.Core.Exceptions;

namespace Ixviro.Cooltweak.Configuration
{
    /// <summary>
    /// Twitter Yayınla
    /// </summary>
    [Serializable]
    public class TwitterPublishOperationInfo : OperationInfo
    {
        public TwitterPublishOperationInfo() : base(OperationTypes.TwitterPublish) { }
        public TwitterPublishOperationInfo(XElement node, int version) : base(OperationTypes.TwitterPublish, node, version) { }

        /// <summary>
        /// İstenilen fotoğraftaki maksimum ağırlık;
        /// 3 MB;
        /// Bkz. https://dev.twitter.com/rest/media/uploading-media
        /// </summary>
        public const long MaxPhotoByteWeight = 3145728;

        #region Öğe Özellikleri

        /// <summary>
        /// Static and shared by all instances; GetSupportedFormats returns this exact instance when
        /// called with null.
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
        /// Fixes the behaviour flags: no extraction, several files per run, and only one instance
        /// of the operation.
        /// </summary>
        protected override void InitializeInternal()
        {
            IsExtraction = false;
            IsMultipleFileProcess = true;
            IsMultipleInstanceAllowed = false;
        }

        /// <summary>
        /// The base part is loaded before the switch, and the switch tests the Version property
        /// rather than the version argument.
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
                    // Outside Live parameter mode a missing Data child throws. In Live mode the
                    // load simply continues to the break, because version 1 reads nothing from
                    // Data.
                    if (dataNode == null && ParameterMode != OperationParametersDefinitionModes.Live)
                    {
                        throw new InvalidArgumentException("Data alanı belirtilmemiştir.", "node");
                    }

                    #endregion
                    break;
                // Unknown versions throw with a message naming both the version and the operation
                // type.
                default:
                    throw new InvalidArgumentException(Configuration.InvalidXmlNodeFormat, string.Format("{0} sürümü için tanımlı metod bulunamadı: {1}", Version, OperationType));
            }
        }

        /// <summary>
        /// Produces the base node plus an empty Data child, so a saved node passes the loader's
        /// Data check in every parameter mode.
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
        /// Passing a list returns a fresh intersection in this class's order; for example {Jpeg,
        /// Jpeg, Bmp} gives {Jpeg}. Passing null returns the shared static list, not a copy.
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
        /// Performs no extra validation and returns a new, unmodified status.
        /// </summary>
        protected override OperatorValidationStatus ValidateInternal()
        {
            OperatorValidationStatus status = new OperatorValidationStatus();
            return status;
        }

        #endregion
    }
}
