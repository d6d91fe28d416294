/*
 * Contract for a host that exposes a DialogBox, shows a dialog from a template and view model, or
 * closes it.
 */
using System.Windows;
using Ixviro.Cooltweak.UI.Controls.Dialogs;

namespace Ixviro.Cooltweak.UI
{
    public interface IDialogHost
    {
        DialogBox Dialog { get; }

        void ShowDialog(DataTemplate template, DialogBoxVM viewmodel);

        void CloseDialog();
    }
}
