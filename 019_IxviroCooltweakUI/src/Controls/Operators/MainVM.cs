/*
 * Edits the ordered list of operators that make up one command, keeping selection, validation
 * results, error messages and header labels in step with that list. Load fills the list, and
 * OperatorList_CollectionChanged hooks up each added operator's events and renumbers every item.
 * Every list or operator change funnels into OnChange, which revalidates through UpdateState and
 * then raises Change, except while IsLoading is set. Delete and paste record a clone of the stored
 * command, found by CommandId, with the undo/redo manager before changing the list and commit it
 * afterwards. The nested OperatorDropHandler holds a back reference to this view model, set in the
 * constructor, and performs drag-and-drop reordering.
 */
namespace Ixviro.Cooltweak.UI.Controls.Operators
{
    using Ixviro.Cooltweak.UI.Features;
    using Ixviro.Core.Utils;
    using Ixviro.Cooltweak.Common;
    using Ixviro.Cooltweak.Configuration;
    using Ixviro.Wpf.DragDrop;
    using Ixviro.Wpf.ViewModels;
    using Ixviro.Cooltweak.Web.Requests.V3;
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Collections.Specialized;
    using System.ComponentModel;
    using System.Globalization;
    using System.Linq;
    using System.Windows;

    /// <summary>
    /// Operators added to the list get this instance as their ParentList through IOperatorVMList,
    /// and IDropTarget calls are passed to OperatorDropHandler.
    /// </summary>
    public class MainVM : BaseLocalizedVM, INotifyPropertyChanged, IOperatorVMList, IDropTarget
    {
        #region CommandLoaded event

        public event EventHandler<EventArgs<CommandInfo>> CommandLoaded;

        /// <summary>
        /// Raised by Load after IsLoading is cleared but before its final UpdateState, so handlers
        /// see the new list while IsValid and ErrorMessages still hold the previous results.
        /// </summary>
        protected void OnCommandLoaded(CommandInfo command)
        {
            if (CommandLoaded != null)
                CommandLoaded(this, new EventArgs<CommandInfo>(command));
        }

        #endregion

        #region Change event

        public event EventHandler Change;

        /// <summary>
        /// While IsLoading is set this does nothing, so the Clear and each Add in Load neither
        /// validate nor raise Change; otherwise validation runs first, so Change handlers read the
        /// current IsValid and ErrorMessages.
        /// </summary>
        protected void OnChange()
        {
            if (IsLoading) return;

            UpdateState();

            if (Change != null)
                Change(this, null);
        }

        #endregion

        #region Private fields

        /// <summary>
        /// Id of the loaded command; GetCurrentCommand uses it to find the stored command that
        /// delete and paste snapshot for undo.
        /// </summary>
        private Guid CommandId { get; set; }

        /// <summary>
        /// Its ViewModel back reference is assigned in the constructor, and the IDropTarget members
        /// pass their calls to it.
        /// </summary>
        private OperatorDropHandler DropHandler = new OperatorDropHandler();
        private readonly ObservableCollection<String> errorMessages = new ObservableCollection<String>();

        private bool isDragAnDropEnabled = true;
        private bool isLoading;
        private bool isValid;
        private bool isLiveMode;
        private readonly ObservableCollection<OperatorBaseVM> operatorList = new ObservableCollection<OperatorBaseVM>();
        private OperatorBaseVM selectedOperator;

        #endregion

        #region Public properties

        public bool IsLoading
        {
            get { return isLoading; }
            protected set
            {
                isLoading = value;
                OnPropertyChanged("IsLoading");
            }
        }

        public bool IsValid
        {
            get { return isValid; }
            protected set
            {
                isValid = value;
                OnPropertyChanged("IsValid");
            }
        }

        public ObservableCollection<String> ErrorMessages
        {
            get { return errorMessages; }
        }

        [LocalizableProperty]
        public String ErrorMessagesLabel
        {
            // Uses the singular key only for exactly one message; any other count, zero included,
            // uses the plural key formatted with the count. ErrorMessages_CollectionChanged
            // re-raises this property whenever the collection changes.
            get { return ErrorMessages.Count == 1 ? Translator.GetString("MainErrorPanel.Label.Singular") : Translator.GetString("MainErrorPanel.Label.Plural").Fmt(ErrorMessages.Count); }
        }

        public bool IsMainErrorPanelVisible
        {
            get { return ErrorMessages.Count > 0; }
        }

