/*
 * View model for one file being prepared as a tweet. The status text is built from a prefix, the
 * message and a suffix, and is checked against a maximum length. Validation flags an empty status,
 * an over-long status, and a message that matches another document's message. Per-field action
 * lists feed ApplyActionInternal. Apply-to-all copies values from the originating document in
 * ApplyGlobalActionInternal. The constructor seeds the message and GPS location from the file's
 * metadata. The location reads as null while geolocation is disabled, and the map preview data is
 * rebuilt from current state on each read.
 */
using System;
using System.Windows;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Ixviro.Core;
using Ixviro.Cooltweak.Configuration;
using Ixviro.Cooltweak.Web;
using Ixviro.Cooltweak.Common;
using Ixviro.Media.Metadata;
using Ixviro.Media.Metadata.Gps;
using Ixviro.Cooltweak.UI.Controls.Map;

namespace Ixviro.Cooltweak.UI.Controls.Publishing
{
	public class TwitterUserDocumentVM : UserDocumentVM, IGeoLocalizableDocument
	{
		/// <summary>
		/// Keys that ValidateInternal adds to ValidationProblems: EmptyStatus and DuplicatedStatus
		/// are paired with the Error state and TooLongStatus with the Warning state.
		/// </summary>
		public enum ValidationErrors
		{
			None = 0x0,

			/// <summary>Empty status error.</summary>
			EmptyStatus = 0x1,

			/// <summary>Status too long warning.</summary>
			TooLongStatus = 0x2,

			/// <summary>Duplicated status error.</summary>
			DuplicatedStatus = 0x3,
		}


		public enum FocusTargets
		{
			None,
			Message,
		}


		#region class ActionVM

		/// <summary>
		/// One menu action for a field, identified by what to do (Action) and which field it
		/// applies to (Target); the same pair drives ApplyActionInternal and
		/// ApplyGlobalActionInternal.
		/// </summary>
		public class ActionVM
			: ActionBaseVM
		{
			#region ctors

			public ActionVM(Actions action, Targets target)
			{
				Action = action;
				Target = target;
			}

			#endregion

			#region Overrides of ActionBaseVM

			public override OrganizeDocumentsVM.DocumentTypes DocumentType
			{
				get { return OrganizeDocumentsVM.DocumentTypes.Twitter; }
			}


			public override string Label
			{
				// Tries a translation key built from action and target, e.g. Clear on Message
				// gives "DynamicActionTitlePublish_Clear_Message", and passes the action-only key
				// "DynamicActionTitlePublish_Clear" as the second argument.
				get { return Translator.TryGetString(String.Format("DynamicActionTitlePublish_{0}_{1}", Action, Target), String.Format("DynamicActionTitlePublish_{0}", Action)); }
			}


			public override string GetStatData()
			{
				// The "D" format writes the enums as numbers, so ApplyValueToAll on IsSensitive
				// gives "ActionVM/1/1".
				return String.Format("{0}/{1}/{2}", GetType().Name, Action.ToString("D"), Target.ToString("D"));
			}
			#endregion


			#region Method/property to allow xaml binding

			public Actions Action
			{
				get; set;
			}

			public Targets Target
			{
				get; set;
			}

			#endregion


			/// <summary>Settings for this action.</summary>
			public enum Targets
			{
				Message,


				IsSensitive,


				IsGeoLocationVisible,


				GpsLocation,
			}


			/// <summary>Actions that can be performed on document properties.</summary>
			public enum Actions
			{
				/// <summary>Clear value.</summary>
				Clear,


				/// <summary>Apply modified value to all selected items.</summary>
				ApplyValueToAll,


				/// <summary>Add an prefix and/or suffix to value.</summary>
				AddPrefixSuffix,


				/// <summary>Edit a sub property value (with a dedicated control)</summary>
				Edit,
			}
		}


		#endregion


		/// <summary>
		/// Default limit; MaxStatusLength only replaces it with a positive value.
		/// </summary>
		private int maxStatusLength = 140;



		public override OrganizeDocumentsVM.DocumentTypes DocumentType
		{
			get { return OrganizeDocumentsVM.DocumentTypes.Twitter; }
		}


		private FocusTargets selectedFocusTarget;
		public FocusTargets SelectedFocusTarget
		{
			get
			{
				return selectedFocusTarget;
			}
			set
			{
				selectedFocusTarget = value;
				OnPropertyChanged("SelectedFocusTarget");
			}
		}


