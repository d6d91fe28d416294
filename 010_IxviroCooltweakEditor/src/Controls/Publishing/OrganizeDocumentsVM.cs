using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Security.Cryptography;
using System.Windows;
using System.Windows.Media;
using Ixviro.Core;
using Ixviro.Core.Exceptions;
using Ixviro.Core.Serializers;
using Ixviro.Core.Utils;
using Ixviro.Cooltweak.Configuration;
using Ixviro.Cooltweak.Editor.Controls;
using Ixviro.Cooltweak.Editor.Controls.Dialogs;
using Ixviro.Cooltweak.Editor.Controls.Map;
using Ixviro.Cooltweak.Editor.Controls.OutputOptions;
using Ixviro.Cooltweak.Editor.Services;
using Ixviro.Cooltweak.Editor.ViewModels;
using Ixviro.Media.Metadata;
using Ixviro.Media.Metadata.Gps;
using Ixviro.Media.Metadata.MetadataDefinitions;
using Ixviro.Wpf.Controls.HighlightTextBox;
using Ixviro.Wpf.DragDrop;
using Ixviro.Wpf.ViewModels;

namespace Ixviro.Cooltweak.Editor.Controls.Publishing
{
    /// <summary>
    /// Viewmodel de l'étape d'organisation des documents en vue d'une publication.
    /// </summary>
    public class OrganizeDocumentsVM : WorkflowItemBaseVM, IDropTarget
    {
        #region Sub classes

        /// <summary>
        /// Types d'ordonnancement des documents.
        /// </summary>
        public enum DocumentSortOrders
        {
            /// <summary>
            /// Tri personnalisé (par glisser/déposer).
            /// </summary>
            Custom,

            /// <summary>
            /// Tri par date ascendante.
            /// </summary>
            DateAscending,

            /// <summary>
            /// Tri par date descendante.
            /// </summary>
            DateDescending,

            /// <summary>
            /// Tri par nom ascendante.
            /// </summary>
            NameAscending,

            /// <summary>
            /// Tri par nom descendante.
            /// </summary>
            NameDescending,

            /// <summary>
            /// Tri par poids ascendant.
            /// </summary>
            WeightAscending,

            /// <summary>
            /// Tri par poids descendant.
            /// </summary>
            WeightDescending
        }

        /// <summary>
        /// Type de documents.
        /// </summary>
        public enum DocumentTypes
        {
            /// <summary>
            /// Facebook.
            /// </summary>
            Facebook,

            /// <summary>
            /// Picasa.
            /// </summary>
            Picasa,

            /// <summary>
            /// Twitter.
            /// </summary>
            Twitter,

            /// <summary>
            /// Flickr.
            /// </summary>
            Flickr,

            /// <summary>
            /// Tumblr.
            /// </summary>
            Tumblr,

            /// <summary>
            /// Web500px.
            /// </summary>
            Web500px
        }

        /// <summary>
        /// Donnees liées à l'edition groupée.
        /// </summary>
        public class GroupedEditionData
        {
            /// <summary>
            /// Obtient ou défini le préfix.
            /// </summary>
            public string PrefixText { get; set; }

            /// <summary>
            /// Obtient ou défini le suffix.
            /// </summary>
            public string SuffixText { get; set; }
        }

        /// <summary>
        /// Donnees récupérées de façon asynchrones.
        /// </summary>
        public class GetDocumentsAsyncResults
        {
            /// <summary>
            /// Liste des documents.
            /// </summary>
            public IList<UserDocumentVM> Documents { get; set; }

            /// <summary>
            /// Liste des documents rejetés.
            /// </summary>
            public IList<KeyValuePair<FileMetaInfo, OrganizeDocumentsFileErrors>> RejectedDocuments { get; set; }
        }

        #endregion

        #region Members

        private readonly IDictionary<DocumentTypes, DocumentEditionUserPreferenceInfo> documentEditionUserPreferences = new Dictionary<DocumentTypes, DocumentEditionUserPreferenceInfo>();
        private readonly ObservableCollection<UserDocumentVM> documents = new ObservableCollection<UserDocumentVM>();
        private bool isLoaded;
        /// <summary>
        /// When set, document change handlers only refresh the counts.
        /// </summary>
        private bool isGroupedUpdate;
        private UserDocumentVM selectedDocument;
        private string selectedDocumentErrorLabel;
        private readonly ObservableCollection<DocumentSortOrders> orderingOptions = new ObservableCollection<DocumentSortOrders>();
        private DocumentSortOrders selectedOrderingOption;
        private bool isDocumentPropertiesVisible;
        private bool isGroupedEditionPanelExpanded;
        private bool isGroupedEditionPrefixChecked;
        private bool isGroupedEditionSuffixChecked;
        private string groupedEditionPrefix;
        private string groupedEditionSuffix;
        private bool isUserMessagePanelExpanded;
        private OrganizeDocumentContext documentsContext;
        private string userMessageText;
        /// <summary>
        /// int.MaxValue means there is no count limit.
        /// </summary>
        private int maxSelectableDocuments = int.MaxValue;
        /// <summary>
        /// long.MaxValue means there is no size limit, and the size sum is then skipped.
        /// </summary>
        private long maxSelectableByteSize = long.MaxValue;
        private readonly ObservableCollection<RenameKeywordVM> groupedEditionPatterns = new ObservableCollection<RenameKeywordVM>();
        private readonly IList<KeywordStyleInfo> groupedEditionPatternsKeywords = new List<KeywordStyleInfo>();
        private bool isModalPanelVisible;
        private readonly ReadOnlyMapVM mapReadOnlyViewmodel = new ReadOnlyMapVM() { IsCloseButtonVisible = true, IsMovable = true, IsZoomable = true };
        private readonly EditableMapVM mapEditableViewmodel = new EditableMapVM();
        private bool isGroupedEditionPrefixFocused;
        private bool isGroupedEditionSuffixFocused;
        private readonly DocumentPreviewBoxVM documentPreviewBoxViewmodel = new DocumentPreviewBoxVM();

        #endregion

        #region Properties

        /// <summary>
        /// Etape associée.
        /// </summary>
        public override WorkflowSteps WorkflowStep
        {
            get
            {
                return WorkflowSteps.OrganizeDocuments;
            }
        }

        /// <summary>
        /// Obtient les préférences d'édition de l'utilisateur par type de document.
        /// </summary>
        protected IDictionary<DocumentTypes, DocumentEditionUserPreferenceInfo> DocumentEditionUserPreferences
        {
            get
            {
                return this.documentEditionUserPreferences;
            }
        }

        /// <summary>
        /// Obtient le type de documents.
        /// </summary>
        public DocumentTypes DocumentsType { get; private set; }

        /// <summary>
        /// Obtient le provider associé.
        /// </summary>
        protected IOrganizeDocumentsProvider Provider
        {
            get
            {
                // This is null when the base provider does not implement
                // IOrganizeDocumentsProvider.
                return base.Provider as IOrganizeDocumentsProvider;
            }
        }

