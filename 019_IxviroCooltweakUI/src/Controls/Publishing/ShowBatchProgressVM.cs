/*
 * A workflow step that loads a batch of documents from a provider, may ask the user whether their
 * order matters, processes them in the background and tracks progress while that runs. When the
 * step gets focus, the list is fetched asynchronously. OnGetDocumentsAsyncDone fills Documents and
 * then either shows the order dialog (more than one document, and a dialog host and template are
 * found) or calls StartDocumentProcessing directly. Documents' CollectionChanged handler
 * subscribes to each added document's StateChange, so state changes recompute FileProgress and
 * select the document being processed. When processing completes, statistics are recorded and the
 * step then advances, shows an error dialog or shows a partial-processing message.
 */
using System;
using System.Collections.Specialized;
using System.Linq;
using System.IO;
using System.ComponentModel;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Ixviro.Cooltweak.Configuration;
using Ixviro.Cooltweak.UI.ViewModels;
using Ixviro.Cooltweak.UI.Services;
using Ixviro.Cooltweak.UI.Controls.Dialogs;
using Ixviro.Core;
using Ixviro.Core.Utils;
using static Ixviro.Core.AsyncManager;
using Ixviro.Wpf.ViewModels;
using Ixviro.Cooltweak.Common;
using System.Windows;
using Ixviro.Cooltweak.Web.Requests;
using Ixviro.Cooltweak.Web.Requests.V3;
using Ixviro.Core.Enums;

namespace Ixviro.Cooltweak.UI.Controls.Publishing
{
    public class ShowBatchProgressVM : WorkflowItemBaseVM
    {
        #region Protected Fields

        /// <summary>
        /// Live list shown in the view and handed to the provider for processing; the constructor
        /// hooks its CollectionChanged, so progress follows every add, remove or clear.
        /// </summary>
        protected readonly ObservableCollection<BatchDocumentVM> documents = new ObservableCollection<BatchDocumentVM>();

        #endregion Protected Fields

        #region Private Fields

        private bool isCancelButtonVisible = true;
        /// <summary>
        /// Also serves as the "processing is running" flag: StartDocumentProcessing sets it, Abort
        /// and the completion callback clear it, and OnWorkflowClosing reads it.
        /// </summary>
        private bool isCancelButtonEnabled;
        private BatchDocumentVM selectedDocument;
        /// <summary>
        /// Keeps OnFocusInternal from reloading the list; the Previous dialog action, workflow end
        /// and a Retry dialog result clear it so the next focus reloads.
        /// </summary>
        private bool isLoaded;
        /// <summary>
        /// Set on the background thread just before the provider runs, and read by the completion
        /// callback to compute ProcessingTotalDuration.
        /// </summary>
        private DateTime processingStartDate;
        private int fileProgress;
        private string errorPanelMessage;

        #endregion Private Fields

        #region Public Properties

        public override WorkflowSteps WorkflowStep { get { return WorkflowSteps.ShowBatchProgress; } }

        public bool IsCancelButtonVisible
        {
            get { return isCancelButtonVisible; }
            set { isCancelButtonVisible = value; OnPropertyChanged("IsCancelButtonVisible"); }
        }

        public bool IsCancelButtonEnabled
        {
            get { return isCancelButtonEnabled; }
            set { isCancelButtonEnabled = value; OnPropertyChanged("IsCancelButtonEnabled"); }
        }

        public ObservableCollection<BatchDocumentVM> Documents { get { return documents; } }

        public BatchDocumentVM SelectedDocument
        {
            get { return selectedDocument; }
            set { selectedDocument = value; OnPropertyChanged("SelectedDocument"); }
        }

        /// <summary>
        /// Casts the base provider back to the batch interface this step needs; the constructor
        /// only accepts that interface.
        /// </summary>
        protected IShowBatchProgressProvider Provider { get { return base.Provider as IShowBatchProgressProvider; } }

