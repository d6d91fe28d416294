/*
 * Holds the editable Facebook publishing settings for one file: description, optional description
 * prefix and suffix, comment, privacy choice and two publish flags. The constructor builds a list
 * of actions for each field and seeds the description and comment from the file's title and
 * comment metadata. ApplyActionInternal handles actions on this document. Clear empties a text
 * field here. ApplyValueToAll is passed to the base class, and ApplyGlobalActionInternal later
 * copies the chosen field from the originating document. Changes to Privacies re-raise
 * notifications for the wrapped PrivaciesBound list and for IsPrivacyBlockVisible, and
 * SelectedPrivacyBound converts between wrapped items and the raw SelectedPrivacy value.
 */
using Ixviro.Cooltweak.Common;
using Ixviro.Cooltweak.Configuration;
using Ixviro.Media.Metadata;
using Ixviro.Wpf.ViewModels;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Text;
using System.Windows;

namespace Ixviro.Cooltweak.UI.Controls.Publishing
{
    public class FacebookUserDocumentVM : UserDocumentVM
    {
        /// <summary>
        /// Chooses which text field HandleSelectedMetaChangedInternal appends metadata to. Any
        /// value other than Comment, including None, sends it to Description.
        /// </summary>
        public enum FocusTargets
        {
            None,
            Description,
            Comment
        }

        /// <summary>
        /// Describes one action button as an operation paired with the field it acts on, for
        /// example clearing the comment.
        /// </summary>
        public class ActionVM : ActionBaseVM
        {
            public override OrganizeDocumentsVM.DocumentTypes DocumentType
            {
                get { return OrganizeDocumentsVM.DocumentTypes.Facebook; }
            }

            public override string Label
            {
                // Looks up a key built from both enum names, such as
                // "ActionApplyValueToAll_Description". If that key has no translation, it falls
                // back to the action-only key "ActionApplyValueToAll", so one label can serve
                // every target.
                get { return Translator.TryGetString(string.Format("Action{0}_{1}", Action, Target), string.Format("Action{0}", Action)); }
            }

            public enum Actions
            {
                Clear,
                ApplyValueToAll,
                AddPrefixSuffix
            }

            public enum Targets
            {
                Description,
                Comment,
                Privacy,
                IsAutomaticallyPublished,
                IsSilentlyPublished
            }

            public Actions Action { get; set; }
            public Targets Target { get; set; }

            public ActionVM(Actions action, Targets target)
            {
                this.Action = action;
                this.Target = target;
            }

            public override string GetStatData()
            {
                // The "f" format writes the enum names, which are then lowercased. Clear on
                // Comment yields "facebook_clear_comment".
                return string.Format("facebook_{0}_{1}", this.Action.ToString("f").ToLower(), this.Target.ToString("f").ToLower());
            }
        }

        /// <summary>
        /// Wraps one privacy value for binding and derives its display label and icon path from it.
        /// Equality compares only the privacy value, so wrappers built on separate reads of
        /// PrivaciesBound still match each other.
        /// </summary>
        public class PrivacyVM : BaseVM, IEquatable<PrivacyVM>
        {
            private Ixviro.Web.Social.FacebookPrivacies privacy;
            
            public Ixviro.Web.Social.FacebookPrivacies Privacy
            {
                get { return this.privacy; }
                // Label and Icon are computed from the same field, so the setter raises change
                // notifications for them along with Privacy.
                set
                {
                    this.privacy = value;
                    OnPropertyChanged("Privacy");
                    OnPropertyChanged("Label");
                    OnPropertyChanged("Icon");
                }
            }

            public string Label
            {
                get { return Translator.GetString(this.privacy); }
            }

            public string Icon
            {
                // The icon file is named after the enum value, so EVERYONE maps to
                // "Resources/Icons/Facebook/EVERYONE.png".
                get { return string.Format("Resources/Icons/Facebook/{0}.png", this.privacy); }
            }
            
            public PrivacyVM(Ixviro.Web.Social.FacebookPrivacies privacy)
            {
                this.Privacy = privacy;
            }

