/*
 * Lets XAML attach a help file path to any UIElement. When FilePath is set directly on an element,
 * a PreviewMouseDown handler is hooked, so a click asks the running application, if it implements
 * IHostApplication, to show its help panel for that path. Each element gets a GUID id on its first
 * change. A static list of ids records which elements are hooked, so binding twice or unbinding an
 * unhooked element does nothing. Descendants inherit the path but are not hooked themselves.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Input;

namespace Ixviro.Cooltweak.UI.AttachedProperties
{
    public class Help
    {
        //an Id to track the bound controls
        private static DependencyProperty BoundItemIdProperty =
            DependencyProperty.RegisterAttached("BoundItemIdProperty", typeof(string), typeof(Help),
           new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.None));

        private static string GetBoundItemId(UIElement obj)
        {
            // String.Concat turns an unset (null) value into an empty string, so callers test with
            // IsNullOrEmpty rather than for null.
            return String.Concat(obj.GetValue(BoundItemIdProperty));
        }

        private static void SetBoundItemId(UIElement obj, String value)
        {
            obj.SetValue(BoundItemIdProperty, value);
        }

        //bound items
        private static readonly IList<string> FilePathPropertyBoundItems = new List<string>();

        /// <summary>
        /// Inherits lets descendants read the path through GetFilePath, while
        /// OnFilePathPropertyChanged decides which elements actually listen for clicks.
        /// </summary>
        public static DependencyProperty FilePathProperty =
            DependencyProperty.RegisterAttached("FilePath", typeof(string), typeof(Help),
            new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.Inherits, OnFilePathPropertyChanged));

        public static string GetFilePath(UIElement obj)
        {
            return String.Concat(obj.GetValue(FilePathProperty));
        }

        public static void SetFilePath(UIElement obj, String value)
        {
            obj.SetValue(FilePathProperty, value);
        }

        private static void OnFilePathPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var controlUIElement = d as UIElement;

            if (controlUIElement == null) return;

            // The id property does not inherit, so each element keeps an id of its own once it is set.
            if (String.IsNullOrEmpty(GetBoundItemId(controlUIElement)))
                SetBoundItemId(controlUIElement, Guid.NewGuid().ToString());

            // Null and empty both mean "no help file", which detaches the handler. So does a value
            // inherited from an ancestor, whose own handler already opens the help once per click.
            if (String.IsNullOrEmpty(e.NewValue + "") || DependencyPropertyHelper.GetValueSource(d, FilePathProperty).BaseValueSource == BaseValueSource.Inherited)
                UnbindFilePathPropertyControl(controlUIElement);
            else
                BindFilePathPropertyControl(controlUIElement);
        }

        private static void FilePathPropertyTarget_MouseDown(object sender, MouseButtonEventArgs e)
        {
            var controlUIElement = sender as UIElement;
            var application = Application.Current as IHostApplication;
            if (application == null || controlUIElement == null) return;
            if (String.IsNullOrEmpty(GetFilePath(controlUIElement))) return;
            // The sender is the hooked element, so the path is the one set locally on it.
            // e.Handled is left alone, so the mouse down still reaches the clicked control.
            application.ShowHelpPanel(sender as UIElement, GetFilePath(controlUIElement));
        }

        private static void BindFilePathPropertyControl(UIElement element)
        {
            // This check stops a second handler being added when the path changes from one
            // non-empty value to another.
            if (FilePathPropertyBoundItems.Contains(GetBoundItemId(element))) return;

            FilePathPropertyBoundItems.Add(GetBoundItemId(element));
            element.PreviewMouseDown += FilePathPropertyTarget_MouseDown;
        }

        private static void UnbindFilePathPropertyControl(UIElement element)
        {
            if (!FilePathPropertyBoundItems.Contains(GetBoundItemId(element))) return;

            element.PreviewMouseDown -= FilePathPropertyTarget_MouseDown;
            FilePathPropertyBoundItems.Remove(GetBoundItemId(element));
        }

    }
}