        public int FileProgress
        {
            get { return fileProgress; }
            protected set { fileProgress = value; OnPropertyChanged("FileProgress"); }
        }

        public int ProcessedDocumentCount
        {
            get
            {
                // Counts documents in a final state, meaning anything except Waiting or
                // Processing; with 2 Processed, 1 Error, 1 Processing and 1 Waiting this gives 3.
                return Documents.Count(d => d.State != BatchDocumentVM.States.Waiting && d.State != BatchDocumentVM.States.Processing);
            }
        }

        [LocalizableProperty]
        public string ProcessedDocumentCountLabel
        {
            get
            {
                // Counts of 0 and 1 use the singular key, 2 or more the plural key.
                return Translator.GetString(ProcessedDocumentCount < 2 ? "_BatchPublishDocumentsProcessedSingle" : "_BatchPublishDocumentsProcessedMultiple");
            }
        }

        public string ErrorPanelMessage
        {
            get { return errorPanelMessage; }
            // The setter also raises IsErrorPanelVisible because that property is derived from the
            // message; without it the panel would not appear or hide.
            protected set
            {
                errorPanelMessage = value;
                OnPropertyChanged("IsErrorPanelVisible");
                OnPropertyChanged("ErrorPanelMessage");
            }
        }

        public bool IsErrorPanelVisible
        {
            get
            {
                return !string.IsNullOrEmpty(ErrorPanelMessage);
            }
        }

        public string Title
        {
            get
            {
                return Provider.ProcessingTitle;
            }
        }

        #endregion Public Properties

        #region Public Constructor

        public ShowBatchProgressVM(IShowBatchProgressProvider provider)
            : base(provider)
        {
            Documents.CollectionChanged += Documents_CollectionChanged;
        }

        #endregion Public Constructor

        #region Private Methods
        private void UpdateGlobalProgress()
        {
            // Floored percentage of finished documents: 3 of 7 gives 300/7 = 42.86, so 42.
            // Math.Max(1, ...) avoids division by zero on an empty list, which yields 0. The count
            // and label are computed properties, so they are raised here by hand.
            FileProgress = (int)Math.Floor(ProcessedDocumentCount * 100.0 / Math.Max(1, Documents.Count));
            OnPropertyChanged("ProcessedDocumentCount");
            OnPropertyChanged("ProcessedDocumentCountLabel");
        }

        /// <summary>
        /// Keeps StateChange subscriptions in step with membership: items reported in OldItems lose
        /// the handler and items in NewItems gain it.
        /// </summary>
        private void Documents_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            BatchDocumentVM document;

            if (e.OldItems != null)
            {
                foreach (var item in e.OldItems)
                {
                    document = (BatchDocumentVM)item;

                    document.StateChange -= Document_StateChange;
                }
            }

            if (e.NewItems != null)
            {
                foreach (var item in e.NewItems)
                {
                    document = (BatchDocumentVM)item;

                    document.StateChange += Document_StateChange;
                }
            }

            // Runs for every kind of change, including Clear, so the percentage drops back to 0
            // when the list is emptied.
            UpdateGlobalProgress();
        }

        /// <summary>
        /// Each document state change refreshes the progress. A document entering Processing
        /// becomes the selection, so the view follows the item currently being worked on.
        /// </summary>
        private void Document_StateChange(object sender, EventArgs<BatchDocumentVM.States> e)
        {
            UpdateGlobalProgress();

            if (e.Value == BatchDocumentVM.States.Processing)
            {
                SelectedDocument = sender as BatchDocumentVM;
            }
        }