        /// <summary>
        /// Obtient la liste des documents.
        /// </summary>
        public ObservableCollection<UserDocumentVM> Documents
        {
            get
            {
                return this.documents;
            }
        }

        /// <summary>
        /// Obtient ou défini le document actuellement sélectioné.
        /// </summary>
        [LocalizablePropertyAttribute]
        public UserDocumentVM SelectedDocument
        {
            get
            {
                // With no explicit selection, the first document is reported. An empty list gives
                // null.
                return this.selectedDocument == null ?
                    Enumerable.FirstOrDefault(this.Documents) :
                    this.selectedDocument;
            }
            set
            {
                // A null value is ignored while a document is selected. When nothing is selected,
                // null falls back to the first document, which may itself be null for an empty
                // list.
                if (value == null)
                {
                    if (this.selectedDocument != null)
                    {
                        return; // Aucune sélection
                    }

                    value = Enumerable.FirstOrDefault(this.Documents); // Valeur par défaut
                }

                this.selectedDocument = value;
                this.OnPropertyChanged("SelectedDocument");
                this.DocumentPreviewBoxViewmodel.Document = this.selectedDocument;
            }
        }

        /// <summary>
        /// Retourne le nombre de documents sélectionnés.
        /// </summary>
        public int SelectedDocumentCount
        {
            get
            {
                return this.Documents.Count(d => d.IsSelected == true);
            }
        }

        /// <summary>
        /// Obtient le libellé indiquant le nombre de documents sélectonnés.
        /// </summary>
        [LocalizablePropertyAttribute]
        public string SelectedDocumentCountLabel
        {
            get
            {
                // Fewer than two, including zero, uses the singular label.
                return Translator.GetString(
                    this.SelectedDocumentCount < 2 ? "Publising_OneSelectedImage" : "Publising_ManySelectedImage").ToUpperInvariant();
            }
        }

        /// <summary>
        /// Obtient le libellé d'erreur courant en cas de sélection incorrecte.
        /// </summary>
        public string SelectedDocumentErrorLabel
        {
            get
            {
                return this.selectedDocumentErrorLabel;
            }
            protected set
            {
                this.selectedDocumentErrorLabel = value;
                this.OnPropertyChanged("SelectedDocumentErrorLabel");
            }
        }

        /// <summary>
        /// Indique si la sélection des documents et la validité de tous les documents.
        /// </summary>
        public bool IsSelectionValid
        {
            get
            {
                // The selection is valid only when no error label is set.
                return string.IsNullOrEmpty(this.SelectedDocumentErrorLabel);
            }
        }

        /// <summary>
        /// Obtient la liste des modes de tri disponibles.
        /// </summary>
        public ObservableCollection<DocumentSortOrders> OrderingOptions
        {
            get
            {
                return this.orderingOptions;
            }
        }

        /// <summary>
        /// Obtient ou défini le mode de tri sélectionné.
        /// </summary>
        public DocumentSortOrders SelectedOrderingOption
        {
            get
            {
                return this.selectedOrderingOption;
            }
            set
            {
                // The user-sorted statistic is recorded only for a real change to a non-custom
                // order, and not while the culture is being updated.
                var lastStatsRequest = ApplicationStatistics.Engine.Workflows.LastOrDefault();
                if (lastStatsRequest != null &&
                    value != this.selectedOrderingOption &&
                    value != DocumentSortOrders.Custom &&
                    this.IsUpdatingCulture == false)
                {
                    lastStatsRequest.UIIsUserSorted = true;
                }

                this.selectedOrderingOption = value;
                this.OnPropertyChanged("SelectedOrderingOption");

                // Reordering is skipped during a culture update, so restoring the option after the
                // list is rebuilt does not reshuffle documents.
                if (this.IsUpdatingCulture == false)
                {
                    this.UpdateDocumentsOrdering();
                }
            }
        }

        /// <summary>
        /// Obtient ou défini si les propriétés du document doivent être affichées ou non.
        /// </summary>
        public bool IsDocumentPropertiesVisible
        {
            get
            {
                return this.isDocumentPropertiesVisible;
            }
            set
            {
                this.isDocumentPropertiesVisible = value;
                this.OnPropertyChanged("IsDocumentPropertiesVisible");
            }
        }

        /// <summary>
        /// Obtient ou défini si le panel d'édition groupée est étendu.
        /// </summary>
        public bool IsGroupedEditionPanelExpanded
        {
            get
            {
                return this.isGroupedEditionPanelExpanded;
            }
            set
            {
                this.isGroupedEditionPanelExpanded = value;
                this.OnPropertyChanged("IsGroupedEditionPanelExpanded");
            }
        }

        /// <summary>
        /// Obtient ou défini si l'option de préfixe (édition groupée) est cochée.
        /// </summary>
        public bool IsGroupedEditionPrefixChecked
        {
            get
            {
                return this.isGroupedEditionPrefixChecked;
            }
            set
            {
                this.isGroupedEditionPrefixChecked = value;
                this.OnPropertyChanged("IsGroupedEditionPrefixChecked");

                // The stored prefix for the selected document's type is loaded only when the box
                // is checked with an empty prefix. The backing field is written directly so the
                // grouped text is recomputed once, below.
                if (this.isGroupedEditionPrefixChecked &&
                    string.IsNullOrEmpty(this.GroupedEditionPrefix) &&
                    this.SelectedDocument != null &&
                    this.DocumentEditionUserPreferences.ContainsKey(this.SelectedDocument.DocumentType))
                {
                    this.groupedEditionPrefix = this.DocumentEditionUserPreferences[this.SelectedDocument.DocumentType].Prefix;
                    this.OnPropertyChanged("GroupedEditionPrefix");
                }

                this.UpdateDocumentGroupedText();
            }
        }

        /// <summary>
        /// Obtient ou défini si l'option de suffixe (édition groupée) est cochée.
        /// </summary>
        public bool IsGroupedEditionSuffixChecked
        {
            get
            {
                return this.isGroupedEditionSuffixChecked;
            }
            set
            {
                this.isGroupedEditionSuffixChecked = value;
                this.OnPropertyChanged("IsGroupedEditionSuffixChecked");

                // The stored suffix is loaded under the same conditions as the prefix, and the
                // grouped text is recomputed once below.
                if (this.isGroupedEditionSuffixChecked &&
                    string.IsNullOrEmpty(this.GroupedEditionSuffix) &&
                    this.SelectedDocument != null &&
                    this.DocumentEditionUserPreferences.ContainsKey(this.SelectedDocument.DocumentType))
                {
                    this.groupedEditionSuffix = this.DocumentEditionUserPreferences[this.SelectedDocument.DocumentType].Suffix;
                    this.OnPropertyChanged("GroupedEditionSuffix");
                }

                this.UpdateDocumentGroupedText();
            }
        }

