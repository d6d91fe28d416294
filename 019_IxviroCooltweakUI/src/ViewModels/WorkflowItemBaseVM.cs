/*
 * Abstract base for one step of a multi-step workflow view model: it listens to navigation and
 * lifecycle events from the service provider and re-raises them as its own events for a host to
 * handle. The host drives the item through OnFocus, OnLostFocus, OnUserDialogResult and
 * OnWorkflowEnd, and each of these calls an abstract hook that subclasses implement. Moves forward
 * and back pass through the visible and enabled flags and then a subclass hook that can cancel
 * them. End, quit and restart requests are forwarded only while the item is selected. The provider
 * subscriptions made in the constructor are released only by OnWorkflowEnd.
 */
using System;
using Ixviro.Core.Utils;
using Ixviro.Wpf.ViewModels;
using Ixviro.Cooltweak.UI.Services;

namespace Ixviro.Cooltweak.UI.ViewModels {
    public abstract class WorkflowItemBaseVM : BaseLocalizedVM, IEquatable<WorkflowItemBaseVM> {
        public enum WorkflowSteps {
            None,
            Authentication,
            CheckSettings,
            ChooseAlbum,
            OrganizeDocuments,
            ShowBatchProgress,
            ProcessSummary
        }

        /// <summary>
        /// Identity for Equals: a fresh Guid per instance, so two items are equal only when they
        /// are the same instance, whatever their state.
        /// </summary>
        private Guid internalId = Guid.NewGuid();
                
        /// <summary>
        /// Each subclass reports the step it represents; GoBackToStep events carry values of the
        /// same enum.
        /// </summary>
        public abstract WorkflowSteps WorkflowStep { get; }

        /// <summary>
        /// Starts true, unlike the four navigation flags below, which start false, so Next and
        /// Previous stay blocked until a subclass turns them on.
        /// </summary>
        private bool isEnabled = true;
             
        #region Events
        #region NextStepRequest
        public event EventHandler NextStepRequest;
        /// <summary>
        /// The flags are checked again here, so a direct call from a subclass raises nothing while
        /// Next is hidden or disabled.
        /// </summary>
        protected void OnNextStepRequest() {
            if (IsNextStepVisible && NextStepRequest != null && IsNextStepEnabled) {
                // Args are passed as null, so listeners must not dereference e.
                NextStepRequest(this, null);
            }
        }
        #endregion
        #region PreviousStepRequest
        public event EventHandler PreviousStepRequest;
        protected void OnPreviousStepRequest() {            
            if (IsPreviousStepVisible && PreviousStepRequest != null && IsPreviousStepEnabled) {
                PreviousStepRequest(this, null);
            }
        }
        #endregion
        #region GoBackToStepRequest
        public event EventHandler<EventArgs<WorkflowSteps>> GoBackToStepRequest;
        /// <summary>
        /// Unlike next and previous, no flag is checked; the request is raised whenever it is
        /// called.
        /// </summary>
        protected void OnGoBackToStepRequest(WorkflowSteps step) {
            if (GoBackToStepRequest != null)
                GoBackToStepRequest(this, new EventArgs<WorkflowSteps>(step));
        }
        #endregion
        #region WorkflowEndRequest
        public event EventHandler WorkflowEndRequest;
        protected void OnWorkflowEndRequest() {
            if (WorkflowEndRequest != null)
                WorkflowEndRequest(this, null);
        }
        #endregion
        #region WorkflowQuitRequest
        public event EventHandler WorkflowQuitRequest;
        protected void OnWorkflowQuitRequest() {
            if (WorkflowQuitRequest != null)
                WorkflowQuitRequest(this, null);
        }
        #endregion
        #region WorkflowRestartRequest
        public event EventHandler<EventArgs<string>> WorkflowRestartRequest;
        protected void OnWorkflowRestartRequest(string data) {
            if (WorkflowRestartRequest != null)
                WorkflowRestartRequest(this, new EventArgs<string>(data));
        }
        #endregion
        #region Loading
        public event EventHandler<EventArgs<string>> Loading;
        protected void OnLoading(string message) {
            if (Loading != null)
                Loading(this, new Ixviro.Core.Utils.EventArgs<string>(message));
        }
        #endregion
        #region Loaded
        public event EventHandler Loaded;
        protected void OnLoaded() {
            if (Loaded != null)
                Loaded(this, null);
        }
        #endregion        
        #region Error
        public event EventHandler<EventArgs<InteractiveWorkflowVM.DialogErrorInfo>> Error;
        protected void OnError(InteractiveWorkflowVM.DialogErrorInfo error) {
            if (Error != null)
                Error(this, new Ixviro.Core.Utils.EventArgs<InteractiveWorkflowVM.DialogErrorInfo>(error));
        }
        #endregion
        #region DialogRequest
        public event EventHandler<EventArgs<InteractiveWorkflowVM.DialogWindowInfo>> DialogRequest;
        protected void OnDialogRequest(InteractiveWorkflowVM.DialogWindowInfo vm) {
            if (DialogRequest != null)
                DialogRequest(this, new Ixviro.Core.Utils.EventArgs<InteractiveWorkflowVM.DialogWindowInfo>(vm));
        }
        #endregion
        #region AvailabilityChanged
        public event EventHandler AvailabilityChanged;
        /// <summary>
        /// Raised only from the IsEnabled setter, and only when the value actually changes.
        /// </summary>
        protected void OnAvailabilityChanged() {
            if (AvailabilityChanged != null) {
                AvailabilityChanged(this, null);
            }
        }
        #endregion
        #endregion

