using Ixviro.Core;
using Ixviro.Core.Enums;
using Ixviro.Core.Exceptions;
using Ixviro.Core.Serializers;
using Ixviro.Core.Utils;
using Ixviro.Cooltweak.Common;
using Ixviro.Cooltweak.Configuration;
using Ixviro.Cooltweak.UI.Controls.Dialogs;
using Ixviro.Cooltweak.UI.Controls.Map;
using Ixviro.Cooltweak.UI.Controls.OutputOptions;
using Ixviro.Cooltweak.UI.Services;
using Ixviro.Media.Metadata;
using Ixviro.Media.Metadata.Gps;
using Ixviro.Wpf;
using static Ixviro.Wpf.Controls.HighlightTextBox;
using Ixviro.Wpf.DragDrop;
using Ixviro.Wpf.ViewModels;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Security;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Security.Cryptography;
using System.Collections.Specialized;
using System.Windows.Threading;
using Ixviro.Cooltweak.UI.ViewModels;
using Ixviro.Cooltweak.Web.Requests.V3;
using Ixviro.Cooltweak.Web.Requests;

namespace Ixviro.Cooltweak.UI.Controls.Publishing
{
    /// <summary>
    /// View model of the organize documents workflow step
    /// </summary>
    public class OrganizeDocumentsVM : WorkflowItemBaseVM, IDropTarget
    {
        #region Fields

        /// <summary>
        /// Indexation of user preference per document type
        /// </summary>
        private readonly IDictionary<DocumentTypes, DocumentEditionUserPreferenceInfo> documentEditionUserPreferences =
            new Dictionary<DocumentTypes, DocumentEditionUserPreferenceInfo>();

        /// <summary>
        /// List of documents
        /// </summary>
        private readonly ObservableCollection<UserDocumentVM> documents = new ObservableCollection<UserDocumentVM>();

        /// <summary>
        /// List of rejected documents
        /// </summary>
        private readonly ObservableCollection<RejectedDocumentVM> rejectedDocuments =
            new ObservableCollection<RejectedDocumentVM>();

        /// <summary>
        /// Options to order documents
        /// </summary>
        private readonly ObservableCollection<DocumentSortOrders> orderingOptions =
            new ObservableCollection<DocumentSortOrders>();

        /// <summary>
        /// The maximum number of documents that can be selected at the same time
        /// </summary>
        private int maxSelectableDocuments = int.MaxValue;

        /// <summary>
        /// The maximum byte size of documents that can be selected at the same time
        /// </summary>
        private long maxSelectableByteSize = long.MaxValue;

        /// <summary>
        /// The selected document
        /// </summary>
        private UserDocumentVM selectedDocument;

        /// <summary>
        /// A flag indicating if the data of this viewmodel have been loaded
        /// </summary>
        private bool isLoaded = false;

        /// <summary>
        /// A flag indicating if the viewmodel is currently in group update
        /// </summary>
        private bool isGroupedUpdate = false;

        // Error reason to display if the user selection is invalid
        private string selectedDocumentErrorLabel;

        // Patterns that can be applied to documents names
        private readonly ObservableCollection<RenameKeywordVM> groupedEditionPatterns = new ObservableCollection<RenameKeywordVM>();

        // List of keywords with custom style use in textboxes
        private readonly IList<KeywordStyleInfo> groupedEditionPatternsKeywords = new List<KeywordStyleInfo>();

        // The selected documents ordering option
        private DocumentSortOrders selectedOrderingOption = DocumentSortOrders.Custom;

        // A flag indicating if the document properties area is visible
        private bool isDocumentPropertiesVisible = false;

        // A flag indicating if the documents grouped edition panel is expanded
        private bool isGroupedEditionPanelExpanded = false;

        // A flag indicating if the prefix is chcked in the grouped edition
        private bool isGroupedEditionPrefixChecked = false;

        // A flag indicating if the prefix is chcked in the grouped edition
        private bool isGroupedEditionSuffixChecked = false;

        // The prefix pattern used for the grouped edition
        private string groupedEditionPrefix;

        // The suffix pattern used for the grouped edition
        private string groupedEditionSuffix;

        // A flag indicating if the user message panel is expanded
        private bool isUserMessagePanelExpanded = false;

        // A flag indicating if the rejected document message panel is expanded
        private bool isRejectedDocumentPanelExpanded = false;

        // The organize documents context informations
        private OrganizeDocumentContext documentsContext;

        // Message specific to the user
        private string userMessageText;

        // A flag indicating if the modal panel is visible
        private bool isModalPanelVisible;

        private readonly ReadOnlyMapVM mapReadOnlyViewmodel = new ReadOnlyMapVM() { IsCloseButtonVisible = true, IsMovable = true, IsZoomable = true };
        private readonly EditableMapVM mapEditableViewmodel = new EditableMapVM();
        private readonly DocumentPreviewBoxVM documentPreviewBoxViewmodel = new DocumentPreviewBoxVM();
        #endregion

        #region Properties

        public override WorkflowSteps WorkflowStep { get { return WorkflowSteps.OrganizeDocuments; } }

        /// <summary>
        /// The indexation of users preferences for documents edition, per document type
        /// </summary>
        protected IDictionary<DocumentTypes, DocumentEditionUserPreferenceInfo> DocumentEditionUserPreferences
        {
            get { return documentEditionUserPreferences; }
        }

        /// <summary>
        /// The type of documents handled
        /// </summary>
        public DocumentTypes DocumentsType { get; private set; }

        /// <summary>
        /// The documents provider
        /// </summary>
        protected IOrganizeDocumentsProvider Provider { get { return base.Provider as IOrganizeDocumentsProvider; } }

        /// <summary>
        /// The list of documents
        /// </summary>
        public ObservableCollection<UserDocumentVM> Documents { get { return documents; } }

        /// <summary>
        /// The list of rejected documents
        /// </summary>
        public ObservableCollection<RejectedDocumentVM> RejectedDocuments { get { return rejectedDocuments; } }

        /// <summary>
        /// Gets or sets the selected document
        /// </summary>
        [LocalizableProperty]
        public UserDocumentVM SelectedDocument
        {
            // With no explicit selection yet, the first document is shown, so the getter returns
            // null only when the list is empty.
            get { return this.selectedDocument ?? this.Documents.FirstOrDefault(); }
            // A null value never clears an existing selection; it only falls back to the first
            // document when nothing was selected before, and then stays null if the list is empty.
            set
            {
                // In case of an invalid document
                if (value == null)
                {
                    // Keep the selected document as is (only if the selected document has been already validated once)
                    if (this.selectedDocument != null)
                        return;

                    // Use the first document in the list
                    value = this.Documents.FirstOrDefault();
                }

                this.selectedDocument = value;
                this.OnPropertyChanged("SelectedDocument");
                // The preview box always follows the stored selection, so every path that changes
                // the selection goes through this setter.
                DocumentPreviewBoxViewmodel.Document = this.selectedDocument;
            }
        }