        /// <summary>
        /// Obtient ou défini la valeur du préfix pour l'édition groupée.
        /// </summary>
        public string GroupedEditionPrefix
        {
            get
            {
                return this.groupedEditionPrefix;
            }
            set
            {
                this.groupedEditionPrefix = value;
                this.OnPropertyChanged("GroupedEditionPrefix");
                this.UpdateDocumentGroupedText();
            }
        }

        /// <summary>
        /// Obtient ou défini la valeur du suffixe pour l'édition groupée.
        /// </summary>
        public string GroupedEditionSuffix
        {
            get
            {
                return this.groupedEditionSuffix;
            }
            set
            {
                this.groupedEditionSuffix = value;
                this.OnPropertyChanged("GroupedEditionSuffix");
                this.UpdateDocumentGroupedText();
            }
        }

        /// <summary>
        /// Obtient ou définit si le panel d'informations de l'utilisateur est ouvert.
        /// </summary>
        public bool IsUserMessagePanelExpanded
        {
            get
            {
                return this.isUserMessagePanelExpanded;
            }
            protected set
            {
                this.isUserMessagePanelExpanded = value;
                this.OnPropertyChanged("IsUserMessagePanelExpanded");
            }
        }

        /// <summary>
        /// Obtient le contexte des documents.
        /// </summary>
        protected OrganizeDocumentContext DocumentsContext
        {
            get
            {
                return this.documentsContext;
            }
            private set
            {
                // A null context is replaced by a default one. The limits and the message are then
                // pushed through their setters, so availability and panel expansion are updated.
                this.documentsContext = value ?? new OrganizeDocumentContext();

                this.MaxSelectableDocuments = this.documentsContext.MaxSelectableDocuments;
                this.MaxSelectableByteSize = this.documentsContext.MaxEnabledByteSize;
                this.UserMessageText = this.documentsContext.UserMessage;
            }
        }

        /// <summary>
        /// Obtient ou défini le message utilisateur..
        /// </summary>
        public string UserMessageText
        {
            get
            {
                return this.userMessageText;
            }
            set
            {
                this.SetUserMessage(value);
            }
        }

        /// <summary>
        /// Indique le nombre maximum de documents sélectionnables.
        /// </summary>
        public int MaxSelectableDocuments
        {
            get
            {
                return this.maxSelectableDocuments;
            }
            set
            {
                this.maxSelectableDocuments = value;
                this.OnPropertyChanged("MaxSelectableDocuments");
                this.CheckNextStepAvailability();
            }
        }

        /// <summary>
        /// Indique le poids maximum des documents sélectionnables.
        /// </summary>
        public long MaxSelectableByteSize
        {
            get
            {
                return this.maxSelectableByteSize;
            }
            set
            {
                this.maxSelectableByteSize = value;
                this.OnPropertyChanged("MaxSelectableByteSize");
                this.CheckNextStepAvailability();
            }
        }

        /// <summary>
        /// Liste des macros d'édition groupée disponible.
        /// </summary>
        public ObservableCollection<RenameKeywordVM> GroupedEditionPatterns
        {
            get
            {
                return this.groupedEditionPatterns;
            }
        }

        /// <summary>
        /// Liste des mot clefs utilisé pour l'édition groupée.
        /// </summary>
        public IList<KeywordStyleInfo> GroupedEditionPatternsKeywords
        {
            get
            {
                return this.groupedEditionPatternsKeywords;
            }
        }

        /// <summary>
        /// Indique ou défini si le panel modal doit être visible.
        /// </summary>
        public bool IsModalPanelVisible
        {
            get
            {
                return this.isModalPanelVisible;
            }
            set
            {
                this.isModalPanelVisible = value;
                this.OnPropertyChanged("IsModalPanelVisible");
            }
        }

        /// <summary>
        /// Indique ou défini si le focus de la zone d'édition de préfixe groupée doit être actif ou non.
        /// </summary>
        public bool IsGroupedEditionPrefixFocused
        {
            get
            {
                return this.isGroupedEditionPrefixFocused;
            }
            set
            {
                this.isGroupedEditionPrefixFocused = value;
                this.OnPropertyChanged("IsGroupedEditionPrefixFocused");
            }
        }

        /// <summary>
        /// Indique ou défini si le focus de la zone d'édition de suffixe groupée doit être actif ou non.
        /// </summary>
        public bool IsGroupedEditionSuffixFocused
        {
            get
            {
                return this.isGroupedEditionSuffixFocused;
            }
            set
            {
                this.isGroupedEditionSuffixFocused = value;
                this.OnPropertyChanged("IsGroupedEditionSuffixFocused");
            }
        }

        /// <summary>
        /// Obtient le viewmodel de la carte en lecture seule.
        /// </summary>
        public ReadOnlyMapVM MapReadOnlyViewmodel
        {
            get
            {
                return this.mapReadOnlyViewmodel;
            }
        }

        /// <summary>
        /// Obtient le viewmodel de la carte en mode ecriture.
        /// </summary>
        public EditableMapVM MapEditableViewmodel
        {
            get
            {
                return this.mapEditableViewmodel;
            }
        }

        /// <summary>
        /// Obtient le viewmodel du lecteur de documents.
        /// </summary>
        [LocalizablePropertyAttribute]
        public DocumentPreviewBoxVM DocumentPreviewBoxViewmodel
        {
            get
            {
                return this.documentPreviewBoxViewmodel;
            }
        }

        #endregion

        #region Constructors

        /// <summary>
        /// Initialise un nouveau viewmodel d'organisation des documents.
        /// </summary>
        public OrganizeDocumentsVM(DocumentTypes documentTypes, IOrganizeDocumentsProvider provider)
            : base(provider)
        {
            this.DocumentsType = documentTypes;
            this.Documents.CollectionChanged += this.Documents_CollectionChanged;
            // Nothing is loaded yet, so this starts with an empty selection and Next disabled.
            this.CheckNextStepAvailability();
            foreach (DocumentSortOrders sortOrder in Enum.GetValues(typeof(DocumentSortOrders)))
            {
                this.OrderingOptions.Add(sortOrder);
            }

            this.InitializeGroupedEditionPatterns();
            this.InitializeGroupedEditionPatternsKeywords();

            this.MapReadOnlyViewmodel.Close += this.MapReadOnlyViewmodel_Close;

            this.MapEditableViewmodel.Validate += this.MapEditableViewmodel_Validate;
            this.MapEditableViewmodel.Cancel += this.MapEditableViewmodel_Cancel;
        }

        #endregion

        #region Methods

        /// <summary>
        /// Valide les documents sélectionnés.
        /// </summary>
        public void ValidateDocuments()
        {
            // Every document, selected or not, is validated against the full selected list, and
            // only then is step availability recomputed.
            var selectedDocuments = this.Documents.Where(d => d.IsSelected).ToList();
            foreach (var document in this.Documents)
            {
                document.Validate(selectedDocuments);
            }

            this.CheckNextStepAvailability();
        }

