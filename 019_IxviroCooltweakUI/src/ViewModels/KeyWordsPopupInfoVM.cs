/*
 * Plain data holder pairing a keyword string with its description string.
 */
using System.Runtime;

namespace Ixviro.Cooltweak.UI.ViewModels
{
    public class KeyWordsPopupInfoVM
    {
        public string Keyword { get; set; }
        public string Description { get; set; }
    }
}