            public bool Equals(PrivacyVM other)
            {
                // Returns false for null, and also for any object that is not a PrivacyVM, because
                // Equals(object) casts with as.
                return other != null && this.Privacy == other.Privacy;
            }

            public override bool Equals(object obj)
            {
                return Equals(obj as PrivacyVM);
            }

            public override int GetHashCode()
            {
                // Hashes the same single value that Equals compares, so equal wrappers land in the
                // same hash bucket.
                return this.Privacy.GetHashCode();
            }
        }

        private Ixviro.Web.Social.FacebookPrivacies selectedPrivacy;
        private FocusTargets selectedFocusTarget;
        private string description;
        private string descriptionPrefix;
        private string descriptionSuffix;
        private string comment;
        /// <summary>
        /// New documents default to automatic publishing and to non-silent publishing.
        /// </summary>
        private bool isAutomaticallyPublished = true;
        private bool isSilentlyPublished;

        /// <summary>
        /// The privacy choices offered for this document. The list starts empty, and the
        /// constructor subscribes to its changes so that the derived binding properties stay
        /// current.
        /// </summary>
        private readonly ObservableCollection<Ixviro.Web.Social.FacebookPrivacies> 
            privacies = new ObservableCollection<Ixviro.Web.Social.FacebookPrivacies>();

        private readonly ObservableCollection<ActionVM> 
            descriptionActions = new ObservableCollection<ActionVM>(), 
            commentActions = new ObservableCollection<ActionVM>(), 
            privacyActions = new ObservableCollection<ActionVM>(), 
            isAutomaticallyPublishedActions = new ObservableCollection<ActionVM>(), 
            isSilentlyPublishedActions = new ObservableCollection<ActionVM>();

        public override OrganizeDocumentsVM.DocumentTypes DocumentType
        {
            get { return OrganizeDocumentsVM.DocumentTypes.Facebook; }
        }

        public FocusTargets SelectedFocusTarget
        {
            get { return this.selectedFocusTarget; }
            set
            {
                this.selectedFocusTarget = value;
                OnPropertyChanged("SelectedFocusTarget");
            }
        }
        public string Description
        {
            get { return this.description; }
            set
            {
                this.description = value;
                this.OnPropertyChanged("Description");
                // Every text setter notifies first and then revalidates. Setting Description from
                // the constructor or from an action therefore also triggers validation.
                this.ValidateDocument();
            }
        }
        public string DescriptionPrefix
        {
            get { return this.descriptionPrefix; }
            set
            {
                this.descriptionPrefix = value;
                this.OnPropertyChanged("DescriptionPrefix");
                this.ValidateDocument();
            }
        }
        public string DescriptionSuffix
        {
            get { return this.descriptionSuffix; }
            set
            {
                this.descriptionSuffix = value;
                this.OnPropertyChanged("DescriptionSuffix");
                this.ValidateDocument();
            }
        }
        public string Comment
        {
            get { return this.comment; }
            set
            {
                this.comment = value;
                this.OnPropertyChanged("Comment");
                this.ValidateDocument();
            }
        }
        /// <summary>
        /// Unlike the text fields, the two publish flags only notify and do not call
        /// ValidateDocument.
        /// </summary>
        public bool IsAutomaticallyPublished
        {
            get { return this.isAutomaticallyPublished; }
            set
            {
                this.isAutomaticallyPublished = value;
                this.OnPropertyChanged("IsAutomaticallyPublished");
            }
        }
        public bool IsSilentlyPublished
        {
            get { return this.isSilentlyPublished; }
            set
            {
                this.isSilentlyPublished = value;
                this.OnPropertyChanged("IsSilentlyPublished");
            }
        }

        public ObservableCollection<Ixviro.Web.Social.FacebookPrivacies> Privacies
        {
            get { return this.privacies; }
        }
        public Ixviro.Web.Social.FacebookPrivacies SelectedPrivacy
        {
            get { return this.selectedPrivacy; }
            set
            {
                this.selectedPrivacy = value;
                this.OnPropertyChanged("SelectedPrivacy");
                // SelectedPrivacyBound is computed from this value, so it has to be re-announced
                // whenever this value changes.
                this.OnPropertyChanged("SelectedPrivacyBound");
            }
        }