        /// <summary>
        /// Gets the number of selected documents
        /// </summary>
        public int SelectedDocumentCount { get { return this.Documents.Count(d => d.IsSelected); } }

        /// <summary>
        /// Gets a label indicating.
        /// The number of documents selected or unselected by the user.
        /// </summary>
        [LocalizableProperty]
        public string SelectedDocumentCountLabel
        {
            get
            {
                return (this.SelectedDocumentCount < 2 ? // Singular or plural label
                    Translator.GetString("SELECTED_DOCUMENT_singular") :
                    Translator.GetString("SELECTED_DOCUMENT_plural")).ToUpperInvariant();
            }
        }

        /// <summary>
        /// Gets a label indicating.
        /// The reason why the documents selection is not valid.
        /// </summary>
        public string SelectedDocumentErrorLabel
        {
            get { return selectedDocumentErrorLabel; }
            protected set
            {
                this.selectedDocumentErrorLabel = value;
                this.OnPropertyChanged("SelectedDocumentErrorLabel");
            }
        }

        /// <summary>
        /// Gets a flag indicating if the current selection does not meet the requirement.
        /// </summary>
        public bool IsSelectionValid { get { return string.IsNullOrEmpty(this.SelectedDocumentErrorLabel); } }

        /// <summary>
        /// The available ordering options for the documents
        /// </summary>
        public ObservableCollection<DocumentSortOrders> OrderingOptions { get { return orderingOptions; } }

        /// <summary>
        /// The currently selected ordering option
        /// </summary>
        public DocumentSortOrders SelectedOrderingOption
        {
            get { return selectedOrderingOption; }
            set
            {
                // Statistics are reported before the field changes, so the lambda can still
                // compare the new value with the previous one; a culture refresh and a switch back
                // to Custom are not counted as a user sort.
                ApplicationStatistics.Update<IStatsEngineRequestDataV3>(report =>
                {
                    // Report a user sort only on an actual change
                    if (value != selectedOrderingOption && value != DocumentSortOrders.Custom && !IsUpdatingCulture)
                        report.Engine.UpdateCurrentWorkflow(workflow => { workflow.UIIsUserSorted = true; });
                });

                selectedOrderingOption = value;

                this.OnPropertyChanged("SelectedOrderingOption");

                // During a culture refresh the option is only re-assigned to restore the combo
                // box, so the documents are not reordered.
                if (!IsUpdatingCulture)
                    UpdateDocumentsOrdering();
            }
        }

        /// <summary>
        /// Flag indicating if the document properties area is visible
        /// </summary>
        public bool IsDocumentPropertiesVisible
        {
            get { return isDocumentPropertiesVisible; }
            set
            {
                isDocumentPropertiesVisible = value;
                this.OnPropertyChanged("IsDocumentPropertiesVisible");
            }
        }

        /// <summary>
        /// Flag indicating if the document grouped edition panel is expanded
        /// </summary>
        public bool IsGroupedEditionPanelExpanded
        {
            get { return isGroupedEditionPanelExpanded; }
            set
            {
                isGroupedEditionPanelExpanded = value;
                this.OnPropertyChanged("IsGroupedEditionPanelExpanded");
            }
        }

        /// <summary>
        /// A flag indicating if the prefix is chcked in the grouped edition
        /// </summary>
        public bool IsGroupedEditionPrefixChecked
        {
            get { return isGroupedEditionPrefixChecked; }
            set
            {
                isGroupedEditionPrefixChecked = value;
                this.OnPropertyChanged("IsGroupedEditionPrefixChecked");

                // The saved prefix for the selected document's type is only offered when the box
                // is checked and the field is still empty, so text the user already typed is never
                // overwritten. The field is written directly to avoid a second
                // UpdateDocumentGroupedText call through the property setter.
                if (this.isGroupedEditionPrefixChecked && string.IsNullOrEmpty(GroupedEditionPrefix))
                {
                    if (SelectedDocument != null && DocumentEditionUserPreferences.ContainsKey(SelectedDocument.DocumentType))
                    {
                        // Update with last used preference
                        groupedEditionPrefix = DocumentEditionUserPreferences[SelectedDocument.DocumentType].Prefix;
                        OnPropertyChanged("GroupedEditionPrefix");
                    }
                }

                UpdateDocumentGroupedText();
            }
        }

        /// <summary>
        /// A flag indicating if the suffix is chcked in the grouped edition
        /// </summary>
        public bool IsGroupedEditionSuffixChecked
        {
            get { return isGroupedEditionSuffixChecked; }
            set
            {
                isGroupedEditionSuffixChecked = value;
                this.OnPropertyChanged("IsGroupedEditionSuffixChecked");

                // Same rule as the prefix: the remembered suffix fills the field only when it is
                // checked and empty.
                if (this.isGroupedEditionSuffixChecked)
                {
                    if (string.IsNullOrEmpty(GroupedEditionSuffix))
                    {
                        if (SelectedDocument != null && DocumentEditionUserPreferences.ContainsKey(SelectedDocument.DocumentType))
                        {
                            // Update with last used preference
                            groupedEditionSuffix = DocumentEditionUserPreferences[SelectedDocument.DocumentType].Suffix;
                            this.OnPropertyChanged("GroupedEditionSuffix");
                        }
                    }
                }

                UpdateDocumentGroupedText();
            }
        }

        /// <summary>
        /// The prefix pattern used for the grouped edition
        /// </summary>
        public string GroupedEditionPrefix
        {
            get { return groupedEditionPrefix; }
            set
            {
                this.groupedEditionPrefix = value;
                this.OnPropertyChanged("GroupedEditionPrefix");
                UpdateDocumentGroupedText();
            }
        }

        /// <summary>
        /// The suffix pattern used for the grouped edition
        /// </summary>
        public string GroupedEditionSuffix
        {
            get { return groupedEditionSuffix; }
            set
            {
                groupedEditionSuffix = value;
                this.OnPropertyChanged("GroupedEditionSuffix");
                UpdateDocumentGroupedText();
            }
        }

        /// <summary>
        /// Gets or sets a flag indicating if the user specific message panel is expanded
        /// </summary>
        public bool IsUserMessagePanelExpanded
        {
            get { return isUserMessagePanelExpanded; }
            protected set
            {
                isUserMessagePanelExpanded = value;
                this.OnPropertyChanged("IsUserMessagePanelExpanded");
            }
        }

        /// <summary>
        /// Gets a flag indicating if some specific message from the provider is defined
        /// </summary>
        public bool HasRejectedDocuments { get { return RejectedDocuments.Count > 0; } }

        /// <summary>
        /// Gets the message about rejected items
        /// </summary>
        [LocalizableProperty]
        public string RejectedDocumentMessage { get { return Translator.GetString("ORGANIZE_DOCUMENT_rejected_documents_message") + " (" + RejectedDocuments.Count + ")"; } }