        public bool IsDragAnDropEnabled
        {
            get { return isDragAnDropEnabled; }
            set
            {
                isDragAnDropEnabled = value;

                OnPropertyChanged("IsDragAnDropEnabled");
            }
        }

        /// <summary>
        /// The setter also notifies IsOperatorParametersModeVisible, because that getter returns
        /// false whenever live mode is on.
        /// </summary>
        public Boolean IsLiveMode
        {
            get { return isLiveMode; }
            set
            {
                isLiveMode = value;

                OnPropertyChanged("IsLiveMode");
                OnPropertyChanged("IsOperatorParametersModeVisible");
            }
        }

        /// <summary>
        /// This and the following panel flags are each true only when the selected operator has the
        /// matching OperationType, so at most one is true at a time; the SelectedOperator setter
        /// re-raises all of them.
        /// </summary>
        public Boolean IsResizePanelVisible
        {
            get { return SelectedOperator != null && SelectedOperator.OperationType == OperationTypes.Resize; }
        }

        public Boolean IsWatermarkPanelVisible
        {
            get { return SelectedOperator != null && SelectedOperator.OperationType == OperationTypes.Watermark; }
        }

        public Boolean IsScriptCommandPanelVisible
        {
            get { return SelectedOperator != null && SelectedOperator.OperationType == OperationTypes.ScriptCommand; }
        }

        public Boolean IsTwitterPanelVisible
        {
            get { return SelectedOperator != null && SelectedOperator.OperationType == OperationTypes.TwitterPublish; }
        }

        public Boolean IsFacebookPanelVisible
        {
            get { return SelectedOperator != null && SelectedOperator.OperationType == OperationTypes.FacebookPublish; }
        }

        public Boolean IsPicasaPanelVisible
        {
            get { return SelectedOperator != null && SelectedOperator.OperationType == OperationTypes.PicasaPublish; }
        }

        public Boolean IsFlickrPanelVisible
        {
            get { return SelectedOperator != null && SelectedOperator.OperationType == OperationTypes.FlickrPublish; }
        }

        public Boolean IsWeb500pxPanelVisible
        {
            get { return SelectedOperator != null && SelectedOperator.OperationType == OperationTypes.Web500pxPublish; }
        }

        public ObservableCollection<OperatorBaseVM> OperatorList
        {
            get { return operatorList; }
        }

        public OperatorBaseVM SelectedOperator
        {
            get { return selectedOperator; }
            // A null assignment is silently ignored while the list has items, so null is kept only
            // when the list is empty.
            set
            {
                if (value == null && this.OperatorList.Count > 0)
                    return;

                // Closes any rolling panel left open on the operator that is losing the selection.
                if (SelectedOperator != null)
                    SelectedOperator.OpenedPanel = RollingPanels.None;

                selectedOperator = value;

                OnPropertyChanged("SelectedOperator");

                OnPropertyChanged("IsResizePanelVisible");
                OnPropertyChanged("IsWatermarkPanelVisible");
                OnPropertyChanged("IsScriptCommandPanelVisible");
                OnPropertyChanged("IsTwitterPanelVisible");
                OnPropertyChanged("IsFacebookPanelVisible");
                OnPropertyChanged("IsPicasaPanelVisible");
                OnPropertyChanged("IsFlickrPanelVisible");
                OnPropertyChanged("IsWeb500pxPanelVisible");

                OnPropertyChanged("SelectedOperatorHeaderLabel");
                OnPropertyChanged("SelectedOperatorParametersModeLabel");
                OnPropertyChanged("IsOperatorParametersModeVisible");
            }
        }

        [LocalizableProperty]
        public string SelectedOperatorHeaderLabel
        {
            // Shows the 1-based position of the selected operator found by its InitialId, with the
            // label in upper case; for example, an operator at index 2 is shown as 3. If no
            // operator has that InitialId the search returns -1 and the shown number is 0.
            get { return SelectedOperator == null ? (null) : Translator.GetString("SelectedOperator.Header.Label").Fmt(GetOperationIndexByGuid(SelectedOperator.InitialId) + 1, (SelectedOperator.Label).ToUpperInvariant()); }
        }

