/*
 * Holds the settings of a workflow step that publishes images to Flickr. Its operation type is
 * fixed to FlickrPublish, and InitializeInternal sets the step's behaviour flags. Version 1 XML
 * round-trips through the base element plus an empty AUTHORIZATION child. Accepted input formats
 * are filtered against a fixed set of four image formats. Validation performs no checks, and the
 * step reports no statistics string.
 */
using System;
using System.Collections.Generic;
using Ixviro.Core;
using System.Linq;
using Ixviro.Core.Exceptions;
using Ixviro.Core.Entities;
using Ixviro.Core.Enums;
using Ixviro.Core.Namespaces;
using Ixviro.Media;
using Ixviro.Core.Extensions;
using System.Xml.Linq;
using Ixviro.Core.Processes;
using Ixviro.Web.Social.Flickr;
using Ixviro.Web.Social;
using Ixviro.Core.Interfaces;
using Ixviro.Core.Serializers;
using Ixviro.Cooltweak.Configuration.Extensions;
using Ixviro.Core.Steps;
using Ixviro.Cooltweak.Configuration.Flickr;
using Ixviro.Core.Definitions;
using Ixviro.Core.Managers;
using Ixviro.Cooltweak.Configuration.Twitter;
using Ixviro.Web.Social.Twitter;
using System.Drawing;
using Ixviro.Core.Abstractes.Keys;

namespace Ixviro.Cooltweak.Configuration
{
    [Serializable]
    public class FlickrPublishOperationInfo : OperationInfo
    {
        #region ENUMS
        public enum AlbumTypes
        {
            PhotoSet,
            Gallery
        }
        #endregion
        #region FIELDS
        /// <summary>
        /// 200 * 1024 * 1024 = 209,715,200 bytes; the L suffixes keep the product in long
        /// arithmetic.
        /// </summary>
        public const long MaxPhotoByteWeight = (200L * 1024L * 1024L); //200 MB Picture
        /// <summary>
        /// The same static list instance is handed back by GetSupportedFormats when no filter is
        /// given, so every such caller shares it.
        /// </summary>
        private static readonly IList<FileFormats> _SupportedFormats = new List<FileFormats>()
        {
            FileFormats.Jpeg,
            FileFormats.Bitmap,
            FileFormats.Png,
            FileFormats.Tiff,
        };

        #endregion
        #region CONSTRUCTORS

        /// <summary>
        /// Both constructors pass FlickrPublish, so the operation type never depends on the XML
        /// content.
        /// </summary>
        public FlickrPublishOperationInfo()
            : base(OperationTypes.FlickrPublish)
        {

        }
        public FlickrPublishOperationInfo(XElement node, int version)
            : base(OperationTypes.FlickrPublish, node, version)
        {

        }
        #endregion
        #region PROPERTIES

        public override bool IsWorkflowWindowItem
        {
            get { return true; }
        }


        #endregion

        #region METHODS
        /// <summary>
        /// Callers get null, not a statistics string, for this operation.
        /// </summary>
        public override string GetStatsData()
        {
            return null;
        }
        /// <summary>
        /// The flag values are fixed here and are the same for every instance.
        /// </summary>
        protected override void InitializeInternal()
        { 
            this.IsExtraction = false;
            this.IsMultipleFileProcess = true;
            this.IsMultipleInstanceAllowed = false;
        }

        protected override void LoadFromXmlNodeInternal(XElement node, int version)
        {
            // Conditions is cleared before the base load, so a value from an earlier load does not
            // survive into this one.
            this.Conditions = string.Empty;
            this.LoadBaseXmlNodeInternal(node, version);

            // The switch tests this.Version, the value held after LoadBaseXmlNodeInternal, not the
            // version argument.
            switch (this.Version)
            {
                case 1: XElement vn;
                    vn = node.Element(XName.Get("AUTHORIZATION"));
                    // Only the presence of the AUTHORIZATION child is checked; its content is
                    // never read. In Live parameter mode a missing child is accepted.
                    if (vn == null && this.ParameterMode != OperationParametersDefinitionModes.Live)
                    {
                        throw new InvalidArgumentException("Eksik ya da bozuk veri", "FlickrPublishOperationInfo nesnesi doğru şekilde doldurulmadı");
                    }
                    break;
                // Any version other than 1 throws, including a node that loaded fine in the base
                // part.
                default:
                    throw new InvalidArgumentException("Güncel versiyonunda olmayan bir operasyon versiyonu", string.Format("Operasyon versiyonu {0}, operator : {1}", this.Version, this.OperationType));
            }
        }

        protected override XElement SaveToXmlNodeInternal(int version)
        {
            switch (this.Version)
            {
                case 1:
                    XElement node, vNode;
                    node = this.GetBaseXmlNodeInternal(version);
					// The empty AUTHORIZATION child lets the same node pass the presence check in
					// LoadFromXmlNodeInternal when it is read back.
					vNode = new XElement(XName.Get("AUTHORIZATION"));
					node.Add(vNode);
                    return node;
                default:
                    throw new InvalidArgumentException("Güncel versiyonunda olmayan bir operasyon versiyonu", string.Format("Operasyon versiyonu {0}, operator : {1}", this.Version, this.OperationType));
            }
        }

        /// <summary>
        /// Intersect keeps the order of _SupportedFormats and drops duplicates. For example, a
        /// request of {Png, Jpeg, Png} returns {Jpeg, Png}, and null returns the full static list.
        /// </summary>
        public override IList<FileFormats> GetSupportedFormats(IList<FileFormats> formats)
        {
            if (formats != null)
                return (from qItem in _SupportedFormats.Intersect(formats) select qItem).ToList();
            else
                return _SupportedFormats;
        }
        protected override OperatorValidationStatus ValidateInternal()
        {
            // A freshly constructed status is returned without inspecting any property.
            return new OperatorValidationStatus();
        }


        #endregion
    }
}