        /// <summary>
        /// Handles the order dialog. It unsubscribes first so the dialog no longer calls back.
        /// Previous empties the list and resets isLoaded so returning reloads it. Yes or No sets
        /// the ordering flag and starts processing. Any other action does nothing.
        /// </summary>
        private void IsDocumentOrderImportantDialogBox_OnButtonClick(object sender, Core.Utils.EventArgs<DialogBoxVM.ButtonClickInfo> e)
        {
            string action;
            var dialogBoxVM = sender as PublishIsDocumentOrderImportantDialogBoxVM;

            if (dialogBoxVM != null)
            {
                dialogBoxVM.ButtonClick -= IsDocumentOrderImportantDialogBox_OnButtonClick;
            }

            action = e.Value.Button.Action;

            if (action == "Previous")
            {
                Documents.Clear();
                isLoaded = false;
                OnPreviousStepRequest();
            }
            else if (action == "Yes" || action == "No")
            {
                Provider.IsBatchOrderingEnabled = e.Value.Button.Action == "Yes";
                StartDocumentProcessing();
            }
        }

        public void Abort()
        {
            // The button is disabled before asking the provider to stop, which also makes
            // OnWorkflowClosing return true from then on.
            IsCancelButtonEnabled = false;
            Provider.AbortProcessing();
        }
        #endregion Private Methods

        #region Protected Methods

        #region WorkflowItemBaseVM Inherited Methods

        protected override bool PreviousStepInternal()
        {
            return false;
        }

        protected override bool NextStepInternal()
        {
            return true;
        }

        /// <summary>
        /// Runs once per load cycle. The loading status shown here is cleared first thing in
        /// OnGetDocumentsAsyncDone.
        /// </summary>
        protected override void OnFocusInternal()
        {
            if (isLoaded)
            {
                return;
            }

            UpdateLoadingStatus(true, Translator.GetString("_ProcessingLoadingProcessingList"));
            AsyncManager.StartAsync<AsyncMethodResults<IList<BatchDocumentVM>>>(
                GetDocumentsAsync,
                OnGetDocumentsAsyncDone);
        }

        protected override void OnLostFocusInternal()
        {
        }

        protected override void OnWorkflowEndInternal()
        {
            // Ending the workflow empties the list, allows a fresh load next time and releases the
            // provider.
            Documents.Clear();
            isLoaded = false;
            Provider.Free();
        }

        protected override void OnUserDialogResultInternal(InteractiveWorkflowVM.DialogResultInfo results)
        {
            // Retry only resets isLoaded so the next focus reloads the list; any other result
            // shows and enables the next step.
            if (results.Data == "Retry")
            {
                isLoaded = false;
                return;
            }

            IsNextStepVisible = true;
            IsNextStepEnabled = true;
        }

        protected override void OnHostModalContextChangeInternal(bool isModalContext)
        {
        }

        #endregion WorkflowItemBaseVM Inherited Methods

        #endregion Protected Methods

        #region IWorkflowItem Members

        public override bool OnWorkflowClosing()
        {
            // While processing is running, closing triggers an abort and returns false; after
            // processing has ended it returns true.
            if (IsCancelButtonEnabled)
            {
                Abort();

                return false;
            }

            return true;
        }

        #endregion IWorkflowItem Members

        #region Private Methods

        #region GetDocuments

        /// <summary>
        /// Provider exceptions are captured in the results instead of thrown, so the done callback
        /// decides what to show.
        /// </summary>
        private AsyncMethodResults<IList<BatchDocumentVM>> GetDocumentsAsync()
        {
            var results = new AsyncMethodResults<IList<BatchDocumentVM>>(null);

            try
            {
                results.Data = Provider.GetBatchDocuments();
                results.IsSuccess = true;
            }
            catch (Exception ex)
            {
                results.IsSuccess = false;
                results.Error = ex;
            }

            return results;
        }