        [LocalizableProperty]
        public string SelectedOperatorParametersModeLabel
        {
            get
            {
                OperationParametersDefinitionModes parametersMode;
                string label = null;

                if (SelectedOperator == null)
                    return label;

                parametersMode = SelectedOperator.SelectedParametersMode;

                // Static maps to the expert label and Live to the suggested label; any other mode
                // formats the header with an empty string.
                if (parametersMode == OperationParametersDefinitionModes.Static)
                    label = Translator.GetString("SelectedOperator.Mode.Expert.Label");
                else if (parametersMode == OperationParametersDefinitionModes.Live)
                    label = Translator.GetString("SelectedOperator.Mode.Suggested.Label");
                else
                    label = string.Empty;

                return Translator.GetString("SelectedOperator.Mode.Header").Fmt(label);
            }
        }

        public Boolean IsOperatorParametersModeVisible
        {
            get
            {
                if (IsLiveMode)
                    return false;

                // Operator_PropertyChanged re-raises this property when an operator's
                // IsCommonVisible changes, because the operator's IsParametersModeVisible can
                // change with it.
                return SelectedOperator == null ? false : SelectedOperator.IsParametersModeVisible;
            }
        }

        [LocalizableProperty]
        public String HeaderLabel
        {
            get
            {
                // Zero operators use the plural key without formatting, one uses the singular key,
                // and more format the plural key with the count; for example, 4 operators give the
                // plural text formatted with 4, in upper case.
                var opCount = this.OperatorList.Count;

                if (opCount == 0)
                    return Translator.GetString("Header.Label.Plural").ToUpperInvariant();

                if (opCount == 1)
                    return Translator.GetString("Header.Label.Singular").ToUpperInvariant();

                return Translator.GetString("Header.Label.Plural").Fmt(this.OperatorList.Count).ToUpperInvariant();
            }
        }

        [LocalizableProperty]
        public String HeaderDescription
        {
            get
            {
                // Only two texts exist: the Empty key for no operators and the Singular key for
                // any non-zero count.
                if (this.OperatorList.Count == 0)
                    return Translator.GetString("Header.Description.Empty");

                return Translator.GetString("Header.Description.Singular");
            }
        }

        #endregion

        public MainVM()
        {
            // Subscribing here, before any Load, makes sure every operator added later passes
            // through OperatorList_CollectionChanged and gets its events hooked up.
            this.OperatorList.CollectionChanged += OperatorList_CollectionChanged;
            this.ErrorMessages.CollectionChanged += ErrorMessages_CollectionChanged;

            this.DropHandler.ViewModel = this;
        }

        #region Public methods

        /// <summary>
        /// The command must not be null, because its Id is read at once. The list is rebuilt under
        /// IsLoading, the first operator is selected, and validation runs once at the end rather
        /// than once per added operator.
        /// </summary>
        public void Load(CommandInfo command)
        {
            OperatorBaseVM operatorBaseVM;

            this.IsLoading = true;
            this.CommandId = command.Id;
            this.OperatorList.Clear();

            foreach (var operation in command.Operations)
            {
                operatorBaseVM = this.GetOperatorBaseVM(operation);
                this.OperatorList.Add(operatorBaseVM);
            }

            // On an empty command FirstOrDefault gives null, which the setter accepts only because
            // the list is empty.
            this.SelectedOperator = this.OperatorList.FirstOrDefault();

            this.IsLoading = false;
            OnCommandLoaded(command);
            this.UpdateState();
        }

        public IList<OperatorBaseVM> GetOperatorList()
        {
            // Returns a separate copy of the list, so later changes to OperatorList do not affect
            // a caller that is enumerating the result.
            return this.OperatorList.ToList();
        }

        public OperatorBaseVM GetOperatorBaseVM(OperationInfo operation)
        {
            return OperatorBaseVM.Get(operation);
        }

