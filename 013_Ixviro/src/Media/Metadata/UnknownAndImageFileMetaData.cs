  /*
   * Describes files by path and format: a fallback type for unrecognized files, and an image type
   * carrying pixel size, frame count, resolution and Exif orientation. Orientation is read from
   * the file's Exif metadata on first access and cached in a nullable field, and
   * DisplayRotationAngle turns it into degrees. Only JPEG files are inspected; other formats and
   * any read failure report no orientation.
   */
  using System;
using System.Linq;
using Ixviro.Core;
using Ixviro.Core.Enums;
using System.Windows;

namespace Ixviro.Media.Metadata
{
    public class UnknownFileMetaData : FileMetaData
    {
        public UnknownFileMetaData(String filePath, FileFormats fileFormat)
            : base(filePath, fileFormat)
        {
        }

        /// <summary>
        /// Uses the enum's default value as the format when the caller cannot supply one.
        /// </summary>
        public UnknownFileMetaData(String filePath)
            : base(filePath, default(FileFormats))
        {
        }
    }

    public class ImageFileMetaData : FileMetaData, ISizeableMetaData
    {
        #region Properties

        public Int32 Width { get; set; }

        public Int32 Height { get; set; }

        public Int32 FrameCount { get; set; }
        
        public Int32 HorizontalResolution { get; set; }
        
        public Int32 VerticalResolution { get; set; }

        public ExifOrientations Orientation
        {
            get
            {
                // Stores the computed orientation in the field before reading it, so the lookup
                // runs once per instance and even None is cached.
                return this._orientation.HasValue ? 
                    this._orientation.Value :
                    (this._orientation = this._GetOrientation()).Value;
            }
        }

        public Double DisplayRotationAngle
        {
            get
            {
                var orientation = this.Orientation;

                if (orientation == ExifOrientations.Rotate90)
                {
                    return 90.0;
                }
                else if (orientation == ExifOrientations.Rotate180)
                {
                    return 180.0;
                }
                else if (orientation == ExifOrientations.Rotate270)
                {
                    // A 270-degree clockwise turn is drawn as 90 degrees counterclockwise, hence
                    // the negative angle.
                    return -90.0;
                }

                return 0.0;
            }
        }

        private Nullable<ExifOrientations> _orientation;

        public ImageFileMetaData(String filePath, FileFormats fileFormat, Int32 width, Int32 height, Int32 frameCount)
            : base(filePath, fileFormat)
        {
            this.Width = width;

            this.Height = height;

            this.FrameCount = frameCount;
        }

        #endregion

        #region Methods

        private ExifOrientations _GetOrientation()
        {
            var result = ExifOrientations.None;

            // Non-JPEG formats skip the metadata read entirely.
            if (this.FileFormat != FileFormats.Jpeg)
            {
                return ExifOrientations.None;
            }

            try
            {
                var definition = MetadataDefinitions.
                    GetPropertyDefinitions(MetaMarkupTypes.Exif, MetadataDefinitions.ExifProperties.Orientation).
                    FirstOrDefault();

                var values = this.GetMetadataValues(false, definition);

                // The value is unboxed as UInt16 before the enum cast, so a value boxed as another
                // type throws and ends in the catch.
                result = (ExifOrientations)(UInt16)values.FirstOrDefault().Value;
            }
            catch
            {
                result = ExifOrientations.None;
            }

            return result;
        }

        #endregion
    }
}