        /// <summary>
        /// Sélectionne ou déselectionne tous les documents.
        /// </summary>
        public void SelectedAllDocuments(bool isSelected)
        {
            // While isGroupedUpdate is set, each document's IsSelected change only refreshes the
            // counts. Reindexing and validation run once afterwards, so 50 documents cost one
            // validation pass instead of 50.
            this.isGroupedUpdate = true;

            foreach (var document in this.Documents)
            {
                document.IsSelected = isSelected;
            }

            this.isGroupedUpdate = false;
            this.OnDocumentIsSelectedChange();
        }

        /// <summary>
        /// Invoqué lorsque le retour à l'étape précédente est demandé.
        /// </summary>
        protected override bool PreviousStepInternal()
        {
            return true;
        }

        /// <summary>
        /// Invoqué lorsque le passage à l'étape suivante est demandé.
        /// </summary>
        protected override bool NextStepInternal()
        {
            // The selection is checked again here so that a limit or validation change since the
            // last update cannot be passed over.
            this.CheckNextStepAvailability();
            return this.IsNextStepEnabled;
        }

        /// <summary>
        /// Invoqué lorsque l'étape courante doit se lancer.
        /// </summary>
        protected override void OnFocusInternal()
        {
            // The context is read again on every focus, so the count and size limits and the
            // message follow the provider's current state.
            this.DocumentsContext = this.Provider.GetContext();
            // If documents are already loaded, they are only revalidated against the possibly new
            // limits.
            if (this.isLoaded == true)
            {
                this.ValidateDocuments();
                return;
            }

            this.IsDocumentPropertiesVisible = false;
            this.UpdateLoadingStatus(true, Translator.GetString("Publising_LoadingDocuments"));
            AsyncManager.StartAsync<AsyncManager.AsyncMethodResults<GetDocumentsAsyncResults>>(this.GetDocumentsAsync, this.OnGetDocumentsAsyncDone);
        }

        /// <summary>
        /// Invoqué lorsque l'étape courante doit s'arrêter.
        /// </summary>
        protected override void OnLostFocusInternal()
        {
            // A preference that fails to serialize is logged without an alert. The other types are
            // still saved and the selection is still handed to the provider.
            foreach (var preference in this.DocumentEditionUserPreferences)
            {
                if (preference.Value == null)
                {
                    continue;
                }

                try
                {
                    ConfigurationManager.SetUserSecuredEntry(
                        this.GetDocumentUserPreferenceKey(preference.Key),
                        preference.Value.JSonSerialize(JSonSerializeOptions.NoMeta));
                }
                catch (Exception ex)
                {
                    var exception = new WrappedErrorException(
                        "CheckSettingsVM_00002",
                        "Impossible de sérialiser les préférences de l'utilisateur",
                        ex);
                    Tracer.Error(
                        "Erreur lors de l'écriture des préférences de l'utilisateur",
                        exception,
                        showAlert: false);
                }
            }

            // The provider receives the selected documents in their current list order.
            this.Provider.SetSelectedDocuments(this.Documents.Where(d => d.IsSelected).ToList());
        }

        /// <summary>
        /// Invoquée lorsque le workflow se termine.
        /// </summary>
        protected override void OnWorkflowEndInternal()
        {
            this.Documents.Clear();
            // isLoaded is cleared so that the next focus loads the documents again.
            this.isLoaded = false;
            this.Provider.Free();
        }

        /// <summary>
        /// Traite le retour du résultat d'un dialog utilisateur.
        /// </summary>
        protected override void OnUserDialogResultInternal(InteractiveWorkflowVM.DialogResultInfo results)
        {
            if (results == null)
            {
                return;
            }

            // Only the loading error dialog is handled here. Any button other than Retry ends the
            // workflow.
            switch (results.Data)
            {
                case "DocumentListLoading":
                    switch (results.Button)
                    {
                        case UserMessageBoxVM.DialogButtons.Close:
                        default:
                            this.OnWorkflowEndRequest();
                            break;
                        case UserMessageBoxVM.DialogButtons.Retry:
                            // isLoaded is cleared so OnFocusInternal starts the load again instead
                            // of only revalidating.
                            this.isLoaded = false;
                            this.OnFocusInternal();
                            break;
                    }
                    break;
            }
        }

        /// <summary>
        /// Traite un changement de disposition du vue modale de l'étape courante.
        /// </summary>
        protected override void OnHostModalContextChangeInternal(bool isModalContext)
        {
        }

        /// <summary>
        /// Met à jour les données de la vue modèle en fonction d'une région et d'une langue entrée.
        /// </summary>
        /// <param name="culture">Culture appliquée à la vue modèle.</param>
        protected override void UpdateInternal(CultureInfo culture)
        {
            base.UpdateInternal(culture);
            this.CheckSelection();

            // The option is kept before the list of options is cleared and is restored once the
            // list has been rebuilt.
            var lastOption = this.SelectedOrderingOption;
            this.OrderingOptions.Clear();

            foreach (DocumentSortOrders sortOrder in Enum.GetValues(typeof(DocumentSortOrders)))
            {
                this.OrderingOptions.Add(sortOrder);
            }

            this.SelectedOrderingOption = lastOption;

            this.InitializeGroupedEditionPatterns();
        }

        /// <summary>
        /// Vérifie la disponibilité du passage à l'étape suivante.
        /// </summary>
        private void CheckNextStepAvailability()
        {
            this.CheckSelection();
            this.IsNextStepEnabled = this.IsSelectionValid;
        }

        /// <summary>
        /// Vérifie que la sélection est valide.
        /// </summary>
        private void CheckSelection()
        {
            // The checks run in order and the first one that fails sets the message. A limit of
            // zero is reported before an empty selection, and the count limit before the size
            // limit.
            string errorLabel = null;
            if (this.MaxSelectableDocuments == 0)
            {
                errorLabel = Translator.GetString("Publising_OrganizeMaxNoDocumentCount");
            }
            else if (this.SelectedDocumentCount == 0)
            {
                errorLabel = Translator.GetString("Publising_OrganizeNoDocumentSelected");
            }
            else if (this.SelectedDocumentCount > this.MaxSelectableDocuments)
            {
                if (this.MaxSelectableDocuments == 1)
                {
                    errorLabel = Translator.GetString("Publising_OrganizeMaxOneDocumentCount");
                }
                else
                {
                    errorLabel = string.Format(
                        Translator.GetString("Publising_OrganizeMaxMultipleDocumentCount"),
                        this.MaxSelectableDocuments);
                }
            }
            else if (this.MaxSelectableByteSize != long.MaxValue)
            {
                // The sizes are summed only when a real size limit is set. long.MaxValue means the
                // size is not checked.
                var selectedDocumentByteSize = this.Documents.Where(d => d.IsSelected).Sum(d => d.File.File.Length);

                if (selectedDocumentByteSize > this.MaxSelectableByteSize)
                {
                    var weightInfos = FormattingExtensions.GetAdjustedSize(selectedDocumentByteSize);
                    errorLabel = string.Format(
                        Translator.GetString("Publising_OrganizeMaxWeightReached"),
                        string.Format(
                            "{0} {1}",
                            weightInfos.Weight,
                            Translator.GetString(weightInfos.Unit)));
                }
            }

            // Document errors are counted only when the count and size checks passed, so at most
            // one message is shown.
            if (string.IsNullOrEmpty(errorLabel))
            {
                int invalidDocumentCount = this.Documents
                    .Where(d => d.IsSelected)
                    .Count(d => d.ValidationState == UserDocumentVM.DocumentValidationStates.Error);

                if (invalidDocumentCount == 1)
                {
                    errorLabel = Translator.GetString("Publising_OrganizeOneInvalidDocumentProperties");
                }
                else if (invalidDocumentCount > 1)
                {
                    errorLabel = string.Format(
                        Translator.GetString("Publising_OrganizeMultipleInvalidDocumentProperties"),
                        invalidDocumentCount);
                }
            }

            this.SelectedDocumentErrorLabel = errorLabel;
            // IsSelectionValid is computed from the label, so its change has to be raised here by
            // hand.
            this.OnPropertyChanged("IsSelectionValid");
        }