        protected virtual IWorkflowServiceProvider Provider {
            get;
            private set;
        }

        private bool isSelected;
        public bool IsSelected {
            get {
                return isSelected;
            }
            // Changed only by OnFocus and OnLostFocus; it also gates the provider's end, quit and
            // restart requests. It notifies on every set, even when the value is unchanged.
            protected set {
                isSelected = value;
                OnPropertyChanged("IsSelected");
            }
        }

        public bool IsEnabled {
            get {
                return isEnabled;
            }
            set {
                // Comparing first means that setting the same value raises neither PropertyChanged
                // nor AvailabilityChanged.
                if(IsEnabled != value) {
                    isEnabled = value;
                    OnPropertyChanged("IsEnabled");
                    OnAvailabilityChanged();
                }
            }
        }

        private bool isWorkflowOver;
        protected bool IsWorkflowOver {
            get {
                return isWorkflowOver;
            }
            // Set to true only by OnWorkflowEnd and never reset.
            private set {
                isWorkflowOver = value;
                OnPropertyChanged("IsWorkflowOver");
            }
        }

        private bool isNextStepVisible;
        /// <summary>
        /// This flag and the three below notify on every set, even when the value is unchanged;
        /// NextStep, PreviousStep and the request raisers read them.
        /// </summary>
        public bool IsNextStepVisible {
            get {
                return isNextStepVisible;
            }
            set {
                isNextStepVisible = value;
                OnPropertyChanged("IsNextStepVisible");
            }
        }

        private bool isNextStepEnabled;
        public bool IsNextStepEnabled {
            get {
                return isNextStepEnabled;
            }
            set {
                isNextStepEnabled = value;
                OnPropertyChanged("IsNextStepEnabled");
            }
        }

        private bool isPreviousStepVisible;
        public bool IsPreviousStepVisible {
            get {
                return isPreviousStepVisible;
            }
            set {
                isPreviousStepVisible = value;
                OnPropertyChanged("IsPreviousStepVisible");
            }
        }

        private bool isPreviousStepEnabled;
        public bool IsPreviousStepEnabled {
            get {
                return isPreviousStepEnabled;
            }
            set {
                isPreviousStepEnabled = value;
                OnPropertyChanged("IsPreviousStepEnabled");
            }
        }
       
        protected WorkflowItemBaseVM(IWorkflowServiceProvider provider) : base() {
            // A null provider throws before any handler is attached. The six subscriptions below
            // keep this item referenced by the provider until OnWorkflowEnd removes them.
            if (provider == null) {
                throw new Core.Exceptions.InvalidArgumentException("provider", "Provider cannot be null");
            }

            Provider = provider;            
            Provider.GoToNextStep += Provider_GoToNextStep;
            Provider.GoToPreviousStep += Provider_GoToPreviousStep;            
            Provider.GoBackToStep += Provider_GoBackToStep;
            Provider.WorkflowEndRequest += Provider_EndWorkflow;
            Provider.WorkflowQuitRequest += Provider_WorkflowQuitRequest;
            Provider.WorkflowRestartRequest += Provider_WorkflowRestartRequest;
        }

        public virtual void SetContext(IWorkflowContext context) {
            // Passes the context straight to the provider; overrides can add their own handling.
            Provider.SetContext(context);
        }

