/*
 * Binding converter between FileEditorSingleVM.ToolsPanelOptions values and bool. Its whole
 * behavior comes from EnumToBoolConverter.
 */
using System.Windows.Data;
using Ixviro.Wpf.Converters;

namespace Ixviro.Cooltweak.UI.Converters
{
    using Controls.LiveEditor;

    [ValueConversion(typeof(FileEditorSingleVM.ToolsPanelOptions), typeof(bool))]
    public class ToolsPanelOptionToBoolConverter: EnumToBoolConverter<FileEditorSingleVM.ToolsPanelOptions>
    {

    }
}
