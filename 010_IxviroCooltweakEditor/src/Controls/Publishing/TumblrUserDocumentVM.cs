/*
 * A per-file view model for a Tumblr post, holding a description and a comment plus a prefix and
 * suffix for the description. The constructor fills the action lists the view binds to and seeds
 * both texts from the file's metadata when there is any. User actions arrive through
 * ApplyActionInternal: Clear acts locally, AddPrefixSuffix only asks for the grouped edition
 * panel, and ApplyValueToAll is handed to OnGlobalAction. ApplyGlobalActionInternal then copies
 * the chosen field from an originating Tumblr document. Picked metadata is appended to whichever
 * field has focus, and no validation rules apply.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Ixviro.Core;
using Ixviro.Cooltweak.Configuration;
using Ixviro.Cooltweak.Editor.Controls.Map;
using Ixviro.Media.Metadata;
using Ixviro.Media.Metadata.Gps;
using Ixviro.Wpf.ViewModel;
using System.Collections.ObjectModel;

namespace Ixviro.Cooltweak.Editor.Controls.Publishing
{
	public class TumblrUserDocumentVM : UserDocumentVM
	{
		#region Enumerations

		/// <summary>
		/// Chooses which text field receives appended metadata; only Comment is checked, so None
		/// and Description both route to Description.
		/// </summary>
		public enum FocusTargets
		{
			None,
			Description,
			Comment
		}

		#endregion

		private FocusTargets selectedFocusTarget;
		private string description;
		private string descriptionPrefix;
		private string descriptionSuffix;
		private string comment;
		/// <summary>
		/// Created once and filled only in the constructor, so the bound lists never change after
		/// construction.
		/// </summary>
		private readonly ObservableCollection<ActionVM> descriptionActions = new ObservableCollection<ActionVM>();
		private readonly ObservableCollection<ActionVM> commentActions = new ObservableCollection<ActionVM>();

		#region Properties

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

		public ObservableCollection<ActionVM> DescriptionActions {
			get { return descriptionActions; }
		}
		public ObservableCollection<ActionVM> CommentActions
		{
			get { return commentActions; }
		}
		#endregion

		public TumblrUserDocumentVM(FileMetaInfo file)
			: base(file)
		{
			DescriptionActions.Add(new ActionVM(ActionVM.Actions.ApplyValueToAll, ActionVM.Targets.Description));
			DescriptionActions.Add(new ActionVM(ActionVM.Actions.AddPrefixSuffix, ActionVM.Targets.Description));
			DescriptionActions.Add(new ActionVM(ActionVM.Actions.Clear, ActionVM.Targets.Description));
			CommentActions.Add(new ActionVM(ActionVM.Actions.ApplyValueToAll, ActionVM.Targets.Comment));
			CommentActions.Add(new ActionVM(ActionVM.Actions.Clear, ActionVM.Targets.Comment));
			// With no metadata both texts stay null. Note the crossover: Description takes the
			// high-context description, while Comment takes the plain description property.
			if (file.MetaData != null)
			{
				Description = file.MetaData.GetProperty(MetadataDefinitions.CommonProperties.HighContextDescription);
				Comment = file.MetaData.GetProperty(MetadataDefinitions.CommonProperties.Description);
			}
		}

		protected override void ApplyActionInternal(ActionBaseVM actionbase)
		{
			var action = actionbase as ActionVM;
			if (action == null) return;

			switch (action.Action)
			{
				// Copying to other documents is not done here; the action goes to OnGlobalAction,
				// and ApplyGlobalActionInternal is the override that receives an originating
				// document.
				case ActionVM.Actions.ApplyValueToAll:
					OnGlobalAction(action);
					break;
				case ActionVM.Actions.AddPrefixSuffix:
					// Changes no text; the prefix and suffix themselves arrive later through
					// ApplyGroupedEditionChange.
					OnUpdateGroupedEditionPanelExpansion(true);
					break;
				case ActionVM.Actions.Clear:
					switch (action.Target)
					{
						case ActionVM.Targets.Description:
							// Clearing sets null rather than an empty string; appending metadata
							// later still works because concatenating null yields just the
							// appended text.
							Description = null;
							break;
						case ActionVM.Targets.Comment:
							Comment = null;
							break;
					}
					break;
			}
		}

		/// <summary>
		/// Copies one field from the originating document. Anything other than ApplyValueToAll, or
		/// an originating document of another type, is ignored.
		/// </summary>
		protected override void ApplyGlobalActionInternal(ActionBaseVM actionbase, UserDocumentVM originatingDocument)
		{
			var action = actionbase as ActionVM;
			if (action == null) return;

			var doc = originatingDocument as TumblrUserDocumentVM;
			if (doc == null) return;

			if (action.Action == ActionVM.Actions.ApplyValueToAll)
			{
				switch (action.Target)
				{
					case ActionVM.Targets.Comment:
						Comment = doc.Comment;
						break;
					case ActionVM.Targets.Description:
						Description = doc.Description;
						break;
				}
			}
		}

		/// <summary>
		/// Resolves the prefix and suffix templates against this file and its Index, so each
		/// document can end up with different text. Description itself is left unchanged.
		/// </summary>
		public override void ApplyGroupedEditionChange(OrganizeDocumentsVM.GroupedEditionData data)
		{
			var fileContext = new RenameOutputRule.FileContextInfo(File, Index);

			DescriptionPrefix = RenameOutputRule.GetResolvedString(data.PrefixText, fileContext);
			DescriptionSuffix = RenameOutputRule.GetResolvedString(data.SuffixText, fileContext);
		}

		protected override void HandleSelectedMetaChangedInternal()
		{
			var target = SelectedFocusTarget;
			// Appends rather than replaces. For example, Comment "Trip to " plus display value
			// "Paris" gives "Trip to Paris".
			if (target == FocusTargets.Comment) Comment += SelectedMetadata.DisplayValue;
			else Description += SelectedMetadata.DisplayValue;
		}

		/// <summary>
		/// Tumblr documents have no validation rules, alone or across documents, so both overloads
		/// leave the validation state untouched.
		/// </summary>
		protected override void ValidateInternal()
		{
		}
		protected override void ValidateInternal(IList<UserDocumentVM> documents)
		{
		}


		/// <summary>
		/// Pairs an action kind with the field it acts on; one instance per button in the bound
		/// action lists.
		/// </summary>
		public class ActionVM : UserDocumentVM.ActionBaseVM
		{
			public enum Actions
			{
				Clear,
				ApplyValueToAll,
				AddPrefixSuffix,
			}
			public enum Targets
			{
				Description,
				Comment
			}

			public override OrganizeDocumentsVM.DocumentTypes DocumentType
			{
				get { return OrganizeDocumentsVM.DocumentTypes.Tumblr; }
			}

			public override string Label
			{
				get
				{
					// Enum names build the resource key, e.g. Clear on Comment looks up
					// "FBAction_Clear_Comment".
					return Translator.GetString(string.Format("FBAction_{0}_{1}", Action, Target));
				}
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
				// Uses numeric enum values, so ApplyValueToAll on Comment gives "1:1"; reordering
				// either enum changes these strings.
				return string.Format("{0}:{1}", Action.ToString("d"), Target.ToString("d"));
			}
		}
	}
}