        /// <summary>
        /// Gets or sets a flag indicating if the specific rejected document message panel is expanded
        /// </summary>
        public bool IsRejectedDocumentPanelExpanded
        {
            get { return this.isRejectedDocumentPanelExpanded && this.HasRejectedDocuments; }
            set
            {
                isRejectedDocumentPanelExpanded = value;
                this.OnPropertyChanged("IsRejectedDocumentPanelExpanded");
            }
        }

        /// <summary>
        /// The current context informations and filters
        /// </summary>
        protected OrganizeDocumentContext DocumentsContext
        {
            get { return documentsContext; }
            private set
            {
                // We can't have empty context
                this.documentsContext = value ?? new OrganizeDocumentContext();
                // The limits and user message are copied from the context on every assignment, and
                // each limit setter re-runs the selection check.
                MaxSelectableDocuments = documentsContext.MaxSelectableDocuments;
                MaxSelectableByteSize = documentsContext.MaxEnabledByteSize;
                UserMessageText = documentsContext.UserMessage;
            }
        }

        /// <summary>
        /// Message specific to the user
        /// </summary>
        public string UserMessageText
        {
            get { return userMessageText; }
            set { SetUserMessage(value); }
        }

        /// <summary>
        /// The maximum number of documents that can be selected at the same time
        /// </summary>
        public int MaxSelectableDocuments
        {
            get { return maxSelectableDocuments; }
            set
            {
                maxSelectableDocuments = value;
                this.OnPropertyChanged("MaxSelectableDocuments");
                CheckNextStepAvailability();
            }
        }

        /// <summary>
        /// The maximum byte size of documents that can be selected at the same time
        /// </summary>
        public long MaxSelectableByteSize
        {
            get { return maxSelectableByteSize; }
            set
            {
                this.maxSelectableByteSize = value;
                this.OnPropertyChanged("MaxSelectableByteSize");
                CheckNextStepAvailability();
            }
        }

        /// <summary>
        /// Gets or sets the patterns to apply in the grouped edition
        /// </summary>
        public ObservableCollection<RenameKeywordVM> GroupedEditionPatterns { get { return groupedEditionPatterns; } }

        /// <summary>
        /// Gets or sets the keywords to use with custom markup for text boxes that
        /// support specific text markup highlight (edition in grouped mode)
        /// </summary>
        public IList<KeywordStyleInfo> GroupedEditionPatternsKeywords
        {
            get { return groupedEditionPatternsKeywords; }
        }

        /// <summary>
        /// A flag indicating if the modal panel is visible.
        /// It can be used to block the access to the rest of the UI.
        /// </summary>
        public bool IsModalPanelVisible
        {
            get { return isModalPanelVisible; }
            set
            {
                isModalPanelVisible = value;
                this.OnPropertyChanged("IsModalPanelVisible");
            }
        }

        /// <summary>
        /// A flag indicating if the value of the grouped edition's prefix field is focused.
        /// </summary>
        public bool IsGroupedEditionPrefixFocused
        {
            get { return isGroupedEditionPrefixFocused; }
            set
            {
                isGroupedEditionPrefixFocused = value;
                this.OnPropertyChanged("IsGroupedEditionPrefixFocused");
            }
        } private bool isGroupedEditionPrefixFocused;


        /// <summary>
        /// A flag indicating if the value of the grouped edition's suffix field is focused.
        /// </summary>
        public bool IsGroupedEditionSuffixFocused
        {
            get { return isGroupedEditionSuffixFocused; }
            set
            {
                isGroupedEditionSuffixFocused = value;
                this.OnPropertyChanged("IsGroupedEditionSuffixFocused");
            }
        } private bool isGroupedEditionSuffixFocused;


        /// <summary>
        /// Gets the viewmodel for the read only map
        /// </summary>
        public ReadOnlyMapVM MapReadOnlyViewmodel { get { return mapReadOnlyViewmodel; } }

        /// <summary>
        /// Gets the viewmodel for the editable map.
        /// </summary>
        public EditableMapVM MapEditableViewmodel { get { return mapEditableViewmodel; } }

        /// <summary>
        /// Gets the viewmodel for the document preview
        /// </summary>
        [LocalizableProperty]
        public DocumentPreviewBoxVM DocumentPreviewBoxViewmodel { get { return documentPreviewBoxViewmodel; } }
        #endregion

        #region Constructor

        /// <summary>
        /// Initializes a new instance of the OrganizeDocumentsVM class
        /// </summary>
        public OrganizeDocumentsVM(DocumentTypes documentTypes, IOrganizeDocumentsProvider provider)
            : base(provider)
        {
            DocumentsType = documentTypes;

            Documents.CollectionChanged += Documents_CollectionChanged;
            RejectedDocuments.CollectionChanged += RejectedDocuments_CollectionChanged;
            CheckNextStepAvailability();

            foreach (DocumentSortOrders orderEntry in Enum.GetValues(typeof(DocumentSortOrders)))
                this.OrderingOptions.Add(orderEntry);

            InitializeGroupedEditionPatterns();
            InitializeGroupedEditionPatternsKeywords();

            // Controls events handling
            MapReadOnlyViewmodel.Close += MapReadOnlyViewmodel_Close;
            MapEditableViewmodel.Validate += MapEditableViewmodel_Validate;
            MapEditableViewmodel.Cancel += MapEditableViewmodel_Cancel;
        }
        #endregion

        #region Methods

        /// <summary>
        /// Called when going back to the previous step.
        /// </summary>
        protected override bool PreviousStepInternal()
        {
            return true;
        }

        /// <summary>
        /// Called once the selection is valid.
        /// </summary>
        protected override bool NextStepInternal()
        {
            // The selection is checked again here so the result reflects the current documents
            // rather than the last notified state.
            this.CheckNextStepAvailability();
            return this.IsNextStepEnabled;
        }

        /// <summary>
        /// Called each time the selection has been changed.
        /// </summary>
        private void CheckNextStepAvailability()
        {
            CheckSelection();
            // Moving to the next step is enabled only when CheckSelection left no error message.
            this.IsNextStepEnabled = this.IsSelectionValid;
        }

