/*
 * Extends the base file metadata with a pixel width and height, taken from the constructor and
 * then kept as freely settable properties.
 */
using Ixviro.Core.Enums;


namespace Ixviro.Media.Metadata
{
    public class ImageFileMetaData : FileMetaData, ISizeableMetaData
    {
        #region Constructors

        /// <summary>
        /// Internal, so only code in this assembly creates instances; x becomes Width and y Height,
        /// with no range check.
        /// </summary>
        internal ImageFileMetaData(string fullFilename, FileFormats fileformat, int x, int y)
            : base(fullFilename, fileformat)
        {
            this.Width = x;
            this.Height = y;
        }

        #endregion

        #region Fields

        private int m_Width;
        private int m_Height;

        #endregion

        #region Properties

        public int Width
        {
            get { return m_Width; }
            set { m_Width = value; }
        }

        public int Height
        {
            get { return m_Height; }
            set { m_Height = value; }
        }

        #endregion
    }
}