        /// <summary>
        /// Met à jour l'ordonnancement des documents.
        /// </summary>
        private void UpdateDocumentsOrdering()
        {
            IList<UserDocumentVM> sortedDocuments = new List<UserDocumentVM>();

            switch (this.SelectedOrderingOption)
            {
                case DocumentSortOrders.DateAscending:
                    // A document without metadata or without a creation date is sorted by its
                    // initial file date.
                    sortedDocuments = this.Documents
                        .OrderBy(d =>
                            d.File != null && d.File.MetaData != null
                            ? d.File.MetaData.GetDateProperty(CommonProperties.DateCreated) ?? d.InitialFileDate
                            : d.InitialFileDate)
                        .ToList();
                    break;
                case DocumentSortOrders.DateDescending:
                    sortedDocuments = this.Documents
                        .OrderByDescending(d =>
                            d.File != null && d.File.MetaData != null
                            ? d.File.MetaData.GetDateProperty(CommonProperties.DateCreated) ?? d.InitialFileDate
                            : d.InitialFileDate)
                        .ToList();
                    break;
                case DocumentSortOrders.NameAscending:
                    sortedDocuments = this.Documents.OrderBy(d => d.InitialFileName).ToList();
                    break;
                case DocumentSortOrders.NameDescending:
                    sortedDocuments = this.Documents.OrderByDescending(d => d.InitialFileName).ToList();
                    break;
                case DocumentSortOrders.WeightAscending:
                    // A document without a file counts as 0 bytes. LINQ ordering is stable, so
                    // documents of equal size keep their current relative order.
                    sortedDocuments = this.Documents.OrderBy(d => d.File != null && d.File.File != null ? d.File.File.Length : 0).ToList();
                    break;
                case DocumentSortOrders.WeightDescending:
                    sortedDocuments = this.Documents.OrderByDescending(d => d.File != null && d.File.File != null ? d.File.File.Length : 0).ToList();
                    break;
                default:
                    // Custom leaves the list as it is, which keeps the order made by drag and
                    // drop.
                    sortedDocuments = null;
                    break;
            }

            if (sortedDocuments != null)
            {
                // isGroupedUpdate keeps each Clear and Add from renumbering and revalidating on
                // its own. This is done once by the OnDocumentListChange call at the end.
                this.isGroupedUpdate = true;
                this.Documents.Clear();

                foreach (var document in sortedDocuments)
                {
                    this.Documents.Add(document);
                }

                this.isGroupedUpdate = false;
                this.OnDocumentListChange();
            }
        }

        /// <summary>
        /// Met à jour les textes des documents où l'édition groupée est appliquée.
        /// </summary>
        private void UpdateDocumentGroupedText()
        {
            foreach (var document in this.Documents)
            {
                // An unchecked option is passed as null, which removes that part from every
                // document.
                document.ApplyGroupedEditionChange(new GroupedEditionData()
                    {
                        PrefixText = this.IsGroupedEditionPrefixChecked ? this.GroupedEditionPrefix : null,
                        SuffixText = this.IsGroupedEditionSuffixChecked ? this.GroupedEditionSuffix : null
                    });
            }

            // Statistiques
            var lastStatsRequest = ApplicationStatistics.Engine.Workflows.LastOrDefault();
            if (lastStatsRequest != null)
            {
                if (this.IsGroupedEditionPrefixChecked || this.IsGroupedEditionSuffixChecked)
                {
                    lastStatsRequest.UIIsGroupEdit = true;
                }
            }

            if (this.IsGroupedEditionPrefixChecked)
            {
                if (lastStatsRequest != null)
                {
                    // Each macro found in the text is recorded under the first keyword of its
                    // pattern.
                    lastStatsRequest.UIGroupPrefixPattern = RenameOutputRule.ExtractPatterns(this.GroupedEditionPrefix).Select(p => RenameOutputRule.RenammingPatterns[p].First()).ToList();
                }

                // Every loaded document type gets the same prefix, not only the selected
                // document's type. These values are what OnLostFocusInternal writes back to the
                // user's configuration.
                foreach (var user in this.DocumentEditionUserPreferences.Values)
                {
                    user.Prefix = this.GroupedEditionPrefix;
                }
            }

            if (this.IsGroupedEditionSuffixChecked)
            {
                if (lastStatsRequest != null)
                {
                    lastStatsRequest.UIGroupSuffixPattern = RenameOutputRule.ExtractPatterns(this.GroupedEditionSuffix).Select(p => RenameOutputRule.RenammingPatterns[p].First()).ToList();
                }

                // As for the prefix, every loaded document type gets the same suffix. Types
                // missing from the dictionary are not touched.
                foreach (var user in this.DocumentEditionUserPreferences.Values)
                {
                    user.Suffix = this.GroupedEditionSuffix;
                }
            }
        }

        /// <summary>
        /// Met à jour les index des documents.
        /// </summary>
        private void UpdateDocumentsIndexes()
        {
            int documentIndex = 1;
            foreach (var document in this.Documents)
            {
                // Only selected documents are numbered, from 1, in list order. Unselected ones get
                // 0. Example: [selected, unselected, selected] gives 1, 0, 2.
                document.Index = !document.IsSelected ? 0 : documentIndex++;
            }

            // The '&&' operators bind before '||', so each checkbox is paired with its own text.
            // The texts are recomputed only when an active prefix or suffix uses the document
            // index macro, because no other text depends on Index.
            if (this.IsGroupedEditionPrefixChecked && RenameOutputRule.ContainsPattern(this.GroupedEditionPrefix, RenameOutputRule.RenamePatterns.DocumentIndex) ||
                this.IsGroupedEditionSuffixChecked && RenameOutputRule.ContainsPattern(this.GroupedEditionSuffix, RenameOutputRule.RenamePatterns.DocumentIndex))
            {
                this.UpdateDocumentGroupedText();
            }
        }