        /// <summary>
        /// Ensure that the selection is valid
        /// </summary>
        private void CheckSelection()
        {
            string errorLabel = null;

            // Checks run from the most general to the most specific and only the first failing one
            // sets the message; a limit of zero is reported before an empty selection.
            if (MaxSelectableDocuments == 0)
                errorLabel = Translator.GetString("ORGANIZE_DOCUMENT_maximum_selectable_documents_zero_error");
            else if (SelectedDocumentCount == 0)
                errorLabel = Translator.GetString("ORGANIZE_DOCUMENT_maximum_documents_undefined_error");
            else if (SelectedDocumentCount > MaxSelectableDocuments)
                errorLabel = MaxSelectableDocuments == 1 ?
                    Translator.GetString("ORGANIZE_DOCUMENT_maximum_documents_allowed_for_this_document_error_singular") :
                    string.Format(Translator.GetString("ORGANIZE_DOCUMENT_maximum_documents_allowed_for_this_document_error_plural"), MaxSelectableDocuments);
            else if (MaxSelectableByteSize != long.MaxValue)
            {
                // The byte total is only computed when a size limit is set, since long.MaxValue
                // means no limit. This path reads d.File.File.File without the null checks used
                // when sorting by weight.
                long size = Documents.Where(d => d.IsSelected).Sum(d => d.File.File.File.Length);

                if (size > MaxSelectableByteSize)
                {
                    // The total is converted to a readable unit with one decimal, and its weight
                    // and translated unit name fill the error message.
                    FormattingExtensions.WeightInfo weightInfo = FormattingExtensions.GetAdjustedSize(size, WeightUnits.Byte, 1);
                    errorLabel = string.Format(Translator.GetString("ORGANIZE_DOCUMENT_files_are_too_heavy_error"), string.Format("{0} {1}", weightInfo.Weight, Translator.GetString(weightInfo.Unit)));
                }
            }

            // The selected documents must be valid as well
            if (string.IsNullOrEmpty(errorLabel))
            {
                int invalidDocumentCount = Documents.Where(d => d.IsSelected).Count(d => d.ValidationState == UserDocumentVM.DocumentValidationStates.Error);
                if (invalidDocumentCount == 1)
                    errorLabel = Translator.GetString("ORGANIZE_DOCUMENT_cant_be_selected_error");
                else if (invalidDocumentCount > 1)
                    errorLabel = string.Format(Translator.GetString("ORGANIZE_DOCUMENT_cant_be_selected_error_plural"), invalidDocumentCount);
            }

            // IsSelectionValid is derived from this label, so it is notified explicitly after the
            // label changes.
            this.SelectedDocumentErrorLabel = errorLabel;
            this.OnPropertyChanged("IsSelectionValid");
        }

        /// <summary>
        /// Update the documents ordering
        /// </summary>
        private void UpdateDocumentsOrdering()
        {
            IList<UserDocumentVM> orderedDocs = new List<UserDocumentVM>();

            switch (SelectedOrderingOption)
            {
                case DocumentSortOrders.NameAscending:
                    orderedDocs = Documents.OrderBy(d => d.InitialFileName).ToList();
                    break;

                case DocumentSortOrders.NameDescending:
                    orderedDocs = Documents.OrderByDescending(d => d.InitialFileName).ToList();
                    break;

                case DocumentSortOrders.DateAscending:
                    orderedDocs = Documents.OrderBy(d => d.File != null && d.File.MetaData != null ? (d.File.MetaData.GetDateProperty(MetaCommonProperties.LastModificationTime) ?? d.InitialFileDate) : d.InitialFileDate).ToList();
                    break;

                case DocumentSortOrders.DateDescending:
                    orderedDocs = Documents.OrderByDescending(d => d.File != null && d.File.MetaData != null ? (d.File.MetaData.GetDateProperty(MetaCommonProperties.LastModificationTime) ?? d.InitialFileDate) : d.InitialFileDate).ToList();
                    break;

                case DocumentSortOrders.WeightAscending:
                    orderedDocs = Documents.OrderBy(d => d.File != null && d.File.File != null ? d.File.File.File.Length : 0).ToList();
                    break;

                case DocumentSortOrders.WeightDescending:
                    orderedDocs = Documents.OrderByDescending(d => d.File != null && d.File.File != null ? d.File.File.File.Length : 0).ToList();
                    break;

                // Custom, and any value not listed above, leaves orderedDocs null so the current
                // order, for example one set by drag and drop, is kept.
                default:
                    orderedDocs = null;
                    break;
            }

            // Keep the current order
            if (orderedDocs == null)
                return;

            // The flag must be raised before Clear and the re-adds, because each of those raises
            // CollectionChanged, which calls OnDocumentListChange; while the flag is set that
            // handler only notifies and skips renumbering and validation, so the work runs once at
            // the end instead of once per document.
            isGroupedUpdate = true; // Prevent from group update reactivation for each document index update

            Documents.Clear();
            foreach (UserDocumentVM doc in orderedDocs)
                Documents.Add(doc);

            // The flag is lowered before the single OnDocumentListChange call below; lowering it
            // afterwards would make that call skip renumbering and the selection check too.
            isGroupedUpdate = false; // Group update done, refresh once

            this.OnDocumentListChange();
        }

        /// <summary>
        /// Called when a document is being validated
        /// </summary>
        public void ValidateDocuments()
        {
            // The selected list is taken once before the loop and passed to every document, so
            // each one validates against the same selection snapshot.
            IList<UserDocumentVM> selectedDocuments = this.Documents.Where(d => d.IsSelected).ToList();

            foreach (UserDocumentVM document in Documents)
                document.Validate(selectedDocuments);

            CheckNextStepAvailability();
        }

        /// <summary>
        /// Select or unselect all the documents at once
        /// </summary>
        /// <param name="isSelected">The selection state to apply</param>
        public void SelectedAllDocuments(bool isSelected)
        {
            // While this flag is set, each IsSelected change still reaches
            // OnDocumentIsSelectedChange through PropertyChanged, but that method returns before
            // renumbering and validating; the single call after the loop does that work once.
            isGroupedUpdate = true; // Prevent from an update for each document

            foreach (UserDocumentVM document in Documents)
                document.IsSelected = isSelected;

            isGroupedUpdate = false;

            OnDocumentIsSelectedChange();
        }

        /// <summary>
        /// Update the inner text of the documents. Describing the grouped edition is applied.
        /// </summary>
        private void UpdateDocumentGroupedText()
        {
            // Unchecked parts are sent as null so each document drops that part, while the typed
            // prefix or suffix text itself is kept for when the box is checked again.
            foreach (UserDocumentVM document in this.Documents)
                document.ApplyGroupedEditionChange(new GroupedEditionData { PrefixText = IsGroupedEditionPrefixChecked ? GroupedEditionPrefix : null, SuffixText = IsGroupedEditionSuffixChecked ? GroupedEditionSuffix : null });

            ApplicationStatistics.Update<IStatsEngineRequestDataV3>(report =>
            {
                // Report the grouped edition usage
                if (IsGroupedEditionPrefixChecked || IsGroupedEditionSuffixChecked)
                {
                    report.Engine.UpdateCurrentWorkflow(workflow => { workflow.UIIsGroupEdit = true; });
                }
            });

            // Each checked pattern is stored in the preference of every loaded document type, not
            // only the selected document's type; these values are persisted when the step loses
            // focus.
            if (IsGroupedEditionPrefixChecked)
            {
                // Remember the current prefix pattern
                foreach (var item in DocumentEditionUserPreferences.Values)
                {
                    item.Prefix = GroupedEditionPrefix;
                }
            }

            if (IsGroupedEditionSuffixChecked)
            {
                // Remember the current suffix pattern
                foreach (var item in DocumentEditionUserPreferences.Values)
                {
                    item.Suffix = GroupedEditionSuffix;
                }
            }
        }

