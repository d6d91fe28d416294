/*
 * Describes JPEG output compression as a FileCompressionInfo whose format is fixed to Jpeg, with a
 * quality value clamped to the range 0 to 100. Load and save first let the base class handle the
 * shared part. They then read or add the JPEGQUALITY attribute for version 1 and throw for any
 * other version.
 */
using System;
using Ixviro.Core;
using System.Linq;
using Ixviro.Core.Exceptions;
using System.Xml.Linq;
using Ixviro.Core.Enums;
using Ixviro.Core.Extensions;
using Ixviro.Media;
using Ixviro.Core.Processes;
using System.Drawing.Imaging;

namespace Ixviro.Cooltweak.Configuration
{
    [Serializable]
    public class JpegFileCompressionInfo : FileCompressionInfo
    {
        #region CONSTRUCTORS

        public JpegFileCompressionInfo()
        { }
        public JpegFileCompressionInfo(XElement node, int version) :
            base(node, version)
        { }
        #endregion

        #region FIELDS
        /// <summary>
        /// A new instance, or a loaded node without JPEGQUALITY, gets quality 100.
        /// </summary>
        private Int32 quality = 100;

        #endregion
        #region PROPERTIES
        public override FileFormats Format
        {
            get { return FileFormats.Jpeg; }
            // The setter ignores its value, so Format always reads Jpeg.
            set { }
        }
        public Int32 Quality
        {
            get { return this.quality; }
            // The value is clamped: 150 becomes 100 and -5 becomes 0.
            set { this.quality = Math.Max(Math.Min(100, value), 0); }
        }

        #endregion
        public override string GetStatsData()
        {
            // For example, quality 85 gives "Jpeg_85".
            return string.Format("{0}_{1}", this.Format, this.Quality);
        }
        #region METHODS


        protected override void LoadFromXmlNodeInternal(XElement node, Int32 version)
        {
            // The reset runs before the base load, so an absent attribute leaves 100. The base
            // part is read before the version is checked.
            this.Quality = 100;
            base.LoadFromXmlNodeInternal(node, version);
            if (version == 1)
            {
                XAttribute qualityNode = node.Attribute(XName.Get("JPEGQUALITY"));
                if (qualityNode != null && !String.IsNullOrEmpty(qualityNode.Value))
                {
                    // The converted number goes through the Quality setter, so a stored 120 loads
                    // as 100.
                    this.Quality = qualityNode.Value.ConvertTo<int>();
                }
            }
            else
                throw new InvalidArgumentException("Güncel versiyonunda olmayan bir JPEG FILE COMPRESSION versiyonu", "XML Dosyası hatalı");
        }
        protected override XElement SaveToXmlNodeInternal(Int32 version)
        {
            // The base class builds the element, and this override only appends the quality
            // attribute to it.
            XElement node = base.SaveToXmlNodeInternal(version);
            if (version == 1)
            {
                node.Add(new XAttribute(XName.Get("JPEGQUALITY"), this.Quality.ToString()));
                return node;
            }
            else
                throw new InvalidArgumentException("Üzgünüz :(", "Serialization-ResizeOperationInfo_1 Şu anda Geçerli Faydalı Yük için serileştirilemiyor");
        }

        #endregion

    }




}
