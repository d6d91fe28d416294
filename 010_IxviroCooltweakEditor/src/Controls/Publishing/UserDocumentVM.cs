using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Ixviro.Cooltweak.Configuration;
using Ixviro.Wpf.ViewModels;
using System.ComponentModel;
using Ixviro.Core.Exceptions;
using System.IO;
using Ixviro.Core.Utils;
using Ixviro.Cooltweak.Localization;
using Ixviro.Media.Metadata;
using Ixviro.Media.Metadata.MetadataDefinitions;
using Ixviro.Core;
using Ixviro.Core.Enums;
using System.Collections.ObjectModel;
using Ixviro.Web.Social.CoolTweak.CooltweakProxy;

namespace Ixviro.Cooltweak.Editor.Controls.Publishing
{
    /// <summary>
    /// Represente un document utilisateur prêt à modifier avant la publication
    /// </summary>
    public abstract class UserDocumentVM : BaseLocalizedVM, INotifyPropertyChanged, IEquatable<UserDocumentVM>
    {
        /// <summary>
        /// A new identifier per instance, used by Equals. Two documents built from the same file
        /// are therefore not equal.
        /// </summary>
        protected Guid internalId = Guid.NewGuid();

        // Represente un évènement permettant de réagir sur demande de validation par un document
        public event EventHandler ValidationRequest;
        protected void OnValidationRequest()
        {
            if (ValidationRequest != null)
            {
                ValidationRequest(this, new EventArgs());
            }
        }

        /// <summary>
        /// Represente un évènement permettant de réagir sur demande de validation global par un document
        /// </summary>
        public event EventHandler ValidationGlobalRequest;
        protected void OnValidationGlobalRequest()
        {
            if (ValidationGlobalRequest != null)
            {
                ValidationGlobalRequest(this, new EventArgs());
            }
        }

        /// <summary>
        /// Represente un évènement permettant de propager une action globale à appliquer sur les documents
        /// </summary>
        public event EventHandler<EventArgs<ActionBaseVM>> GlobalAction;
        protected void OnGlobalAction(ActionBaseVM action)
        {
            if (GlobalAction != null)
            {
                GlobalAction(this, new EventArgs<ActionBaseVM>(action));
            }
        }

        /// <summary>
        /// Represente un évènement permettant de réagir sur demande de la mise à jour de l'état d'expansion du panel groupé
        /// </summary>
        public event EventHandler<EventArgs<bool>> UpdateGroupedEditionPanelExpansion;
        protected void OnUpdateGroupedEditionPanelExpansion(bool isExpanded)
        {
            if (UpdateGroupedEditionPanelExpansion != null)
            {
                UpdateGroupedEditionPanelExpansion(this, new EventArgs<bool>(isExpanded));
            }
        }

        /// <summary>
        /// Represente un évènement qui peut être levé pour demander l'affichage du mode vu des coordonnées GPS 
        /// </summary>
        public event EventHandler<EventArgs<Media.Metadata.Gps.GeoLocation>> RequestGpsViewMode;
        protected void OnRequestGpsViewMode()
        {
            // Raised only when there is a subscriber and the file metadata yields a location.
            // Without a location, nothing is raised.
            if (this.RequestGpsViewMode != null && this.File != null && this.File.MetaData != null)
            {
                var gpsLoc = this.File.MetaData.GetGpsLocation();

                if (gpsLoc != null)
                {
                    this.RequestGpsViewMode(this, new Core.Utils.EventArgs<Media.Metadata.Gps.GeoLocation>(gpsLoc));
                }
            }
        }

        /// <summary>
        /// Represente un évènement qui peut être levé pour demander l'affichage du mode édition des coordonnées GPS 
        /// </summary>
        public event EventHandler<EventArgs<Media.Metadata.Gps.GeoLocation>> RequestGpsEditMode;
        public void OnRequestGpsEditMode()
        {
            // Only documents implementing IGeoLocalizableDocument can enter GPS edit mode. Other
            // documents silently do nothing.
            var document = this as IGeoLocalizableDocument;
            if (this.RequestGpsEditMode != null && document != null)
            {
                this.RequestGpsEditMode(this, new Core.Utils.EventArgs<Media.Metadata.Gps.GeoLocation>(document.GpsLocation));
            }
        }

