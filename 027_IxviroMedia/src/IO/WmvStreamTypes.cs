/*
 * Lists three kinds of stream, video, audio and image, as an enum.
 */
namespace Ixviro.Media.IO
{
    public enum WmvStreamTypes
    {
        Video, Audio, Image
    }
}
