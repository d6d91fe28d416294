/*
 * Adds a loaded flag and a static helper that builds Uri objects to MainWindow.
 */
using System;
using System.Windows;

public partial class MainWindow : System.Windows.Window, System.Windows.Markup.IComponentConnector {
    private bool contentLoaded;
    /// <summary>
    /// Passes both arguments directly to the Uri constructor.
    /// </summary>
    internal static System.Uri CreateUri(string uriString, System.UriKind uriKind) {
        return new System.Uri(uriString, uriKind);
    }
}
