/*
 * A view model for one file's editable metadata. The constructor reads the description, comment
 * and GPS location from the file's metadata into Summary, Comment and GpsLocation, and builds a
 * fixed list of actions for each of those fields. Each field setter raises a change notification
 * and revalidates. ApplyActionInternal either clears a field on this document, hands
 * ApplyValueToAll to OnGlobalAction, or asks the UI to open a panel or edit mode.
 * ApplyGlobalActionInternal copies a field's value from the originating document into this one.
 * The map preview is rebuilt from GpsLocation each time it is read.
 */
using System;
using System.Runtime.CompilerServices;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Ixviro.Core;
using Ixviro.Media;
using Ixviro.Media.Metadata;
using Ixviro.Cooltweak.Configuration;
using Ixviro.Cooltweak.UI.Controls.Map;
using Ixviro.Media.Metadata.Gps;
using Ixviro.Cooltweak.Common;


namespace Ixviro.Cooltweak.UI.Controls.Publishing
{
	public class PicasaUserDocumentVM : UserDocumentVM, IGeoLocalizableDocument
	{
		/// <summary>
		/// Pairs an action with the field it acts on; the label and the statistics key are both
		/// built from that pair.
		/// </summary>
		public class ActionVM : UserDocumentVM.ActionBaseVM
		{
			public enum Actions
			{
				Clear,
				ApplyValueToAll,
				AddPrefixSuffix,
				Edit,
			}

			public enum Targets
			{
				Summary,
				Comment,
				GpsLocation,
			}

			public ActionVM(Actions action, Targets target)
			{
				Action = action;
				Target = target;
			}

			public override OrganizeDocumentsVM.DocumentTypes DocumentType
			{
				get
				{
					return OrganizeDocumentsVM.DocumentTypes.Picasa;
				}
			}

			public override string Label
			{
				get
				{
					// The first key combines action and target, for example
					// OrganizeDocumentsVM.ActionLabels.ClearSummary, and the action-only key such
					// as OrganizeDocumentsVM.ActionLabels.Clear is passed as the alternative.
					return Translator.TryGetString(string.Format(@"OrganizeDocumentsVM.ActionLabels.{0}{1}", Action, Target), string.Format(@"OrganizeDocumentsVM.ActionLabels.{0}", Action));
				}
			}

			public Actions Action { get; set; }
			public Targets Target { get; set; }

			public override string GetStatData()
			{
				// For example, ApplyValueToAll on GpsLocation yields
				// picasa_applyvaluetoall_gpslocation.
				return string.Format(@"picasa_{0}_{1}", Action.ToString().ToLowerInvariant(), Target.ToString().ToLowerInvariant());
			}
		}
		/// <summary>
		/// Chooses which text field HandleSelectedMetaChangedInternal appends the selected metadata
		/// to; None appends nothing.
		/// </summary>
		public enum FocusTargets
		{
			None,
			Summary,
			Comment,
		}

		/// <summary>
		/// A single map instance is kept, and the GeoMapPreviewData getter overwrites its settings
		/// on every read.
		/// </summary>
		private readonly ReadOnlyMapVM geoMapPreviewData = new ReadOnlyMapVM();
		private readonly ObservableCollection<ActionVM> summaryActions = new ObservableCollection<ActionVM>();
		private readonly ObservableCollection<ActionVM> commentActions = new ObservableCollection<ActionVM>();
		private readonly ObservableCollection<ActionVM> gpsLocationActions = new ObservableCollection<ActionVM>();
		private FocusTargets selectedFocusTarget;
		private string summary;
		private string summaryPrefix;
		private string summarySuffix;
		private string comment;
		private GeoLocation gpsLocation;