        /// <summary>
        /// Update the index of the selected documents
        /// </summary>
        private void UpdateDocumentsIndexes()
        {
            // Selected documents are numbered from 1 in list order and unselected ones get 0; for
            // example, with documents A, B, C and only A and C selected, A gets 1, B gets 0 and C
            // gets 2.
            int index = 1;

            foreach (UserDocumentVM doc in this.Documents)
                doc.Index = doc.IsSelected ? index++ : 0;

            // Names are only rebuilt when a checked prefix or suffix contains the sequence
            // pattern, since only that pattern depends on the indexes just changed.
            if (IsGroupedEditionPrefixChecked && RenameOutputRule.ContainsPattern(GroupedEditionPrefix, RenameOutputRule.RenamePatterns.Counter))
            {
                UpdateDocumentGroupedText();
            }
            else if (IsGroupedEditionSuffixChecked && RenameOutputRule.ContainsPattern(GroupedEditionSuffix, RenameOutputRule.RenamePatterns.Counter))
            {
                UpdateDocumentGroupedText();
            }
        }

        /// <summary>
        /// Initialize the list of grouped edition patterns
        /// </summary>
        private void InitializeGroupedEditionPatterns()
        {
            GroupedEditionPatterns.Clear();

            foreach (KeyValuePair<RenameOutputRule.RenamePatterns, IList<string>> pattern in RenameOutputRule.RenammingPatterns)
            {
                GroupedEditionPatterns.Add(new RenameKeywordVM
                {
                    Pattern = pattern.Key,
                    Keyword = RenameOutputRule.GetKeywordMarkup(pattern.Value.FirstOrDefault()),
                    Keywords = pattern.Value.Select(k => RenameOutputRule.GetKeywordMarkup(k)).ToList(),
                    Description = Translator.GetString("RENAME_OUTPUT" + "_" + pattern.Key.ToString("G"))
                });
            }

            this.OnPropertyChanged("GroupedEditionPatterns");
        }

        /// <summary>
        /// Initialize the list of grouped edition patterns
        /// </summary>
        private void InitializeGroupedEditionPatternsKeywords()
        {
            GroupedEditionPatternsKeywords.Clear();

            foreach (KeyValuePair<RenameOutputRule.RenamePatterns, IList<string>> pattern in RenameOutputRule.RenammingPatterns)
            {
                foreach (string key in pattern.Value ?? new List<string>())
                {
                    GroupedEditionPatternsKeywords.Add(new KeywordStyleInfo
                    {
                        FontWeight = FontWeights.Bold,
                        Foreground = (SolidColorBrush)Application.Current.FindResource("LIGHT_TEXT_COLOR"),
                        Text = RenameOutputRule.GetKeywordMarkup(key)
                    });
                }
            }

            this.OnPropertyChanged("GroupedEditionPatternsKeywords");
        }

        /// <summary>
        /// Update the current user message with the specified one
        /// </summary>
        /// <param name="message">The new message to set</param>
        private void SetUserMessage(string message)
        {
            userMessageText = message;
            OnPropertyChanged("UserMessageText");
            IsUserMessagePanelExpanded = !string.IsNullOrEmpty(message);
        }

        /// <summary>
        /// Compute the key that can store user preferences about document edition (according to a user provider if any)
        /// </summary>
        /// <param name="documentType">The type of document to store</param>
        /// <returns>Returns the key for user preference store</returns>
        private string GetDocumentUserPreferenceKey(DocumentTypes documentType)
        {
            IAuthenticationProvider provider = this.Provider as IAuthenticationProvider;
            string userId =
                provider != null && provider.AuthenticatedUser != null ?
                provider.AuthenticatedUser.Id.GetMD5() :
                string.Empty.PadLeft(32, '0');

            // The key combines the document type name with a per-user part, so each user and
            // service keeps separate naming preferences.
            return "OrganizeDocuments-" + documentType.ToString("G") + userId;
        }
        #endregion

        #region Overrides

        /// <summary>
        /// Get documents
        /// </summary>
        /// <returns>Returns the async method result</returns>
        private AsyncManager.AsyncMethodResults<GetDocumentsAsyncResults> GetDocumentsAsync()
        {
            var results = new AsyncManager.AsyncMethodResults<GetDocumentsAsyncResults>(null);
            var asyncResults = new GetDocumentsAsyncResults();

            try
            {
                IList<RejectedDocumentVM> rejectedDocuments;
                asyncResults.Documents = this.Provider.GetDocuments(this.DocumentsContext, out rejectedDocuments);
                asyncResults.RejectedDocuments = rejectedDocuments;

                results.Data = asyncResults;
                results.IsSuccess = true;
            }
            catch (Exception exception)
            {
                results.IsSuccess = false;
                results.Error = exception;
            }

            return results;
        }

        /// <summary>
        /// Refreshing documents according to known ones
        /// </summary>
        /// <returns>Returns the async method result</returns>
        private AsyncManager.AsyncMethodResults<GetDocumentsAsyncResults> RefreshDocumentsAsync()
        {
            var results = new AsyncManager.AsyncMethodResults<GetDocumentsAsyncResults>(null);
            var asyncResults = new GetDocumentsAsyncResults();

            try
            {
                asyncResults.Documents = this.Provider.RefreshDocuments(this.Documents, this.DocumentsContext);
                results.Data = asyncResults;

                results.IsSuccess = true;
            }
            catch (Exception exception)
            {
                results.IsSuccess = false;
                results.Error = exception;
            }
            return results;
        }

