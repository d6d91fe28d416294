/*
 * Base for service providers that steer a multi-step workflow. Subclasses call the protected On…
 * methods to ask whoever listens to jump back to a given step, advance, go back one step or end
 * the workflow. The listener decides what happens.
 */
using System;
using Ixviro.Core.Utils;
using Ixviro.Cooltweak.Editor.ViewModels;

namespace Ixviro.Cooltweak.Editor.Services
{
    public abstract class WorkflowServiceProviderBase : ServiceProviderBase, IWorkflowServiceProvider
    {
        #region Events

        public event EventHandler<Ixviro.Core.Utils.EventArgs<WorkflowItemBaseVM.WorkflowSteps>> GoBackToStep;
        protected void OnGoBackToStep(Ixviro.Cooltweak.Editor.ViewModels.WorkflowItemBaseVM.WorkflowSteps step)
        {
            // The null check makes raising a no-op when nobody subscribed. Only this event carries
            // data: the target step.
            if (GoBackToStep != null) GoBackToStep(this, new Ixviro.Core.Utils.EventArgs<WorkflowItemBaseVM.WorkflowSteps>(step));
        }

        public event EventHandler GoToNextStep;
        protected void OnGoToNextStep()
        {
            // The three argument-less events pass null instead of EventArgs.Empty, so handlers
            // must not dereference e.
            if (GoToNextStep != null) GoToNextStep(this, null);
        }

        public event EventHandler GoToPreviousStep;
        protected void OnGoToPreviousStep()
        {
            if (GoToPreviousStep != null) GoToPreviousStep(this, null);
        }

        public event EventHandler EndWorkflow;
        protected void OnEndWorkflow()
        {
            if (EndWorkflow != null) EndWorkflow(this, null);
        }

        #endregion

        #region Constructors

        protected WorkflowServiceProviderBase()
        {
        } // ctor

        #endregion

    }
}
