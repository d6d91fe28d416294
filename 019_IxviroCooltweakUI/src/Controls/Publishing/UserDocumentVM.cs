/*
 * Wraps one engine file as a view model for a document of a given type: it builds display metadata
 * rows from the file's metadata and keeps a list of validation problems whose worst severity
 * becomes ValidationState. Concrete subclasses are created through Get for each document type and
 * supply action handling, selected-metadata handling and validation. The base class records
 * statistics before actions run. Validation runs only while the document reads as selected, and
 * deselecting clears the problems. Events let an owner run validation, spread global actions,
 * expand the grouped editing panel, and open GPS view or edit modes.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;

using Ixviro.Core;
using Ixviro.Core.Enums;
using Ixviro.Core.Exceptions;
using Ixviro.Core.Utils;
using Ixviro.Cooltweak.Common;
using Ixviro.Cooltweak.Configuration;
using Ixviro.Cooltweak.Web.Requests.V3;
using Ixviro.Media.Metadata;
using Ixviro.Wpf.Converters;
using Ixviro.Wpf.ViewModels;


namespace Ixviro.Cooltweak.UI.Controls.Publishing
{
	public abstract class UserDocumentVM : BaseLocalizedVM, IEquatable<UserDocumentVM>, INotifyPropertyChanged
	{
		#region Sub Classes

		/// <summary>
		/// Declared from mildest to worst; ValidationState reports the worst state present among
		/// the problems.
		/// </summary>
		public enum DocumentValidationStates
		{
			Ok,
			Warning,
			Error,
		}


		/// <summary>
		/// An action that a document applies to itself or to others; its GetStatData string is
		/// added to the current workflow's statistics before the action runs.
		/// </summary>
		public abstract class ActionBaseVM : BaseVM
		{
			#region Public Properties

			public abstract string Label
			{
				get;
			}

			public abstract OrganizeDocumentsVM.DocumentTypes DocumentType
			{
				get;
			}

			#endregion // Public Properties




			#region Methods

			public abstract string GetStatData();

			#endregion // Methods
		}

		#endregion // Sub Classes




		#region Fields

		/// <summary>
		/// Each problem pairs an arbitrary key object with a severity; any change to this
		/// collection raises a ValidationState notification through
		/// ValidationProblems_CollectionChanged.
		/// </summary>
		private readonly ObservableCollection<KeyValuePair<Object, DocumentValidationStates>> validationProblems = new ObservableCollection<KeyValuePair<Object, DocumentValidationStates>>();
		/// <summary>
		/// A new value for each instance and the sole basis of Equals, so two view models wrapping
		/// the same file are still unequal.
		/// </summary>
		protected Guid internalId = Guid.NewGuid();
		private ObservableCollection<UserDocumentMetadataVM> metadata = new ObservableCollection<UserDocumentMetadataVM>();
		private string id;
		private string thumbUrl;
		private string thumbErrorStatus;
		private Boolean isEnabled;
		private Boolean isSelected;
		private Boolean isMovable;
		private UserDocumentMetadataVM selectedMetadata;
		#endregion // Fields




		#region Events

		public event EventHandler ValidationRequest;
		public event EventHandler ValidationGlobalRequest;
		public event EventHandler<EventArgs<ActionBaseVM>> GlobalAction;
		public event EventHandler<EventArgs<Boolean>> UpdateGroupedEditionPanelExpansion;
		public event EventHandler<EventArgs<Media.Metadata.Gps.GeoLocation>> RequestGpsViewMode;
		public event EventHandler<EventArgs<Media.Metadata.Gps.GeoLocation>> RequestGpsEditMode;

		#endregion // Events




		#region Constructors

		/// <summary>
		/// File must be assigned before LoadFileMetadata, which reads it; a null wrapper or a null
		/// inner File throws before anything is built.
		/// </summary>
		protected UserDocumentVM(EngineFileMetaInfo file)
		{
			if (file == null || file.File == null)
			{
				throw new InvalidArgumentException("file", "Value is null.");
			}

			File = file;
			LoadFileMetadata();

			validationProblems.CollectionChanged += ValidationProblems_CollectionChanged;
		}

		#endregion // Constructors




		#region Properties

		public string Id
		{
			get => id;

			set
			{
				id = value;
				OnPropertyChanged("Id");
			}
		}

		public string ThumbUrl
		{
			get => thumbUrl;

			set
			{
				thumbUrl = value;
				OnPropertyChanged("ThumbUrl");
			}
		}

		public Boolean IsTemporaryThumb
		{
			get;
			set;
		}


		public Int32 Index
		{
			get;
			internal set;
		}

		public EngineFileMetaInfo File
		{
			get;
			private set;
		}

		public ObservableCollection<KeyValuePair<Object, DocumentValidationStates>> ValidationProblems => validationProblems;

		/// <summary>
		/// Error outranks Warning, and an empty list gives Ok; for example, one Warning plus one
		/// Error yields Error.
		/// </summary>
		public DocumentValidationStates ValidationState
		{
			get
			{
				if (ValidationProblems.Any(p => p.Value == DocumentValidationStates.Error))
				{
					return DocumentValidationStates.Error;
				}
				else if (ValidationProblems.Any(p => p.Value == DocumentValidationStates.Warning))
				{
					return DocumentValidationStates.Warning;
				}

				return DocumentValidationStates.Ok;
			}
		}

		/// <summary>
		/// The setter raises no change notification; Validate resets the value to null on every
		/// run.
		/// </summary>
		public String ThumbErrorStatus
		{
			get => thumbErrorStatus;
			set => thumbErrorStatus = value;
		}

		public Boolean IsError => ValidationState == DocumentValidationStates.Error;

		public Boolean IsEnabled
		{
			get => isEnabled;

			set
			{
				isEnabled = value;
				OnPropertyChanged("IsEnabled");
			}
		}

		/// <summary>
		/// The getter reports false while disabled, whatever is stored. Setting true on a disabled
		/// document stores true but still reads false afterwards, so the problems are cleared.
		/// Enabling the document later makes the stored true visible.
		/// </summary>
		public Boolean IsSelected
		{
			get => IsEnabled ? isSelected : false;

			set
			{
				if (IsSelected == value)
				{
					return;
				}

				isSelected = value;
				
				if (!IsSelected)
				{
					ValidationProblems.Clear();
				}

				OnPropertyChanged("IsSelected");
			}
		}

		public Boolean IsMovable
		{
			get => isMovable;

			set
			{
				isMovable = value;
				OnPropertyChanged("IsMovable");
			}
		}

		/// <summary>
		/// Returns only the file-name part of the metadata's OriginalPath, or null when there is no
		/// metadata or the path is empty.
		/// </summary>
		public String InitialFileName
		{
			get
			{
				if (File == null)
				{
					return null;
				}

				String result = File.MetaData != null
					? result = File.MetaData.OriginalPath
					: null;

				return String.IsNullOrEmpty(result)
					? null
					: Path.GetFileName(result);
			}
		}

		/// <summary>
		/// DateTime.MinValue stands for "unknown" when the metadata or its creation date is
		/// missing.
		/// </summary>
		public DateTime InitialFileDate
		{
			get
			{
				if (File == null)
				{
					return DateTime.MinValue;
				}

				DateTime? result = File.MetaData != null
					? result = File.MetaData.CreationDate
					: (DateTime?)null;

				return result.HasValue
					? result.Value
					: DateTime.MinValue;
			}
		}

		public abstract OrganizeDocumentsVM.DocumentTypes DocumentType
		{
			get;
		}

		public ObservableCollection<UserDocumentMetadataVM> Metadata => metadata;

		/// <summary>
		/// The subclass hook runs before the change notification is raised and is skipped when the
		/// new value is null.
		/// </summary>
		public UserDocumentMetadataVM SelectedMetadata
		{
			get => selectedMetadata;

			set
			{
				selectedMetadata = value;
				HandleSelectedMetaChanged();
				OnPropertyChanged("SelectedMetadata");
			}
		}

		/// <summary>
		/// Only image metadata carries a display rotation; every other file reads 0.
		/// </summary>
		public Double RotationAngle
		{
			get
			{
				if (File == null)
				{
					return 0;
				}

				var metaData = File.MetaData as ImageFileMetaData;

				return metaData != null
					? metaData.DisplayRotationAngle
					: 0;
			}
		}

		#endregion




		/// <summary>
		/// Maps each supported document type to its subclass; any other value throws.
		/// </summary>
		public static UserDocumentVM Get(OrganizeDocumentsVM.DocumentTypes docType, EngineFileMetaInfo file)
		{
			switch (docType)
			{
				case OrganizeDocumentsVM.DocumentTypes.Facebook:	return new FacebookUserDocumentVM(file);
				case OrganizeDocumentsVM.DocumentTypes.Picasa:		return new PicasaUserDocumentVM(file);
				case OrganizeDocumentsVM.DocumentTypes.Twitter:		return new TwitterUserDocumentVM(file);
				case OrganizeDocumentsVM.DocumentTypes.Flickr:		return new FlickrUserDocumentVM(file);
				case OrganizeDocumentsVM.DocumentTypes.Tumblr:		return new TumblrUserDocumentVM(file);
				case OrganizeDocumentsVM.DocumentTypes.Web500px:	return new Web500pxUserDocumentVM(file);
			}

			throw new InvalidArgumentException("file", String.Format("'{0}' is invalid.", docType));
		}

		#region Methods

		protected abstract void ApplyActionInternal(ActionBaseVM action);

		/// <summary>
		/// A null action is ignored. The statistics entry is written before ApplyActionInternal
		/// runs, so it is recorded even if the subclass throws.
		/// </summary>
		public void ApplyAction(ActionBaseVM action)
		{
			if (action == null)
			{
				return;
			}

			ApplicationStatistics.Update<IStatsEngineRequestDataV3>(report =>
			{
				report.Engine.UpdateCurrentWorkflow(workflow => workflow.AddDocumentAction(action.GetStatData()));
			});

			ApplyActionInternal(action);
		}

		protected abstract void ApplyGlobalActionInternal(ActionBaseVM action, UserDocumentVM originatingDocument);

		/// <summary>
		/// Same statistics step as ApplyAction; originatingDocument is passed through untouched so
		/// the subclass can tell the source document apart from the others.
		/// </summary>
		public void ApplyGlobalAction(ActionBaseVM action, UserDocumentVM originatingDocument)
		{
			if (action == null)
			{
				return;
			}

			ApplicationStatistics.Update<IStatsEngineRequestDataV3>(report =>
			{
				report.Engine.UpdateCurrentWorkflow(workflow => workflow.AddDocumentAction(action.GetStatData()));
			});


			ApplyGlobalActionInternal(action, originatingDocument);
		}

		public virtual void ApplyGroupedEditionChange(OrganizeDocumentsVM.GroupedEditionData data)
		{
			// To be overridden...
		}

		protected abstract void HandleSelectedMetaChangedInternal();

		/// <summary>
		/// The base version handles only the "RequestGpsViewMode" link, which LoadFileMetadata sets
		/// on the Location row; overrides can add more links.
		/// </summary>
		public virtual void ApplyMetaAction(UserDocumentMetadataVM meta)
		{
			if (meta == null)
			{
				return;
			}

			if (meta.LinkAction == "RequestGpsViewMode")
			{
				OnRequestGpsViewMode();
			}
		}


		private void HandleSelectedMetaChanged()
		{
			if (SelectedMetadata == null)
			{
				return;
			}

			HandleSelectedMetaChangedInternal();
		}


		public Boolean Equals(UserDocumentVM other)
		{
			if (other == null)
			{
				return false;
			}

			return this.internalId == other.internalId;
		}


		/// <summary>
		/// The metadata rows are rebuilt after a culture change because the weight unit text comes
		/// from Translator.
		/// </summary>
		protected override void UpdateInternal(CultureInfo culture)
		{
			base.UpdateInternal(culture);
			LoadFileMetadata();
		}


		protected void OnValidationRequest()
		{
			if (ValidationRequest != null)
			{
				ValidationRequest(this, new EventArgs());
			}
		}


		protected void OnValidationGlobalRequest()
		{
			if (ValidationGlobalRequest != null)
			{
				ValidationGlobalRequest(this, new EventArgs());
			}
		}


		protected void OnGlobalAction(ActionBaseVM action)
		{
			if (GlobalAction != null)
			{
				GlobalAction(this, new EventArgs<ActionBaseVM>(action));
			}
		}


		protected void OnUpdateGroupedEditionPanelExpansion(Boolean isExpanded)
		{
			if (UpdateGroupedEditionPanelExpansion != null)
			{
				UpdateGroupedEditionPanelExpansion(this, new EventArgs<Boolean>(isExpanded));
			}
		}


		/// <summary>
		/// Only documents that implement IGeoLocalizableDocument raise this, carrying their current
		/// GpsLocation.
		/// </summary>
		public void OnRequestGpsEditMode()
		{
			var geo = this as IGeoLocalizableDocument;

			if (geo != null && RequestGpsEditMode != null)
			{
				RequestGpsEditMode(this, new EventArgs<Media.Metadata.Gps.GeoLocation>(geo.GpsLocation));
			}
		}


		/// <summary>
		/// The location is read from the file metadata and may be null; the event is raised even
		/// then.
		/// </summary>
		protected void OnRequestGpsViewMode()
		{
			Media.Metadata.Gps.GeoLocation gpsLocation = null;

			if (this.File != null && this.File.MetaData != null)
			{
				gpsLocation = this.File.MetaData.GetGpsLocation();
			}

			if (RequestGpsViewMode != null)
			{
				RequestGpsViewMode(this, new EventArgs<Media.Metadata.Gps.GeoLocation>(gpsLocation));
			}
		}

		/// <summary>
		/// Clears the rows and rebuilds them in a fixed order: file name, size, dimensions when
		/// sizeable, location when present, then the common properties.
		/// </summary>
		private void LoadFileMetadata()
		{
			Metadata.Clear();

			if (this.File == null || this.File.MetaData == null)
			{
				return;
			}

			Metadata.Add(new UserDocumentMetadataVM("Filename", this.InitialFileName));

			// Converts the byte length into a scaled weight and a unit, and the unit is translated
			// for display.
			var weight = FormattingExtensions.GetAdjustedSize(this.File.File.File.Length, WeightUnits.Byte, 1);
			// The interpolation yields the label "OriginalWeight".
			Metadata.Add(new UserDocumentMetadataVM($"Original{"Weight"}", String.Format("{0} {1}", weight.Weight, Translator.GetString(weight.Unit))));

			var mediaFile = this.File.MetaData as ISizeableMetaData;

			if (mediaFile != null)
			{
				Metadata.Add(new UserDocumentMetadataVM($"Original{"Dimensions"}", String.Format("{0}×{1}", mediaFile.Width, mediaFile.Height)));
			}

			var gps = this.File.MetaData.GetGpsLocation();

			if (gps != null)
			{
				Metadata.Add(new UserDocumentMetadataVM($"{"Location"}", gps.ToString("DM")) { LinkLabel = "Edit", LinkAction = "RequestGpsViewMode" });
			}

			// Iterates every MetaCommonProperties value. Date, Genre and unlisted values get no
			// label and are skipped, and properties with empty content add no row.
			foreach (MetaCommonProperties property in Enum.GetValues(typeof(MetaCommonProperties)))
			{
				String label;
				
				switch (property)
				{
					case MetaCommonProperties.Album:			label = "Album";			break;
					case MetaCommonProperties.Artist:			label = "Artist";			break;
					case MetaCommonProperties.AlbumArtist:		label = "AlbumArtist";		break;
					case MetaCommonProperties.Date:				label = null;				break;
					case MetaCommonProperties.Genre:			label = null;				break;
					case MetaCommonProperties.ImageDescription:	label = "Description";		break;
					case MetaCommonProperties.Year:				label = "Taken";			break;
					default: continue;
				}

				if (String.IsNullOrEmpty(label))
				{
					continue;
				}

				String content = this.File.MetaData.GetProperty(property);

				if (!String.IsNullOrEmpty(content))
				{
					Metadata.Add(new UserDocumentMetadataVM(label, content));
				}
			}
		}


		protected void ValidateDocument()
		{
			OnValidationRequest();
		}

		protected void ValidateDocumentGlobal()
		{
			OnValidationGlobalRequest();
		}


		/// <summary>
		/// Problems and thumb status are cleared first, so an unselected document ends in Ok. The
		/// final notification makes listeners reread the state after ValidateInternal has added its
		/// problems.
		/// </summary>
		public void Validate()
		{
			ValidationProblems.Clear();
			ThumbErrorStatus = null;

			if (IsSelected)
			{
				ValidateInternal();
			}

			this.OnPropertyChanged("ValidationState");
		}

		protected abstract void ValidateInternal();


		/// <summary>
		/// Same steps as Validate(), but the document list is handed to the subclass so checks can
		/// compare this document with the others.
		/// </summary>
		public void Validate(IList<UserDocumentVM> documents)
		{
			ValidationProblems.Clear();
			ThumbErrorStatus = null;

			if (IsSelected)
			{
				ValidateInternal(documents);
			}

			this.OnPropertyChanged("ValidationState");
		}

		protected abstract void ValidateInternal(IList<UserDocumentVM> documents);

		#endregion // Methods




		#region Event Handling

		/// <summary>
		/// Adds, removes and clears all refresh ValidationState, which is computed on demand from
		/// the collection.
		/// </summary>
		private void ValidationProblems_CollectionChanged(Object sender, NotifyCollectionChangedEventArgs e)
		{
			OnPropertyChanged("ValidationState");
		}

		#endregion // Event Handling



		/// <summary>
		/// Routes interface subscriptions to the base PropertyChanged event, so subscribers through
		/// either path receive the same notifications.
		/// </summary>
		event PropertyChangedEventHandler INotifyPropertyChanged.PropertyChanged
		{
			add => base.PropertyChanged += value;

			remove => base.PropertyChanged -= value;
		}
	}
}