        /// <summary>
        /// Handle the documents loading async process end
        /// </summary>
        /// <param name="results">The async results</param>
        private void OnDocumentsLoadingAsyncDone(AsyncManager.AsyncMethodResults<GetDocumentsAsyncResults> results)
        {
            this.UpdateLoadingStatus(false);

            // A load that finishes after the workflow ended is ignored, so cleared lists are not
            // filled again.
            if (this.IsWorkflowOver)
                return;

            // The lists and preferences are replaced as a whole; the preferences are read again
            // below for the document types now present.
            Documents.Clear();
            RejectedDocuments.Clear();
            DocumentEditionUserPreferences.Clear();

            // Indicate data state
            isLoaded = results.IsSuccess;

            if (results.IsSuccess && results.Data != null)
            {
                if (results.Data.Documents != null && results.Data.Documents.Count > 0)
                {
                    foreach (UserDocumentVM document in results.Data.Documents)
                    {
                        Documents.Add(document);
                    }

                    // The first enabled document becomes the selection; if none is enabled, the
                    // setter's existing fallback rules apply.
                    UserDocumentVM selection = Documents.Where(d => d.IsEnabled).FirstOrDefault();
                    if (selection != null) SelectedDocument = selection;

                    // The provider can return more than one type of file (meaning more than one preference)
                    IEnumerable<DocumentTypes> documentTypes = this.Documents.Select(d => d.DocumentType).Distinct();
                    foreach (DocumentTypes documentType in documentTypes)
                    {
                        // Read edition preferences per document type
                        try
                        {
                            // The preferences are read per document type and per user through the
                            // user-secured configuration entry. A failure for one type is only
                            // traced, and that type then has no preference entry, so its prefix
                            // and suffix are not remembered.
                            using (SecureString userPreferenceJson = ConfigurationManager.GetUserSecuredEntry(GetDocumentUserPreferenceKey(documentType), UserEntryScopes.AllUsers))
                            {
                                DocumentEditionUserPreferenceInfo viewModel;
                                string jsonValue = userPreferenceJson.GetValue();
                                // A missing or empty entry starts the type with a fresh, empty
                                // preference.
                                if (string.IsNullOrEmpty(jsonValue))
                                {
                                    viewModel = new DocumentEditionUserPreferenceInfo();
                                }
                                else
                                {
                                    viewModel = jsonValue.JSonDeserialize<DocumentEditionUserPreferenceInfo>();
                                }

                                DocumentEditionUserPreferences.Add(documentType, viewModel);
                            }
                        }
                        catch (System.Security.Cryptography.CryptographicException) { Tracer.Info("Cryptographic exception - Propably caused by key changes"); }
                        catch (Exception ex) { Tracer.Error("Failed to retreive document edition preference from safe storage", new WrappedErrorException("Unable to access document edition preference from Windows Data Protection API (OrganizeDocumentsVM)", "User data are locked, weird situation check", ex), false); }
                    }

                    // Validation runs after all documents are added and preferences loaded, so the
                    // selection state and next-step availability reflect the full list.
                    ValidateDocuments();
                }

                if (results.Data.RejectedDocuments != null)
                {
                    foreach (RejectedDocumentVM document in results.Data.RejectedDocuments)
                    {
                        this.RejectedDocuments.Add(document);
                    }
                }

                // Reaching this return means the load succeeded; the code below only handles a
                // failure or missing data.
                this.IsDocumentPropertiesVisible = true;
                return;
            }

            InteractiveWorkflowVM.DialogErrorInfo errorInfo = null;
            IUserInteractiveProvider provider = this.Provider as IUserInteractiveProvider;
            if (provider != null)
            {
                // Ask the provider what action to perform in case of an error
                errorInfo = provider.GetErrorDialog(results.Error);
            }

            // A default error dialog is used when the provider offers none; its Retry and Close
            // buttons are handled in OnUserDialogResultInternal under DocumentLoadingError.
            if (errorInfo == null)
            {
                // Display a default message
                errorInfo = new InteractiveWorkflowVM.DialogErrorInfo(DialogResultCodes.DocumentLoadingError, InteractiveWorkflowVM.DialogErrorInfo.Severities.Error)
                {
                    // Always propose a retry button, in case the document been managed by another application
                    Error = results.Error,
                    IsModal = true,
                    Title = Translator.GetString("DIALOG_load_document_title"),
                    MessageButtons = UserMessageBoxVM.DialogButtons.Close | UserMessageBoxVM.DialogButtons.Retry
                };

                // A provider web error gives a description for its own error type; any other
                // failure uses the undefined description.
                ProviderWebException webException = results.Error as ProviderWebException;
                if (webException != null)
                {
                    errorInfo.Description = ProviderWebException.GetDescription(webException.ErrorType);
                }
                else
                {
                    errorInfo.Description = ProviderWebException.GetDescription(ProviderWebException.ErrorTypes.Undefined);
                }
            }

            this.OnError(errorInfo);
            this.IsDocumentPropertiesVisible = true;
        }

        /// <summary>
        /// Called when the view model gained the focus
        /// </summary>
        protected override void OnFocusInternal()
        {
            // Update with new documents
            this.DocumentsContext = this.Provider.GetContext();
            // The properties area stays hidden while loading; OnDocumentsLoadingAsyncDone shows it
            // again on both the success and the error path.
            this.IsDocumentPropertiesVisible = false;

            UpdateLoadingStatus(true, Translator.GetString("ORGANIZE_DOCUMENT_loading_documents_message"));
            // The first visit loads the documents from the provider; later visits ask the provider
            // to refresh the documents already shown, keeping the user's work.
            if (isLoaded == false) {
                AsyncManager.StartAsync<AsyncManager.AsyncMethodResults<GetDocumentsAsyncResults>>(GetDocumentsAsync, OnDocumentsLoadingAsyncDone);
            } else {
                AsyncManager.StartAsync<AsyncManager.AsyncMethodResults<GetDocumentsAsyncResults>>(RefreshDocumentsAsync, OnDocumentsLoadingAsyncDone);
            }
        }

        /// <summary>
        /// Called when the view model lost the focus
        /// </summary>
        protected override void OnLostFocusInternal()
        {
            // Save last user used prefix/suffix using a secure manager
            foreach (var entry in DocumentEditionUserPreferences)
            {
                // Null preferences are skipped; a failure to save one type is traced and the other
                // types are still saved.
                if (entry.Value == null)
                    continue;
                
                try
                {
                    string jsonValue = SerializationExtensions.JSonSerialize(entry.Value, JSonSerializeOptions.NoMeta);
                    ConfigurationManager.SetUserSecuredEntry(GetDocumentUserPreferenceKey(entry.Key), jsonValue.ToSecureString(), UserEntryScopes.AllUsers);
                }
                catch (Exception ex) { Tracer.Error("Failed to register document edition preference in safe storage", new WrappedErrorException("Unable to store document edition preference through Windows Data Protection API (OrganizeDocumentsVM)", "User data won't be used in this situation", ex), false); }
            }

            // Supply the selected documents
            this.Provider.SetSelectedDocuments(Documents.Where(d => d.IsSelected).ToList());
        }

        /// <summary>
        /// Ending the workflow local mecanisms
        /// </summary>
        protected override void OnWorkflowEndInternal()
        {
            // The lists are emptied and isLoaded reset so the next workflow starts with a full
            // load.
            Documents.Clear();
            RejectedDocuments.Clear();
            isLoaded = false;
            Provider.Free();
        }

        /// <summary>
        /// Called when the user clicked one button of a dialog box
        /// </summary>
        protected override void OnUserDialogResultInternal(InteractiveWorkflowVM.DialogResultInfo results)
        {
            if (results == null)
                return;

            UserMessageBoxVM.DialogButtons button = results.Button;

            switch (results.Data)
            {
                case DialogResultCodes.DocumentLoadingError:

                    switch (button)
                    {
                        case UserMessageBoxVM.DialogButtons.Retry:

                            // Resetting the flag makes the retry run a full load instead of a
                            // refresh.
                            isLoaded = false;
                            OnFocusInternal();
                            break;

                        case UserMessageBoxVM.DialogButtons.Close:

                            this.OnWorkflowEndRequest();
                            break;
                    }
                    break;
            }
        }

