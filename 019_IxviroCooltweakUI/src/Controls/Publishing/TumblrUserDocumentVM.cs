/*
 * View model for one document in a Tumblr publishing list. It loads a comment and a description
 * from the file's metadata and exposes them, along with a description prefix and suffix, as
 * change-notifying properties. It also offers per-field actions that run through base-class hooks:
 * Clear works locally, ApplyValueToAll is passed to OnGlobalAction, and AddPrefixSuffix asks for
 * the grouped-edition panel to open. ApplyGlobalActionInternal copies a field from an originating
 * Tumblr document, and ApplyGroupedEditionChange resolves the panel's prefix and suffix for this
 * file. Choosing a metadata entry appends its display value to the field named by
 * SelectedFocusTarget.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Windows;
using Ixviro.Cooltweak.Configuration;
using Ixviro.Cooltweak.Common;
using Ixviro.Media.Metadata;

namespace Ixviro.Cooltweak.UI.Controls.Publishing
{
    public class TumblrUserDocumentVM : UserDocumentVM
    {
        #region [ Helper Enum ]

        /// <summary>
        /// Pairs an action kind with the text field it acts on, so one enum of actions serves both
        /// the description and comment lists.
        /// </summary>
        public class ActionVM : UserDocumentVM.ActionBaseVM
        {
            #region [ Enum ]

            public enum Actions
            {
                Clear,
                ApplyValueToAll,
                AddPrefixSuffix
            }

            public enum Targets
            {
                Description,
                Comment
            }

            #endregion

            public override OrganizeDocumentsVM.DocumentTypes DocumentType
            {
                get { return OrganizeDocumentsVM.DocumentTypes.Tumblr; }
            }

            public override string Label
            {
                // The lookup key joins action and target, so Clear on Comment asks for
                // "Action_Clear_Comment" and passes "Action_Clear" as the second argument.
                get { return Translator.TryGetString(String.Format("Action_{0}_{1}", Action, Target), String.Format("Action_{0}", Action)); }
            }

            public Actions Action { get; set; }

            public Targets Target { get; set; }

            public ActionVM(Actions action, Targets target)
            {
                Action = action;
                Target = target;
            }

            public override string GetStatData()
            {
                // The "g" format writes enum names, so AddPrefixSuffix on Description yields
                // "AddPrefixSuffix_Description".
                return String.Format("{0}_{1}", Action.ToString("g"), Target.ToString("g"));
            }
        }

        /// <summary>
        /// Selects which field receives appended metadata. HandleSelectedMetaChangedInternal checks
        /// only for Comment, so None behaves like Description.
        /// </summary>
        public enum FocusTargets
        {
            None,
            Description,
            Comment
        }

        #endregion

        private readonly ObservableCollection<ActionVM> descriptionActions = new ObservableCollection<ActionVM>();
        private readonly ObservableCollection<ActionVM> commentActions = new ObservableCollection<ActionVM>();

        private FocusTargets selectedFocusTarget = FocusTargets.None;
        private string description;
        private string descriptionPrefix;
        private string descriptionSuffix;
        private string comment;

        public override OrganizeDocumentsVM.DocumentTypes DocumentType
        {
            get { return OrganizeDocumentsVM.DocumentTypes.Tumblr; }
        }

        public FocusTargets SelectedFocusTarget
        {
            get { return selectedFocusTarget; }
            set
            {
                selectedFocusTarget = value;
                OnPropertyChanged("SelectedFocusTarget");
            }
        }

        public string Description
        {
            get { return description; }
            set
            {
                description = value;
                OnPropertyChanged("Description");
            }
        }

        public string DescriptionPrefix
        {
            get { return descriptionPrefix; }
            set
            {
                descriptionPrefix = value;
                OnPropertyChanged("DescriptionPrefix");
            }
        }

        public string DescriptionSuffix
        {
            get { return descriptionSuffix; }
            set
            {
                descriptionSuffix = value;
                OnPropertyChanged("DescriptionSuffix");
            }
        }

        public string Comment
        {
            get { return comment; }
            set
            {
                comment = value;
                OnPropertyChanged("Comment");
            }
        }

        public ObservableCollection<ActionVM> DescriptionActions
        {
            get { return descriptionActions; }
        }

        public ObservableCollection<ActionVM> CommentActions
        {
            get { return commentActions; }
        }

        public TumblrUserDocumentVM(EngineFileMetaInfo file)
            : base(file)
        {
            // The comment list gets two actions and the description list gets three, because
            // AddPrefixSuffix is offered only for the description.
            CommentActions.Add(new ActionVM(ActionVM.Actions.Clear, ActionVM.Targets.Comment));
            CommentActions.Add(new ActionVM(ActionVM.Actions.ApplyValueToAll, ActionVM.Targets.Comment));
            DescriptionActions.Add(new ActionVM(ActionVM.Actions.Clear, ActionVM.Targets.Description));
            DescriptionActions.Add(new ActionVM(ActionVM.Actions.ApplyValueToAll, ActionVM.Targets.Description));
            DescriptionActions.Add(new ActionVM(ActionVM.Actions.AddPrefixSuffix, ActionVM.Targets.Description));

            // With no metadata, Comment and Description stay null until the user types or an
            // action fills them.
            if (file.MetaData != null)
            {
                Comment = file.MetaData.GetProperty(MetaCommonProperties.Comment);
                Description = file.MetaData.GetProperty(MetaCommonProperties.Description);
            }

        }

        protected override void ApplyActionInternal(UserDocumentVM.ActionBaseVM actionbase)
        {
            ActionVM action = actionbase as ActionVM;

            if (action == null)
            {
                return;
            }

            switch (action.Action)
            {
                case ActionVM.Actions.Clear:
                    // Any target other than Description clears Comment.
                    if (action.Target == ActionVM.Targets.Description)
                    {
                        Description = null;
                    }
                    else
                    {
                        Comment = null;
                    }
                    break;
                case ActionVM.Actions.ApplyValueToAll:
                    // This document is not changed here. The action goes to the base class, and
                    // its value reaches other documents through ApplyGlobalActionInternal.
                    OnGlobalAction(action);
                    break;
                case ActionVM.Actions.AddPrefixSuffix:
                    // This only requests the grouped-edition panel. The prefix and suffix arrive
                    // later through ApplyGroupedEditionChange.
                    OnUpdateGroupedEditionPanelExpansion(true);
                    break;
                default:
                    return;
            }
        }

        protected override void ApplyGlobalActionInternal(UserDocumentVM.ActionBaseVM actionbase, UserDocumentVM originatingDocument)
        {
            ActionVM action = actionbase as ActionVM;

            if (action == null)
            {
                return;
            }

            // Only ApplyValueToAll carries a value to copy, so Clear and AddPrefixSuffix are
            // ignored when they arrive as global actions.
            if (action.Action != ActionVM.Actions.ApplyValueToAll)
            {
                return;
            }

            TumblrUserDocumentVM sourceDocument = originatingDocument as TumblrUserDocumentVM;

            // A source of another document type has no Comment or Description to copy, so nothing
            // changes.
            if (sourceDocument == null)
            {
                return;
            }

            // Any target other than Comment copies Description, matching the split used by Clear.
            if (action.Target == ActionVM.Targets.Comment)
            {
                Comment = sourceDocument.Comment;
            }
            else
            {
                Description = sourceDocument.Description;
            }
        }

        public override void ApplyGroupedEditionChange(OrganizeDocumentsVM.GroupedEditionData data)
        {
            // The context combines this document's File and Index, so the same prefix and suffix
            // templates can resolve differently for each document.
            Ixviro.Cooltweak.Configuration.RenameOutputRule.FileContextInfo fcinfo = new Configuration.RenameOutputRule.FileContextInfo(File, Index);

            // The resolved text is stored in DescriptionPrefix and DescriptionSuffix. Description
            // itself is left unchanged by this method.
            DescriptionPrefix = RenameOutputRule.GetResolvedString(data.PrefixText, fcinfo);
            DescriptionSuffix = RenameOutputRule.GetResolvedString(data.SuffixText, fcinfo);
        }

        protected override void HandleSelectedMetaChangedInternal()
        {
            if (SelectedFocusTarget == FocusTargets.Comment)
            {
                // C# concatenation treats a null string as empty, so appending to a cleared
                // Comment leaves just the display value.
                Comment += SelectedMetadata.DisplayValue;
            }
            else
            {
                Description += SelectedMetadata.DisplayValue;
            }
        }

        /// <summary>
        /// The Tumblr fields have no rules to check, so validation of a single document passes
        /// without work.
        /// </summary>
        protected override void ValidateInternal()
        {
            // Intentionally left blank
        }

        /// <summary>
        /// No rules span several documents either, so the list-wide check does nothing.
        /// </summary>
        protected override void ValidateInternal(IList<UserDocumentVM> documents)
        {
            // Intentionally left blank
        }
    }
}