        /// <summary>
        /// Initialise les patterns applicables à l'édition groupée.
        /// </summary>
        private void InitializeGroupedEditionPatterns()
        {
            this.GroupedEditionPatterns.Clear();

            foreach (var renamePattern in RenameOutputRule.RenammingPatterns)
            {
                this.GroupedEditionPatterns.Add(
                    new RenameKeywordVM()
                    {
                        Pattern = renamePattern.Key,
                        Keyword = RenameOutputRule.GetKeywordMarkup(renamePattern.Value.FirstOrDefault()),
                        Keywords = renamePattern.Value.Select(k => RenameOutputRule.GetKeywordMarkup(k)).ToList(),
                        Description = Translator.GetString(string.Format("Macro_{0}_Description", renamePattern.Key))
                    });
            }

            this.OnPropertyChanged("GroupedEditionPatterns");
        }

        /// <summary>
        /// Initialise les mot clefs pour colorisation des textes d'édition grouppées.
        /// </summary>
        private void InitializeGroupedEditionPatternsKeywords()
        {
            this.GroupedEditionPatternsKeywords.Clear();

            foreach (var renamePattern in RenameOutputRule.RenammingPatterns)
            {
                foreach (var keyword in renamePattern.Value ?? new List<string>())
                {
                    this.GroupedEditionPatternsKeywords.Add(
                        new KeywordStyleInfo()
                        {
                            FontWeight = FontWeights.Bold,
                            Foreground = (SolidColorBrush)Application.Current.FindResource("VioletTextBrush"),
                            Text = RenameOutputRule.GetKeywordMarkup(keyword)
                        });
                }
            }

            this.OnPropertyChanged("GroupedEditionPatternsKeywords");
        }

        /// <summary>
        /// Défini le message utilisateur.
        /// </summary>
        /// <param name="message">Message utilisateur.</param>
        private void SetUserMessage(string message)
        {
            this.userMessageText = message;
            this.OnPropertyChanged("UserMessageText");

            // The message panel opens only when there is a message to show.
            this.IsUserMessagePanelExpanded = !string.IsNullOrEmpty(message);
        }

        /// <summary>
        /// Obtient la clef des préférences utilisateur pour le type de document.
        /// </summary>
        /// <param name="documentType">Type de document.</param>
        /// <returns>Clef préférence utilisateur.</returns>
        private string GetDocumentUserPreferenceKey(DocumentTypes documentType)
        {
            var authenticationProvider = this.Provider as IAuthenticationProvider;

            // Without an authenticated user, a fixed 32-character value is used instead of a hash.
            // All such sessions then share one key per document type.
            string userHash = authenticationProvider != null && authenticationProvider.AuthenticatedUser != null
                ? authenticationProvider.AuthenticatedUser.Id.GetMD5()
                : ("".PadLeft(32, '0'));

            // The key joins the enum's integer value and the user hash. For example, Twitter
            // (value 2) gives "OrganizeDocument_2_" followed by the hash. Renumbering or
            // reordering DocumentTypes changes every key, and preferences stored under the old
            // keys can no longer be found.
            return string.Format(
                "OrganizeDocument_{0}_{1}",
                ((int)documentType).ToString("d"),
                userHash);
        }

        /// <summary>
        /// Méthode asynchrone d'obtentiond es documents pour l'initialisation de cette étape.
        /// </summary>
        /// <returns>Intance du résultat de la méthode.</returns>
        private AsyncManager.AsyncMethodResults<GetDocumentsAsyncResults> GetDocumentsAsync()
        {
            var externalResults = new AsyncManager.AsyncMethodResults<GetDocumentsAsyncResults>(null);
            var internalResults = new GetDocumentsAsyncResults();
            try
            {
                IList<KeyValuePair<FileMetaInfo, OrganizeDocumentsFileErrors>> rejectedFiles;
                // Exceptions are caught and returned in the result rather than thrown, so
                // OnGetDocumentsAsyncDone decides how to report them.
                internalResults.Documents = this.Provider.GetDocuments(this.DocumentsContext, out rejectedFiles);
                internalResults.RejectedDocuments = rejectedFiles;
                externalResults.Data = internalResults;
                externalResults.IsSuccess = true;
            }
            catch (Exception ex)
            {
                externalResults.IsSuccess = false;
                externalResults.Error = ex;
            }

            return externalResults;
        }

        /// <summary>
        /// Méthode appelé lors de la fin du traitement asynchrone de l'initialisation de cette étape.
        /// </summary>
        /// <param name="results">Résultats de la méthode.</param>
        private void OnGetDocumentsAsyncDone(AsyncManager.AsyncMethodResults<GetDocumentsAsyncResults> results)
        {
            // The loading indicator is hidden before the workflow-over check, so it is cleared
            // even when the results are thrown away.
            this.UpdateLoadingStatus(false);
            // The workflow may have ended while loading. Its documents and preferences must not be
            // put back in that case.
            if (this.IsWorkflowOver)
            {
                return;
            }

            // Documents and preferences are emptied first, so a Retry or a reload never adds a
            // second copy of them.
            this.Documents.Clear();
            this.DocumentEditionUserPreferences.Clear();

            // On success this is true even when no document came back, so the next focus only
            // revalidates and does not reload.
            this.isLoaded = results.IsSuccess;
            if (results.IsSuccess && results.Data != null)
            {
                if (results.Data.Documents != null && results.Data.Documents.Count > 0)
                {
                    foreach (var document in results.Data.Documents)
                    {
                        this.Documents.Add(document);
                    }

                    // The first enabled document is preferred. If none is enabled, the
                    // SelectedDocument getter falls back to the first document.
                    var enabledDocument = this.Documents.Where(d => d.IsEnabled).FirstOrDefault();
                    if (enabledDocument != null)
                    {
                        this.SelectedDocument = enabledDocument;
                    }

                    // Préférences utilisateur
                    foreach (var documentType in this.Documents.Select(d => d.DocumentType).Distinct())
                    {
                        try
                        {
                            var preferencesValue = ConfigurationManager.GetUserSecuredEntry(this.GetDocumentUserPreferenceKey(documentType));
                            var preferences = new DocumentEditionUserPreferenceInfo();
                            if (!string.IsNullOrEmpty(preferencesValue))
                            {
                                preferences = preferencesValue.JSonDeserialize<DocumentEditionUserPreferenceInfo>();
                            }

                            this.DocumentEditionUserPreferences.Add(documentType, preferences);
                        }
                        catch (CryptographicException)
                        {
                            // A type whose stored value cannot be decrypted is not added to the
                            // dictionary. Its prefix and suffix are then not prefilled, not
                            // updated by grouped edition and not saved when the step loses focus.
                            Tracer.Info("Les données ne sont pas déchiffrables car elles ont été encodées par une version antérieure de l'application ou par un autre utilisateur");
                        }
                        catch (Exception ex)
                        {
                            // As with the decryption failure, the type is left out of the
                            // dictionary and loading goes on for the other types.
                            var exception = new WrappedErrorException(
                                "OrganizeDocumentsVM_00001",
                                "Impossible de désérialiser les préférences de l'utilisateur",
                                ex);
                            Tracer.Error(
                                "Erreur lors de la lecture des préférences de l'utilisateur",
                                exception,
                                showAlert: false);
                        }
                    }

                    // Valide les documents à la fin du chargement.
                    this.ValidateDocuments();
                }
            }
            else
            {
                InteractiveWorkflowVM.DialogErrorInfo dialog = null;
                var interactiveProvider = this.Provider as IUserInteractiveProvider;
                if (interactiveProvider != null)
                {
                    // A dialog supplied by the provider takes priority. The default dialog below
                    // is used only when none is given.
                    dialog = interactiveProvider.GetErrorDialog(results.Error);
                }

                if (dialog == null)
                {
                    // The "DocumentListLoading" id is what OnUserDialogResultInternal matches on
                    // to offer Close or Retry.
                    dialog = new InteractiveWorkflowVM.DialogErrorInfo(
                        "DocumentListLoading",
                        InteractiveWorkflowVM.DialogErrorInfo.Severities.Error)
                        {
                            Error = results.Error,
                            IsModal = true,
                            Title = Translator.GetString("Publising_OrganizeDocumentsLoadingError"),
                            MessageButtons = UserMessageBoxVM.DialogButtons.Close | UserMessageBoxVM.DialogButtons.Retry
                        };

                    var providerException = results.Error as ProviderWebException;
                    if (providerException != null)
                    {
                        dialog.Description = ProviderWebException.GetDescription(providerException.ErrorType);
                    }
                    else
                    {
                        dialog.Description = ProviderWebException.GetDescription(ProviderWebException.ErrorTypes.Undefined);
                    }
                }

                this.OnError(dialog);
            }

            // This runs on both success and failure, which undoes the hiding done when loading
            // started.
            this.IsDocumentPropertiesVisible = true;
        }

