/*
 * Contract shared by workflow step providers: events that ask the host to move forward, back, to a
 * given step, quit, end or restart.
 */
using System;
using Ixviro.Cooltweak.UI.ViewModels;
using Ixviro.Core.Utils;

namespace Ixviro.Cooltweak.UI.Services
{
    public interface IWorkflowServiceProvider : IServiceProvider
    {
        event EventHandler<EventArgs<WorkflowItemBaseVM.WorkflowSteps>> GoBackToStep;
        event EventHandler GoToNextStep;
        event EventHandler GoToPreviousStep;
        event EventHandler WorkflowQuitRequest;
        event EventHandler WorkflowEndRequest;
        /// <summary>
        /// The restart event carries a string argument for the restart.
        /// </summary>
        event EventHandler<EventArgs<string>> WorkflowRestartRequest;

        bool HandleUserDialogResult(InteractiveWorkflowVM.DialogResultInfo result);

        /// <summary>
        /// Hands the provider the shared workflow context.
        /// </summary>
        void SetContext(IWorkflowContext context); 
    }
}
