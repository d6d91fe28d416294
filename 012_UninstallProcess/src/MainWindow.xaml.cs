/*
 * Defines the helper's main window: the constructor builds its XAML-defined content, and three
 * static wrappers hide a given window, create a URI and load a XAML component.
 */
using System;
using System.Windows;
using System.Windows.Threading;

/// <summary>
/// Interaction logic for MainWindow.xaml
/// </summary>
public partial class MainWindow : Window
{
    bool _closingByList;

    public MainWindow()
    {
        InitializeComponent();
    }

    internal static void HideWindow(Window window)
    {
        window.Hide();
    }

    internal static Uri CreateResourceUri(string uriString, UriKind kind)
    {
        return new Uri(uriString, kind);
    }

    internal static void LoadComponent(object component, Uri resourceLocator)
    {
        Application.LoadComponent(component, resourceLocator);
    }
}
