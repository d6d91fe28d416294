using System;
using System.ComponentModel;
using System.Text;
using System.Windows;
using Ixviro.Core.Utils;
using Ixviro.Core.Exceptions;
using Ixviro.Wpf.ViewModels;
using Ixviro.Cooltweak.Configuration;
using Ixviro.Cooltweak.Common;

namespace Ixviro.Cooltweak.UI.Controls.Publishing
{
    /// <summary>
    /// View model for one document in a batch upload; state and progress are mirrored into
    /// thread-internal properties so worker threads can read them without going through the UI
    /// thread.
    /// </summary>
    public class BatchDocumentVM : BaseVM, INotifyPropertyChanged
    {
        /// <summary>
        /// Determines the state of a batch document in a single batch.
        /// </summary>
        public enum States
        {
            Waiting,
            Processing,
            Processed,
            Warning,
            Error,
            Aborted
        }

        /// <summary>
        /// Occurs when the state is changed.
        /// </summary>
        public EventHandler<EventArgs<States>> StateChange;

        /// <summary>
        /// Field for the <see cref="Document"/> property.
        /// </summary>
        private UserDocumentVM document;

        /// <summary>
        /// Field for the <see cref="State"/> property.
        /// </summary>
        protected States state;

        /// <summary>
        /// Field for the <see cref="StateDescription"/> property.
        /// </summary>
        private string stateDescription;

        /// <summary>
        /// Field for the <see cref="Progress"/> property.
        /// </summary>
        private int? progress;

        /// <summary>
        /// Field for the <see cref="IsProgressVisible"/> property.
        /// </summary>
        protected bool isProgressVisible;

        /// <summary>
        /// Field for the <see cref="TryCount"/> property.
        /// </summary>
        private int tryCount;

        /// <summary>
        /// Field for the <see cref="DebugText"/> property.
        /// </summary>
        private string debugText;

        /// <summary>
        /// Raises the <see cref="StateChange"/> event.
        /// </summary>
        protected void OnStateChange()
        {
            if (StateChange != null)
            {
                StateChange(this, new EventArgs<States>(State));
            }
        }

        /// <summary>
        /// Gets the user document object.
        /// </summary>
        public UserDocumentVM Document
        {
            get { return document; }
            protected set
            {
                document = value;
                OnPropertyChanged("Document");
            }
        }

        /// <summary>
        /// Gets or sets the state of whether the batch document is processed or not.
        /// </summary>
        public States State
        {
            //When trying to reach the internal state is quicker but also unsecure, but effective
            //for this case. The property grid triggers interestingly the update of property looking
            //for a specific presentor like i.e. the progress bar for the progress property. Therefore
            //the state can't be used to deside about output of progress visibility, that's why it's 
            //a own internal observable field. The firewall at the thead level is outsourced to the 
            //UpdatePropertyInUIThread method of the BaseVM class provided by the framework.

            get { return state; }
            set
            {
                // The thread-internal copy is written before the UI dispatch so a worker reading
                // it straight after the set sees the new state, even while the bound field still
                // holds the old one.
                ThreadInternalState = value;
                UpdatePropertyInUIThread<States>((s) =>
                    {
                        // The backing field changes only inside the UI-thread callback, so State
                        // may lag behind ThreadInternalState until the dispatch runs.
                        state = s;
                        OnPropertyChanged("State");
                        // The dependent properties below are computed from State, so each must be
                        // raised here or bindings on them keep showing the previous state.
                        OnPropertyChanged("StateLabel");
                        OnPropertyChanged("IsStateLabelVisible");
                        OnPropertyChanged("IsProgressVisible");
                        OnPropertyChanged("IsLoaderVisible");
                        // StateChange is raised on the UI thread and after the field update, so
                        // handlers reading State see the new value.
                        OnStateChange();
                    },
                    value
                );
            }
        }

        /// <summary>
        /// Gets the state label depending on the <see cref="State"/>.
        /// </summary>
        public string StateLabel
        {
            // The resource key is built from the enum name, e.g. Error gives "Label.Error";
            // renaming an enum member needs a matching translation key.
            get { return Translator.GetString("Label." + State.ToString()).ToUpperInvariant(); }
        }

        /// <summary>
        /// Gets the visibility of the <see cref="StateLabel"/>.
        /// </summary>
        public bool IsStateLabelVisible
        {
            // Only terminal states other than Processed show a label; Waiting, Processing and
            // Processed show none.
            get { return State == States.Warning || State == States.Error || State == States.Aborted; }
        }

        /// <summary>
        /// Gets whether or not the loader might be visible i.e. if no progress is applicable.
        /// </summary>
        public bool IsLoaderVisible
        {
            get { return State == BatchDocumentVM.States.Processing; }
        }

