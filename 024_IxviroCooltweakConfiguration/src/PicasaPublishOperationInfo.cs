/*
 * Configures a publish operation that has no settings of its own. Loading checks only that a
 * parameters element exists, unless the mode is Live. Saving writes an empty parameters element
 * under the shared operator element. It processes multiple files at once, allows one instance, and
 * filters requested formats against a fixed list of five image formats.
 */
using System;
using System.Collections.Generic;
using System.Dynamic;
using System.Linq;
using System.Xml.Linq;
using Ixviro.Core;
using Ixviro.Core.Enums;
using Ixviro.Core.Exceptions;

namespace Ixviro.Cooltweak.Configuration
{
    [Serializable]
    public class PicasaPublishOperationInfo : OperationInfo
    {
        #region Const
        public const int MaxPhotoPerAlbum = 1000;
        /// <summary>
        /// 20 * 1024 * 1024 = 20,971,520 and 1024 * 1024 * 1024 = 1,073,741,824. Both products are
        /// computed in int and fit below int.MaxValue before widening to long.
        /// </summary>
        public const long MaxPhotoByteWeight = 20 * 1024 * 1024;
        public const long MaxVideoByteWeight = 1024 * 1024 * 1024;
        public const long MaxWebAlbumCount = 20000;

        #endregion

        #region Init
        public PicasaPublishOperationInfo() : base(OperationTypes.PicasaPublish)
        {
        }
        public PicasaPublishOperationInfo(XElement node, int version)
            : base(OperationTypes.PicasaPublish, node, version)
        {
        }
        #endregion

        private static readonly IList<FileFormats> _SupportedFormats = new List<FileFormats> { FileFormats.Gif, FileFormats.Jpeg, FileFormats.Png, FileFormats.Bmp, FileFormats.Tiff };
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
            this.IsExtraction = false;
            this.IsMultipleFileProcess = true;
            this.IsMultipleInstanceAllowed = false;   
        }

        #region Cloning & Serialization
        protected override void LoadFromXmlNodeInternal(XElement node, int version)
        {
            this.Conditions = string.Empty;
            this.LoadBaseXmlNodeInternal(node, version);

            // Switches on this.Version, which the factory set from the node's version attribute,
            // not on the version argument.
            switch (this.Version)
            {
                case 1:
                    var child = node.Element(XName.Get("parameters"));
                    // The parameters element may be missing only in Live mode; its contents are
                    // never read.
                    if ((child == null) && (this.ParameterMode != OperationParametersDefinitionModes.Live))
                    {
                        throw new InvalidArgumentException("node", Resources.PicasaPublishOperator.NoParameters);
                    }

                    break;
                default:
                    throw new InvalidArgumentException("version", string.Format(Resources.Errors.InvalidVersionForOperation, this.Version, this.OperationType));
            }
        }

        protected override XElement SaveToXmlNodeInternal(int version)
        {
            // As in loading, the switch is on this.Version. The version argument is passed on only
            // to GetBaseXmlNodeInternal.
            switch (this.Version)
            {
                case 1:
                    var result = this.GetBaseXmlNodeInternal(version);
                    var parameters = new XElement(XName.Get("parameters"));
                    result.Add(parameters);
                    
                    return result;
                default:
                    throw new InvalidArgumentException("version", string.Format(Resources.Errors.InvalidVersionForOperation, this.Version, this.OperationType));
            }
        }
        #endregion

        #region Methods
        public override IList<FileFormats> GetSupportedFormats(IList<FileFormats> formats)
        {
            if (formats != null)
            {
                // Intersect keeps this list's order and drops duplicates, so asking for {Tiff,
                // Gif} returns {Gif, Tiff}. A null argument returns the shared list itself.
                return _SupportedFormats.Intersect(formats).ToList();
            }
            return _SupportedFormats;
        }
        #endregion

        #region Overrides
        protected override OperatorValidationStatus ValidateInternal()
        {
            // There are no checks, so outside Live mode this operation is always valid.
            var result = new OperatorValidationStatus();

            return result;
        }
        #endregion
    }
}
