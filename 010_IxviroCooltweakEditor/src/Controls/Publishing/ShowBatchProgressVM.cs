/*
 * Runs the batch-processing step of a publishing workflow. On first focus it loads the batch's
 * documents from the provider in a background call, and if there are several it asks whether they
 * should be processed in order. It then runs the provider's processing in the background and
 * reports the outcome. BatchDocumentVM wraps each document with a state, progress and description
 * whose setters pass the new value through UpdatePropertyInUIThread, and the state update raises
 * StateChange. ShowBatchProgressVM hooks StateChange on every document added to its collection and
 * recomputes the overall percentage on each change. After processing it fills the last statistics
 * report and then either advances or shows an error.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using Ixviro.Core;
using Ixviro.Core.Exceptions;
using Ixviro.Cooltweak.Configuration;
using Ixviro.Cooltweak.Editor.Controls.Dialogs;
using Ixviro.Cooltweak.Editor.Services;
using Ixviro.Cooltweak.Editor.ViewModels;
using Ixviro.Wpf.ViewModels;
using Ixviro.Web.Social.CoolTweak;

namespace Ixviro.Cooltweak.Editor.Controls.Publishing
{
	public class ShowBatchProgressVM : WorkflowItemBaseVM
	{
		#region Properties

		public override WorkflowSteps WorkflowStep
		{
			get
			{
				return WorkflowSteps.ShowBatchProgress;
			}
		}

		public bool IsCancelButtonVisible
		{
			get
			{
				return isCancelButtonVisible;
			}
			set
			{
				isCancelButtonVisible = value;
				OnPropertyChanged("IsCancelButtonVisible");
			}
		}

		/// <summary>
		/// Starts false and is true only while processing is running, so OnWorkflowQuitRequest also
		/// reads it to tell whether there is still something to abort.
		/// </summary>
		public bool IsCancelButtonEnabled
		{
			get
			{
				return isCancelButtonEnabled;
			}
			set
			{
				isCancelButtonEnabled = value;
				OnPropertyChanged("IsCancelButtonEnabled");
			}
		}

		public ObservableCollection<BatchDocumentVM> Documents
		{
			get
			{
				return documents;
			}
		}

		/// <summary>
		/// Recasts the provider held by the base class, so the object given to the constructor must
		/// implement IShowBatchProgressProvider for the members below to work.
		/// </summary>
		protected IShowBatchProgressProvider Provider
		{
			get
			{
				return (base.Provider as IShowBatchProgressProvider);
			}
		}

		public int FileProgress
		{
			get
			{
				return fileProgress;
			}
			protected set
			{
				fileProgress = value;
				OnPropertyChanged("FileProgress");
			}
		}

		/// <summary>
		/// Counts documents in a finished state (Processed, Warning, Error or Aborted). It is
		/// computed on every read, so UpdateGlobalProgress raises its change notification by hand.
		/// </summary>
		public int ProcessedDocumentCount
		{
			get
			{
				return Documents.Count((d) => (d.State != BatchDocumentVM.States.Waiting) && (d.State != BatchDocumentVM.States.Processing));
			}
		}

		[LocalizableProperty]
		public string ProcessedDocumentCountLabel
		{
			get
			{
				// A count of 0 or 1 takes the singular label, and 2 or more takes the plural.
				return Translator.GetString((ProcessedDocumentCount < 2) ? "Publising_ProcessedFileLabel" : "Publising_ProcessedFilesLabel"); ;
			}
		}

		public string ErrorPanelMessage
		{
			get
			{
				return errorPanelMessage;
			}
			// Also notifies IsErrorPanelVisible because that value is derived from the message; a
			// null or empty message hides the panel.
			protected set
			{
				errorPanelMessage = value;
				OnPropertyChanged("ErrorPanelMessage");
				OnPropertyChanged("IsErrorPanelVisible");
			}
		}

		public bool IsErrorPanelVisible
		{
			get
			{
				return (!string.IsNullOrEmpty(ErrorPanelMessage));
			}
		}

		public string Title
		{
			get
			{
				return Provider.ProcessingTitle;
			}
		}
		#endregion
		#region Methods

		private bool isCancelButtonVisible = true;
		protected readonly ObservableCollection<BatchDocumentVM> documents = new ObservableCollection<BatchDocumentVM>();

		public ShowBatchProgressVM(IShowBatchProgressProvider provider)
			: base(provider)
		{
			// Hooking in the constructor makes every document added later subscribe to StateChange
			// through Documents_CollectionChanged.
			Documents.CollectionChanged += new NotifyCollectionChangedEventHandler(Documents_CollectionChanged);
		}

		private void UpdateGlobalProgress()
		{
			// Rounds down; for example, 3 finished out of 8 gives 300 / 8 = 37.5, so 37. Math.Max
			// keeps an empty list from dividing by zero and gives 0.
			FileProgress = (int)Math.Floor(ProcessedDocumentCount * 100.0 / Math.Max(1, Documents.Count));
			OnPropertyChanged("ProcessedDocumentCount");
			OnPropertyChanged("ProcessedDocumentCountLabel");
		}

		private void Documents_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
		{
			if (e.OldItems != null)
			{
				foreach (BatchDocumentVM doc in e.OldItems)
				{
					// Removed documents are unhooked so their later state changes no longer move
					// this step's progress.
					doc.StateChange -= Document_StateChange;
				}
			}
			if (e.NewItems != null)
			{
				foreach (BatchDocumentVM doc in e.NewItems)
				{
					doc.StateChange += Document_StateChange;
				}
			}

			UpdateGlobalProgress();
		}

		void Document_StateChange(object sender, Core.Utils.EventArgs<BatchDocumentVM.States> e)
		{
			// Any state transition triggers a recompute, including moves into Processing that
			// leave the count unchanged.
			UpdateGlobalProgress();
		}

		#region Abort Methods

		public void Abort()
		{
			// The button is disabled first, so a later quit request returns true instead of asking
			// the provider to abort again.
			IsCancelButtonEnabled = false;
			Provider.AbortProcessing();
		}

		#endregion

		#region Override Workflow

		protected override bool PreviousStepInternal()
		{
			// This step never allows going back through the normal previous-step path.
			return false;
		}

		protected override bool NextStepInternal()
		{
			return true;
		}
		private bool isLoaded = false;

		protected override void OnFocusInternal()
		{
			// isLoaded becomes true only after a successful load. It is reset by the workflow
			// ending, by an "Action.ReInit" result, or by Cancel on the ordering dialog, so each
			// of those makes the next focus reload.
			if (isLoaded)
			{
				return;
			}
			UpdateLoadingStatus(true, Translator.GetString("Publising_PreparingDocuments"));
			AsyncManager.StartAsync<AsyncManager.AsyncMethodResults<IList<BatchDocumentVM>>>(GetDocumentsAsync, OnGetDocumentsAsyncDone);
		}

		protected override void OnLostFocusInternal()
		{
		}

		protected override void OnWorkflowEndInternal()
		{
			Documents.Clear();
			isLoaded = false;
			// The list is emptied before the provider is freed, so no document view models stay
			// bound to a released provider.
			Provider.Free();
		}

		protected override void OnUserDialogResultInternal(InteractiveWorkflowVM.DialogResultInfo results)
		{
			// Dialog answers are told apart by the key string that was given when the dialog was
			// requested.
			switch(results.Data)
			{
				case "Action.ReInit":
					isLoaded = false;
					return;
				case "Upload.Document.Ordering":
					switch (results.Button)
					{
						case UserMessageBoxVM.DialogButtons.Yes:
						case UserMessageBoxVM.DialogButtons.No:
							// Yes turns ordering on and No turns it off; both answers then start
							// processing.
							Provider.IsBatchOrderingEnabled = (results.Button == UserMessageBoxVM.DialogButtons.Yes);
							StartDocumentProcessing();
							break;
						case UserMessageBoxVM.DialogButtons.Cancel:
							// Cancel drops the loaded documents and clears isLoaded so that
							// returning to this step loads them again.
							Documents.Clear();
							isLoaded = false;
							OnPreviousStepRequest();
							break;
					}
					return;
			}

			// Any other dialog result, such as closing an error dialog, leaves the user free to
			// move on.
			IsNextStepVisible = true;
			IsNextStepEnabled = true;
		}

		protected override void OnHostModalContextChangeInternal(bool isModalContext)
		{ }

		public override bool OnWorkflowQuitRequest()
		{
			if (IsCancelButtonEnabled)
			{
				Abort();
				return false;
			}
			return true;
		}

		#endregion
		#region Async Methods

		/// <summary>
		/// Exceptions are stored in the result instead of being thrown, so OnGetDocumentsAsyncDone
		/// receives every failure as IsSuccess false.
		/// </summary>
		private AsyncManager.AsyncMethodResults<IList<BatchDocumentVM>> GetDocumentsAsync()
		{
			var results = new AsyncManager.AsyncMethodResults<IList<BatchDocumentVM>>(null);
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

		private void OnGetDocumentsAsyncDone(AsyncManager.AsyncMethodResults<IList<BatchDocumentVM>> results)
		{
			// The loading indicator is cleared even when the workflow has already ended.
			UpdateLoadingStatus(false);
			if (IsWorkflowOver)
			{
				return;
			}
			// Clearing first means a reload replaces the list instead of appending duplicates.
			Documents.Clear();
			isLoaded = results.IsSuccess;
			if (!results.IsSuccess)
			{
				OnError(new InteractiveWorkflowVM.DialogErrorInfo("BatchGetDocuments", InteractiveWorkflowVM.DialogErrorInfo.Severities.Error)
				{
					Error = results.Error,
					IsModal = true,
					Title = Translator.GetString("Publising_GenericErrorTitle"),
					Description = ProviderWebException.GetDescription((results.Error is ProviderWebException) ? ((ProviderWebException)results.Error).ErrorType : ProviderWebException.ErrorTypes.Undefined),
					MessageButtons = UserMessageBoxVM.DialogButtons.Ok
				});
			}
			// A successful load that returns null or no documents adds nothing and starts no
			// processing.
			if (results.IsSuccess && (results.Data != null) && (results.Data.Count > 0))
			{
				foreach (BatchDocumentVM doc in results.Data)
				{
					Documents.Add(doc);
				}

				if (Documents.Count > 1)
				{
					// The answer comes back through OnUserDialogResultInternal under the same
					// "Upload.Document.Ordering" key, and that handler starts processing.
					OnDialogRequest(new InteractiveWorkflowVM.DialogWindowInfo("Upload.Document.Ordering")
					{
						Title = Translator.GetString("Publishing_IsOrderedSetTitle"),
						Description = Translator.GetString("Publishing_IsOrderedSetMessage"),
						IsModal = true,
						AdditionalContents = UserMessageBoxVM.SpecificContents.DocumentOrdering
					});
				}
				else
				{
					StartDocumentProcessing();
				}
			}
		}

		private void StartDocumentProcessing()
		{
			AsyncManager.StartAsync<AsyncManager.AsyncMethodResults<string>>(ProcessDocumentsAsync, OnProcessDocumentsAsyncDone);
			IsCancelButtonVisible = true;
			IsCancelButtonEnabled = true;
			// The next button stays hidden until OnProcessDocumentsAsyncDone decides the outcome.
			IsNextStepVisible = false;
		}

		private AsyncManager.AsyncMethodResults<string> ProcessDocumentsAsync()
		{
			Thread.Sleep(3000);
			var results = new AsyncManager.AsyncMethodResults<string>(null);
			// Checked after the three-second wait, so a workflow that ended during the wait
			// processes nothing.
			if (IsWorkflowOver)
			{
				return results;
			}
			// Set only here and read by OnProcessDocumentsAsyncDone to compute
			// ProcessingTotalDuration.
			processingStartDate = DateTime.UtcNow;

			try
			{
				// The collection itself is passed to the provider, not a snapshot of it.
				Provider.ProcessDocuments(Documents);
				results.Data = null;
				results.IsSuccess = true;
			}
			catch (Exception ex)
			{
				results.IsSuccess = false;
				results.Error = ex;
			}
			return results;
		}
		private DateTime processingStartDate;
		private bool isCancelButtonEnabled;
		private int fileProgress;
		private string errorPanelMessage;

		private void OnProcessDocumentsAsyncDone(AsyncManager.AsyncMethodResults<string> results)
		{
			IsCancelButtonVisible = false;
			IsCancelButtonEnabled = false;
			// The report is filled before the IsWorkflowOver check, so statistics are recorded
			// even after the workflow has ended. For example, 5 documents with 3 Processed, 1
			// Warning and 1 Error give counts of 3, 1, 1 and 0 aborted.
			var report = Configuration.ApplicationStatistics.Engine.Workflows.LastOrDefault();
			if(report != null)
			{
				report.ProcessingIsSuccess = results.IsSuccess;
				report.ProcessingFileCount = (uint)Documents.Count;
				report.ProcessingSuccesCount = (uint)Documents.Count(d => d.State == BatchDocumentVM.States.Processed);
				report.ProcessingWarningCount = (uint)Documents.Count(d => d.State == BatchDocumentVM.States.Warning);
				report.ProcessingErrorCount = (uint)Documents.Count(d => d.State == BatchDocumentVM.States.Error);
				report.ProcessingAbortCount = (uint)Documents.Count(d => d.State == BatchDocumentVM.States.Aborted);
				report.ProcessingIsOrdered = Provider.IsBatchOrderingEnabled;
				// The elapsed time is stored in milliseconds.
				report.ProcessingTotalDuration = (uint)DateTime.UtcNow.Subtract(processingStartDate).TotalMilliseconds;
				// Sums file lengths only for Processed documents, skipping any whose Document,
				// File or inner File is null.
				report.ProcessingTotalWeight = (ulong)Documents.Where(d => (d.State == BatchDocumentVM.States.Processed) && (d.Document != null) && (d.Document.File != null) && (d.Document.File.File != null)).Sum(d => d.Document.File.File.Length);
			}
			if (IsWorkflowOver)
			{
				return;
			}
			if (results.IsSuccess)
			{
				// Warning counts as not processed here, so a single warning keeps the user on this
				// step with the error panel shown.
				if (Documents.Count(d => d.State == BatchDocumentVM.States.Processed) != Documents.Count)
				{
					IsNextStepVisible = true;
					IsNextStepEnabled = true;

					// If any document was aborted, the aborted message takes priority over the
					// generic error message.
					if (Documents.Count(d => d.State == BatchDocumentVM.States.Aborted) > 0)
					{
						ErrorPanelMessage = Translator.GetString("Publising_AbortedStatusDecription");
					}
					else
					{
						ErrorPanelMessage = Translator.GetString("Publising_ErrorStatusDecription");
					}
				}
				else
				{
					IsNextStepVisible = true;
					IsNextStepEnabled = true;
					// When every document is Processed, the step moves on by itself.
					NextStep();
				}
			}
			else
			{
				InteractiveWorkflowVM.DialogErrorInfo error = null;
				// A provider that implements IUserInteractiveProvider may build its own dialog; if
				// it returns null, the generic error dialog below is used.
				var iProvider = (this.Provider as IUserInteractiveProvider);
				if (iProvider != null)
				{
					error = iProvider.GetErrorDialog(results.Error);
				}
				if (error == null)
				{
					error = new InteractiveWorkflowVM.DialogErrorInfo("BatchProcessDocuments", InteractiveWorkflowVM.DialogErrorInfo.Severities.Error)
					{
						Error = results.Error,
						IsModal = true,
						Title = Translator.GetString("Publising_GenericErrorTitle"),
						MessageButtons = UserMessageBoxVM.DialogButtons.Ok
					};

					var providerEx = results.Error as ProviderWebException;
					if (providerEx != null)
					{
						error.Description = ProviderWebException.GetDescription(providerEx.ErrorType);
					}
					else
					{
						error.Description = ProviderWebException.GetDescription(ProviderWebException.ErrorTypes.Undefined);
					}
				}
				OnError(error);
			}
		}

		#endregion

		#endregion
	}

	public class BatchDocumentVM : BaseVM
	{
		#region StateChange
		/// <summary>
		/// A public delegate field rather than an event. It is invoked from the State update
		/// callback with the newly applied state.
		/// </summary>
		public EventHandler<Core.Utils.EventArgs<States>> StateChange;

		protected void OnStateChange()
		{
			if (StateChange != null) StateChange(this, new Core.Utils.EventArgs<States>(State));
		}

		#endregion

		#region Properties
		
		public UserDocumentVM Document 
		{
			get
			{
				return document;
			}
			protected set
			{
				document = value;
				OnPropertyChanged("Document");
			}
		}
		public States State
		{
			get
			{
				return state; 
			}
			set
			{
				// ThreadInternalState changes at once on the caller's thread, while the state
				// returned by the getter changes only inside the update callback. A caller can
				// read the value it just set from ThreadInternalState, even when State has not
				// caught up yet.
				ThreadInternalState = value;
				UpdatePropertyInUIThread((s) =>
					{
						state = s;
						OnPropertyChanged("State");
						OnPropertyChanged("StateLabel");
						OnPropertyChanged("IsStateLabelVisible");
						OnPropertyChanged("IsLoaderVisible");

						OnStateChange();
					}, value);
			}
		}

		public string StateLabel
		{
			get
			{
				// The resource key is the enum name appended to the prefix, for example
				// "BatchProcessStates_Error", and the text is uppercased.
				return Translator.GetString("BatchProcessStates_" + this.State).ToUpperInvariant();
			}
		}

		public bool IsStateLabelVisible
		{
			get
			{
				return ((this.State == States.Warning) || (this.State == States.Error) || (this.State == States.Aborted));
			}
		}

		public bool IsLoaderVisible
		{
			get
			{
				return (this.State == States.Processing);
			}
		}

		public string StateDescription
		{
			get
			{
				return stateDescription; 
			}
			set
			{
				UpdatePropertyInUIThread((s) =>
					{
						stateDescription = value;
						OnPropertyChanged("StateDescription");
					}, value);
			}
		}
		
		public int? Progress
		{
			get
			{
				return progress; 
			}
			set
			{
				ThreadInternalProgress = value;
				UpdatePropertyInUIThread((s) =>
					{
						// Clamps values to the range 0 to 100, so 150 becomes 100 and -5 becomes
						// 0. Null is kept and makes IsProgressIndeterminate true.
						progress = (s.HasValue) ? ((s.Value < 0) ? 0 : ((s.Value > 100) ? 100 : s)) : (int?)null;
						OnPropertyChanged("Progress");
						OnPropertyChanged("IsProgressIndeterminate");
					}, value);
			}
		}
		public bool IsProgressIndeterminate
		{
			get
			{
				return !Progress.HasValue;
			}
		}

		public bool IsProgressVisible
		{
			get
			{
				return isProgressVisible; 
			}
			set
			{
				UpdatePropertyInUIThread((s) =>
					{
						isProgressVisible = s;
						OnPropertyChanged("IsProgressVisible");
					}, value);
			}
		}

		public int TryCount
		{
			get
			{
				return tryCount;
			}
			set
			{
				UpdatePropertyInUIThread((s) =>
				{
					// Negative retry counts are stored as 0.
					tryCount = (s > 0) ? s : 0;
					OnPropertyChanged("TryCount");
				}, value);
			}
		}

		public Exception Error { get; set; }

		public States ThreadInternalState { get; private set; }
		public int? ThreadInternalProgress { get; private set; }
		public int ThreadSyncCount { get; set; }

		public DateTime ThreadUploadEndDate { get; set; }
		#endregion

		#region Methods

		private UserDocumentVM document;
		protected States state = States.Waiting;
		private string stateDescription;
		private int? progress;
		protected bool isProgressVisible = false;
		private int tryCount;

		public BatchDocumentVM(UserDocumentVM doc)
		{
			if (doc == null)
			{
				// A null document is rejected here, so ToFileExecutionResult can read
				// Document.File after construction.
				throw new InvalidArgumentException("BatchDocumentVM_00001", "Aucun document n'a été transmis");
			}
			Document = doc;
		}

		public FileExecutionResult ToFileExecutionResult()
		{
			FileExecutionResult execResult = new FileExecutionResult()
			{
				Error = this.Error,
				File = this.Document.File
			};
			// Waiting and Processing both fall through to ExecutionStates.None.
			switch (this.State)
			{
				case States.Aborted:
					execResult.ExecutionState = ExecutionStates.Aborted;
					break;
				case States.Error:
					execResult.ExecutionState = ExecutionStates.Failed;
					break;
				case States.Processed:
					execResult.ExecutionState = ExecutionStates.Success;
					break;
				case States.Warning:
					execResult.ExecutionState = ExecutionStates.Warning;
					break;
				default:
					execResult.ExecutionState = ExecutionStates.None;
					break;
			}
			return execResult;
		}
		#endregion

		private string debugText;
		public string DebugText
		{
			get
			{
				return debugText;
			}
			set
			{
				debugText = value;
				OnPropertyChanged("DebugText");
			}
		}

		#region ENUMS
		public enum States
		{
			Waiting,
			Processing,
			Processed,
			Warning,
			Error,
			Aborted
		}

		#endregion
	}
}