        /// <summary>
        /// Méthode invoquée lorsque la collection des documents a changé.
        /// </summary>
        private void Documents_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Handlers are detached from removed documents and attached to added ones. Both lists
            // must name the same events. A Clear gives no old items, so an added document is first
            // detached in case it is one put back after a sort.
            if (e.OldItems != null)
            {
                foreach (UserDocumentVM document in e.OldItems)
                {
                    document.ValidationRequest -= this.Document_ValidationRequest;
                    document.ValidationGlobalRequest -= this.Document_ValidationGlobalRequest;
                    document.GlobalAction -= this.Document_GlobalAction;
                    document.PropertyChanged -= this.Document_PropertyChanged;
                    document.UpdateGroupedEditionPanelExpansion -= this.Document_UpdateGroupedEditionPanelExpansion;
                    document.RequestGpsViewMode -= this.Document_RequestGpsViewMode;
                    document.RequestGpsEditMode -= this.Document_RequestGpsEditMode;
                }
            }

            if (e.NewItems != null)
            {
                foreach (UserDocumentVM document in e.NewItems)
                {
                    document.ValidationRequest -= this.Document_ValidationRequest;
                    document.ValidationGlobalRequest -= this.Document_ValidationGlobalRequest;
                    document.GlobalAction -= this.Document_GlobalAction;
                    document.PropertyChanged -= this.Document_PropertyChanged;
                    document.UpdateGroupedEditionPanelExpansion -= this.Document_UpdateGroupedEditionPanelExpansion;
                    document.RequestGpsViewMode -= this.Document_RequestGpsViewMode;
                    document.RequestGpsEditMode -= this.Document_RequestGpsEditMode;
                    document.ValidationRequest += this.Document_ValidationRequest;
                    document.ValidationGlobalRequest += this.Document_ValidationGlobalRequest;
                    document.GlobalAction += this.Document_GlobalAction;
                    document.PropertyChanged += this.Document_PropertyChanged;
                    document.UpdateGroupedEditionPanelExpansion += this.Document_UpdateGroupedEditionPanelExpansion;
                    document.RequestGpsViewMode += this.Document_RequestGpsViewMode;
                    document.RequestGpsEditMode += this.Document_RequestGpsEditMode;
                }
            }

            this.OnDocumentListChange();
        }

        /// <summary>
        /// Méthode invoquée lorsque la liste des documents a changé.
        /// </summary>
        private void OnDocumentListChange()
        {
            // The counts are always raised. Reindexing and the availability check wait until a
            // grouped update has finished.
            this.OnPropertyChanged("SelectedDocumentCount");
            this.OnPropertyChanged("SelectedDocumentCountLabel");

            if (this.isGroupedUpdate)
            {
                return;
            }

            this.UpdateDocumentsIndexes();
            this.CheckNextStepAvailability();
        }

        /// <summary>
        /// Méthode appelée lorsque la validité d'un document doit
        /// prendre en compte la sélection complete des documents.
        /// </summary>
        private void Document_ValidationRequest(object sender, EventArgs e)
        {
            UserDocumentVM document = sender as UserDocumentVM;
            if (document != null)
            {
                document.Validate();
            }
        }

        /// <summary>
        /// Méthode appelée lorsque la validité globale des documents doit
        /// être revérifiée.
        /// </summary>
        private void Document_ValidationGlobalRequest(object sender, EventArgs e)
        {
            this.ValidateDocuments();
        }

        /// <summary>
        /// Méthode appelée lorsqu'un changement global doit être appliqué à l'ensemble des documents.
        /// </summary>
        private void Document_GlobalAction(object sender, EventArgs<UserDocumentVM.ActionBaseVM> e)
        {
            foreach (var document in this.Documents)
            {
                // The action is applied to every other document, with the selected document as its
                // source.
                if (!document.Equals(this.SelectedDocument))
                {
                    document.ApplyGlobalAction(e.Value, this.SelectedDocument);
                }
            }
        }

