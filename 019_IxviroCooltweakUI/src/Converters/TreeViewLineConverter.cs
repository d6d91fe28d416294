/*
 * Reports whether a bound TreeViewItem is the last child of its parent ItemsControl. It compares
 * the item's container index with the item count minus one.
 */
using System;
using System.Windows.Data;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace Ixviro.Cooltweak.UI.Converters
{
    public class TreeViewLineConverter : IValueConverter
    {
        public object Convert(object value, Type targetType,
                              object parameter, System.Globalization.CultureInfo culture)
        {
            ItemsControl itc;

            // The bound value must be a TreeViewItem hosted in an ItemsControl. Any other type
            // makes this cast throw.
            var item = (TreeViewItem)value;
            itc = ItemsControl.ItemsControlFromItemContainer(item);

            int itemIdx = itc.ItemContainerGenerator.IndexFromContainer(item);

            int lastItemIdx = itc.Items.Count - 1;

            return itemIdx == lastItemIdx;
}

public object ConvertBack(object value, Type targetType,
                                  object parameter, System.Globalization.CultureInfo culture)
{
    throw new Exception(Module.hz<string>(476814467u));
}
}
}
