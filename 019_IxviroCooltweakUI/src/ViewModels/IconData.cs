/*
 * Holds one icon choice: its file path, its %ThemeDir% form and its label.
 */
namespace Ixviro.Cooltweak.UI.ViewModels
{
	public class IconData
	{
		public string Path {get; set;}
		public string RelativePath {get; set;}
		public string Label {get; set;}
	}
}
