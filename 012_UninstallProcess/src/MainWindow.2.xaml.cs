using System;
using System.Windows;

public partial class ComponentHostWindow : System.Windows.Window, System.Windows.Markup.IComponentConnector {
    private bool contentLoaded;
    /// <summary>
    /// Hiding, unlike closing, leaves the window able to be shown again.
    /// </summary>
    internal static void HideWindow(System.Windows.Window window) {
        window.Hide();
    }
    internal static System.Uri CreateUri(string uriString, System.UriKind uriKind) {
        return new System.Uri(uriString, uriKind);
    }
    /// <summary>
    /// The locator must be a relative URI; LoadComponent rejects absolute ones.
    /// </summary>
    internal static void LoadComponent(object component, System.Uri resourceLocator) {
        System.Windows.Application.LoadComponent(component, resourceLocator);
    }
}