        /// <summary>
        /// Represente le type de document Personnel/Facebook/Picaca/Twitter
        /// </summary>
        public abstract OrganizeDocumentsVM.DocumentTypes DocumentType
        {
            get;
        }

        private string id;
        /// <summary>
        /// Définit ou obtient l'Id unique du document en édition
        /// </summary>
        public string Id
        {
            get
            {
                return this.id;
            }
            set
            {
                this.id = value;
                base.OnPropertyChanged("Id");
            }
        }

        private string thumbUrl;
        /// <summary>
        /// Définit ou obtient l'url de la vignette du document
        /// </summary>
        public string ThumbUrl
        {
            get
            {
                return this.thumbUrl;
            }
            set
            {
                this.thumbUrl = value;
                base.OnPropertyChanged("ThumbUrl");
            }
        }

        /// <summary>
        /// Obtient ou définit un flag qui indique si le document est issue d'une miniature temporaire
        /// </summary>
        public bool IsTemporaryThumb { get; set; }

        /// <summary>
        /// Définit ou obtient l'index du document
        /// </summary>
        public int Index { get; internal set; }

        /// <summary>
        /// Each entry pairs the object a problem concerns with its severity. The collection is
        /// readonly, so the CollectionChanged handler attached in the constructor stays attached.
        /// </summary>
        private readonly ObservableCollection<KeyValuePair<object, DocumentValidationStates>> validationProblems = new ObservableCollection<KeyValuePair<object, DocumentValidationStates>>();
        /// <summary>
        /// Obtient la liste des problèmes de validation du document
        /// </summary>
        public ObservableCollection<KeyValuePair<object, DocumentValidationStates>> ValidationProblems
        {
            get
            {
                return this.validationProblems;
            }
        }

        /// <summary>
        /// Obtient l'état de validation du document
        /// </summary>
        public DocumentValidationStates ValidationState
        {
            get
            {
                // Error is checked before Warning, so one error outranks any number of warnings.
                // An empty list yields Ok.
                if (this.ValidationProblems.Any(p => p.Value == DocumentValidationStates.Error))
                {
                    return DocumentValidationStates.Error;
                }
                else if (this.ValidationProblems.Any(p => p.Value == DocumentValidationStates.Warning))
                {
                    return DocumentValidationStates.Warning;
                }

                return DocumentValidationStates.Ok;
            }
        }

        private string thumbErrorStatus;
        /// <summary>
        /// Obtient ou définit une description de l'état d'erreur du document
        /// </summary>
        public string ThumbErrorStatus
        {
            get
            {
                return thumbErrorStatus;
            }
            // This setter raises no notification. Validate raises it once, after the internal
            // validation has set it.
            set
            {
                thumbErrorStatus = value;
            }
        }

        /// <summary>
        /// Notified together with ValidationState, which is raised on every change
        /// to ValidationProblems.
        /// </summary>
        public bool IsError
        {
            get { return this.ValidationState == DocumentValidationStates.Error; }
        }

        private bool isEnabled;
        /// <summary>
        /// Définit ou obtient True si le document est actif sinon false
        /// </summary>
        public bool IsEnabled
        {
            get
            {
                return isEnabled;
            }
            set
            {
                isEnabled = value;
                base.OnPropertyChanged("IsEnabled");
            }
        }

        private bool isSelected;
        /// <summary>
        /// Obtient ou définit True si le document est en cours d'édition sinon false
        /// </summary>
        public bool IsSelected
        {
            get
            {
                // A disabled document always reads as not selected, whatever flag is stored.
                if (!this.IsEnabled) return false;

                return isSelected;
            }
            set
            {
                // The comparison and the following test use the getter. On a disabled document,
                // even setting true stores the flag, clears the problems and notifies. The stored
                // flag only shows once IsEnabled becomes true.
                if (this.IsSelected != value)
                {
                    isSelected = value;
                    if (!this.IsSelected)
                    {
                        // Deselecting drops all validation problems, so an unselected document
                        // reports Ok.
                        this.ValidationProblems.Clear();
                    }
                    base.OnPropertyChanged("IsSelected");
                }
            }
        }