        private void OnGetDocumentsAsyncDone(AsyncMethodResults<IList<BatchDocumentVM>> results)
        {
            BatchDocumentVM item;
            DataTemplate dataTemplate;
            PublishIsDocumentOrderImportantDialogBoxVM dialog;

            // Cleared before any early return so the loading indicator never stays up.
            UpdateLoadingStatus(false);

            // A workflow that ended during loading discards the results.
            if (IsWorkflowOver)
            {
                return;
            }

            Documents.Clear();
            // isLoaded follows success, so a failed load is retried on the next focus.
            isLoaded = results.IsSuccess;

            if (!results.IsSuccess)
            {
                OnError(GetProcessingErrorDialog(results.Error));

                return;
            }

            // A null or empty list stops here: nothing is processed and the buttons are left as
            // they are.
            if (results.Data == null || results.Data.Count <= 0)
            {
                return;
            }

            foreach (var d in results.Data)
            {
                Documents.Add(d);
            }

            // Only batches of two or more ask whether order matters; a single document goes
            // straight to processing.
            if (Documents.Count > 1)
            {
                try
                {
                    IDialogHost host = null;

                    // Picks the first application window that implements IDialogHost.
                    foreach (Window win in Application.Current.Windows)
                    {
                        host = win as IDialogHost;

                        if (host == null)
                        {
                            continue;
                        }

                        break;
                    }

                    // Without a host or template, processing starts without asking and
                    // IsBatchOrderingEnabled keeps its current value.
                    if (host == null)
                    {
                        StartDocumentProcessing();
                        return;
                    }

                    dataTemplate = Application.Current.FindResource(PublishIsDocumentOrderImportantDialogBoxVM.DialogTemplateName) as DataTemplate;

                    if (dataTemplate == null)
                    {
                        StartDocumentProcessing();
                        return;
                    }

                    dialog = new PublishIsDocumentOrderImportantDialogBoxVM(host);

                    dialog.ButtonClick += IsDocumentOrderImportantDialogBox_OnButtonClick;
                    host.ShowDialog(dataTemplate, dialog);
                }
                catch (Exception ex)
                {
                    ErrorManager.TraceErrorAsync(ex, "Unable to create the PublishIsDocumentOrderImportanteDialogBoxVM", "ShowBatchProgressVM", ErrorGravities.CriticalError);

                    StartDocumentProcessing();
                }

                // In the dialog path, processing is started later by the button handler.
                return;
            }

            StartDocumentProcessing();
        }
        #endregion GetDocuments

        #region DocumentsProcessing

        private void StartDocumentProcessing()
        {
            // Processing is queued first, then the buttons switch to the running layout: cancel
            // visible and enabled, next hidden.
            AsyncManager.StartAsync<AsyncMethodResults<string>>(ProcessDocumentsAsync, OnProcessDocumentsAsyncDone);
            IsCancelButtonEnabled = true;
            IsNextStepVisible = false;
            IsCancelButtonVisible = true;
        }

        private AsyncMethodResults<string> ProcessDocumentsAsync()
        {
            AsyncMethodResults<string> results;

            // Waits three seconds before processing, then checks IsWorkflowOver so a workflow that
            // ended during the wait does no work.
            System.Threading.Thread.Sleep(3000);

            results = new AsyncMethodResults<string>(null);

            if (IsWorkflowOver)
            {
                return results;
            }

            processingStartDate = DateTime.UtcNow;

            try
            {
                // The provider receives the live collection; the document state changes it makes
                // drive progress through StateChange.
                Provider.ProcessDocuments(Documents);

                results.IsSuccess = true;
                results.Data = null;
            }
            catch (Exception ex)
            {
                results.IsSuccess = false;
                results.Error = ex;
            }

            return results;
        }

