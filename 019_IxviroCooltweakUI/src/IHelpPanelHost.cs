/*
 * Contract to show HTML help for a control at a given width and height, or to hide it.
 */
using System.Windows;

namespace Ixviro.Cooltweak.UI
{
    public interface IHelpPanelHost
    {
        void ShowHelpPanel(UIElement control, string html, int width, int height);

        void HideHelpPanel();
    }
}
