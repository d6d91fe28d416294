/*
 * Declares an internal class with no members, visible only inside its assembly.
 */
namespace Ixviro.Cooltweak.UI.Services.Flickr
{
	internal class PreviewThreadData
	{
	}
}