        public IList<PrivacyVM> PrivaciesBound
        {
            // Builds a new list of new wrappers on every read. Item identity differs between
            // reads, and matching items relies on PrivacyVM.Equals.
            get { return this.Privacies.Select(p => new PrivacyVM(p)).ToList(); }
        }
        public PrivacyVM SelectedPrivacyBound
        {
            get
            {
                // Returns null when SelectedPrivacy is not in Privacies, which includes the case
                // where the list is empty.
                return this.PrivaciesBound.Where(p => p.Privacy == this.SelectedPrivacy).FirstOrDefault();
            }
            set
            {
                // Clearing the selection to null falls back to EVERYONE rather than leaving the
                // previous value in place.
                this.SelectedPrivacy = value == null ? Ixviro.Web.Social.FacebookPrivacies.EVERYONE : value.Privacy;
                this.OnPropertyChanged("SelectedPrivacyBound");
            }
        }

        public bool IsPrivacyBlockVisible
        {
            // The privacy picker is shown only when there are at least two choices, because with
            // zero or one there is nothing to choose.
            get { return this.Privacies.Count > 1; }
        }

        public ObservableCollection<ActionVM> DescriptionActions
        {
            get { return this.descriptionActions; }
        }
        public ObservableCollection<ActionVM> CommentActions
        {
            get { return this.commentActions; }
        }
        public ObservableCollection<ActionVM> PrivacyActions
        {
            get { return this.privacyActions; }
        }
        public ObservableCollection<ActionVM> IsAutomaticallyPublishedActions
        {
            get { return this.isAutomaticallyPublishedActions; }
        }
        public ObservableCollection<ActionVM> IsSilentlyPublishedActions
        {
            get { return this.isSilentlyPublishedActions; }
        }

        public FacebookUserDocumentVM(EngineFileMetaInfo file)
            : base(file)
        {
            // Insertion order is display order. Description gets three actions and Comment gets
            // two, while privacy and the two flags only get ApplyValueToAll.
            this.DescriptionActions.Add(new ActionVM(ActionVM.Actions.ApplyValueToAll, ActionVM.Targets.Description));
            this.DescriptionActions.Add(new ActionVM(ActionVM.Actions.AddPrefixSuffix, ActionVM.Targets.Description));
            this.DescriptionActions.Add(new ActionVM(ActionVM.Actions.Clear, ActionVM.Targets.Description));
            this.CommentActions.Add(new ActionVM(ActionVM.Actions.ApplyValueToAll, ActionVM.Targets.Comment));
            this.CommentActions.Add(new ActionVM(ActionVM.Actions.Clear, ActionVM.Targets.Comment));
            this.PrivacyActions.Add(new ActionVM(ActionVM.Actions.ApplyValueToAll, ActionVM.Targets.Privacy));
            this.IsAutomaticallyPublishedActions.Add(new ActionVM(ActionVM.Actions.ApplyValueToAll, ActionVM.Targets.IsAutomaticallyPublished));
            this.IsSilentlyPublishedActions.Add(new ActionVM(ActionVM.Actions.ApplyValueToAll, ActionVM.Targets.IsSilentlyPublished));
            this.Privacies.CollectionChanged += Privacies_CollectionChanged;
            
            // A null file leaves Description and Comment null. Otherwise the description is seeded
            // from the title metadata and the comment from the comment metadata.
            if(file != null)
            {
                this.Description = file.MetaData.GetProperty(MetaCommonProperties.Title);
                this.Comment = file.MetaData.GetProperty(MetaCommonProperties.Comment);
            }
        }

