/*
 * View model for a publishing workflow step in which the user picks a destination album from a
 * list. When the step gains focus it loads albums from the provider in the background, then
 * rebuilds the list with up to two synthetic entries ("new album" and "no album") placed in front
 * of the loaded albums. Selecting an entry, or editing the new album's name, revalidates the
 * selection and sets IsNextStepEnabled. A failed load raises an error dialog, and that dialog's
 * Retry or Close result comes back through OnUserDialogResultInternal. The isLoaded flag decides
 * whether focusing the step starts a new load.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using Ixviro.Cooltweak.Common;
using Ixviro.Cooltweak.UI.Controls.Dialogs;
using Ixviro.Cooltweak.UI.Services;
using Ixviro.Cooltweak.UI.ViewModels;
using Ixviro.Core;

namespace Ixviro.Cooltweak.UI.Controls.Publishing
{
	public class ChooseAlbumVM : WorkflowItemBaseVM
	{
		#region constructor	
		
		/// <summary>
		/// The collection handler is attached before any item is added, so each new-album entry
		/// added later gets its name watcher. With no selection yet, the closing check turns
		/// IsNextStepEnabled off.
		/// </summary>
		public ChooseAlbumVM(AlbumTypes albumsType, IChooseAlbumProvider provider)
			: base(provider)
		{
			AlbumsType = albumsType;
			
			// track changes in the albums list
			Albums.CollectionChanged += Albums_CollectionChanged;
			
			CheckNextStepAvailability();
		}
		
		#endregion

		
		#region properties

		public override WorkflowSteps WorkflowStep
		{
			get { return WorkflowSteps.ChooseAlbum; }
		}
		
		public AlbumTypes AlbumsType
		{
			get;

			private set;
		}
		
		protected new IChooseAlbumProvider Provider
		{
			get { return base.Provider as IChooseAlbumProvider; }
		}
		
		public ObservableCollection<UserAlbumVM> Albums
		{
			get { return albums; }
		}
		
		/// <summary>
		/// Setting a disabled album is ignored and the old selection stays. Null is accepted and
		/// clears the selection. After a change the IsSelected flag is set on the chosen entry and
		/// cleared on every other entry, and the provider is told the new selection.
		/// </summary>
		public UserAlbumVM SelectedAlbum
		{
			get { return selectedAlbum; }
			
			set
			{
				if (value != null)
				{
					if (!value.IsEnabled)
					{
						return;
					}
				}			
				
				selectedAlbum = value;
				
				this.OnPropertyChanged("SelectedAlbum");
				
				CheckNextStepAvailability();
				
				// select current item 
				foreach (var album in Albums)
				{
					album.IsSelected = album.Equals(SelectedAlbum);
				}
			
				if (selectedAlbum != null)
				{
					// A chosen new-album entry has its name reset, so the user starts from an
					// empty name each time it is picked.
					if (selectedAlbum.IsNew)
						SelectedAlbum.Name = null;
				}

				Provider.SetSelectedAlbum(selectedAlbum);		
			}
		}		
		
		public bool IsNewAlbumCreationEnabled	// default status
		{
			get { return isNewAlbumCreationEnabled; }
			
			set
			{
				isNewAlbumCreationEnabled = value;
				
				this.OnPropertyChanged("IsNewAlbumCreationEnabled");

				UpdateNewAlbumAvailability();
			}
		}	
		
		public bool IsNoAlbumSelectionEnabled	// default status
		{
			get { return isNoAlbumSelectionEnabled; }
			
			set
			{
				isNoAlbumSelectionEnabled = value;
				
				this.OnPropertyChanged("IsNoAlbumSelectionEnabled");

				UpdateNewAlbumAvailability();
			}
		}
		
		public string ErrorPanelMessage
		{
			get { return errorPanelMessage; }
			
			protected set
			{
				errorPanelMessage = value;

				this.OnPropertyChanged("ErrorPanelMessage");
				this.OnPropertyChanged("IsErrorMessageVisible");
				this.OnPropertyChanged("IsErrorPanelVisible");
			}
		}
		
		/// <summary>
		/// Reads as open only while there is an error message, so an empty message hides the panel
		/// even if the flag was set.
		/// </summary>
		public new bool IsErrorPanelOpen
		{
			get { return isErrorPanelOpen && IsErrorPanelVisible; }

			set
			{
				isErrorPanelOpen = value;
				
				this.OnPropertyChanged("IsErrorPanelOpen");
				this.OnPropertyChanged("IsErrorMessageVisible");
			}
		}
		
		/// <summary>
		/// True when there is a message but the details panel is closed, so the short message and
		/// the open panel are not shown together.
		/// </summary>
		public bool IsErrorMessageVisible
		{
			get { return !String.IsNullOrEmpty(ErrorPanelMessage) && !IsErrorPanelOpen; }
		}
		
		public bool IsErrorPanelVisible
		{
			get { return !String.IsNullOrEmpty(ErrorPanelMessage); }
		}
		
		public bool IsFacebookPanelVisible
		{
			get { return isFacebookPanelVisible; }
			
			set
			{
				isFacebookPanelVisible = value;
				
				this.OnPropertyChanged("IsFacebookPanelVisible");
			}
		}
		
		[Ixviro.Wpf.ViewModels.LocalizableProperty]
		public string FacebookPanelImage
		{
			get { return "/Images/friend_requests_big.gif"; }
		}
		
		#endregion

		
		#region methods
		
		/// <summary>
		/// Only Facebook albums have a details panel. For other album types this call does nothing.
		/// </summary>
		public void ShowErrorDetailsPanel()
		{
			if (AlbumsType == AlbumTypes.Facebook)
			{
				IsFacebookPanelVisible = true;
				IsErrorPanelOpen = true;
			}
		}
		
		/// <summary>
		/// Clearing isLoaded matters: without it OnFocusInternal would return at once and no reload
		/// would start.
		/// </summary>
		public void ReloadAlbums()
		{
			IsErrorPanelOpen = false;
			ErrorPanelMessage = null;
			IsFacebookPanelVisible = false;
			
			isLoaded = false;
			
				
			OnFocusInternal();
		}

		#endregion


		#region WorkflowItemBaseVM overrides
		
		protected override bool PreviousStepInternal()
		{
			return true;
		}

		protected override bool NextStepInternal()
		{
			// recheck validity to protect from invalid album name
			CheckNextStepAvailability();
			
			return IsNextStepEnabled;
		}

		/// <summary>
		/// The isLoaded guard stops the albums from being fetched again each time the step regains
		/// focus after a successful load.
		/// </summary>
		protected override void OnFocusInternal()
		{
			if (isLoaded)
				return;

			UpdateLoadingStatus(true, Translator.GetString(Resources.LOADING_USER_ALBUMS));

			ErrorPanelMessage = null;
			
			// start async load
			AsyncManager.StartAsync<AsyncManager.AsyncMethodResults<IList<UserAlbumVM>>>
				(GetAlbumsAsync, OnGetAlbumsAsyncDone, null);

			return;
		}

		protected override void OnLostFocusInternal()
		{
			
		}

		/// <summary>
		/// Resetting isLoaded here means a reused instance loads the albums again on its next
		/// focus.
		/// </summary>
		protected override void OnWorkflowEndInternal()
		{
			Albums.Clear();
			isLoaded = false;

			Provider.Free();
		}
		
		/// <summary>
		/// Only dialogs tagged with Resources.ERROR, the tag used for load failures in
		/// OnGetAlbumsAsyncDone, are handled here. Continue and any other button leave the state as
		/// it is.
		/// </summary>
		protected override void OnUserDialogResultInternal(InteractiveWorkflowVM.DialogResultInfo results)	// on modal panel result
		{
			if (results == null)
				return;
			
			if (results.Data != Resources.ERROR)
				return;

			switch (results.Button)
			{
				case UserMessageBoxVM.DialogButtons.Retry:
					ReloadAlbums();
					break;
				
				case UserMessageBoxVM.DialogButtons.Close:
					OnWorkflowEndRequest();
					break;
			}
		}
		
		protected override void OnHostModalContextChangeInternal(bool isModalContext)
		{

		}

		#endregion
		

		#region inner operations
		
		/// <summary>
		/// Brings the synthetic entries in line with the two flags. Each insert goes to index 0, so
		/// with both flags on, a cleared list becomes [no-album, new-album] and loaded albums are
		/// appended after them. With the defaults (creation on, no-album off) it becomes
		/// [new-album]. Removing an entry that was selected also clears the selection.
		/// </summary>
		private void UpdateNewAlbumAvailability()
		{
			AuthenticatedUserInfo authenticatedUser = null;
			
			if (Provider is IAuthenticationProvider) 
				authenticatedUser = (Provider as IAuthenticationProvider).AuthenticatedUser;
			
			//
			// if no new album, remove the new-album item from the list
			//
			if (!IsNewAlbumCreationEnabled)
			{
				if (Albums.Count(albums => albums.IsNew) > 0)
				{
					// The index only advances when nothing is removed, and the loop stops after
					// the first match, so at most one entry is removed per call.
					for (var i = 0; i < Albums.Count; )
					{
						if (Albums[i].IsNew)
						{
							var wereEqual = Albums[i].Equals(SelectedAlbum);
							
							Albums.RemoveAt(i);
							
							if (wereEqual)
								SelectedAlbum = null;

							break;
						}
						else i++;
					}
				}
			}
			else
			{
				//
				// check if new-albums exists in the list
				//
				if (Albums.Count(albums => albums.IsNew) <= 0)
				{
					Albums.Insert(0, NewUserAlbumVM.Get(AlbumsType, authenticatedUser));
				}
				else
				{
					return;
				}
			}
			
			//
			// if no album selection, remove no-album item
			//
			if (!IsNoAlbumSelectionEnabled)
			{
				if (Albums.Count(albums => albums.IsEmpty) > 0)
				{
					for (var i = 0; i < Albums.Count; )
					{
						if (Albums[i].IsEmpty)
						{
							var wereEqual = Albums[i].Equals(SelectedAlbum);
							
							Albums.RemoveAt(i);
							
							if (wereEqual)
								SelectedAlbum = null;

							break;
						}
						else i++;
					}
				}
				
				return;
			}
			
			//
			// check if no-album item exists on the list
			//
			if (Albums.Count(albums => albums.IsEmpty) <= 0)
			{
				Albums.Insert(0, new NoUserAlbumVM());
			}			
			
		}
		
		/// <summary>
		/// Validate returns null when the album is acceptable. It gets a snapshot of the list so it
		/// can compare against the other entries.
		/// </summary>
		private void CheckNextStepAvailability()
		{			
			var isEnabled = false;
			
			if (SelectedAlbum != null)
			{
				isEnabled = SelectedAlbum.Validate(Albums.ToList()) == null;
			}
			
			IsNextStepEnabled = isEnabled;
		}
		
		
		#endregion
		


		#region Async callbacks
		
		/// <summary>
		/// Runs in the background through AsyncManager. Every exception is caught and put into the
		/// result, so failures reach OnGetAlbumsAsyncDone rather than the worker.
		/// </summary>
		AsyncManager.AsyncMethodResults<IList<UserAlbumVM>> GetAlbumsAsync()
		{
			var results = new AsyncManager.AsyncMethodResults<IList<UserAlbumVM>>(null);
			
			try
			{
				results.Data = Provider.GetAlbums();
				results.IsSuccess = true;
			}
			catch (System.Exception ex)
			{
				results.IsSuccess = false;
				results.Error = ex;
			}

			return results;
		}
		
		void OnGetAlbumsAsyncDone(AsyncManager.AsyncMethodResults<IList<UserAlbumVM>> results)
		{
			// The loading indicator is cleared before the workflow-over check, so it is hidden
			// even when the result is thrown away.
			UpdateLoadingStatus(false, null);
			
			if (IsWorkflowOver)
				return;

			// The list is rebuilt from scratch: synthetic entries first, then the loaded albums.
			Albums.Clear();

			UpdateNewAlbumAvailability();

			// A failed load leaves isLoaded false, so a later focus or Retry starts a new load.
			isLoaded = results.IsSuccess;

			if (!results.IsSuccess)
			{
				ProviderWebException exception = null;

				IUserInteractiveProvider api = (Provider as IUserInteractiveProvider);
			
				InteractiveWorkflowVM.DialogErrorInfo errorInfo = null;
				// The provider's own error dialog is used first. Otherwise a ProviderWebException
				// is described by its error type, and any other exception is described as
				// Undefined.
				if (api != null)
					errorInfo = api.GetErrorDialog(results.Error);
				
				if (errorInfo == null)
				{
					exception = results.Error as ProviderWebException;

					if (exception != null)
					{
						errorInfo = new InteractiveWorkflowVM.DialogErrorInfo(Resources.ERROR, InteractiveWorkflowVM.DialogErrorInfo.Severities.Error)
						{
							Error = results.Error,
							IsModal = true,
							Title	= Translator.GetString(Resources.RETRY),
							Description = ProviderWebException.GetDescription(exception.ErrorType),
							MessageButtons = UserMessageBoxVM.DialogButtons.Close | UserMessageBoxVM.DialogButtons.Retry | UserMessageBoxVM.DialogButtons.Continue
						};
					}
					else
					{
						errorInfo = new InteractiveWorkflowVM.DialogErrorInfo(Resources.ERROR, InteractiveWorkflowVM.DialogErrorInfo.Severities.Error)
						{
							Error = results.Error,
							IsModal = true,
							Title	= Translator.GetString(Resources.RETRY),
							Description = ProviderWebException.GetDescription(ProviderWebException.ErrorTypes.Undefined),
							MessageButtons = UserMessageBoxVM.DialogButtons.Close | UserMessageBoxVM.DialogButtons.Retry | UserMessageBoxVM.DialogButtons.Continue
						};
					}
				}
				
				OnError(errorInfo);
				
				return;
			}
			
			if (results.Data != null)
			{
				if (results.Data.Count > 0)
				{
					foreach (var album in results.Data)
					{
						Albums.Add(album);
					}
				}
			}
				
			// if any album is disabled show info
			if (Albums.Count(a => !a.IsEnabled) > 0)
			{
				ErrorPanelMessage = Translator.GetString(Resources.CHOOSE_ALBUM_NO_ALBUM_ERROR);
			}
		}

		#endregion


		#region Albums2 ItemsSource property changed options
		
		/// <summary>
		/// Hooks the name watcher onto new-album entries as they are added, and unhooks entries
		/// listed in OldItems as they are removed.
		/// </summary>
		void Albums_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
		{
			if (e.OldItems != null)
			{
				foreach (UserAlbumVM item in e.OldItems)
				{
					if (item.IsNew)
						item.PropertyChanged -= NewAlbum_PropertyChanged;
				}
			}
			
			if (e.NewItems != null)
			{
				foreach (UserAlbumVM item in e.NewItems)
				{
					if (item.IsNew)
						item.PropertyChanged += NewAlbum_PropertyChanged;
				}
			}			
		}

		/// <summary>
		/// On a Name change, the provider's naming rule is checked first. If it passes, the name is
		/// compared case-insensitively with every other entry, skipping the entry itself, so
		/// "Holiday" is rejected when "holiday" already exists. Any property change on the entry
		/// then re-runs the next-step check.
		/// </summary>
		private void NewAlbum_PropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			var newAlbum = sender as NewUserAlbumVM;
			if (newAlbum == null)
				return;
			
			if (e.PropertyName == "Name")
			{
				string validity;

				// single check
				if (!Provider.IsValidName(newAlbum.Name, out validity))
				{
					newAlbum.NameErrorMessage = validity;
					newAlbum.IsNameValid = false;
				}
				else
				{
					newAlbum.NameErrorMessage = null;
					
					newAlbum.IsNameValid = true;
					
					// check if any similar album name exist
					foreach (var album in Albums)
					{
						if (newAlbum.Equals(album))
							continue;
						
						if (String.Compare(newAlbum.Name, album.Name, StringComparison.InvariantCultureIgnoreCase) == 0)
						{
							newAlbum.NameErrorMessage = Translator.GetString(Resources.THIS_NAME_ALREADY_EXISTS);
							newAlbum.IsNameValid      = false;
							break;
						}
					}
				}
			}
			
			CheckNextStepAvailability();
		}
		
		#endregion

		public enum AlbumTypes
		{
			Facebook,
			Picasa,
			Flickr
		}


		/// <summary>
		/// Read-only so the collection handler attached in the constructor always stays on the same
		/// instance.
		/// </summary>
		private readonly ObservableCollection<UserAlbumVM> albums = new ObservableCollection<UserAlbumVM>();
		/// <summary>
		/// True only after a successful load. It is cleared on reload and at workflow end.
		/// </summary>
		private bool isLoaded = false;
		private UserAlbumVM selectedAlbum;
		/// <summary>
		/// Defaults to true, so a new-album entry is offered unless the owner turns it off.
		/// </summary>
		private bool isNewAlbumCreationEnabled = true;
		private bool isNoAlbumSelectionEnabled;

		private string errorPanelMessage;
		private bool   isErrorPanelOpen;
		private bool   isFacebookPanelVisible;
	}
}