        public void PreviousStep() {
            // The && operators short-circuit, so PreviousStepInternal runs only when Previous is
            // visible and enabled; returning false from it cancels the move. Example: visible
            // true, enabled true, hook returns true, then PreviousStepRequest is raised.
            if (IsPreviousStepVisible && IsPreviousStepEnabled && PreviousStepInternal()) {
                OnPreviousStepRequest();
            }
        }

        protected abstract bool PreviousStepInternal();

        public void NextStep() {
            // Same gating as PreviousStep: NextStepInternal runs only when Next is visible and
            // enabled, and its result decides whether NextStepRequest is raised.
            if (IsNextStepVisible && IsNextStepEnabled && NextStepInternal()) {
                OnNextStepRequest();
            }
        }

        protected abstract bool NextStepInternal();

        public void OnFocus() {
            // IsSelected is set before the hook runs, so the subclass already sees itself
            // selected.
            IsSelected = true;
            OnFocusInternal();
        }        

        protected abstract void OnFocusInternal();

        public void OnLostFocus() {
            // Deselection happens before the hook, mirroring OnFocus.
            IsSelected = false;
            OnLostFocusInternal();
        }

        protected abstract void OnLostFocusInternal();

        public void OnWorkflowEnd() {            
            // Removes exactly the six handlers the constructor added; after this, provider
            // navigation no longer reaches this item. IsWorkflowOver is set before the subclass
            // hook runs.
            Provider.GoBackToStep -= Provider_GoBackToStep;
            Provider.GoToNextStep -= Provider_GoToNextStep;                        
            Provider.GoToPreviousStep -= Provider_GoToPreviousStep;                        
            Provider.WorkflowEndRequest -= Provider_EndWorkflow;
            Provider.WorkflowQuitRequest -= Provider_WorkflowQuitRequest;
            Provider.WorkflowRestartRequest -= Provider_WorkflowRestartRequest;
            IsWorkflowOver = true;
            OnWorkflowEndInternal();
        }

        protected abstract void OnWorkflowEndInternal();

        public void OnUserDialogResult(InteractiveWorkflowVM.DialogResultInfo results) {
            // A provider that implements IUserInteractiveProvider gets the result first; when it
            // returns true, the result counts as handled and the subclass hook is skipped.
            var iup = Provider as IUserInteractiveProvider;
            if (iup != null && iup.OnUserDialogResult(results)) {
                return;
            }
            OnUserDialogResultInternal(results);
        }

        protected abstract void OnUserDialogResultInternal(InteractiveWorkflowVM.DialogResultInfo results);

        public void OnHostModalContextChange(bool isModalContext) {
            // Forwards the host's modal-context change to the subclass without any state of its
            // own.
            OnHostModalContextChangeInternal(isModalContext);
        }

        protected abstract void OnHostModalContextChangeInternal(bool isModalContext);

        public virtual bool OnWorkflowClosing() {
            // By default closing is allowed; overrides can return false.
            return true;
        }

        protected void UpdateLoadingStatus(bool state, string message = null) {
            // true raises Loading with the message, which may be null; false raises Loaded and
            // ignores the message.
            if (state) {
                OnLoading(message);
            } else {
                OnLoaded();
            }
        }

        #region Event Handlers
        private void Provider_GoToPreviousStep(object sender, EventArgs e) {
            // Provider-driven navigation takes the same gated path as a user action, so hidden or
            // disabled steps ignore it.
            PreviousStep();            
        }

        private void Provider_GoToNextStep(object sender, EventArgs e) {
            NextStep();
        }

        private void Provider_GoBackToStep(object sender, EventArgs<WorkflowSteps> e) {
            // Forwarded without the IsSelected check that the end, quit and restart handlers
            // apply.
            OnGoBackToStepRequest(e.Value);
        }

        private void Provider_EndWorkflow(object sender, EventArgs e) {
            // Only the focused item forwards the request, so an item that is not selected raises
            // nothing.
            if (IsSelected) {
                OnWorkflowEndRequest();
            }
        }

        private void Provider_WorkflowRestartRequest(object sender, Ixviro.Core.Utils.EventArgs<string> e) {
            if (IsSelected) {
                OnWorkflowRestartRequest(e.Value);
            }
        }

        private void Provider_WorkflowQuitRequest(object sender, EventArgs e) {
            if (IsSelected) {
                OnWorkflowQuitRequest();
            }
        }
        #endregion

        public bool Equals(WorkflowItemBaseVM other) {
            // Null gives false; otherwise only the Guids are compared.
            if (other == null)
                return false;

            return internalId == other.internalId;
        }
    }
}
