/*
 * A per-file view model for a Twitter status: a message with prefix and suffix, a sensitive flag,
 * and an optional GPS location shown on a fixed map preview. Setters that affect the status re-run
 * validation. Message triggers the global pass, because duplicate detection compares messages
 * across all documents, while the other setters validate only this document. Actions are
 * dispatched as in the other publishing documents, with an extra Edit action that requests GPS
 * edit mode. ValidateInternal flags an empty or over-long status, and the list overload also flags
 * a message repeated in another document.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Ixviro.Core;
using Ixviro.Cooltweak.Configuration;
using Ixviro.Cooltweak.Editor.Controls.Map;
using Ixviro.Cooltweak.Editor.Controls.Publishing;
using Ixviro.Media.Metadata;
using Ixviro.Media.Metadata.Gps;
using Ixviro.Wpf.ViewModel;
using System.Collections.ObjectModel;

namespace Ixviro.Cooltweak.Editor.Controls.Publishing
{
	public class TwitterUserDocumentVM : UserDocumentVM, IGeoLocalizableDocument
	{
		#region Enumerations

		/// <summary>
		/// Only Message exists, and HandleSelectedMetaChangedInternal ignores the focus anyway.
		/// </summary>
		public enum FocusTargets
		{
			None,
			Message
		}

		/// <summary>
		/// Used as keys in ValidationProblems. EmptyStatus and DuplicatedStatus are recorded as
		/// errors, TooLongStatus only as a warning.
		/// </summary>
		public enum ValidationErrors
		{
			None,
			EmptyStatus,
			TooLongStatus,
			DuplicatedStatus,
		}

		#endregion

		private FocusTargets selectedFocusTarget;
		private string message;
		private string messagePrefix;
		private string messageSuffix;
		private bool isSensitive;
		private bool isGeoLocationEnabled;
		private bool isGeoLocationVisible;
		/// <summary>
		/// A single instance is reused; the GeoMapPreviewData getter reconfigures it on every read
		/// instead of creating a new one.
		/// </summary>
		private readonly ReadOnlyMapVM geoMapPreviewData = new ReadOnlyMapVM();
		private readonly ObservableCollection<ActionVM> messageActions = new ObservableCollection<ActionVM>();
		private readonly ObservableCollection<ActionVM> isSensitiveActions = new ObservableCollection<ActionVM>();
		private readonly ObservableCollection<ActionVM> isGeoLocationVisibleActions = new ObservableCollection<ActionVM>();
		private readonly ObservableCollection<ActionVM> gpsLocationActions = new ObservableCollection<ActionVM>();
		private GeoLocation gpsLocation;
		private string validationMessageError;

		#region Properties

		public override OrganizeDocumentsVM.DocumentTypes DocumentType
		{
			get { return OrganizeDocumentsVM.DocumentTypes.Twitter; }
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

		public string Message
		{
			get { return message; }
			set
			{
				message = value;
				OnPropertyChanged("Message");
				// Global rather than local validation, since changing this message can create or
				// remove a duplicate in another document.
				ValidateDocumentGlobal();
			}
		}

		public string MessagePrefix
		{
			get { return messagePrefix; }
			set
			{
				messagePrefix = value;
				OnPropertyChanged("MessagePrefix");
				// Prefix and suffix count toward the full status length, so the empty and too-long
				// checks must re-run.
				ValidateDocument();
			}
		}
		public string MessageSuffix
		{
			get { return messageSuffix; }
			set
			{
				messageSuffix = value;
				OnPropertyChanged("MessageSuffix");
				ValidateDocument();
			}
		}
		
		public bool IsSensitive
		{
			get { return isSensitive; }
			set
			{
				isSensitive = value;
				OnPropertyChanged("IsSensitive");
				ValidateDocument();
			}
		}

		public bool IsGeoLocationEnabled
		{
			get { return isGeoLocationEnabled; }
			set
			{
				isGeoLocationEnabled = value;
				OnPropertyChanged("IsGeoLocationEnabled");
				// GpsLocation and GeoMapPreviewData are also raised because both getters depend on
				// this flag. The stored location is kept while disabled and reappears when
				// re-enabled.
				OnPropertyChanged("GpsLocation");
				OnPropertyChanged("GeoMapPreviewData");
			}
		}

		public bool IsGeoLocationVisible
		{
			get { return isGeoLocationVisible; }
			set
			{
				isGeoLocationVisible = value;
				OnPropertyChanged("IsGeoLocationVisible");
				ValidateDocument();
			}
		}

		public GeoLocation GpsLocation
		{
			// Yields null while geolocation is disabled, even if a location is stored, so callers
			// and copies see no location.
			get { return IsGeoLocationEnabled ? gpsLocation : null; }
			set
			{
				gpsLocation = value;
				OnPropertyChanged("GpsLocation");
				OnPropertyChanged("GeoMapPreviewData");
				ValidateDocument();
			}
		}
		public ReadOnlyMapVM GeoMapPreviewData
		{
			get
			{
				// Fixed settings are reapplied on each read: zoom level 2, no panning or zooming.
				// When GpsLocation is null the marker is hidden but the previous coordinates stay
				// in place.
				geoMapPreviewData.DisplayName = File.File.Name;
				geoMapPreviewData.InitialZoomLevel = 2;
				geoMapPreviewData.IsMovable = false;
				geoMapPreviewData.IsZoomable = false;
				geoMapPreviewData.IsVisible = true;
				geoMapPreviewData.IsMarkerVisible = GpsLocation != null;
				if (GpsLocation != null)
				{
					var location = GpsLocation.ToLongitudeLatitude();
					geoMapPreviewData.Latitude = location.Latitude;
					geoMapPreviewData.Longitude = location.Longitude;
				}
				return geoMapPreviewData;
			}
		}

		public ObservableCollection<ActionVM> MessageActions {
			get { return messageActions; }
		}
		public ObservableCollection<ActionVM> IsSensitiveActions
		{
			get { return isSensitiveActions; }
		}
		public ObservableCollection<ActionVM> IsGeoLocationVisibleActions
		{
			get { return isGeoLocationVisibleActions; }
		}
		public ObservableCollection<ActionVM> GpsLocationActions
		{
			get { return gpsLocationActions; }
		}
		public string ValidationMessageError
		{
			get { return validationMessageError; }
			set
			{
				validationMessageError = value;
				OnPropertyChanged("ValidationMessageError");
			}
		}
		#endregion

		/// <summary>
		/// The setters run during construction, so validation happens as metadata is loaded. A
		/// location read here is stored but stays hidden until IsGeoLocationEnabled is set, which
		/// defaults to false.
		/// </summary>
		public TwitterUserDocumentVM(FileMetaInfo file)
			: base(file)
		{
			MessageActions.Add(new ActionVM(ActionVM.Actions.ApplyValueToAll, ActionVM.Targets.Message));
			MessageActions.Add(new ActionVM(ActionVM.Actions.AddPrefixSuffix, ActionVM.Targets.Message));
			MessageActions.Add(new ActionVM(ActionVM.Actions.Clear, ActionVM.Targets.Message));
			IsSensitiveActions.Add(new ActionVM(ActionVM.Actions.ApplyValueToAll, ActionVM.Targets.IsSensitive));
			IsGeoLocationVisibleActions.Add(new ActionVM(ActionVM.Actions.ApplyValueToAll, ActionVM.Targets.IsGeoLocationVisible));
			// GpsLocation alone offers Edit; IsSensitive and IsGeoLocationVisible offer only
			// ApplyValueToAll.
			GpsLocationActions.Add(new ActionVM(ActionVM.Actions.Edit, ActionVM.Targets.GpsLocation));
			GpsLocationActions.Add(new ActionVM(ActionVM.Actions.ApplyValueToAll, ActionVM.Targets.GpsLocation));
			GpsLocationActions.Add(new ActionVM(ActionVM.Actions.Clear, ActionVM.Targets.GpsLocation));
			if (file.MetaData != null)
			{
				Message = file.MetaData.GetProperty(MetadataDefinitions.CommonProperties.Description);
				GpsLocation = file.MetaData.GetGpsLocation();
			}
		}

		protected override void ApplyActionInternal(ActionBaseVM actionbase)
		{
			var action = actionbase as ActionVM;
			if (action == null) return;

			switch (action.Action)
			{
				case ActionVM.Actions.ApplyValueToAll:
					OnGlobalAction(action);
					break;
				case ActionVM.Actions.AddPrefixSuffix:
					OnUpdateGroupedEditionPanelExpansion(true);
					break;
				case ActionVM.Actions.Clear:
					switch (action.Target)
					{
						case ActionVM.Targets.Message:
							Message = null;
							break;
						case ActionVM.Targets.GpsLocation:
							GpsLocation = null;
							break;
					}
					break;
				// Only GpsLocation reacts to Edit; other targets fall through and do nothing.
				case ActionVM.Actions.Edit:
					switch (action.Target)
					{
						case ActionVM.Targets.GpsLocation:
							OnRequestGpsEditMode();
							break;
					}
					break;
			}
		}

		protected override void ApplyGlobalActionInternal(ActionBaseVM actionbase, UserDocumentVM originatingDocument)
		{
			var action = actionbase as ActionVM;
			if (action == null) return;

			var doc = originatingDocument as TwitterUserDocumentVM;
			if (doc == null) return;

			if (action.Action == ActionVM.Actions.ApplyValueToAll)
			{
				switch (action.Target)
				{
					case ActionVM.Targets.Message:
						Message = doc.Message;
						break;
					case ActionVM.Targets.IsSensitive:
						IsSensitive = doc.IsSensitive;
						break;
					case ActionVM.Targets.IsGeoLocationVisible:
						IsGeoLocationVisible = doc.IsGeoLocationVisible;
						break;
					case ActionVM.Targets.GpsLocation:
						// Reads through the originating document's getter, so a document with
						// geolocation disabled copies null here.
						GpsLocation = doc.GpsLocation;
						break;
				}
			}
		}

		/// <summary>
		/// Setting the prefix and then the suffix validates this document twice; the first pass
		/// sees the new prefix with the old suffix.
		/// </summary>
		public override void ApplyGroupedEditionChange(OrganizeDocumentsVM.GroupedEditionData data)
		{
			var fileContext = new RenameOutputRule.FileContextInfo(File, Index);

			MessagePrefix = RenameOutputRule.GetResolvedString(data.PrefixText, fileContext);
			MessageSuffix = RenameOutputRule.GetResolvedString(data.SuffixText, fileContext);
		}

		protected override void HandleSelectedMetaChangedInternal()
		{
			var target = SelectedFocusTarget;
			// Always appends to Message whatever the focus, and the setter then triggers global
			// validation.
			Message += SelectedMetadata.DisplayValue;
		}

		protected override void ValidateInternal()
		{
			// Resets both texts first, so a message from an earlier run does not linger once the
			// problem is gone.
			ValidationMessageError = null;
			ThumbErrorStatus = null;

			// Null parts count as empty, so the status is empty only when all three parts are null
			// or empty.
			var fullMessage = MessagePrefix + Message + MessageSuffix;
			if (string.IsNullOrEmpty(fullMessage))
			{
				ValidationProblems.Add(new KeyValuePair<object, DocumentValidationStates>(ValidationErrors.EmptyStatus, DocumentValidationStates.Error));
				ValidationMessageError = Translator.GetString("TwitterDocument_ErrorEmptyMessageDescription");
				ThumbErrorStatus = Translator.GetString("TwitterDocument_ErrorEmptyMessage");
			}
			else if (fullMessage.Length > 110)
			{
				ValidationProblems.Add(new KeyValuePair<object, DocumentValidationStates>(ValidationErrors.TooLongStatus, DocumentValidationStates.Warning));
				ValidationMessageError = Translator.GetString("TwitterDocument_WarningTruncatedMessage");
			}
		}

		protected override void ValidateInternal(IList<UserDocumentVM> documents)
		{
			// Runs the single-document checks first; the duplicate check then overwrites their
			// message texts, since it sets them afterwards.
			var fullMessage = MessagePrefix + Message + MessageSuffix;
			ValidateInternal();
			if (!string.IsNullOrEmpty(fullMessage) && documents != null)
			{
				// Only Message is compared, ignoring prefix, suffix and case under the invariant
				// culture. Every other entry is cast to TwitterUserDocumentVM, so the list must
				// hold only Twitter documents.
				if (documents.Any(d => !Equals(d) && Message.CompareInvariantCultureIgnoreCase(((TwitterUserDocumentVM) d).Message)))
				{
					ValidationProblems.Add(new KeyValuePair<object, DocumentValidationStates>(ValidationErrors.DuplicatedStatus, DocumentValidationStates.Error));
					ValidationMessageError = Translator.GetString("TwitterDocument_ErrorDuplicatedMessageDescription");
					ThumbErrorStatus = Translator.GetString("TwitterDocument_ErrorDuplicatedMessage");
				}
			}
		}


		/// <summary>
		/// Pairs an action kind with its target field, as bound in the four action lists above.
		/// </summary>
		public class ActionVM : UserDocumentVM.ActionBaseVM
		{
			public enum Actions
			{
				Clear,
				ApplyValueToAll,
				AddPrefixSuffix,
				Edit
			}
			public enum Targets
			{
				Message,
				IsSensitive,
				IsGeoLocationVisible,
				GpsLocation
			}

			public override OrganizeDocumentsVM.DocumentTypes DocumentType
			{
				get { return OrganizeDocumentsVM.DocumentTypes.Twitter; }
			}

			public override string Label
			{
				get
				{
					// Builds the resource key from enum names, e.g. Edit on GpsLocation looks up
					// "TwitterAction_Edit_GpsLocation".
					return Translator.GetString(string.Format("TwitterAction_{0}_{1}", Action, Target));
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
				// Numeric enum values, so Edit on GpsLocation gives "3:3".
				return string.Format("{0}:{1}", Action.ToString("d"), Target.ToString("d"));
			}
		}
	}
}
