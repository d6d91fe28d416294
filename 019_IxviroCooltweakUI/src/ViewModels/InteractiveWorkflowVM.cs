/*
 * Runs an ordered, step-by-step workflow in which each step is a WorkflowItemBaseVM held in Items,
 * and the selected step is the one on screen. Every step added to Items is wired to this model's
 * handlers, so a step's requests move the selection, end or restart the run, or toggle the modal
 * loader and dialog flags the view binds to. Dialog and error requests from steps are re-raised to
 * the host through DialogRequest and Error, and the host's answers come back through
 * OnUserDialogResult. The expected order is: construct, fill Items, then call Start. A run
 * completes when the last step asks for the next one, when a step requests the end, or on
 * ForceQuit. Step changes, run duration and quit status are recorded in the application
 * statistics.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Windows;
using Ixviro.Core.Exceptions;
using Ixviro.Core.Utils;
using Ixviro.Cooltweak.Common.Data;
using Ixviro.Cooltweak.Common.Features;
using Ixviro.Cooltweak.Configuration;
using Ixviro.Cooltweak.UI.Controls.Dialogs;
using Ixviro.Wpf.ViewModels;
using StatsEngineRequestV3 = Ixviro.Cooltweak.Web.Requests.V3.IStatsEngineRequestDataV3;
using StatsWorkflowRequestV3 = Ixviro.Cooltweak.Web.Requests.V3.StatsWorkflowRequestDataV3;

namespace Ixviro.Cooltweak.UI.ViewModels
{
    public class InteractiveWorkflowVM : BaseLocalizedVM, INotifyPropertyChanged
    {
        #region Events

        /// <summary>
        /// Backing delegate for Started; the accessors combine and remove handlers on it explicitly
        /// rather than using a field-like event.
        /// </summary>
        private EventHandler startedHandler;
        public event EventHandler Started
        {
            add { startedHandler = (EventHandler)Delegate.Combine(startedHandler, value); }
            remove { startedHandler = (EventHandler)Delegate.Remove(startedHandler, value); }
        }

        /// <summary>
        /// Start calls this only after a non-null first step is selected, so resetting startDate
        /// here makes the recorded duration count from the first visible step rather than from
        /// construction.
        /// </summary>
        protected void OnStarted()
        {
            if (startedHandler != null)
                startedHandler(this, null);

            startDate = DateTime.UtcNow;
        }


        private EventHandler completedHandler;
        public event EventHandler Completed
        {
            add { completedHandler = (EventHandler)Delegate.Combine(completedHandler, value); }
            remove { completedHandler = (EventHandler)Delegate.Remove(completedHandler, value); }
        }

        /// <summary>
        /// Notifies listeners, then tells every step the run ended, and clears IsStarted so a later
        /// Start is not ignored. The duration is the time since startDate in milliseconds, e.g.
        /// started at 10:00:00.000 and completed at 10:00:02.500 gives 2500.
        /// </summary>
        protected void OnCompleted()
        {
            if (completedHandler != null)
                completedHandler(this, null);

            foreach (var item in Items)
                item.OnWorkflowEnd();

            IsStarted = false;

            ApplicationStatistics.Update<StatsEngineRequestV3>(report =>
            {
                report.Engine.UpdateCurrentWorkflow(workflow =>
                {
                    workflow.WorkflowTotalDuration = (long)DateTime.UtcNow.Subtract(startDate).TotalMilliseconds;
                });
            });
        }


        /// <summary>
        /// Describes a dialog a step wants shown, passed to the host through DialogRequest; the
        /// constructor rejects a null or empty Code, so every instance carries one.
        /// </summary>
        public class DialogWindowInfo
        {
            public string Code { get; private set; }
            public UserMessageBoxVM.DialogButtons MessageButtons { get; set; }
            public bool IsModal { get; set; }

            public string Title { get; set; }
            public string Description { get; set; }
            public string Data { get; set; }
            /// <summary>
            /// The dictionary is created per instance and cannot be replaced, only filled with
            /// labels keyed by button.
            /// </summary>
            public IDictionary<UserMessageBoxVM.DialogButtons, string> ButtonsLabels { get { return buttonsLabels; } }
            protected readonly IDictionary<UserMessageBoxVM.DialogButtons, string> buttonsLabels = new Dictionary<UserMessageBoxVM.DialogButtons, string>();

            public DialogWindowInfo(string code)
            {
                if (string.IsNullOrEmpty(code))
                    throw new InvalidArgumentException("code", "Argument must be non-null and non-empty");

                Code = code;
            }
        }

        /// <summary>
        /// Adds a severity fixed at construction (settable later only by subclasses) and an
        /// optional exception to a dialog request.
        /// </summary>
        public class DialogErrorInfo : DialogWindowInfo
        {
            public enum Severities { Warning, Error, FatalError }

            public Severities Severity { get; protected set; }
            public Exception Error { get; set; }

            public DialogErrorInfo(string code, Severities severity)
                : base(code)
            {
                Severity = severity;
            }
        }

        /// <summary>
        /// The host's answer to a dialog, routed by OnUserDialogResult to the selected step.
        /// </summary>
        public class DialogResultInfo
        {
            public string MessageId { get; private set; }
            public UserMessageBoxVM.DialogButtons Button { get; private set; }
            public string Data { get; set; }

            public DialogResultInfo(string messageId, UserMessageBoxVM.DialogButtons button)
            {
                MessageId = messageId;
                Button = button;
            }
        }

        /// <summary>
        /// Raised only for errors from the selected step; Item_Error filters the others out.
        /// </summary>
        protected void OnError(DialogErrorInfo error)
        {
            if (errorHandler != null)
                errorHandler(this, new EventArgs<DialogErrorInfo>(error));
        }


        private EventHandler<EventArgs<DialogErrorInfo>> errorHandler;
        public event EventHandler<EventArgs<DialogErrorInfo>> Error
        {
            add { errorHandler = (EventHandler<EventArgs<DialogErrorInfo>>)Delegate.Combine(errorHandler, value); }
            remove { errorHandler = (EventHandler<EventArgs<DialogErrorInfo>>)Delegate.Remove(errorHandler, value); }
        }


        private EventHandler<EventArgs<DialogWindowInfo>> dialogRequestHandler;
        public event EventHandler<EventArgs<DialogWindowInfo>> DialogRequest
        {
            add { dialogRequestHandler = (EventHandler<EventArgs<DialogWindowInfo>>)Delegate.Combine(dialogRequestHandler, value); }
            remove { dialogRequestHandler = (EventHandler<EventArgs<DialogWindowInfo>>)Delegate.Remove(dialogRequestHandler, value); }
        }

        protected void OnDialogRequest(DialogWindowInfo vm)
        {
            if (dialogRequestHandler != null)
                dialogRequestHandler(this, new EventArgs<DialogWindowInfo>(vm));
        }

        #endregion Events

        /// <summary>
        /// Exposed as Items; adding or removing entries subscribes or unsubscribes this model to
        /// the step's events through Items_CollectionChanged.
        /// </summary>
        protected readonly ObservableCollection<WorkflowItemBaseVM> items = new ObservableCollection<WorkflowItemBaseVM>();

        public bool IsStarted { get; private set; }
        protected IWorkflowBase WorkflowInfo { get; private set; }
        protected IList<LocalizedPackageInfo> uiCultures = new List<LocalizedPackageInfo>();
        public IList<LocalizedPackageInfo> UiCultures
        {
            get { return uiCultures; }
            protected set
            {
                uiCultures = value;

                OnPropertyChanged("UiCultures");
            }
        }

        protected LocalizedPackageInfo selectedUiCulture;
        /// <summary>
        /// A null value is ignored so the selection never becomes empty. The culture is applied,
        /// this model refreshed and the preference saved only when the running application
        /// implements ILocalizedApplication; otherwise just the field and notification change.
        /// </summary>
        public LocalizedPackageInfo SelectedUiCulture
        {
            get { return selectedUiCulture; }
            set
            {
                if (value == null) return;

                selectedUiCulture = value;

                OnPropertyChanged("SelectedUiCulture");

                var app = Application.Current as ILocalizedApplication;
                if (app != null)
                {
                    app.UpdateUiCulture(selectedUiCulture.Culture, isForcedRefresh: false);
                    Update(selectedUiCulture.Culture);

                    var current = ConfigurationManager.Current.User.Preferences;
                    current.Culture = selectedUiCulture.Culture;

                    ConfigurationManager.Current.SaveUserPreferences(current);
                }
            }
        }

        /// <summary>
        /// Bound to the culture selector; SelectedItem recomputes it on every change of step.
        /// </summary>
        protected bool isCultureComboEnabled = true;
        public bool IsCultureComboEnabled
        {
            get { return isCultureComboEnabled; }
            protected set
            {
                isCultureComboEnabled = value;

                OnPropertyChanged("IsCultureComboEnabled");
            }
        }
        public ObservableCollection<WorkflowItemBaseVM> Items { get { return items; } }

        private WorkflowItemBaseVM selectedItem;
        /// <summary>
        /// The statistics entry records a step only when the selection changes to a different,
        /// non-null step. The old step loses focus before the new one gets the shared Context and
        /// focus. The culture selector is disabled when no step is selected or the step shows batch
        /// progress.
        /// </summary>
        public WorkflowItemBaseVM SelectedItem
        {
            get { return selectedItem; }
            private set
            {
                ApplicationStatistics.Update<StatsEngineRequestV3>(report =>
                {
                    if (selectedItem != value && value != null)
                        report.Engine.UpdateCurrentWorkflow(workflow => workflow.AddWorkflowStep((int)value.WorkflowStep));
                });

                if (selectedItem != null)
                    selectedItem.OnLostFocus();

                selectedItem = value;

                if (selectedItem != null)
                {
                    selectedItem.SetContext(Context);
                    selectedItem.OnFocus();
                }

                OnPropertyChanged("SelectedItem");

                IsCultureComboEnabled = (selectedItem != null && selectedItem.WorkflowStep != WorkflowItemBaseVM.WorkflowSteps.ShowBatchProgress) ? true : false;
            }
        }

        private bool isInModalMode;
        /// <summary>
        /// PropertyChanged is raised on every set, but steps are told about the modal change only
        /// when the value actually flips, so repeated resets stay quiet for them.
        /// </summary>
        public bool IsInModalMode
        {
            get { return isInModalMode; }
            set
            {
                var hasChanged = isInModalMode != value;

                isInModalMode = value;

                OnPropertyChanged("IsInModalMode");

                if (hasChanged)
                    foreach (var item in Items)
                        item.OnHostModalContextChange(isInModalMode);
            }
        }

        private bool isModalLoaderVisible;
        public bool IsModalLoaderVisible
        {
            get { return isModalLoaderVisible; }
            set
            {
                isModalLoaderVisible = value;

                OnPropertyChanged("IsModalLoaderVisible");
            }
        }

        private string modalLoaderMessage;
        public string ModalLoaderMessage
        {
            get { return modalLoaderMessage; }
            set
            {
                modalLoaderMessage = value;

                OnPropertyChanged("ModalLoaderMessage");
            }
        }

        private bool isModalDialogVisible;
        public bool IsModalDialogVisible
        {
            get { return isModalDialogVisible; }
            set
            {
                isModalDialogVisible = value;

                OnPropertyChanged("IsModalDialogVisible");
            }
        }

        private bool isModalDialogBoxVisible;
        public bool IsModalDialogBoxVisible
        {
            get { return isModalDialogBoxVisible; }
            set
            {
                isModalDialogBoxVisible = value;

                OnPropertyChanged("IsModalDialogBoxVisible");
            }
        }

        /// <summary>
        /// Set at construction and reset by OnStarted; OnCompleted subtracts it to get the run
        /// duration.
        /// </summary>
        private DateTime startDate = DateTime.UtcNow;

        #region ILocalizable implementation
        /// <summary>
        /// Both titles are read from the workflow description passed to the constructor, which is
        /// required, so they never hit a null WorkflowInfo.
        /// </summary>
        [LocalizableProperty]
        public string Title { get { return WorkflowInfo.Title; } }
        [LocalizableProperty]
        public string WindowTitle { get { return WorkflowInfo.WindowTitle; } }
        #endregion ILocalizable implementation


        public IWorkflowContext Context { get; private set; }

        /// <summary>
        /// The culture list is a snapshot taken once. The selected culture is written to the field,
        /// not the property, so constructing does not apply a culture or save preferences.
        /// CollectionChanged is hooked here so every step added afterwards is wired.
        /// </summary>
        public InteractiveWorkflowVM(IWorkflowBase workflowInfo)
        {
            if (workflowInfo == null)
                throw new InvalidArgumentException("workflowInfo", "Argument must be non-null");

            WorkflowInfo = workflowInfo;
            Context = new WorkflowContext();

            uiCultures = LocalizationManager.Current.LocalizedPackages.Values.ToList();
            selectedUiCulture = LocalizationManager.Current.GetPackage(ConfigurationManager.Current.User.Preferences.Culture);

            Items.CollectionChanged += Items_CollectionChanged;
        }

        #region Public API

        /// <summary>
        /// A second call while running does nothing. Context values are cleared and the start
        /// parameters stored before any step is focused, so the first step sees fresh state. Back
        /// navigation is enabled on each step whose predecessor shows a next button: with three
        /// steps where only step 0 shows next, step 1 gets a previous button and step 2 does not.
        /// </summary>
        public void Start(string startupData = default(string))
        {
            if (IsStarted)
                return;

            IsStarted = true;

            Context.Values.Clear();
            Context.StartParameters = startupData;

            for (var i = 0; i < Items.Count; i++)
            {
                if (i > 0)
                    if (Items[i - 1].IsNextStepVisible)
                    {
                        Items[i].IsPreviousStepVisible = true;
                        Items[i].IsPreviousStepEnabled = true;
                    }
            }

            // The first step is chosen only if nothing is selected, and Started fires only when
            // Items is non-empty; with no steps the model stays marked started with nothing
            // selected.
            if (SelectedItem == null)
            {
                SelectedItem = Items.FirstOrDefault();

                if (SelectedItem != null)
                    OnStarted();
            }
        }

        /// <summary>
        /// IsStarted is cleared first because Start returns early otherwise. Clearing the selection
        /// makes the current step lose focus and lets Start select the first step again, and the
        /// modal flags are reset so no loader or dialog carries over.
        /// </summary>
        public void Restart(string startupData = default(string))
        {
            IsStarted = false;
            Context.IsRestarted = true;

            SelectedItem = null;
            HideModalContext();

            Start(startupData);
        }

        /// <summary>
        /// Writes status 1 to the current workflow statistics, then follows the same completion
        /// path as a normal end.
        /// </summary>
        public void ForceQuit()
        {
            ApplicationStatistics.Update<StatsEngineRequestV3>(report =>
            {
                report.Engine.UpdateCurrentWorkflow(workflow =>
                {
                    workflow.WorkflowStatus = 1;
                });
            });

            SelectedItem = null;
            OnCompleted();
        }

        /// <summary>
        /// Modal state is hidden before forwarding, so the step may immediately request another
        /// loader or dialog.
        /// </summary>
        public void OnUserDialogResult(DialogResultInfo results)
        {
            HideModalContext();

            if (SelectedItem != null)
                SelectedItem.OnUserDialogResult(results);
        }

        /// <summary>
        /// After the base refresh, every step receives the new culture, not only the selected one.
        /// </summary>
        protected override void UpdateInternal(CultureInfo culture)
        {
            base.UpdateInternal(culture);

            foreach (var item in Items)
                item.Update(culture);
        }

        #endregion Public API


        #region Event handlers
        /// <summary>
        /// Each entry is cast directly, so Items may hold only WorkflowItemBaseVM instances.
        /// Removed steps are detached from every handler so they can no longer drive navigation.
        /// </summary>
        private void Items_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (e.OldItems != null)
            {
                foreach (var item in e.OldItems)
                {
                    var current = (WorkflowItemBaseVM)item;

                    current.NextStepRequest -= Item_NextStepRequest;
                    current.PreviousStepRequest -= Item_PreviousStepRequest;
                    current.GoBackToStepRequest -= Item_GoBackToStepRequest;
                    current.AvailabilityChanged -= Item_AvailabilityChanged;
                    current.DialogRequest -= Item_DialogRequest;
                    current.Loaded -= Item_Loaded;
                    current.Loading -= Item_Loading;
                    current.Error -= Item_Error;
                    current.WorkflowEndRequest -= Item_WorkflowEndRequest;
                    current.WorkflowQuitRequest -= Item_WorkflowQuitRequest;
                    current.WorkflowRestartRequest -= Item_WorkflowRestartRequest;
                }
            }

            if (e.NewItems != null)
            {
                foreach (var item in e.NewItems)
                {
                    var current = (WorkflowItemBaseVM)item;

                    current.NextStepRequest += Item_NextStepRequest;
                    current.PreviousStepRequest += Item_PreviousStepRequest;
                    current.GoBackToStepRequest += Item_GoBackToStepRequest;
                    current.AvailabilityChanged += Item_AvailabilityChanged;
                    current.DialogRequest += Item_DialogRequest;
                    current.Loaded += Item_Loaded;
                    current.Loading += Item_Loading;
                    current.Error += Item_Error;
                    current.WorkflowEndRequest += Item_WorkflowEndRequest;
                    current.WorkflowQuitRequest += Item_WorkflowQuitRequest;
                    current.WorkflowRestartRequest += Item_WorkflowRestartRequest;
                }
            }
        }

        /// <summary>
        /// The sender is not checked; any step's request moves back from the selected step. The
        /// predecessor is selected only if it is enabled, e.g. with step 1 selected and step 0
        /// disabled, nothing changes.
        /// </summary>
        private void Item_PreviousStepRequest(object sender, EventArgs e)
        {
            var currentStepIndex = 0;

            if (Items.Count == 0) return;

            for (; currentStepIndex < Items.Count; currentStepIndex++)
            {
                if (Items[currentStepIndex].Equals(SelectedItem))
                    if (currentStepIndex > 0)
                        if (Items[currentStepIndex - 1].IsEnabled)
                        {
                            SelectedItem = Items[currentStepIndex - 1];

                            break;
                        }
            }
        }

        /// <summary>
        /// Moves to the next step only if it exists and is enabled. Otherwise the selection is
        /// cleared and the run completes: with three steps and step 2 selected, or with step 1
        /// selected and step 2 disabled, the workflow ends instead of skipping ahead.
        /// </summary>
        private void Item_NextStepRequest(object sender, EventArgs e)
        {
            if (Items.Count == 0) return;

            var currentStepIndex = 0;

            for (; currentStepIndex < Items.Count; currentStepIndex++)
            {
                if (Items[currentStepIndex].Equals(SelectedItem))
                    if (currentStepIndex < Items.Count - 1)
                        if (Items[currentStepIndex + 1].IsEnabled)
                        {
                            SelectedItem = Items[currentStepIndex + 1];

                            return;
                        }
            }

            SelectedItem = null;

            OnCompleted();
        }

        /// <summary>
        /// Searches backwards from the selected step for the nearest earlier step with the
        /// requested WorkflowStep that is also enabled; if none matches, the selection stays. If
        /// the selection is not found in Items, the search covers the whole list.
        /// </summary>
        private void Item_GoBackToStepRequest(object sender, EventArgs<WorkflowItemBaseVM.WorkflowSteps> e)
        {
            if (SelectedItem == null) return;

            int currentStepIndex = 0, previousStepIndex = 0;

            for (; currentStepIndex < Items.Count; currentStepIndex++)
            {
                if (SelectedItem.Equals(Items[currentStepIndex]))
                    break;
            }

            for (previousStepIndex = currentStepIndex - 1; previousStepIndex >= 0; previousStepIndex--)
                if (Items[previousStepIndex].WorkflowStep == e.Value)
                    if (Items[previousStepIndex].IsEnabled)
                    {
                        SelectedItem = Items[previousStepIndex];

                        return;
                    }
        }

        /// <summary>
        /// Ends the run like finishing the last step, without the quit status that ForceQuit
        /// records.
        /// </summary>
        private void Item_WorkflowEndRequest(object sender, EventArgs e)
        {
            SelectedItem = null;

            OnCompleted();
        }

        private void Item_WorkflowQuitRequest(object sender, EventArgs e)
        {
            ForceQuit();
        }

        /// <summary>
        /// The event value becomes the new start parameters.
        /// </summary>
        private void Item_WorkflowRestartRequest(object sender, EventArgs<string> e)
        {
            Restart(e.Value);
        }

        /// <summary>
        /// A step's enabled state is mirrored onto its neighbours' buttons: if step 1 becomes
        /// disabled, step 0's next button and step 2's previous button are disabled.
        /// </summary>
        private void Item_AvailabilityChanged(object sender, EventArgs e)
        {
            var item = sender as WorkflowItemBaseVM;
            if (item != null)
                for (var i = 0; i < Items.Count; i++)
                {
                    if (Items[i].Equals(item))
                    {
                        if (i < Items.Count - 1)
                            Items[i + 1].IsPreviousStepEnabled = item.IsEnabled;

                        if (i > 0)
                            Items[i - 1].IsNextStepEnabled = item.IsEnabled;

                        break;
                    }
                }
        }

        /// <summary>
        /// Errors from steps that are not selected are dropped; the direct cast throws if the
        /// sender is not a step.
        /// </summary>
        private void Item_Error(object sender, EventArgs<DialogErrorInfo> e)
        {
            if (SelectedItem == (WorkflowItemBaseVM)sender)
                OnError(e.Value);
        }

        /// <summary>
        /// Unlike errors and loading, dialog requests are forwarded from any step, selected or not.
        /// </summary>
        private void Item_DialogRequest(object sender, EventArgs<DialogWindowInfo> e)
        {
            OnDialogRequest(e.Value);
        }

        /// <summary>
        /// Only the selected step controls the loader; background steps cannot show or hide it.
        /// </summary>
        private void Item_Loading(object sender, EventArgs<string> e)
        {
            if (SelectedItem == (WorkflowItemBaseVM)sender)
                UpdateModalLoader(isVisible: true, message: e.Value);
        }

        private void Item_Loaded(object sender, EventArgs e)
        {
            if (SelectedItem == (WorkflowItemBaseVM)sender)
                UpdateModalLoader(isVisible: false, message: null);
        }

        /// <summary>
        /// Resets modal mode, dialog, loader and message; IsModalDialogBoxVisible is not touched
        /// here.
        /// </summary>
        private void HideModalContext()
        {
            IsInModalMode = false;
            IsModalDialogVisible = false;
            IsModalLoaderVisible = false;
            ModalLoaderMessage = null;
        }

        /// <summary>
        /// Everything is hidden first so the loader and the dialog are never shown together; the
        /// message is written even when hiding, where Item_Loaded passes null.
        /// </summary>
        private void UpdateModalLoader(bool isVisible, string message)
        {
            HideModalContext();

            ModalLoaderMessage = message;

            if (isVisible)
            {
                IsInModalMode = true;

                IsModalLoaderVisible = true;
            }
        }

        /// <summary>
        /// Same reset-then-show order as the loader, switching on the dialog flag instead.
        /// </summary>
        private void UpdateModalDialog(bool isVisible, DialogErrorInfo error)
        {
            HideModalContext();

            if (isVisible)
            {
                IsInModalMode = true;

                IsModalDialogVisible = true;
            }
        }
        #endregion Event handlers


        #region INotifyPropertyChanged implementation
        /// <summary>
        /// The explicit interface event forwards to the base class event, so subscribers through
        /// INotifyPropertyChanged receive the notifications raised by OnPropertyChanged.
        /// </summary>
        event System.ComponentModel.PropertyChangedEventHandler System.ComponentModel.INotifyPropertyChanged.PropertyChanged
        {
            add { base.PropertyChanged += value; }
            remove { base.PropertyChanged -= value; }
        }
        #endregion INotifyPropertyChanged implementation
    }
}