        /// <summary>
        /// Inserts right after the selected operator and selects the first inserted one. For
        /// example, with [A,B,C] and B selected, inserting X and Y gives [A,B,X,Y,C] and selects X.
        /// With no selection, insertIndex stays 0, so the batch goes to the front of a non-empty
        /// list.
        /// </summary>
        public void InsertOperators(IList<OperationInfo> operations)
        {
            OperatorBaseVM operatorBaseVM;
            int insertIndex;

            if (operations == null)
                return;

            if (operations.Count == 0)
                return;

            insertIndex = 0;

            if (this.SelectedOperator != null)
            {
                while (insertIndex < this.OperatorList.Count)
                {
                    if (this.SelectedOperator.Equals(this.OperatorList[insertIndex]))
                    {
                        insertIndex++;
                        break;
                    }

                    insertIndex++;
                }
            }

            // Appends when the insertion point is at the end: the list is empty, the selected
            // operator is last, or the selection is not found in the list.
            if (insertIndex == this.OperatorList.Count)
            {
                var loadFirst = true;

                foreach (var operation in operations)
                {
                    operatorBaseVM = this.GetOperatorBaseVM(operation);
                    this.OperatorList.Add(operatorBaseVM);

                    if (loadFirst)
                    {
                        this.SelectedOperator = operatorBaseVM;
                        loadFirst = false;
                    }
                }
            }
            else
            {
                var loadFirst = true;

                foreach (var operation in operations)
                {
                    operatorBaseVM = GetOperatorBaseVM(operation);
                    // The post-increment places each next operation after the one before it, so
                    // the batch keeps its given order.
                    this.OperatorList.Insert(insertIndex++, operatorBaseVM);

                    if (loadFirst)
                    {
                        loadFirst = false;
                        this.SelectedOperator = operatorBaseVM;
                    }
                }
            }
        }

        /// <summary>
        /// After a culture change, each operator updates itself, and validation runs again so the
        /// error messages are rebuilt in the new language.
        /// </summary>
        protected override void UpdateInternal(CultureInfo culture)
        {
            base.UpdateInternal(culture);

            foreach (var @operator in this.OperatorList)
                @operator.Update(culture);

            this.UpdateState();
        }

        #endregion

        #region Operator Update Methods

        /// <summary>
        /// Builds a temporary command from each operator's GetOperation in list order, so a
        /// message's ObjectIndex is also an index into OperatorList. IsValid becomes false only for
        /// an overall Error or Fatal state, so warnings leave the command valid. Every operator is
        /// first reset to valid, and only those named by Error or Fatal messages are marked invalid
        /// again.
        /// </summary>
        private void UpdateState()
        {
            IList<GlobalValidator.CommandValidationMessage> messages;
            GlobalValidator.CommandValidationStates validatonResult;
            var command = new CommandInfo();

            foreach (var @operator in this.OperatorList)
                command.Operations.Add(@operator.GetOperation());

            // This list is replaced by the out argument of the next call; it is never read as
            // built here.
            messages = new List<GlobalValidator.CommandValidationMessage>();
            validatonResult = GlobalValidator.GetCommandOperatorsState(command, out messages);

            this.IsValid = !(validatonResult == GlobalValidator.CommandValidationStates.Error || validatonResult == GlobalValidator.CommandValidationStates.Fatal);

            foreach (var @operator in this.OperatorList)
                @operator.IsValid = true;

            if (this.ErrorMessages.Count > 0)
                this.ErrorMessages.Clear();

            foreach (var message in messages.Where(m => m.State == GlobalValidator.CommandValidationStates.Error || m.State == GlobalValidator.CommandValidationStates.Fatal))
            {
                OperatorBaseVM target = null;
                String messageText;

                // A message whose index is outside the list is not tied to an operator, so it is
                // reported by its ObjectId instead of an operator label.
                if (message.ObjectIndex >= 0 && message.ObjectIndex < command.Operations.Count)
                {
                    target = this.OperatorList[message.ObjectIndex];
                    target.IsValid = false;
                }

                // The message code serves as the translation key, and the text is formatted with
                // the operator label when there is one.
                messageText = Translator.GetString(message.Code).Fmt(target != null ? target.Label : message.ObjectId);

                // Identical texts are shown only once; for example, the same code raised for two
                // operators with the same label gives one entry.
                if (!this.ErrorMessages.Contains(messageText))
                    this.ErrorMessages.Add(messageText);
            }
        }

        /// <summary>
        /// Linear search by InitialId that returns the first match, or -1 when no operator has that
        /// id.
        /// </summary>
        private int GetOperationIndexByGuid(Guid operationId)
        {
            int operationIndex = 0;

            while (operationIndex < this.OperatorList.Count)
            {
                if (this.OperatorList[operationIndex].InitialId == operationId)
                    return operationIndex;

                operationIndex++;
            }

            return -1;
        }

        #endregion

        #region Events