        private bool isMovable;
        public bool IsMovable
        {
            get { return isMovable; }
            set
            {
                this.isMovable = value;
                base.OnPropertyChanged("IsMovable");
            }
        }

        /// <summary>
        /// Obtient ou définit les informations du fichier
        /// </summary>
        public FileMetaInfo File { get; private set; }

        /// <summary>
        /// Obtient le nom initial du fichier image
        /// </summary>
        public string InitialFileName
        {
            get
            {
                // Returns only the file name part of the original path, or null when no original
                // path is known.
                var metadata = (this.File != null && this.File.MetaData != null ? this.File.MetaData.OriginalPath : null);

                if (!string.IsNullOrEmpty(metadata))
                {
                    return Path.GetFileName(metadata);
                }

                return null;
            }
        }

        /// <summary>
        /// Obtient la date initiale du fichier image
        /// </summary>
        public DateTime InitialFileDate
        {
            get
            {
                // When metadata is present, the value always exists. Only missing metadata gives
                // DateTime.MinValue.
                var initialFileDate = (this.File != null && this.File.MetaData != null ? new Nullable<DateTime>(this.File.MetaData.CreationDate) : null);

                if (!initialFileDate.HasValue)
                {
                    return DateTime.MinValue;
                }

                return initialFileDate.Value;
            }
        }

        private readonly ObservableCollection<UserDocumentMetadataVM> metadata = new ObservableCollection<UserDocumentMetadataVM>();
        /// <summary>
        /// Obtient la liste des données meta du document sélectionné
        /// </summary>
        public ObservableCollection<UserDocumentMetadataVM> Metadata
        {
            get
            {
                return metadata;
            }
        }

        private UserDocumentMetadataVM selectedMetadata;
        /// <summary>
        /// Obtient ou définit le metadata actuellement sélectionné pour le document
        /// </summary>
        public UserDocumentMetadataVM SelectedMetadata
        {
            get
            {
                return this.selectedMetadata;
            }
            set
            {
                // The value is not compared, so reselecting the same item notifies again and
                // reruns the handler.
                this.selectedMetadata = value;
                base.OnPropertyChanged("SelectedMetadata");
                this.HandleSelectedMetaChanged();
            }
        }

        /// <summary>
        /// Obtient le type de document user à partir du type de document
        /// </summary>
        /// <param name="docType">Type de document à créer</param>
        /// <param name="file">Représente les informations sur le fichier sélectionné par l'utilisateur</param>
        /// <returns>Document user approprié</returns>
        public static UserDocumentVM Get(OrganizeDocumentsVM.DocumentTypes docType, FileMetaInfo file)
        {
            // Factory from document type to concrete view model. Any type not listed throws,
            // including types that exist in the enum but have no document class here.
            switch (docType)
            {
                case OrganizeDocumentsVM.DocumentTypes.Facebook:
                    return new FacebookUserDocumentVM(file);
                case OrganizeDocumentsVM.DocumentTypes.Picasa:
                    return new PicasaUserDocumentVM(file);
                case OrganizeDocumentsVM.DocumentTypes.Twitter:
                    return new TwitterUserDocumentVM(file);
                case OrganizeDocumentsVM.DocumentTypes.Flickr:
                    return new FlickrUserDocumentVM(file);
                case OrganizeDocumentsVM.DocumentTypes.Web500px:
                    return new Web500pxUserDocumentVM(file);
                case OrganizeDocumentsVM.DocumentTypes.Tumblr:
                    return new TumblrUserDocumentVM(file);
                default:
                    throw new InvalidArgumentException("UserDocumentVM_00001", string.Format("Le type de document {0} n'ets pas supporté actuellement", docType));
            }
        }

        protected UserDocumentVM(FileMetaInfo file)
        {
            // File is assigned only in this constructor, so it is never null afterwards.
            if (file == null)
            {
                throw new InvalidArgumentException("UserDocumentVM_00002", "Aucun fichier n'a été transmis");
            }

            this.File = file;

            // Chargement des metadata
            LoadFileMetadata();

            // Subscribed after loading. From here on, every add, remove or clear of problems
            // re-notifies ValidationState.
            this.validationProblems.CollectionChanged += new System.Collections.Specialized.NotifyCollectionChangedEventHandler(ValidationProblems_CollectionChanged);
        }