		public PicasaUserDocumentVM(EngineFileMetaInfo file)
			: base(file)
		{
			// Only Summary gets AddPrefixSuffix and only GpsLocation gets Edit; each list keeps
			// the order in which its actions are added here.
			SummaryActions.Add(new ActionVM(ActionVM.Actions.ApplyValueToAll, ActionVM.Targets.Summary));
			SummaryActions.Add(new ActionVM(ActionVM.Actions.AddPrefixSuffix, ActionVM.Targets.Summary));
			SummaryActions.Add(new ActionVM(ActionVM.Actions.Clear, ActionVM.Targets.Summary));

			CommentActions.Add(new ActionVM(ActionVM.Actions.ApplyValueToAll, ActionVM.Targets.Comment));
			CommentActions.Add(new ActionVM(ActionVM.Actions.Clear, ActionVM.Targets.Comment));

			GpsLocationActions.Add(new ActionVM(ActionVM.Actions.Edit, ActionVM.Targets.GpsLocation));
			GpsLocationActions.Add(new ActionVM(ActionVM.Actions.ApplyValueToAll, ActionVM.Targets.GpsLocation));
			GpsLocationActions.Add(new ActionVM(ActionVM.Actions.Clear, ActionVM.Targets.GpsLocation));

			// Without metadata all three fields stay null. When metadata is present, these setters
			// already raise notifications and run ValidateDocument during construction.
			if (file.MetaData != null)
			{
				Summary = file.MetaData.GetProperty(MetaCommonProperties.Description);
				Comment = file.MetaData.GetProperty(MetaCommonProperties.Comment);
				GpsLocation = file.MetaData.GetGpsLocation();
			}
		}

		public override OrganizeDocumentsVM.DocumentTypes DocumentType
		{
			get
			{
				return OrganizeDocumentsVM.DocumentTypes.Picasa;
			}
		}

		public FocusTargets SelectedFocusTarget
		{
			get
			{
				return selectedFocusTarget;
			}
			set
			{
				// There is no equality check, so assigning the same value still raises the
				// notification.
				selectedFocusTarget = value;

				OnPropertyChanged(@"SelectedFocusTarget");
			}
		}



		public string Summary
		{
			get
			{
				return summary;
			}
			set
			{
				summary = value;

				OnPropertyChanged(@"Summary");

				ValidateDocument();
			}
		}

		public string SummaryPrefix
		{
			get
			{
				return summaryPrefix;
			}
			set
			{
				summaryPrefix = value;

				OnPropertyChanged(@"SummaryPrefix");

				ValidateDocument();
			}
		}

		public string SummarySuffix
		{
			get
			{
				return summarySuffix;
			}
			set
			{
				summarySuffix = value;

				OnPropertyChanged(@"SummarySuffix");

				ValidateDocument();
			}
		}

		public string Comment
		{
			get
			{
				return comment;
			}
			set
			{
				comment = value;

				OnPropertyChanged(@"Comment");

				ValidateDocument();
			}
		}

		public GeoLocation GpsLocation
		{
			get
			{
				return gpsLocation;
			}
			set
			{
				gpsLocation = value;

				OnPropertyChanged(@"GpsLocation");
				// GeoMapPreviewData is computed from GpsLocation, so bindings to the map must be
				// told to re-read it as well.
				OnPropertyChanged(@"GeoMapPreviewData");

				ValidateDocument();
			}
		}

		public ReadOnlyMapVM GeoMapPreviewData
		{
			get
			{
				var value = default(GeoLocation.LongitudeLatitude);
				
				geoMapPreviewData.DisplayName = File.Name;
				geoMapPreviewData.InitialZoomLevel = 2;
				geoMapPreviewData.IsMovable = false;
				geoMapPreviewData.IsZoomable = false;
				geoMapPreviewData.IsVisible = true;
				geoMapPreviewData.IsEnabled = true;
				// With no location the marker is hidden, but Latitude and Longitude keep whatever
				// values the previous read left.
				geoMapPreviewData.IsMarkerVisible = (GpsLocation != null);

				if (GpsLocation != null)
				{
					value = GpsLocation.ToLongitudeLatitude();

					geoMapPreviewData.Latitude = value.Latitude;
					geoMapPreviewData.Longitude = value.Longitude;
				}

				return geoMapPreviewData;
			}
		}

		public ObservableCollection<ActionVM> SummaryActions
		{
			get
			{
				return summaryActions;
			}
		}

		public ObservableCollection<ActionVM> CommentActions
		{
			get
			{
				return commentActions;
			}
		}

