/*
 * Partial WPF window with static wrappers that hide a given window, build a Uri from a string and
 * kind, and load XAML into a component.
 */
using System;
using System.Windows;
using System.Windows.Markup;

namespace Ixviro.CoolTweak.UninstallProcess
{
    public partial class LoadableWindow : Window, IComponentConnector
    {
        private bool contentLoaded;

        internal static void HideWindow(Window window)
        {
            window.Hide();
        }

        internal static Uri CreateUri(string uriString, UriKind uriKind)
        {
            return new Uri(uriString, uriKind);
        }

        internal static void LoadComponent(object component, Uri resourceLocator)
        {
            // WPF requires resourceLocator to be relative here; an absolute Uri throws.
            Application.LoadComponent(component, resourceLocator);
        }
    }
}
