/*
 * Binding converter between MainWindowVM.LeftTabs values and bool. All of its logic is inherited
 * from EnumToBoolConverter.
 */
using System.Windows.Data;
using Ixviro.Wpf.Converters;

namespace Ixviro.Cooltweak.UI.Converters
{
    using Windows.LiveEditor;

    [ValueConversion(typeof(MainWindowVM.LeftTabs), typeof(bool))]
    public class LeftTabsToBoolConverter : EnumToBoolConverter<MainWindowVM.LeftTabs>
    {
    }
}
