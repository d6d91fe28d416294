/*
 * Holds the type of one stream found by WmvAnalyzer, set at construction and changeable through
 * StreamType.
 */
namespace Ixviro.Media.IO
{
    public class StreamPropertiesInfo
    {
        private WmvStreamTypes streamType;

        public StreamPropertiesInfo(WmvStreamTypes type)
        {
            StreamType = type;
        }

        #region Built-in Getters & Setters

        public WmvStreamTypes StreamType
        {
            get { return streamType; }
            set { streamType = value; }
        }

        #endregion Built-in Getters & Setters
    }
}