        /// <summary>
        /// Does nothing unless the clipboard holds an operator, a target is given and GlobalManager
        /// allows the paste at that position. A clone of the clipboard operator is inserted, not
        /// the clipboard instance, and the clipboard is cleared at the end, so one copy can be
        /// pasted only once.
        /// </summary>
        private void PasteOperator(OperatorBaseVM target, Boolean isBefore)
        {
            var clipboard = ApplicationClipboard.GetOperator();
            OperatorBaseVM pasted;
            CommandRefreshAllAction action;
            CommandInfo command;
            int operatorIndex;

            if (clipboard == null)
                return;

            if (target == null)
                return;

            if(!GlobalManager.IsOperatorPasteAvailable(this.OperatorList.ToList(), clipboard, target, isBefore))
                return;

            action = null;
            command = GetCurrentCommand();

            // Register an undo/redo action for the current command
            if (command != null)
            {
                // The clone of the stored command is taken before the list changes, so the action
                // holds the state as it was before the paste; it is committed after the insertion.
                action = new CommandRefreshAllAction(CommandActionBase.CommandActions.OperatorCopyPaste, command.Clone(true));
                UndoRedoCommandManager.Current.AddAction(action);
            }

            // Clone the copied operation
            pasted = clipboard.Clone();

            // Find target operation and paste before or after it
            operatorIndex = 0;

            while (operatorIndex < this.OperatorList.Count)
            {
                if (target.Equals(this.OperatorList[operatorIndex]))
                {
                    // After the target means index + 1; when the target is last, Add gives the
                    // same position. For example, with a target at index 1 of 3 items, the pasted
                    // operator goes to index 2.
                    if (isBefore)
                        this.OperatorList.Insert(operatorIndex, pasted);
                    else if (operatorIndex < this.OperatorList.Count - 1)
                        this.OperatorList.Insert(operatorIndex + 1, pasted);
                    else
                        this.OperatorList.Add(pasted);

                    // Select the pasted operation
                    this.SelectedOperator = pasted;
                    break;
                }

                operatorIndex++;
            }

            if (action != null)
                action.Commit();

            // Adds one to the paste counter in the menu-editor usage statistics.
            ApplicationStatistics.Update<IStatsMenuEditorUIRequestDataV3>(report =>
            {
                var menuEditor = report.MenuEditor;
                menuEditor.OperatorPasteCount += 1;
            });

            ApplicationClipboard.ClearOperator();
        }

        private CommandInfo GetCurrentCommand()
        {
            // Looks up the loaded command in the user configuration by CommandId; a null result
            // means delete and paste record no undo action.
            return ConfigurationManager.Current.User.Commands.Where(c => c.Id == this.CommandId).FirstOrDefault();
        }

        #endregion

        #region Collection & Property events

        /// <summary>
        /// Unhooks removed operators and hooks up added ones. For a Move, ObservableCollection puts
        /// the same item in both OldItems and NewItems, so it is unhooked and then hooked again and
        /// ends with a single subscription.
        /// </summary>
        private void OperatorList_CollectionChanged(Object sender, NotifyCollectionChangedEventArgs e)
        {
            if (e.OldItems != null)
            {
                foreach (OperatorBaseVM removedOperator in e.OldItems)
                {
                    removedOperator.ParentList = null;
                    removedOperator.Change -= Operator_Change;
                    removedOperator.PropertyChanged -= Operator_PropertyChanged;

                    removedOperator.DeleteRequested -= Operator_DeleteRequested;
                    removedOperator.CopyRequest -= Operator_CopyRequest;
                    removedOperator.PasteAfterRequest -= Operator_PasteAfterRequest;
                    removedOperator.PasteBeforeRequest -= Operator_PasteBeforeRequest;
                }
            }

            if (e.NewItems != null)
            {
                foreach (OperatorBaseVM addedOperator in e.NewItems)
                {
                    addedOperator.ParentList = this;
                    addedOperator.Change += Operator_Change;
                    addedOperator.PropertyChanged += Operator_PropertyChanged;

                    addedOperator.DeleteRequested += Operator_DeleteRequested;
                    addedOperator.CopyRequest += Operator_CopyRequest;
                    addedOperator.PasteAfterRequest += Operator_PasteAfterRequest;
                    addedOperator.PasteBeforeRequest += Operator_PasteBeforeRequest;
                }
            }

            // Both header texts depend on the operator count, so they must be re-raised on every
            // list change.
            this.OnPropertyChanged("HeaderLabel");
            this.OnPropertyChanged("HeaderDescription");

            // Every operator is renumbered after each change, so IndexInCommand always matches the
            // operator's current position in the list.
            var i = 0;

            foreach (var item in this.OperatorList)
            {
                item.IsCopyPasteEnabled = true;
                // A lone operator can be neither deleted nor moved; both flags switch on as soon
                // as a second operator exists.
                item.IsDeletable = this.OperatorList.Count > 1;
                item.IndexInCommand = i++;
                item.IsMovable = this.OperatorList.Count > 1;
            }
        
            // Runs last so validation sees the final list and the updated flags; while loading it
            // returns without validating.
            OnChange();
        }