        /// <summary>
        /// Méthode invoquée lorsqu'une propriété d'un document a changé.
        /// </summary>
        private void Document_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "IsSelected")
            {
                this.OnDocumentIsSelectedChange();
            }
        }

        /// <summary>
        /// Méthode invoquée lorsque l'état de séléction des documents a changé.
        /// </summary>
        private void OnDocumentIsSelectedChange()
        {
            this.OnPropertyChanged("SelectedDocumentCount");
            this.OnPropertyChanged("SelectedDocumentCountLabel");

            // During a grouped update only the counts are refreshed. The caller reindexes and
            // validates once when it is done.
            if (this.isGroupedUpdate)
            {
                return;
            }

            this.UpdateDocumentsIndexes();
            this.ValidateDocuments();
        }

        /// <summary>
        /// Méthode invoquée lorsque l'expansion du panel d'édition
        /// groupée doit être invalidée.
        /// </summary>
        private void Document_UpdateGroupedEditionPanelExpansion(object sender, EventArgs<bool> e)
        {
            this.IsGroupedEditionPanelExpanded = e.Value;
        }

        /// <summary>
        /// Méthode invoquée lorsqu'une demande d'affichage spécifique en mode lecture de la carte est exécutée.
        /// </summary>
        private void Document_RequestGpsViewMode(object sender, EventArgs<GeoLocation> e)
        {
            // Only one map is shown at a time. Opening the read-only map hides the editable one.
            this.IsModalPanelVisible = true;        // Affichage modales
            var geolocExposure = e.Value.ToLongitudeLatitude();

            this.MapReadOnlyViewmodel.IsMarkerVisible = true;
            this.MapReadOnlyViewmodel.Latitude = geolocExposure.Latitude;
            this.MapReadOnlyViewmodel.Longitude = geolocExposure.Longitude;
            this.MapReadOnlyViewmodel.IsVisible = true;
            this.MapEditableViewmodel.IsVisible = false;
        }

        /// <summary>
        /// Méthode invoquée lorsqu'une demande d'affichage spécifique en mode d'édition de la carte est exécutée.
        /// </summary>
        private void Document_RequestGpsEditMode(object sender, EventArgs<GeoLocation> e)
        {
            this.IsModalPanelVisible = true;        // Affichage modales

            this.MapEditableViewmodel.IsVisible = true;
            this.MapReadOnlyViewmodel.IsVisible = false;
            // Old search results are cleared each time the editable map opens.
            this.MapEditableViewmodel.SearchResults.Clear();

            if (e.Value != null)
            {
                var geolocExposure = e.Value.ToLongitudeLatitude();

                this.MapEditableViewmodel.IsMarkerVisible = true;
                this.MapEditableViewmodel.Latitude = geolocExposure.Latitude;
                this.MapEditableViewmodel.Longitude = geolocExposure.Longitude;
                // A known location is shown with its marker at zoom 4. Without one, the map is
                // centred on 0,0 at zoom 3, with no marker and no search text.
                this.MapEditableViewmodel.Zoom = 4;
            }
            else
            {
                this.MapEditableViewmodel.Latitude = 0;
                this.MapEditableViewmodel.Longitude = 0;
                this.MapEditableViewmodel.Zoom = 3;
                this.MapEditableViewmodel.IsMarkerVisible = false;
                this.MapEditableViewmodel.SearchText = null;
            }

            // The coordinates and zoom are set first, so centring uses the new values.
            this.MapEditableViewmodel.OnCenterMapRequest();
        }

        /// <summary>
        /// Indique si le dropInfo est survolant la gestion du drag'n'drop sur cet élement.
        /// </summary>
        /// <param name="dropInfo">Informations sur le dépôt en cours.</param>
        public void DragOver(IDropInfo dropInfo)
        {
            UserDocumentVM source = dropInfo.Data as UserDocumentVM;
            UserDocumentVM targetItem = dropInfo.TargetItem as UserDocumentVM;

            // Si l'élèment n'est pas activé ou que le panel n'accepte pas les drops on se réferre aux droits utilisateurs.
            if (source == null || targetItem == null || !source.IsEnabled || !source.IsMovable)
            {
                return;
            }

            // Test s'il est possible de sélectionner la cible:
            bool makeDrop = true;
            // A drop is refused when it would land above a disabled first document, or between two
            // disabled documents. Example: with [A disabled, B disabled, C enabled], InsertIndex 1
            // falls between A and B and is refused, while InsertIndex 2 falls between B and C and
            // is allowed.
            if (dropInfo.InsertIndex == 0 && Documents[0].IsEnabled == false)
            {
                makeDrop = false;
            }
            else if (dropInfo.InsertIndex > 0 && dropInfo.InsertIndex < Documents.Count && Documents[dropInfo.InsertIndex - 1].IsEnabled == false && Documents[dropInfo.InsertIndex].IsEnabled == false)
            {
                makeDrop = false;
            }

            if (makeDrop)
            {
                // Gestion par défaut des mises à jour des sources.
                var defaultDropHandler = new DefaultDropHandler();
                defaultDropHandler.DragOver(dropInfo);
                // This is set after the default handler runs, so a drop that is accepted always
                // shows as a move.
                dropInfo.Effects = DragDropEffects.Move;
            }
        }

        public void Drop(IDropInfo dropInfo)
        {
            UserDocumentVM source = (UserDocumentVM)dropInfo.Data;
            UserDocumentVM targetItem = (UserDocumentVM)dropInfo.TargetItem;

            // Si l'élèment n'est pas activé ou que le panel n'accepte pas les drops on se réferre aux droits utilisateurs.
            if (source == null || targetItem == null || !source.IsEnabled || !source.IsMovable)
            {
                return;
            }

            // Actions par défaut en cas de drop.
            var defaultDropHandler = new DefaultDropHandler();
            defaultDropHandler.Drop(dropInfo);

            // Sélectionne directement le document qui est déplacé.
            if (source.Equals(this.SelectedDocument))
            {
                 this.SelectedDocument = targetItem;
            }

            this.SelectedDocument = source;
            // Switching to Custom keeps the order made by this drop, because Custom never
            // re-sorts.
            this.SelectedOrderingOption = DocumentSortOrders.Custom;

            var lastStatsRequest = ApplicationStatistics.Engine.Workflows.LastOrDefault();
            if (lastStatsRequest != null)
            {
                lastStatsRequest.DocumentIsMoved = true;
            }
        }

        /// <summary>
        /// Ferme la carte.
        /// </summary>
        private void MapReadOnlyViewmodel_Close(object sender, EventArgs e)
        {
            this.MapReadOnlyViewmodel.IsVisible = false;
            this.IsModalPanelVisible = false;
        }

        /// <summary>
        /// Ferme la carte.
        /// </summary>
        private void MapEditableViewmodel_Cancel(object sender, EventArgs e)
        {
            this.MapEditableViewmodel.IsVisible = false;
            this.IsModalPanelVisible = false;
        }

        /// <summary>
        /// Valide la carte.
        /// </summary>
        private void MapEditableViewmodel_Validate(object sender, EventArgs<GeoLocation> e)
        {
            this.MapEditableViewmodel.IsVisible = false;
            this.IsModalPanelVisible = false;

            // The validated location goes to the currently selected document, and only when that
            // document is geolocalizable. The map is closed in every case.
            var geolocDocument = this.SelectedDocument as IGeoLocalizableDocument;
            if (geolocDocument != null)
            {
                geolocDocument.GpsLocation = e.Value;

                var lastStatsRequest = ApplicationStatistics.Engine.Workflows.LastOrDefault();
                if (lastStatsRequest != null)
                {
                    lastStatsRequest.DocumentIsGeoLoc = true;
                }
            }
        }

        #endregion
    }
}
