/*
 * Holds one label and value row of document metadata, plus an optional link.
 */
using Ixviro.Wpf.ViewModels;

namespace Ixviro.Cooltweak.Editor.Controls.Publishing
{
    public class UserDocumentMetadataVM : BaseVM
    {
        public string Label { get; private set; }
        public string DisplayValue { get; private set; }

        public string LinkLabel { get; set; }
        public string LinkAction { get; set; }
        public bool IsLinkVisible
        {
            get
            {
                // The link shows only when both parts are set, as with the GPS row using
                // "GPSView". Neither property raises a change notification, so set both before
                // binding.
                return !string.IsNullOrEmpty(this.LinkLabel) && !string.IsNullOrEmpty(this.LinkAction);
            }
        }

        public UserDocumentMetadataVM(string label, string value)
        {
            this.Label = label;
            this.DisplayValue = value;
        }
    }
}