        /// <summary>
        /// Gets or sets a more detailled description of the current state.
        /// </summary>
        public string StateDescription
        {
            get
            {
                // An empty description falls back to the error message, so clearing the
                // description shows the last error again if one is set.
                if (String.IsNullOrEmpty(stateDescription))
                {
                    if (Error != null) { return Error.Message; }
                    return null;
                }
                else
                {
                    return stateDescription;
                }
            }
            set { UpdatePropertyInUIThread<string>((s) => {stateDescription = value; OnPropertyChanged("StateDescription"); }, value ); }
        }

        /// <summary>
        /// Gets or sets the progress of the current state in percent. Set null, if the state
        /// progress is undefined/indeterminating.
        /// </summary>
        public int? Progress
        {
            get { return progress; }
            // The thread-internal copy keeps the raw value, while the bound field is clamped to
            // 0..100, e.g. 130 becomes 100 and -5 becomes 0; null stays null and means
            // indeterminate.
            set { ThreadInternalProgress = value; UpdatePropertyInUIThread<int?>((s) => { progress = (s.HasValue) ? (s.Value < 0 ? 0 : (s.Value > 100 ? 100 : s)) : default(int?); OnPropertyChanged("Progress"); OnPropertyChanged("IsProgressIndeterminate"); }, value);}
        }
        
        /// <summary>
        /// Gets the flag whether the <see cref="Progress"/> state is indeterminate or not.
        /// </summary>
        public bool IsProgressIndeterminate
        {
            get { return !Progress.HasValue; }
        }

        /// <summary>
        /// Gets the visibility of the progress visualizer for this document.
        /// </summary>
        public bool IsProgressVisible
        {
            get { return isProgressVisible; }
            set { UpdatePropertyInUIThread<bool>((s) => { isProgressVisible = s; OnPropertyChanged("IsProgressVisible"); }, value); }
        }

        /// <summary>
        /// Gets or sets you how many times the document has been tried to be 
        /// processed but could not be resolved.
        /// </summary>
        public int TryCount
        {
            get { return tryCount; }
            // Negative counts are stored as 0.
            set { UpdatePropertyInUIThread<int>((s) => { tryCount = (s > 0) ? s : 0; OnPropertyChanged("TryCount"); }, value); }
        }

        /// <summary>
        /// Gets or sets information about the last error occured when processing this
        /// document, if any.
        /// </summary>
        public Exception Error { get; set; }

        /// <summary>
        /// Gets the current state which is actually set, this property is needed for a secure and
        /// performant thread access. Use the <see cref="State"/> property instead for UI binding.
        /// New since 03/14/2011.
        /// </summary>
        public States ThreadInternalState { get; private set; }

        /// <summary>
        /// Gets the current progress which is set actually, this property is needed for a secure and
        /// performant thread access. Use the <see cref="Progress"/> property instead for UI binding.
        /// New since 03/14/2011.
        /// </summary>
        public int? ThreadInternalProgress { get; private set; }

        /// <summary>
        /// Gets and sets the number of how many upload sync jobs has this batch document started before finish.
        /// </summary>
        public int ThreadSyncCount { get; set; }

        /// <summary>
        /// Gets and sets the date where the job finished uploading.
        /// </summary>
        public DateTime ThreadUploadEndDate { get; set; }

        #region DEBUG MODE

        /// <summary>
        /// Gets or sets any text that is helpfull for determining debug informations.
        /// </summary>
        public string DebugText
        {
            get { return debugText; }
            set { debugText = value; OnPropertyChanged("DebugText"); }
        }

        #endregion

        #region CONSTRUCTORS

        /// <summary>
        /// Creates a new instance af the <see cref="BatchDocumentVM"/>.
        /// </summary>
        /// <param name="doc">The user document object containing information for the file handling.</param>
        public BatchDocumentVM(UserDocumentVM doc)
        {
            // A document is required because ToFileExecutionResult reads Document.File without a
            // null check.
            if (doc == null) { throw new InvalidArgumentException("doc", "The given doc object must be set."); }

            Document = doc;
        }

        #endregion

        #region METHODS

        /// <summary>
        /// Converts this instance to a completed instance of <see cref="FileExecutionResult"/>.
        /// </summary>
        /// <returns>The new instance containing all information about how the execution went.</returns>
        public FileExecutionResult ToFileExecutionResult()
        {
            FileExecutionResult result = new FileExecutionResult();

            result.Error = Error;
            result.File = Document.File;

            // Waiting and Processing both map to ExecutionStates.Undefined, so a result taken before
            // processing ends carries no outcome.
            switch (State)
            {
                case States.Processed:
                    result.ExecutionState = ExecutionStates.Success;
                    break;
                case States.Warning:
                    result.ExecutionState = ExecutionStates.DoneWithWarning;
                    break;
                case States.Error:
                    result.ExecutionState = ExecutionStates.Error;
                    break;
                case States.Aborted:
                    result.ExecutionState = ExecutionStates.Aborted;
                    break;
                default:
                    result.ExecutionState = ExecutionStates.Undefined;
                    break;
            }

            return result;
        }

        #endregion
    }
}