		private string message;
		public string Message
		{
			get
			{
				return message;
			}
			set
			{
				// Title is raised as well so anything bound to it re-reads. ValidateDocumentGlobal
				// is used here, unlike the prefix and suffix setters, because the duplicate check
				// compares Message across documents.
				message = value;
				OnPropertyChanged("Message");
				OnPropertyChanged("Title");


				OnStatusChanged();
				ValidateDocumentGlobal();
			}
		}


		private string messagePrefix;
		public string MessagePrefix
		{
			get
			{
				return messagePrefix;
			}
			set
			{
				messagePrefix = value;
				OnPropertyChanged("MessagePrefix");


				OnStatusChanged();
				ValidateDocument();
			}
		}


		private string messageSuffix;
		public string MessageSuffix
		{
			get
			{
				return messageSuffix;
			}
			set
			{
				messageSuffix = value;
				OnPropertyChanged("MessageSuffix");


				OnStatusChanged();
				ValidateDocument();
			}
		}




		public string Status
		{
			get
			{
				// String concatenation treats null parts as empty, so the result is never null;
				// prefix "A ", message null and suffix "!" give "A !".
				return MessagePrefix + Message + MessageSuffix;
			}
		}


		public int RemainingStatusCharacterCount
		{
			// With the default 140 and a 150-character status this is -10, which makes
			// IsStatusLengthExceeded true.
			get { return MaxStatusLength - (Status ?? String.Empty).Length; }
		}



		public bool IsStatusLengthExceeded
		{
			get { return (RemainingStatusCharacterCount < 0); }
		}


		public int MaxStatusLength
		{
			get { return maxStatusLength; }
			set
			{
				// Zero or negative limits are ignored silently: the old limit stays and no
				// notification is raised.
				if (value <= 0)
				{
					return;
				}


				maxStatusLength = value;


				OnPropertyChanged("MaxStatusLength");
				OnPropertyChanged("IsValid");
				ValidateDocument();
			}
		}


		private bool isSensitive;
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


		private bool isGeoLocationEnabled;
		public bool IsGeoLocationEnabled
		{
			get { return isGeoLocationEnabled; }
			set
			{
				// GpsLocation and GeoMapPreviewData depend on this flag, so their notifications
				// are raised too; the stored location is kept and shows again when re-enabled.
				isGeoLocationEnabled = value;
				OnPropertyChanged("IsGeoLocationEnabled");

				OnPropertyChanged("GpsLocation");
				OnPropertyChanged("GeoMapPreviewData");
			}
		}


		private bool isGeoLocationVisible;
		public bool IsGeoLocationVisible
		{
			get { return isGeoLocationVisible; }
			set
			{
				isGeoLocationVisible = value;
				OnPropertyChanged("IsGeoLocationVisible");
				OnPropertyChanged("GpsLocationVisible");

				ValidateDocument();
			}
		}




		private GeoLocation gpsLocation;
		public GeoLocation GpsLocation
		{
			get
			{
				// The backing value is not cleared here, only hidden.
				if (!IsGeoLocationEnabled)
				{
					return null;
				}


				return gpsLocation;
			}
			set
			{
				gpsLocation = value;
				OnPropertyChanged("GpsLocation");
				OnPropertyChanged("GeoMapPreviewData");


				ValidateDocument();
			}
		}


		private readonly ReadOnlyMapVM geoMapPreviewData = new ReadOnlyMapVM();
		public ReadOnlyMapVM GeoMapPreviewData
		{
			get
			{
				// The same instance is reconfigured on every read, so raising GeoMapPreviewData
				// makes bindings pick up the current state. When the location is null the old
				// coordinates stay but the marker is hidden.
				geoMapPreviewData.DisplayName = File.Name;
				geoMapPreviewData.InitialZoomLevel = 2;
				geoMapPreviewData.IsMovable = false;
				geoMapPreviewData.IsZoomable = false;
				geoMapPreviewData.IsVisible = true;

				geoMapPreviewData.IsEnabled = IsGeoLocationEnabled;
				geoMapPreviewData.IsMarkerVisible = GpsLocation != null;

				if (GpsLocation != null)
				{
					var latlong = GpsLocation.ToLongitudeLatitude();
					geoMapPreviewData.Latitude = latlong.Latitude;
					geoMapPreviewData.Longitude = latlong.Longitude;
				}


				return geoMapPreviewData;
			}
		}