        protected override void ApplyActionInternal(ActionBaseVM actionbase)
        {
            ActionVM vm = actionbase as ActionVM;

            // Actions of any other ActionBaseVM subtype are ignored.
            if (vm == null)
                return;

            switch (vm.Action)
            {
                case ActionVM.Actions.Clear:
                    // Clear applies only to Comment and Description. Any other target leaves the
                    // document unchanged.
                    switch (vm.Target)
                    {
                        case ActionVM.Targets.Comment:
                            this.Comment = null;
                            break;
                        case ActionVM.Targets.Description:
                            this.Description = null;
                            break;
                    }
                    break;
                case ActionVM.Actions.ApplyValueToAll:
                    // Propagation to other documents starts in the base class, and the receiving
                    // side is ApplyGlobalActionInternal below.
                    this.OnGlobalAction(vm);
                    break;
                case ActionVM.Actions.AddPrefixSuffix:
                    // Expands the grouped edition panel. The prefix and suffix entered there come
                    // back through ApplyGroupedEditionChange.
                    this.OnUpdateGroupedEditionPanelExpansion(true);
                    break;
            }
        }

        /// <summary>
        /// Copies one field from the originating document into this one, according to the action's
        /// target.
        /// </summary>
        protected override void ApplyGlobalActionInternal(ActionBaseVM actionbase, UserDocumentVM originatingDocument)
        {
            ActionVM vm = actionbase as ActionVM;
            FacebookUserDocumentVM doc = originatingDocument as FacebookUserDocumentVM;
           
            // Ignores anything that is not an ApplyValueToAll action coming from another Facebook
            // document.
            if (vm == null || doc == null || vm.Action != ActionVM.Actions.ApplyValueToAll)
                return;

            switch (vm.Target)
            {
                case ActionVM.Targets.Comment:
                    this.Comment = doc.Comment;
                    break;
                case ActionVM.Targets.Description:
                    this.Description = doc.Description;
                    break;
                case ActionVM.Targets.IsAutomaticallyPublished:
                    this.IsAutomaticallyPublished = doc.IsAutomaticallyPublished;
                    break;
                case ActionVM.Targets.Privacy:
                    // Privacy is copied as the raw value, so if it is missing from this document's
                    // Privacies, SelectedPrivacyBound here reads as null.
                    this.SelectedPrivacy = doc.SelectedPrivacy;
                    break;
                case ActionVM.Targets.IsSilentlyPublished:
                    this.IsSilentlyPublished = doc.IsSilentlyPublished;
                    break;
            }
        }

        public override void ApplyGroupedEditionChange(OrganizeDocumentsVM.GroupedEditionData data)
        {
            // Placeholders in the prefix and suffix are resolved per file, using this document's
            // file and index, so each document can end up with different text. Description itself
            // is not modified.
            RenameOutputRule.FileContextInfo fileContextInfo = new RenameOutputRule.FileContextInfo(File, this.Index);

            this.DescriptionPrefix = RenameOutputRule.GetResolvedString(data.PrefixText, fileContextInfo);
            this.DescriptionSuffix = RenameOutputRule.GetResolvedString(data.SuffixText, fileContextInfo);
        }

        protected override void HandleSelectedMetaChangedInternal()
        {
            // Appends the selected metadata's display value to the focused field. Appending to a
            // null string yields the value alone, so a null Comment plus "x" gives "x".
            FocusTargets target = SelectedFocusTarget;

            if(target == FocusTargets.Comment)
                this.Comment += SelectedMetadata.DisplayValue;
            else
                this.Description += SelectedMetadata.DisplayValue;
        }

        /// <summary>
        /// Both properties are derived from Privacies, so every add, remove or reset has to refresh
        /// them.
        /// </summary>
        private void Privacies_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            this.OnPropertyChanged("IsPrivacyBlockVisible");
            this.OnPropertyChanged("PrivaciesBound");
        }

        /// <summary>
        /// No Facebook-specific checks are made for a single document.
        /// </summary>
        protected override void ValidateInternal()
        {
            
        }

        /// <summary>
        /// No checks across a set of documents are made either.
        /// </summary>
        protected override void ValidateInternal(IList<UserDocumentVM> documents)
        {
            
        }
    }
}
