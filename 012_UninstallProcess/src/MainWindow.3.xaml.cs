using System;
using System.Windows;

public class MainWindow : Window
{
    internal static void HideWindow(System.Windows.Window window) {
        window.Hide();
    }
    /// <summary>
    /// Throws on a null or malformed uriString.
    /// </summary>
    internal static System.Uri CreateUri(string uriString, System.UriKind uriKind) {
        return new System.Uri(uriString, uriKind);
    }
    /// <summary>
    /// resourceLocator must be relative; LoadComponent throws on an absolute URI.
    /// </summary>
    internal static void LoadComponentFromUri(object component, System.Uri resourceLocator) {
        System.Windows.Application.LoadComponent(component, resourceLocator);
    }
}