		private readonly ObservableCollection<ActionVM> messageActions = new ObservableCollection<ActionVM>();
		public ObservableCollection<ActionVM> MessageActions
		{
			get
			{
				return messageActions;
			}
		}


		private readonly ObservableCollection<ActionVM> isSensitiveActions = new ObservableCollection<ActionVM>();
		public ObservableCollection<ActionVM> IsSensitiveActions
		{
			get
			{
				return isSensitiveActions;
			}
		}


		private readonly ObservableCollection<ActionVM> isGeoLocationVisibleActions = new ObservableCollection<ActionVM>();
		public ObservableCollection<ActionVM> IsGeoLocationVisibleActions
		{
			get
			{
				return isGeoLocationVisibleActions;
			}
		}


		private readonly ObservableCollection<ActionVM> gpsLocationActions = new ObservableCollection<ActionVM>();
		public ObservableCollection<ActionVM> GpsLocationActions
		{
			get
			{
				return gpsLocationActions;
			}
		}


		private string validationMessageError;
		public string ValidationMessageError
		{
			get { return validationMessageError; }
			set
			{
				validationMessageError = value;
				OnPropertyChanged("ValidationMessageError");
			}
		}


		#region ctors + init

		/// <summary>
		/// The action lists are filled before Message and GpsLocation are set through their
		/// setters, so notifications and validation already run during construction.
		/// IsGeoLocationEnabled starts false, so GpsLocation reads null until enabled.
		/// </summary>
		public TwitterUserDocumentVM(EngineFileMetaInfo file)
			: base(file)
		{
			MessageActions.Add(new ActionVM(ActionVM.Actions.ApplyValueToAll, ActionVM.Targets.Message));
			MessageActions.Add(new ActionVM(ActionVM.Actions.AddPrefixSuffix, ActionVM.Targets.Message));
			MessageActions.Add(new ActionVM(ActionVM.Actions.Clear, ActionVM.Targets.Message));


			IsSensitiveActions.Add(new ActionVM(ActionVM.Actions.ApplyValueToAll, ActionVM.Targets.IsSensitive));


			IsGeoLocationVisibleActions.Add(new ActionVM(ActionVM.Actions.ApplyValueToAll, ActionVM.Targets.IsGeoLocationVisible));


			GpsLocationActions.Add(new ActionVM(ActionVM.Actions.Edit, ActionVM.Targets.GpsLocation));
			GpsLocationActions.Add(new ActionVM(ActionVM.Actions.ApplyValueToAll, ActionVM.Targets.GpsLocation));
			GpsLocationActions.Add(new ActionVM(ActionVM.Actions.Clear, ActionVM.Targets.GpsLocation));


			if (file.MetaData != null)
			{
				Message = file.MetaData.GetProperty(MetaCommonProperties.Comment);
				GpsLocation = file.MetaData.GetGpsLocation();
			}
		}

		#endregion




