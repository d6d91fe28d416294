/*
 * Three attached Uri properties hold the icon a button shows in its normal, mouse-over and pressed
 * states. They are registered as inheritable, so a value set on a container reaches descendant
 * elements that set none themselves. The mouse-over and pressed getters fall back to the default
 * icon when their own value is null.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using JetBrains.Annotations;

namespace Ixviro.Wpf.AttachedProperties {
    [UsedImplicitly]
    public class ButtonIcon {
        public static Uri GetDefaultIcon(UIElement obj) {
            return obj.GetValue(DefaultIconProperty) as Uri;
        }

        public static void SetDefaultIcon(UIElement obj, Uri path) {
            obj.SetValue(DefaultIconProperty, path);
        }

        public static Uri GetMouseOverIcon(UIElement obj) {
            // Falls back only through this getter: if MouseOverIcon is null, the default icon is
            // returned, and that may be null too. Code that reads MouseOverIconProperty directly,
            // as XAML bindings do, gets null instead.
            return obj.GetValue(MouseOverIconProperty) as Uri ?? GetDefaultIcon(obj);
        }

        public static void SetMouseOverIcon(UIElement obj, Uri path) {
            obj.SetValue(MouseOverIconProperty, path);
        }

        public static Uri GetPressedIcon(UIElement obj) {
            return obj.GetValue(PressedIconProperty) as Uri ?? GetDefaultIcon(obj);
        }

        public static void SetPressedIcon(UIElement obj, Uri path) {
            obj.SetValue(PressedIconProperty, path);
        }

        /// <summary>
        /// Inherits makes each of the three properties flow down the element tree, so setting
        /// DefaultIcon once on a panel supplies it to every button inside.
        /// </summary>
        public static DependencyProperty DefaultIconProperty =
            DependencyProperty.RegisterAttached("DefaultIcon", typeof (Uri), typeof (ButtonIcon),
                                                new FrameworkPropertyMetadata(null,
                                                                              FrameworkPropertyMetadataOptions.Inherits));

        public static DependencyProperty MouseOverIconProperty =
            DependencyProperty.RegisterAttached("MouseOverIcon", typeof (Uri), typeof (ButtonIcon),
                                                new FrameworkPropertyMetadata(null,
                                                                              FrameworkPropertyMetadataOptions.Inherits));

        public static DependencyProperty PressedIconProperty =
            DependencyProperty.RegisterAttached("PressedIcon", typeof (Uri), typeof (ButtonIcon),
                                                new FrameworkPropertyMetadata(null,
                                                                              FrameworkPropertyMetadataOptions.Inherits));
    }
}
