/*
 * Describes one labelled metadata value of a document, with an optional link.
 */
using System.Windows;
using System.Windows.Controls;
using Ixviro.Wpf.ViewModels;

namespace Ixviro.Cooltweak.UI.Controls.Publishing
{
    public class UserDocumentMetadataVM : BaseVM
    {
        public string Label { get; private set; }
        public string DisplayValue { get; private set; }
        public string LinkLabel { get; set; }
        public string LinkAction { get; set; }

        public bool IsLinkVisible
        {
            // Computed on read with no change notification, so setting LinkLabel or LinkAction
            // later does not refresh bindings by itself.
            get { return !string.IsNullOrEmpty(LinkLabel) && !string.IsNullOrEmpty(LinkAction); }
        }

        public UserDocumentMetadataVM(string label, string value)
        {
            Label = label;
            DisplayValue = value;
        }
    }
}
