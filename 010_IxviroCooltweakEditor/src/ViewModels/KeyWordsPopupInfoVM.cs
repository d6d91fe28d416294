/*
 * Pairs a keyword with its description text for a popup.
 */
namespace Ixviro.Cooltweak.Editor.ViewModels
{
    public class KeyWordsPopupInfoVM
    {
        public string Keyword { get; set; }
        public string Description { get; set; }
    }
}
