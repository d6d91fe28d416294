/*
 * Declares a read-only integer width and height for metadata that has dimensions.
 */
namespace Ixviro.Media.Metadata
{
    public interface ISizeableMetaData
    {
        int Width { get; }
        int Height { get; }

    }
}