        protected override void OnHostModalContextChangeInternal(bool isModalContext)
        {

        }

        /// <summary>
        /// Adjust the thumbnails and user's selection according to the current language
        /// </summary>
        protected override void UpdateInternal(CultureInfo culture)
        {
            base.UpdateInternal(culture);

            // Error labels are translated strings, so the selection is checked again for the new
            // culture.
            CheckSelection();

            // Refresh the views on options that display enum label
            DocumentSortOrders currentSelection = this.SelectedOrderingOption;
            // The options are re-added so views re-render their enum labels in the new language;
            // the previous choice is then restored without reordering, because IsUpdatingCulture
            // blocks it in the setter.
            OrderingOptions.Clear();
            foreach (DocumentSortOrders orderEntry in Enum.GetValues(typeof(DocumentSortOrders)))
                OrderingOptions.Add(orderEntry);
            this.SelectedOrderingOption = currentSelection;

            InitializeGroupedEditionPatterns();
        }

        /// <summary>
        /// Track the documents added to or removed from the list
        /// </summary>
        private void Documents_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Handlers are detached from removed documents and attached to added ones, so a
            // document never receives a second subscription and removed documents stop notifying
            // this step. A Clear gives no old items, so an added document is first detached in
            // case it is one put back after a sort or a refresh.
            if (e.OldItems != null)
            {
                foreach (UserDocumentVM document in e.OldItems)
                {
                    document.ValidationRequest -= Document_ValidationRequest;
                    document.ValidationGlobalRequest -= Document_ValidationGlobalRequest;
                    document.GlobalAction -= Document_GlobalAction;
                    document.PropertyChanged -= Document_PropertyChanged;
                    document.UpdateGroupedEditionPanelExpansion -= Document_UpdateGroupedEditionPanelExpansion;
                    document.RequestGpsViewMode -= Document_RequestGpsViewMode;
                    document.RequestGpsEditMode -= Document_RequestGpsEditMode;
                }
            }

            if (e.NewItems != null)
            {
                foreach (UserDocumentVM document in e.NewItems)
                {
                    document.ValidationRequest -= Document_ValidationRequest;
                    document.ValidationGlobalRequest -= Document_ValidationGlobalRequest;
                    document.GlobalAction -= Document_GlobalAction;
                    document.PropertyChanged -= Document_PropertyChanged;
                    document.UpdateGroupedEditionPanelExpansion -= Document_UpdateGroupedEditionPanelExpansion;
                    document.RequestGpsViewMode -= Document_RequestGpsViewMode;
                    document.RequestGpsEditMode -= Document_RequestGpsEditMode;
                    document.ValidationRequest += Document_ValidationRequest;
                    document.ValidationGlobalRequest += Document_ValidationGlobalRequest;
                    document.GlobalAction += Document_GlobalAction;
                    document.PropertyChanged += Document_PropertyChanged;
                    document.UpdateGroupedEditionPanelExpansion += Document_UpdateGroupedEditionPanelExpansion;
                    document.RequestGpsViewMode += Document_RequestGpsViewMode;
                    document.RequestGpsEditMode += Document_RequestGpsEditMode;
                }
            }

            OnDocumentListChange();
        }