		/// <summary>
		/// Ignores actions that are not ActionVM. Clear handles only Message and GpsLocation; other
		/// targets fall to break with no change. Edit only handles GpsLocation.
		/// </summary>
		protected override void ApplyActionInternal(ActionBaseVM actionbase)
		{
			var action = actionbase as ActionVM;
			if (action == null)
			{
				return;
			}


			switch (action.Action)
			{
				case ActionVM.Actions.Clear:
					switch (action.Target)
					{
						case ActionVM.Targets.Message:
							Message = null;
							return;


						case ActionVM.Targets.GpsLocation:
							GpsLocation = null;
							return;
					}
					break;


				case ActionVM.Actions.ApplyValueToAll:
					OnGlobalAction(action);
					break;


				case ActionVM.Actions.AddPrefixSuffix:
					// Requests that the grouped edition panel expand; the document's prefix and
					// suffix change only when ApplyGroupedEditionChange is called.
					OnUpdateGroupedEditionPanelExpansion(true);
					break;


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


		/// <summary>
		/// Runs on a document receiving an apply-to-all and copies one field from the originating
		/// document. Other actions and non-Twitter originators are ignored.
		/// </summary>
		protected override void ApplyGlobalActionInternal(ActionBaseVM actionbase, UserDocumentVM originatingDocument)
		{
			var action = actionbase as ActionVM;
			if (action == null)
			{
				return;
			}


			if (action.Action != ActionVM.Actions.ApplyValueToAll)
			{
				return;
			}


			var twitterFile = originatingDocument as TwitterUserDocumentVM;
			if (twitterFile == null)
			{
				return;
			}


			switch (action.Target)
			{
				case ActionVM.Targets.Message:
					Message = twitterFile.Message;
					break;

				case ActionVM.Targets.IsSensitive:
					IsSensitive = twitterFile.IsSensitive;
					break;

				case ActionVM.Targets.IsGeoLocationVisible:
					IsGeoLocationVisible = twitterFile.IsGeoLocationVisible;
					break;

				case ActionVM.Targets.GpsLocation:
					// The originator's getter returns null when its geolocation is disabled, so
					// this copy clears the location here.
					GpsLocation = twitterFile.GpsLocation;
					break;
			}
		}




		public override void ApplyGroupedEditionChange(OrganizeDocumentsVM.GroupedEditionData data)
		{
			// The prefix and suffix templates are resolved per document from its file and Index,
			// so documents in one group can get different texts. Each setter revalidates the
			// document.
			var fileContextInfo = new RenameOutputRule.FileContextInfo(File, Index);

			MessagePrefix = RenameOutputRule.GetResolvedString(data.PrefixText, fileContextInfo);
			MessageSuffix = RenameOutputRule.GetResolvedString(data.SuffixText, fileContextInfo);
		}




		protected override void HandleSelectedMetaChangedInternal()
		{
			// Appends the chosen metadata value to the message; a null message concatenates as
			// empty.
			Message = Message + SelectedMetadata.DisplayValue;
		}




		/// <summary>
		/// Status and its derived counts have no setters, so every change to one of their inputs
		/// must raise these notifications explicitly.
		/// </summary>
		protected void OnStatusChanged()
		{
			OnPropertyChanged("Status");
			OnPropertyChanged("RemainingStatusCharacterCount");
			OnPropertyChanged("IsStatusLengthExceeded");
		}




		#region Document validation

		/// <summary>
		/// Resets both error texts before checking. Empty is tested first, so an empty status is
		/// never also reported as too long. A too-long status sets only the panel message and
		/// leaves ThumbErrorStatus null.
		/// </summary>
		protected override void ValidateInternal()
		{
			ValidationMessageError = null;
			ThumbErrorStatus = null;


			if (String.IsNullOrEmpty(Status))
			{
				ValidationProblems.Add(new KeyValuePair<object, DocumentValidationStates>(ValidationErrors.EmptyStatus, DocumentValidationStates.Error));
				ThumbErrorStatus = Translator.GetString("ToolTipPublishingWarningNotValidTweetEmptyStatus");
				ValidationMessageError = Translator.GetString("ToolTipPublishingWarningNotValidTweetEmptyStatus");
			}
			else if (Status.Length > MaxStatusLength)
			{
				ValidationProblems.Add(new KeyValuePair<object, DocumentValidationStates>(ValidationErrors.TooLongStatus, DocumentValidationStates.Warning));
				ValidationMessageError = Translator.GetString("ToolTipPublishingWarningNotValidTweetStatusTooLong");
			}
		}


		/// <summary>
		/// Runs the single-document checks first, then the cross-document duplicate check.
		/// </summary>
		protected override void ValidateInternal(IList<UserDocumentVM> documents)
		{
			ValidateInternal();


			// If Status doesn't respect rule, there is no extra rule.
			if (String.IsNullOrEmpty(Status))
			{
				return;
			}


			// Duplicates are matched on Message only, ignoring case, not on the full Status. For
			// example, "Hello" and "hello" clash even when their prefixes differ. A hit overwrites
			// any too-long message set just before.
			if (documents != null)
			{
				// If another document has the same message as this one.
				var duplicates = documents.Any(d => !Equals(d) && LanguageExtensions.CompareInvariantCultureIgnoreCase(Message, ((TwitterUserDocumentVM)d).Message));

				if (duplicates)
				{
					ValidationProblems.Add(new KeyValuePair<object, DocumentValidationStates>(ValidationErrors.DuplicatedStatus, DocumentValidationStates.Error));
					ValidationMessageError = Translator.GetString("ToolTipPublishingWarningNotValidTweetDuplicatedStatus");
					ThumbErrorStatus = Translator.GetString("ToolTipPublishingWarningNotValidTweetDuplicatedStatus");
				}
			}
		}

		#endregion
	}
}
