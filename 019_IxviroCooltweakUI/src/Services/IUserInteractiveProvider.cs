/*
 * Service that turns exceptions into error dialogs and receives the user's dialog answers.
 */
using System;
using Ixviro.Cooltweak.UI.ViewModels;

namespace Ixviro.Cooltweak.UI.Services
{
    public interface IUserInteractiveProvider : IServiceProvider
    {
        InteractiveWorkflowVM.DialogErrorInfo GetErrorDialog(Exception ex);
        bool OnUserDialogResult(InteractiveWorkflowVM.DialogResultInfo results);
    }
}