        /// <summary>
        /// Rapplique le metadata sur le document utilisateur en cours
        /// </summary>
        /// <param name="action">Représente l'action à appliquer sur le document</param>
        public void ApplyAction(ActionBaseVM action)
        {
            if (action == null) return;

            // Each non-empty action description is recorded once per most recent workflow, and
            // duplicates are skipped. It is recorded before the action is applied, so it stays
            // recorded even if applying throws. Without a workflow, the action is still applied.
            var stat = ApplicationStatistics.Engine.Workflows.LastOrDefault();
            if (stat != null)
            {
                string statDescription = action.GetStatData();

                if (!string.IsNullOrEmpty(statDescription) && !stat.DocumentActions.Contains(statDescription))
                {
                    stat.DocumentActions.Add(statDescription);
                }
            }

            this.ApplyActionInternal(action);
        }

        protected abstract void ApplyActionInternal(ActionBaseVM action);

        /// <summary>
        /// Represente une action globale sur tout les documents sélectionnées
        /// à l'exception de l'appelant.
        /// </summary>
        /// <param name="action"></param>
        /// <param name="originatingDocument"></param>
        public void ApplyGlobalAction(ActionBaseVM action, UserDocumentVM originatingDocument)
        {
            // Same statistics rule as ApplyAction. The originating document is passed on so
            // subclasses can leave the caller untouched.
            if (action == null) return;

            var stat = ApplicationStatistics.Engine.Workflows.LastOrDefault();
            if (stat != null)
            {
                string statDescription = action.GetStatData();

                if (!string.IsNullOrEmpty(statDescription) && !stat.DocumentActions.Contains(statDescription))
                {
                    stat.DocumentActions.Add(statDescription);
                }
            }

            this.ApplyGlobalActionInternal(action, originatingDocument);
        }
        protected abstract void ApplyGlobalActionInternal(ActionBaseVM action, UserDocumentVM originatingDocument);

        public virtual void ApplyGroupedEditionChange(OrganizeDocumentsVM.GroupedEditionData data)
        {
            /* Nothing here, maybe in sub-classes */
        }

        public virtual void ApplyMetaAction(UserDocumentMetadataVM meta)
        {
            if (meta == null)
            {
                return;
            }

            // Only the GPS link added by LoadFileMetadata is handled here. Any other link action
            // is ignored unless a subclass overrides this method.
            if (meta.LinkAction == "GPSView")
            {
                this.OnRequestGpsViewMode();
            }
        }

        private void HandleSelectedMetaChanged()
        {
            // A null selection never reaches the subclass handler.
            if (this.SelectedMetadata == null) return;

            this.HandleSelectedMetaChangedInternal();
        }
        protected abstract void HandleSelectedMetaChangedInternal();


