/*
 * Binding converter between FileEditorCommonVM.FileEditionModes values and bool. Its whole
 * behavior comes from the generic EnumToBoolConverter base.
 */
using System.Windows.Data;
using Ixviro.Wpf.Converters;

namespace Ixviro.Cooltweak.UI.Converters
{
    using Controls.LiveEditor;

    [ValueConversion(typeof(FileEditorCommonVM.FileEditionModes), typeof(bool))]
    public class FileEditionModeToBoolConverter : EnumToBoolConverter<FileEditorCommonVM.FileEditionModes>
    {
    }
}
