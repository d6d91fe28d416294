/*
 * Holds the configuration of a publish-to-Picasa operation and saves and loads it as XML through
 * the ServicePublishingOperationInfo base. Its static constructor registers processing formats and
 * a service format list that includes Avi alongside the image types. Saving appends an empty
 * Mapping element to the base node. Loading demands that element unless the parameter mode is
 * Live. Only version 1 is handled, and any other Version throws InvalidArgumentException.
 */
using System;
using System.Collections.Generic;
using System.Xml.Linq;
using Ixviro.Core;
using Ixviro.Core.Enums;
using Ixviro.Core.Exceptions;

namespace Ixviro.Cooltweak.Configuration
{
    [Serializable]
    public class PicasaPublishOperationInfo : ServicePublishingOperationInfo
    {
        #region Constants

        public const int MaxPhotoPerAlbum = 1000;
        /// <summary>
        /// 20971520 bytes is 20 × 1024 × 1024.
        /// </summary>
        public const long MaxPhotoByteWeight = 20971520L;
        /// <summary>
        /// 1073741824 bytes is 1024 × 1024 × 1024.
        /// </summary>
        public const long MaxVideoByteWeight = 1073741824L;
        /// <summary>
        /// A count of albums, not bytes, though it is typed as long.
        /// </summary>
        public const long MaxWebAlbumCount = 20000L;

        #endregion

        #region Override Properties

        public override bool IsWorkflowWindowItem
        {
            get { return true; }
        }
        #endregion

        #region Constructors

        public PicasaPublishOperationInfo()
            : base(OperationTypes.PicasaPublish)
        {
        }

        public PicasaPublishOperationInfo(XElement node, int version)
            : base(OperationTypes.PicasaPublish, node, version)
        {
        }

        /// <summary>
        /// Runs once before the type is first used, so the PicasaPublish format lists are
        /// registered before any instance exists.
        /// </summary>
        static PicasaPublishOperationInfo()
        {
            // image resizing in media
            AddSupportedProcessingFormat(OperationTypes.PicasaPublish, InstallSettings.SupportedProcessingImageFileFormats);

            // Add supported service format
            AddSupportedServiceFormat(OperationTypes.PicasaPublish,
                                      new List<FileFormats>
                                          {FileFormats.Jpeg, FileFormats.Gif, FileFormats.Png, FileFormats.Tiff, FileFormats.Avi});
        }

        #endregion

        #region Override Methods

        public override string GetStatsData()
        {
            return null;
        }

        protected override void InitializeInternal()
        {
            // Not an extraction step, handles several files in one run, and allows only one
            // instance.
            IsExtraction = false;
            IsMultipleFileProcess = true;
            IsMultipleInstanceAllowed = false;
        }

        protected override void LoadFromXmlNodeInternal(XElement node, int version)
        {
            // Conditions is cleared before the base load, so its final value comes only from
            // LoadBaseXmlNodeInternal.
            Conditions = string.Empty;
            LoadBaseXmlNodeInternal(node, version);
            switch (Version)
            {
                // The element's content is never read. An empty Mapping satisfies the check.
                case 1:

                    // In Live mode a missing Mapping element is accepted. In other modes it is an
                    // error.
                    if (node.Element(XName.Get("Mapping")) == null && ParameterMode != OperationParametersDefinitionModes.Live)
                        throw new InvalidArgumentException("AlbumId", "Argument must not be null");

                    break;

                default:
                    throw new InvalidArgumentException("version", string.Format("Unsupported Version: {0} For {1}", Version, OperationType));
            }
        }

        protected override XElement SaveToXmlNodeInternal(int version)
        {
            switch (Version)
            {
                case 1:
                    XElement node = GetBaseXmlNodeInternal(version);
                    XElement mappingNode = new XElement(XName.Get("Mapping"));
                    // Written empty, this element is what a later non-Live load looks for.
                    node.Add(mappingNode);

                    return node;
                default:
                    throw new InvalidArgumentException("version", string.Format("Unsupported Version: {0} For {1}", Version, OperationType));
            }
        }

        #endregion

        protected override OperatorValidationStatus ValidateInternal()
        {
            // Adds no checks of its own and returns a new default status.
            return new OperatorValidationStatus();
        }
    }
}