        private void OnProcessDocumentsAsyncDone(AsyncMethodResults<string> results)
        {
            // The buttons are reset on every completion path; statistics are recorded even when
            // the workflow has already ended.
            IsCancelButtonVisible = false;
            IsCancelButtonEnabled = false;

            ApplicationStatistics.Update<IStatsEngineRequestDataV3>(report =>
                {
                    report.Engine.UpdateCurrentWorkflow(workflow =>
                        {
                            workflow.ProcessingIsSuccess = results.IsSuccess;
                            workflow.ProcessingFileCount = Documents.Count;
                            workflow.ProcessingSuccesCount = Documents.Count(d => d.State == BatchDocumentVM.States.Processed);
                            // Documents still Waiting after the run are reported as warnings.
                            workflow.ProcessingWarningCount = Documents.Count(d => d.State == BatchDocumentVM.States.Waiting);
                            workflow.ProcessingErrorCount = Documents.Count(d => d.State == BatchDocumentVM.States.Error);
                            workflow.ProcessingAbortCount = Documents.Count(d => d.State == BatchDocumentVM.States.Aborted);
                            workflow.ProcessingIsOrdered = Provider.IsBatchOrderingEnabled;

                            // Sums the lengths of processed documents whose file chain is fully
                            // non-null; other documents add nothing.
                            workflow.ProcessingTotalWeight = Documents
                                .Where(d => d.State == BatchDocumentVM.States.Processed &&
                                            d.Document != null &&
                                            d.Document.File != null &&
                                            d.Document.File.File != null)
                                .Sum(d => d.Document.File.File.File.Length);

                            // Elapsed milliseconds since processingStartDate, truncated to int.
                            workflow.ProcessingTotalDuration = (int)(DateTime.UtcNow - processingStartDate).TotalMilliseconds;
                        });
                });

            if (IsWorkflowOver)
            {
                return;
            }

            if (!results.IsSuccess)
            {
                OnError(GetProcessingErrorDialog(results.Error));

                return;
            }

            // Only a fully processed batch advances automatically: with 4 documents all Processed,
            // NextStep runs; with 3 Processed and 1 Aborted, the partial message is shown instead.
            if (Documents.Count(d => d.State == BatchDocumentVM.States.Processed) == Documents.Count)
            {
                IsNextStepVisible = true;
                IsNextStepEnabled = true;
                NextStep();

                return;
            }

            IsNextStepVisible = true;
            IsNextStepEnabled = true;

            // Some document was not processed (aborted, in error or waiting; all processed
            // returned above), so the run is partial.
            ErrorPanelMessage = Translator.GetString("_BatchPublishDocumentsPartiallyProcessed");
        }

        /// <summary>
        /// The provider's own dialog for a failed processing, else a generic one.
        /// </summary>
        private InteractiveWorkflowVM.DialogErrorInfo GetProcessingErrorDialog(Exception error)
        {
            // The provider's dialog takes precedence, when the provider implements
            // IUserInteractiveProvider and returns one.
            InteractiveWorkflowVM.DialogErrorInfo dialogErrorInfo = null;

            // Try to get an specific Error dialog from the provider
            IUserInteractiveProvider userInteractiveProvider = Provider as IUserInteractiveProvider;

            if (userInteractiveProvider != null)
            {
                dialogErrorInfo = userInteractiveProvider.GetErrorDialog(error);
            }

            // Used only for the generic dialog's description: it is the web error type when the
            // exception is a ProviderWebException and Undefined for any other exception, including
            // null.
            ProviderWebException webEx = error as ProviderWebException;

            // If an error dialog was not retrieved the create a generic one
            if (dialogErrorInfo == null)
            {
                dialogErrorInfo = new InteractiveWorkflowVM.DialogErrorInfo("Web/Error/ProcessingFilesAborted", InteractiveWorkflowVM.DialogErrorInfo.Severities.Error)
                {
                    Error = error,
                    IsModal = true,
                    Title = Translator.GetString("_ProcessingProcessingAbortedTitle"),
                    MessageButtons = UserMessageBoxVM.DialogButtons.Ok
                };

                if (webEx != null)
                {
                    dialogErrorInfo.Description = ProviderWebException.GetDescription(webEx.ErrorType);
                }
                else
                {
                    dialogErrorInfo.Description = ProviderWebException.GetDescription(ProviderWebException.ErrorTypes.Undefined);
                }
            }

            return dialogErrorInfo;
        }
        #endregion DocumentsProcessing
        #endregion Private Methods
    }
}
