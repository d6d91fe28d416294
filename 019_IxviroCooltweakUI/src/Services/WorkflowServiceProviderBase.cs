/*
 * Lets workflow service providers ask their host to change step, end, quit or restart by raising
 * events that the host subscribes to. Subclasses call the protected On methods, and each one
 * raises its event only when at least one handler is attached. The dialog-result and context
 * methods do nothing unless a subclass overrides them.
 */
using System;
using Ixviro.Cooltweak.UI.ViewModels;
using Ixviro.Core.Utils;

namespace Ixviro.Cooltweak.UI.Services
{
    public abstract class WorkflowServiceProviderBase : ServiceProviderBase, IWorkflowServiceProvider
    {
        #region IWorkflowBase imp.

        public event EventHandler<EventArgs<WorkflowItemBaseVM.WorkflowSteps>> GoBackToStep;
        /// <summary>
        /// The target step is wrapped in EventArgs, so handlers learn which step to go back to.
        /// </summary>
        protected void OnGoBackToStep( WorkflowItemBaseVM.WorkflowSteps step )
        {
            if (GoBackToStep != null)
                GoBackToStep( this, new EventArgs<WorkflowItemBaseVM.WorkflowSteps>( step ) );
        }

        public event EventHandler GoToNextStep;
        protected void OnGoToNextStep( )
        {
            // Handlers get null instead of EventArgs.Empty here and in the quit, end and
            // previous-step methods, so they must not read the args.
            if (GoToNextStep != null)
                GoToNextStep( this, null );
        }

        public event EventHandler GoToPreviousStep;
        protected void OnGoToPreviousStep( )
        {
            if (GoToPreviousStep != null)
                GoToPreviousStep( this, null );
        }

        public event EventHandler WorkflowEndRequest;
        protected void OnWorkflowEndRequest( )
        {
            if (WorkflowEndRequest != null)
                WorkflowEndRequest( this, null );
        }

        public event EventHandler WorkflowQuitRequest;
        protected void OnWorkflowQuitRequest()
        {
            if (WorkflowQuitRequest != null)
                WorkflowQuitRequest( this, null );
        }

        public event EventHandler<EventArgs<String>> WorkflowRestartRequest;
        /// <summary>
        /// The data string reaches handlers unchanged, null included.
        /// </summary>
        protected void OnWorkflowRestartRequest( String data )
        {
            if (WorkflowRestartRequest != null)
                WorkflowRestartRequest( this, new EventArgs<string>( data ) );
        }

        #endregion

        /// <summary>
        /// Returns false unless overridden.
        /// </summary>
        public virtual bool HandleUserDialogResult( InteractiveWorkflowVM.DialogResultInfo result )
        {
            return false;
        }

        /// <summary>
        /// Ignores the context unless overridden.
        /// </summary>
        public virtual void SetContext( IWorkflowContext context )
        {

        }
    }
}
