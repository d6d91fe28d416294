/*
 * Holds the configuration of a publish-to-Flickr operation and stores it as XML through the
 * ServicePublishingOperationInfo base. A static constructor registers the image formats that can
 * be processed and uploaded for FlickrPublish. SaveToXmlNodeInternal adds an empty Mapping element
 * after the base data. LoadFromXmlNodeInternal rejects a node without that element unless the
 * parameter mode is Live. Both methods support only version 1 and throw for any other Version.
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
    public class FlickrPublishOperationInfo : ServicePublishingOperationInfo
    {
        public enum AlbumTypes
        {
            PhotoSet = 0,
            /// <summary>
            /// Gallery takes the value 1, following PhotoSet = 0.
            /// </summary>
            Gallery,
        }

        #region Constants

        /// <summary>
        /// 209715200 bytes is 200 × 1024 × 1024.
        /// </summary>
        public const long MaxPhotoByteWeight = 209715200L;

        #endregion

        #region Override Properties

        public override bool IsWorkflowWindowItem
        {
            get { return true; }
        }
        #endregion

        #region Constructors

        public FlickrPublishOperationInfo()
            : base(OperationTypes.FlickrPublish)
        {
        }

        public FlickrPublishOperationInfo(XElement node, int version)
            : base(OperationTypes.FlickrPublish, node, version)
        {
        }

        /// <summary>
        /// Runs once before the type is first used, so the processing and service format lists for
        /// FlickrPublish exist before any instance is built.
        /// </summary>
        static FlickrPublishOperationInfo()
        {
            // image resizing in media
            AddSupportedProcessingFormat(OperationTypes.FlickrPublish, InstallSettings.SupportedProcessingImageFileFormats);

            // Add supported service format
            AddSupportedServiceFormat(OperationTypes.FlickrPublish,
                                      new List<FileFormats> { FileFormats.Jpeg, FileFormats.Gif, FileFormats.Png, FileFormats.Tiff });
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
            // Conditions is emptied first, so whatever it holds afterwards was set by
            // LoadBaseXmlNodeInternal.
            Conditions = string.Empty;
            LoadBaseXmlNodeInternal(node, version);

            switch (Version)
            {
                // Only the presence of Mapping matters here, not its content.
                case 1:
                    // In Live mode a missing Mapping is accepted. In other modes it is an error.
                    if (node.Element(XName.Get("Mapping")) == null && ParameterMode != OperationParametersDefinitionModes.Live)
                        throw new InvalidArgumentException("ProfileName", "Argument must not be null");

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
                    // The empty Mapping element is what lets a later non-Live load pass the check
                    // in LoadFromXmlNodeInternal.
                    XElement mappingNode = new XElement(XName.Get("Mapping"));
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