        /// <summary>
        /// Refresh the rejected documents information
        /// </summary>
        private void RejectedDocuments_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            this.OnPropertyChanged("HasRejectedDocuments");
            this.OnPropertyChanged("RejectedDocumentMessage");
        }

        /// <summary>
        /// Called each time documents are deselected or selected, but also on an order change
        /// </summary>
        private void OnDocumentListChange()
        {
            this.OnPropertyChanged("Documents");
            this.OnPropertyChanged("SelectedDocumentCount");

            // During a grouped update only the notifications are raised; the caller must call this
            // method again after lowering isGroupedUpdate, or the indexes and next-step state stay
            // stale.
            if (isGroupedUpdate) return;

            UpdateDocumentsIndexes();             // Refresh the document numbering
            CheckNextStepAvailability();
        }

        /// <summary>
        /// Called when the validation has been requested on a document.
        /// </summary>
        private void Document_ValidationRequest(object sender, EventArgs e)
        {
            UserDocumentVM doc = sender as UserDocumentVM;
            if (doc != null)
                doc.Validate();
        }

        /// <summary>
        /// Called when the validation has been requested on a document.
        /// </summary>
        private void Document_ValidationGlobalRequest(object sender, EventArgs e)
        {
            ValidateDocuments();
        }

        private void Document_GlobalAction(object sender, EventArgs<UserDocumentVM.ActionBaseVM> e)
        {
            foreach (UserDocumentVM doc in this.documents)
            {
                // The action is copied from the selected document to every other document; the
                // selected one is the source and is left unchanged.
                if (!doc.Equals(this.SelectedDocument))
                    doc.ApplyGlobalAction(e.Value, this.SelectedDocument);
            }
        }

        /// <summary>
        /// Capture property changed event to detect if the selected is updated
        /// </summary>
        private void Document_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "IsSelected")
                this.OnDocumentIsSelectedChange();
        }

        /// <summary>
        /// Event fired each time a document is selected or unselected, usefull for the selection count update
        /// </summary>
        private void OnDocumentIsSelectedChange()
        {
            this.OnPropertyChanged("SelectedDocumentCountLabel");
            this.OnPropertyChanged("SelectedDocumentCount");

            // Update the selected document viewmodel
            List<UserDocumentVM> selectedDocuments = this.Documents.Where(d => d.IsSelected).Take(2).ToList();
            if (selectedDocuments.Count == 1)
                this.SelectedDocument = selectedDocuments[0];

            // The count label and the selected document are refreshed even during a grouped
            // update; only the heavier renumbering and validation are deferred to the caller.
            if (this.isGroupedUpdate) return;

            // Update the index of selected documents
            this.UpdateDocumentsIndexes();
            this.ValidateDocuments();
        }

        private void Document_UpdateGroupedEditionPanelExpansion(object sender, EventArgs<bool> e)
        {
            this.IsGroupedEditionPanelExpanded = e.Value;
        }

        private void Document_RequestGpsViewMode(object sender, EventArgs<GeoLocation> e)
        {
            // The modal panel blocks the rest of the UI while a map is shown; each map close,
            // cancel or validate handler hides it again.
            this.IsModalPanelVisible = true;

            // This handler reads e.Value without a null check, unlike the edit handler.
            GeoLocation.LongitudeLatitude geo = e.Value.ToLongitudeLatitude();
            this.MapReadOnlyViewmodel.Latitude = geo.Latitude;
            this.MapReadOnlyViewmodel.Longitude = geo.Longitude;
            this.MapReadOnlyViewmodel.IsVisible = true;
            this.MapReadOnlyViewmodel.IsMarkerVisible = true;
            this.MapEditableViewmodel.IsVisible = false;
        }

        private void Document_RequestGpsEditMode(object sender, EventArgs<GeoLocation> e)
        {
            this.IsModalPanelVisible = true;

            // With a known position the editable map is centred on it with a marker and zoom 4;
            // otherwise it starts at latitude and longitude 0, zoom 3, without a marker and with
            // an empty search.
            if (e.Value != null)
            {
                GeoLocation.LongitudeLatitude geo = e.Value.ToLongitudeLatitude();
                this.MapEditableViewmodel.IsMarkerVisible = true;
                this.MapEditableViewmodel.Latitude = geo.Latitude;
                this.MapEditableViewmodel.Longitude = geo.Longitude;
                this.MapEditableViewmodel.Zoom = 4;
            }
            else
            {
                this.MapEditableViewmodel.Zoom = 3;
                this.MapEditableViewmodel.Latitude = 0;
                this.MapEditableViewmodel.Longitude = 0;
                this.MapEditableViewmodel.IsMarkerVisible = false;
                this.MapEditableViewmodel.SearchText = null;
                this.MapEditableViewmodel.SearchResults.Clear();
            }

            // The map is centred after the position is set, so it uses the new coordinates.
            this.MapEditableViewmodel.OnCenterMapRequest();
            this.MapReadOnlyViewmodel.IsVisible = false;
            this.MapEditableViewmodel.IsVisible = true;
        }


        /// <summary>
        /// Called when an item is dragged on this control item
        /// </summary>
        public void DragOver(IDropInfo dropInfo)
        {
            bool move = false;

            UserDocumentVM sourceDocument = dropInfo.Data as UserDocumentVM;
            UserDocumentVM targetDocument = dropInfo.TargetItem as UserDocumentVM;

            // Enabled and movable documents only, dropped on a document
            if (sourceDocument == null
                || targetDocument == null
                || !sourceDocument.IsEnabled
                || !sourceDocument.IsMovable)
                return;

            move = true;

            // Can't be inserted before a disabled first document
            if (dropInfo.InsertIndex == 0 && !Documents[0].IsEnabled)
                move = false;

            // Can't be inserted between two disabled documents
            if (dropInfo.InsertIndex > 0
                && dropInfo.InsertIndex < Documents.Count
                && !Documents[dropInfo.InsertIndex - 1].IsEnabled
                && !Documents[dropInfo.InsertIndex].IsEnabled)
                move = false;

            if (move == false)
                return;

            DefaultDropHandler dropHandler = new DefaultDropHandler();

            dropHandler.DragOver(dropInfo);
            // The default handler sets the drop adorner, and the effect is then forced to Move,
            // since dropping reorders the list.
            dropInfo.Effects = DragDropEffects.Move;
        }

        /// <summary>
        /// Called when a document is dropped on this control item
        /// </summary>
        public void Drop(IDropInfo dropInfo)
        {
            UserDocumentVM sourceDocument = (UserDocumentVM)dropInfo.Data;
            UserDocumentVM targetDocument = (UserDocumentVM)dropInfo.TargetItem;

            // Ensure that the selected document
            if (sourceDocument != null
                && targetDocument != null
                && sourceDocument.IsEnabled
                && sourceDocument.IsMovable)
            {
                DefaultDropHandler dropHandler = new DefaultDropHandler();
                dropHandler.Drop(dropInfo);

                // After a drop the highlighted document changes: the target when the moved
                // document was already selected, otherwise the moved document.
                if (sourceDocument.Equals(this.SelectedDocument))
                {
                    this.SelectedDocument = targetDocument;
                }
                else
                {
                    this.SelectedDocument = sourceDocument;
                }

                // A manual move switches the order to Custom, so no automatic sort undoes it.
                SelectedOrderingOption = DocumentSortOrders.Custom;

                ApplicationStatistics.Update<IStatsEngineRequestDataV3>(report =>
                {
                    report.Engine.UpdateCurrentWorkflow(workflow => { workflow.DocumentIsMoved = true; });
                });
            }
        }
        #endregion

        #region MapCommandsEvents
        private void MapReadOnlyViewmodel_Close(object sender, EventArgs e)
        {
            this.MapReadOnlyViewmodel.IsVisible = false;
            this.IsModalPanelVisible = false;
        }

        private void MapEditableViewmodel_Cancel(object sender, EventArgs e)
        {
            this.MapEditableViewmodel.IsVisible = false;
            this.IsModalPanelVisible = false;
        }

        private void MapEditableViewmodel_Validate(object sender, EventArgs<GeoLocation> e)
        {
            this.MapEditableViewmodel.IsVisible = false;
            this.IsModalPanelVisible = false;

            // Notify the GPS metadata change
            IGeoLocalizableDocument doc = this.SelectedDocument as IGeoLocalizableDocument;
            if (doc != null)
            {
                doc.GpsLocation = e.Value;
                ApplicationStatistics.Update<IStatsEngineRequestDataV3>(report =>
                {
                    report.Engine.UpdateCurrentWorkflow(workflow => { workflow.DocumentIsGeoLoc = true; });
                });
            }
        }
        #endregion

        #region GroupedEdition Methods

        /// <summary>
        /// Data describing the grouped edition to apply on a document.
        /// </summary>
        public class GroupedEditionData
        {
            /// <summary>
            /// Gets or sets the prefix text to add
            /// </summary>
            public string PrefixText { get; set; }

            /// <summary>
            /// Gets or sets the suffix text to add
            /// </summary>
            public string SuffixText { get; set; }
        }
        #endregion

        public class GetDocumentsAsyncResults
        {
            /// <summary>
            /// Gets or sets the documents
            /// </summary>
            public IList<UserDocumentVM> Documents { get; set; }

            /// <summary>
            /// Gets or sets the rejected documents
            /// </summary>
            public IList<RejectedDocumentVM> RejectedDocuments { get; set; }
        }

        #region Enums

        /// <summary>
        /// Represents the available sort orders for this item
        /// </summary>
        public enum DocumentSortOrders
        {
            /// <summary>
            /// Do not sort values
            /// </summary>
            Custom = 0,

            /// <summary>
            /// Sort values by date (ascending)
            /// </summary>
            DateAscending = 1,

            /// <summary>
            /// Sort values by date (descending)
            /// </summary>
            DateDescending = 2,

            /// <summary>
            /// Sort values value by name (ascending)
            /// </summary>
            NameAscending = 3,

            /// <summary>
            /// Sort values value by name (descending)
            /// </summary>
            NameDescending = 4,

            /// <summary>
            /// Sort values by their size (weight ascending)
            /// </summary>
            WeightAscending = 5,

            /// <summary>
            /// Sort values by their size (weight descending)
            /// </summary>
            WeightDescending = 6
        }

        /// <summary>
        /// Represents the origin of the documents
        /// </summary>
        public enum DocumentTypes
        {
            Facebook = 0,
            Picasa = 1,
            Twitter = 2,
            Flickr = 3,
            Tumblr = 4,
            Web500px = 5
        }
        #endregion
    }
}
