/*
 * Static MainWindow helper that hands both arguments unchanged to WPF's Application.LoadComponent,
 * loading the XAML at the given URI into the component.
 */
using System;
using System.Windows;

public partial class MainWindow : Window
{
    internal static void LoadComponentFromUri(object component, System.Uri resourceLocator) {
        System.Windows.Application.LoadComponent(component, resourceLocator);
    }
}