        private void ErrorMessages_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Both the panel visibility and the label depend on the message count.
            this.OnPropertyChanged("IsMainErrorPanelVisible");
            this.OnPropertyChanged("ErrorMessagesLabel");
        }

        private void Operator_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            var propertyName = e.PropertyName;

            // A new test settings path set on one operator is copied to every operator in the
            // list, the sender included, through the internal setter.
            if (propertyName == "TestSettingsFilePath")
            {
                var @operator = sender as OperatorBaseVM;

                foreach (var item in this.OperatorList)
                    item.SetTestSettingsFilePathInternal(@operator.TestSettingsFilePath);

                return;
            }

            if (propertyName == "IsCommonVisible")
                this.OnPropertyChanged("IsOperatorParametersModeVisible");
        }

        private void Operator_Change(object sender, EventArgs e)
        {
            OnChange();
        }

        /// <summary>
        /// When the selected operator is deleted, the selection moves to the operator before it, or
        /// to the second one when the first is deleted. This happens before Remove, so the setter
        /// gets a real operator while items remain. For example, with [A,B,C], deleting a selected
        /// B selects A, and deleting a selected A selects B.
        /// </summary>
        private void Operator_DeleteRequested(object sender, EventArgs<OperatorBaseVM> e)
        {
            if (e.Value == null)
                return;

            CommandRefreshAllAction action;

            if (e.Value.Equals(this.SelectedOperator))
            {
                int opIndex;

                for (opIndex = 0; opIndex < this.OperatorList.Count; opIndex++)
                {
                    if (e.Value.Equals(this.OperatorList[opIndex]))
                        break;
                }

                if (opIndex != 0)
                    this.SelectedOperator = this.OperatorList[Math.Max(0, opIndex - 1)];
                else if (this.OperatorList.Count > 1)
                    this.SelectedOperator = this.OperatorList[1];
            }

            // Get undo/redo action from current command
            action = null;
            var command = GetCurrentCommand();

            if (command != null)
            {
                // The snapshot is taken before Remove and committed after it, just as in
                // PasteOperator.
                action = new CommandRefreshAllAction(CommandActionBase.CommandActions.OperatorDelete, command.Clone(true));
                UndoRedoCommandManager.Current.AddAction(action);
            }

            this.OperatorList.Remove(e.Value);

            if (action != null)
                action.Commit();

            ApplicationStatistics.Update<IStatsMenuEditorUIRequestDataV3>(report =>
            {
                var menuEditor = report.MenuEditor;
                menuEditor.OperationDeleteCount += 1;
            });
        }

        private void Operator_CopyRequest(object sender, EventArgs<OperatorBaseVM> e)
        {
            if (e.Value == null)
                return;

            // Only stores the operator on the clipboard; PasteOperator clones it when it is
            // pasted.
            ApplicationClipboard.SetOperator(e.Value);
        }

        private void Operator_PasteBeforeRequest(object sender, EventArgs<OperatorBaseVM> e)
        {
            PasteOperator(e.Value, true);
        }

        private void Operator_PasteAfterRequest(object sender, EventArgs<OperatorBaseVM> e)
        {
            PasteOperator(e.Value, false);
        }

        #endregion

        #region IDropTarget Members

        public void DragOver(IDropInfo dropInfo)
        {
            this.DropHandler.DragOver(dropInfo);
        }

        public void Drop(IDropInfo dropInfo)
        {
            this.DropHandler.Drop(dropInfo);
        }

        #endregion

        #region INotifyPropertyChanged Members

        /// <summary>
        /// Explicit interface implementation that forwards to the inherited PropertyChanged event,
        /// so listeners that subscribe through INotifyPropertyChanged get the same notifications.
        /// </summary>
        event PropertyChangedEventHandler INotifyPropertyChanged.PropertyChanged
        {
            add { this.PropertyChanged += value; }
            remove { this.PropertyChanged -= value; }
        }

        #endregion

        #region OperatorDropTarget class

        /// <summary>
        /// Allows only reordering within the same visual onto an existing item, and only while
        /// IsDragAnDropEnabled is set.
        /// </summary>
        protected class OperatorDropHandler : DefaultDropHandler
        {
            public MainVM ViewModel { get; set; }


            /// <summary>
            /// With checkMoveAvailability false, only the cheap checks run, as DragOver uses them;
            /// Drop also asks GlobalManager whether the move is allowed. The strategy is MoveBefore
            /// when the drop InsertIndex equals the target's index, otherwise MoveAfter; for
            /// example, with the target at index 2, InsertIndex 2 means before and 3 means after.
            /// </summary>
            private Boolean IsDropEnabled(IDropInfo dropInfo, Boolean checkMoveAvailability)
            {
                OperatorBaseVM sourceOperatorVM;
                OperatorBaseVM targetOperatorVM;
                int insertIndex;
                GlobalManager.OperatorMoves moveStrategy;

                if (!this.ViewModel.IsDragAnDropEnabled)
                    return false;

                if (!DefaultDropHandler.CanAcceptData(dropInfo))
                    return false;

                // Drops from any other control are refused, so only items dragged within this list
                // are accepted.
                if (dropInfo.VisualTarget != dropInfo.DragInfo.VisualSource)
                    return false;

                if (dropInfo.TargetItem == null)
                    return false;

                if (!checkMoveAvailability)
                    return true;

                sourceOperatorVM = dropInfo.Data as OperatorBaseVM;
                targetOperatorVM = dropInfo.TargetItem as OperatorBaseVM;

                if (sourceOperatorVM == null)
                    return false;

                if (targetOperatorVM == null)
                    return false;

                insertIndex = 0;

                while (insertIndex < this.ViewModel.OperatorList.Count)
                {
                    if (targetOperatorVM.Equals(this.ViewModel.OperatorList[insertIndex]))
                        break;

                    insertIndex++;
                }

                if (insertIndex != dropInfo.InsertIndex)
                    moveStrategy = GlobalManager.OperatorMoves.MoveAfter;
                else
                    moveStrategy = GlobalManager.OperatorMoves.MoveBefore;

                if (!GlobalManager.IsOperatorMoveAvailable(this.ViewModel.OperatorList.ToList(), sourceOperatorVM, targetOperatorVM, moveStrategy).IsMoveAllowed)
                    return false;

                return true;
            }

            /// <summary>
            /// Only the cheap checks run here, so the insert marker can appear over a position that
            /// Drop later refuses after asking GlobalManager.
            /// </summary>
            public override void DragOver(IDropInfo dropInfo)
            {
                if (!this.IsDropEnabled(dropInfo, false))
                {
                    dropInfo.Effects = DragDropEffects.None;

                    return;
                }

                dropInfo.Effects = DragDropEffects.Move;
                dropInfo.DropTargetAdorner = DropTargetAdorners.Insert;
            }

            public override void Drop(IDropInfo dropInfo)
            {
                OperatorBaseVM sourceOperatorVM;
                OperatorBaseVM targetOperatorVM;

                if (!this.IsDropEnabled(dropInfo, true))
                    return;

                // The base handler runs only after every check, including GlobalManager's, has
                // passed, and the move counter is raised only then.
                base.Drop(dropInfo);

                ApplicationStatistics.Update<IStatsMenuEditorUIRequestDataV3>(report =>
                {
                    var menuEditor = report.MenuEditor;
                    menuEditor.OperationMoveCount += 1;
                });

                sourceOperatorVM = dropInfo.Data as OperatorBaseVM;
                targetOperatorVM = dropInfo.TargetItem as OperatorBaseVM;

                // If the dragged operator was selected, the selection goes to the drop target;
                // otherwise the dragged operator becomes selected.
                if (sourceOperatorVM.Equals(this.ViewModel.SelectedOperator))
                    this.ViewModel.SelectedOperator = targetOperatorVM;
                else
                     this.ViewModel.SelectedOperator = sourceOperatorVM;
            }
        }

        #endregion

        #region RollingPanels enum

        /// <summary>
        /// Values for an operator's OpenedPanel; the SelectedOperator setter sets None on the
        /// operator that loses the selection.
        /// </summary>
        public enum RollingPanels
        {
            None = 0,
            TestSettings = 1,
            Presets = 2,
        }

        #endregion
    }
}
