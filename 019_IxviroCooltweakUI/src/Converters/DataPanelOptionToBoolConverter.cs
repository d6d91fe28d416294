/*
 * Binding converter between FileEditorSingleVM.DataPanelOptions values and bool. Its whole
 * behavior comes from the generic EnumToBoolConverter base.
 */
using System.Windows.Data;
using Ixviro.Wpf.Converters;

namespace Ixviro.Cooltweak.UI.Converters
{
    using Controls.LiveEditor;

    [ValueConversion(typeof(FileEditorSingleVM.DataPanelOptions), typeof(bool))]
    public class DataPanelOptionToBoolConverter : EnumToBoolConverter<FileEditorSingleVM.DataPanelOptions>
    {

    }
}