		public ObservableCollection<ActionVM> GpsLocationActions
		{
			get
			{
				return gpsLocationActions;
			}
		}

		protected override void ApplyActionInternal(UserDocumentVM.ActionBaseVM actionbase)
		{
			// Actions that belong to another document type are ignored.
			var action = actionbase as ActionVM;
			if (action == null)
			{
				return;
			}

			switch (action.Action)
			{
				case ActionVM.Actions.Clear:
				{
					switch (action.Target)
					{
						case ActionVM.Targets.Summary:
						{
							Summary = null;
							break;
						}
						case ActionVM.Targets.Comment:
						{
							Comment = null;
							break;
						}
						case ActionVM.Targets.GpsLocation:
						{
							GpsLocation = null;
							break;
						}
						default:
						{
							break;
						}
					}

					break;
				}
				case ActionVM.Actions.ApplyValueToAll:
				{
					// This document does not copy anything here; the copy happens in
					// ApplyGlobalActionInternal on the receiving documents, with this one as the
					// originating document.
					OnGlobalAction(action);
					break;
				}
				case ActionVM.Actions.AddPrefixSuffix:
				{
					// This only expands the grouped edition panel; the prefix and suffix arrive
					// later through ApplyGroupedEditionChange.
					OnUpdateGroupedEditionPanelExpansion(true);
					break;
				}
				case ActionVM.Actions.Edit:
				{
					// Edit is offered only for GpsLocation, so other targets do nothing.
					if (action.Target == ActionVM.Targets.GpsLocation)
					{
						OnRequestGpsEditMode();
					}

					break;
				}
				default:
				{
					break;
				}
			}
		}

		protected override void ApplyGlobalActionInternal(UserDocumentVM.ActionBaseVM actionbase, UserDocumentVM originatingDocument)
		{
			var action = actionbase as ActionVM;
			if (action == null)
			{
				return;
			}

			// An originating document of another type has no matching fields to copy, so nothing
			// is changed.
			var originatingDocumentCasted = originatingDocument as PicasaUserDocumentVM;

			if (originatingDocumentCasted == null)
			{
				return;
			}

			switch (action.Action)
			{
				case ActionVM.Actions.ApplyValueToAll:
				{
					switch (action.Target)
					{
						case ActionVM.Targets.Summary:
						{
							Summary = originatingDocumentCasted.Summary;

							break;
						}
						case ActionVM.Targets.Comment:
						{
							Comment = originatingDocumentCasted.Comment;

							break;
						}
						case ActionVM.Targets.GpsLocation:
						{
							// The location is assigned as-is from the originating document, and
							// the setter also refreshes the map preview.
							GpsLocation = originatingDocumentCasted.GpsLocation;
							
							break;
						}
						default:
						{
							break;
						}
					}

					break;
				}
				default:
				{
					break;
				}
			}
		}

		public override void ApplyGroupedEditionChange(OrganizeDocumentsVM.GroupedEditionData data)
		{
			// The context carries this document's file and Index, so a placeholder in the prefix
			// or suffix can resolve differently for each document in the group.
			var context = new RenameOutputRule.FileContextInfo(File, Index);

			// Only the prefix and suffix are stored; Summary itself is left unchanged.
			SummaryPrefix = RenameOutputRule.GetResolvedString(data.PrefixText, context);
			SummarySuffix = RenameOutputRule.GetResolvedString(data.SuffixText, context);
		}

		protected override void HandleSelectedMetaChangedInternal()
		{
			var t = SelectedFocusTarget;
			if (t == FocusTargets.Summary)
			{
				// String concatenation treats a null Summary as empty, so null plus "Paris" gives
				// "Paris". No separator is inserted, and each append goes through the setter,
				// which revalidates.
				Summary += SelectedMetadata.DisplayValue;
			}
			else if (t == FocusTargets.Comment)
			{
				Comment += SelectedMetadata.DisplayValue;
			}
		}



		protected override void ValidateInternal()
		{
		}

		protected override void ValidateInternal(IList<UserDocumentVM> documents)
		{
		}

	}
}
