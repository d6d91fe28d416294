/*
 * Binding converter between FileEditorSingleVM.ZoomPanelOptions values and bool. Its whole
 * behavior comes from EnumToBoolConverter.
 */
using System.Windows.Data;
using Ixviro.Wpf.Converters;

namespace Ixviro.Cooltweak.UI.Converters
{
    using Controls.LiveEditor;

    [ValueConversion(typeof(FileEditorSingleVM.ZoomPanelOptions), typeof(bool))]
    public class ZoomPanelOptionToBoolConverter : EnumToBoolConverter<FileEditorSingleVM.ZoomPanelOptions>
    {

    }
}
