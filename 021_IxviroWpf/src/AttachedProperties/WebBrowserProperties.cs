/*
 * An attached string property lets a WebBrowser's Source be set through data binding. The change
 * callback turns the string into a Uri and assigns it to the browser.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using JetBrains.Annotations;

namespace Ixviro.Wpf.AttachedProperties {
   [PublicAPI]
   public static class WebBrowserProperties {

      public static string GetBindableSource(DependencyObject obj) {
         return (string)obj.GetValue(BindableSourceProperty);
      }

      public static void SetBindableSource(DependencyObject obj, string value) {
         obj.SetValue(BindableSourceProperty, value);
      }

      public static readonly DependencyProperty BindableSourceProperty =
         DependencyProperty.RegisterAttached("BindableSource", typeof(string),
                                             typeof(WebBrowserProperties),
                                             new UIPropertyMetadata(null, BindableSourcePropertyChanged));


      public static void BindableSourcePropertyChanged(DependencyObject o, DependencyPropertyChangedEventArgs e) {
         var browser = o as WebBrowser;
         // Other element types can carry the property, but only a WebBrowser reacts to it.
         if (browser != null) {
            var uri = e.NewValue as string;
            // Null or empty clears Source. Any other string goes to the Uri constructor, which
            // throws on text it cannot parse as an absolute URI.
            browser.Source = !String.IsNullOrEmpty(uri) ? new Uri(uri) : null;
         }
      }
   }
}