        protected override void UpdateInternal(System.Globalization.CultureInfo culture)
        {
            base.UpdateInternal(culture);

            // The metadata list is rebuilt on culture change because the weight unit is translated
            // when its entry is built.
            LoadFileMetadata();
        }
        /// <summary>
        /// Charge les données méta de l'image en cours d'édition
        /// </summary>
        private void LoadFileMetadata()
        {
            // Cleared first so a reload does not duplicate entries. The name entry is always
            // added, even when its value is null.
            this.Metadata.Clear();
            this.Metadata.Add(new UserDocumentMetadataVM("CommonProperties_Name", this.InitialFileName));
            if (this.File != null && this.File.MetaData != null)
            {
                if(this.File.MetaData is ISizeableMetaData)
                {
                    ISizeableMetaData sizedMeta = (ISizeableMetaData)this.File.MetaData;
                    // Shown as width*height, for example 4000*3000 px.
                    this.Metadata.Add(new UserDocumentMetadataVM("CommonProperties_Size", string.Format("{0}*{1} px", sizedMeta.Width, sizedMeta.Height)));
                }

                // The byte length is scaled to a larger unit with one decimal. The unit is a key
                // translated here.
                var weight = ((double)File.File.Length).GetAdjustedSize(WeightUnits.Byte, 1);
                this.Metadata.Add(new UserDocumentMetadataVM("CommonProperties_Weight", string.Format("{0} {1}", weight.Weight, Translator.GetString(weight.Unit))));

                var gpsLoc = this.File.MetaData.GetGpsLocation();
                if (gpsLoc != null)
                {
                    // The GPS entry carries the link whose action name ApplyMetaAction recognises.
                    this.Metadata.Add(new UserDocumentMetadataVM("CommonProperties_Gps", gpsLoc.ToString("Dl")){LinkLabel = "CommonProperties_GpsLink", LinkAction = "GPSView" });
                }

                // Entries follow the declaration order of the enum. Only these five properties are
                // shown, and empty values are left out.
                foreach (CommonProperties property in Enum.GetValues(typeof(CommonProperties)))
                {
                    switch (property)
                    {
                        case CommonProperties.Caption:
                        case CommonProperties.CreationDate:
                        case CommonProperties.Location:
                        case CommonProperties.Author:
                        case CommonProperties.Keywords:
                            var val = this.File.MetaData.GetProperty(property);
                            if(!string.IsNullOrEmpty(val))
                            {
                                this.Metadata.Add(new UserDocumentMetadataVM(Translator.GetEnumKey(property), val));
                            }
                            break;
                    }
                }
            }
        }

        protected void ValidateDocument()
        {
            this.OnValidationRequest();
        }

        protected void ValidateDocumentGlobal()
        {
            this.OnValidationGlobalRequest();
        }

        public void Validate()
        {
            // Problems and the thumb status are reset before revalidating. An unselected document
            // ends with no problems and a null status.
            this.ValidationProblems.Clear();
            this.ThumbErrorStatus = null;

            if (this.IsSelected)
            {
                this.ValidateInternal();
            }

            // Raised after validation so the UI sees the status left by ValidateInternal.
            base.OnPropertyChanged("ThumbErrorStatus");
        }
        protected abstract void ValidateInternal();

        public void Validate(IList<UserDocumentVM> documents)
        {
            // Same reset rule as Validate(). The list lets subclasses check this document against
            // the others.
            this.ValidationProblems.Clear();
            this.ThumbErrorStatus = null;

            if (this.IsSelected)
            {
                this.ValidateInternal(documents);
            }

            base.OnPropertyChanged("ThumbErrorStatus");
        }
        protected abstract void ValidateInternal(IList<UserDocumentVM> documents);

        private void ValidationProblems_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            base.OnPropertyChanged("ValidationState");
            base.OnPropertyChanged("IsError");
        }

        #region Meta content
        /// <summary>
        /// ValidationState tests Error and Warning by name, not by numeric order.
        /// </summary>
        public enum DocumentValidationStates
        {
            // Le document est Ok
            Ok,
            // Le document a des problèmes de validation qui restent non bloquants pour le document
            Warning,
            // Le document a des problèmes bloquants
            Error,
        }

        #endregion

        /// <summary>
        /// Represente une action qui peut être appliqué au document
        /// </summary>
        public abstract class ActionBaseVM : BaseVM
        {
            /// <summary>
            /// Définit ou obtient un label associé à l'action
            /// </summary>
            public abstract string Label { get; }

            public abstract OrganizeDocumentsVM.DocumentTypes DocumentType{ get; }

            /// <summary>
            /// Retourne la description de l'action à des fins de statistiques
            /// </summary>
            /// <returns>Retourne l'action courrant sérialisé sous forme de chaine</returns>
            public abstract string GetStatData();
        }


        /// <summary>
        /// Compare le document en cours à un autre document en vérifiant leur identifiants unique
        /// </summary>
        /// <param name="other">L'autre document avec lequel ne pas pourrais xecuter la comparaison</param>
        /// <returns>True si les deux documents ont le même identifiant unique</returns>
        public bool Equals(UserDocumentVM other)
        {
            // Identity is the per-instance identifier, not Id or the file. A document equals only
            // itself.
            if (other == null) return false;
            return this.internalId == other.internalId;
        }
    }
}
