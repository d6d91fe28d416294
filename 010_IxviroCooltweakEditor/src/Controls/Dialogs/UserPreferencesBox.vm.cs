/*
 * Backs a user preferences dialog. Initialize copies a UserPreferenceInfo into bindable
 * properties: display flags, one DPI per size unit, UI culture, working directory, and saved
 * accounts read from secured configuration entries. GetUserPreferences writes those values back
 * onto a clone of the initial preferences, so Initialize must run first. Language packs are listed
 * and installed asynchronously through the proxy, and proxy callbacks refill AdditionalPackages or
 * the culture list. Collection change handlers raise notifications for derived properties such as
 * counts and labels, and each class forwards its explicit INotifyPropertyChanged event to the base
 * event.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using Ixviro.Core;
using Ixviro.Core.Exceptions;
using Ixviro.Cooltweak.Configuration;
using Ixviro.Cooltweak.Editor.Services;
using Ixviro.Cooltweak.Editor.ViewModels;
using Ixviro.Medias.Tools;
using Ixviro.Wpf.Tools;
using Ixviro.Wpf.ViewModels;
using Ixviro.Web.Social.CoolTweak;
using System.Linq;
using System.Windows;
using System.Windows.Media.Imaging;

namespace Ixviro.Cooltweak.Editor.Controls.Dialogs
{
	public class UserPreferencesBoxVM : BaseVM, INotifyPropertyChanged
	{
		#region Events

		/// <summary>
		/// Raised when credential saving is unchecked after Initialize has finished and at least
		/// one saved account is listed; it only notifies, and SavedAccounts is left unchanged.
		/// </summary>
		public event EventHandler SaveCredentialUncheckedWithSavedAccounts;

		#endregion

		#region Properties (backed by members)

		/// <summary>
		/// Filled by InitializeLocaleList from the running application's localized packages, and
		/// refilled after a language pack is installed.
		/// </summary>
		protected readonly ObservableCollection<LocalizedPackageInfo> uiCultures = new ObservableCollection<LocalizedPackageInfo>();
		public ObservableCollection<LocalizedPackageInfo> UiCultures { get { return uiCultures; } }
		protected LocalizedPackageInfo selectedUiCulture;
		public LocalizedPackageInfo SelectedUiCulture
		{
			get { return selectedUiCulture; }
			set
			{
				selectedUiCulture = value;
				OnPropertyChanged("SelectedUiCulture");
			}
		}

		protected string userWorkingDirectory;
		public string UserWorkingDirectory
		{
			get { return userWorkingDirectory; }
			set
			{
				userWorkingDirectory = value;
				OnPropertyChanged("UserWorkingDirectory");
			}
		}

		protected bool isAutoUpdateInstallEnabled;
		public bool IsAutoUpdateInstallEnabled
		{
			get { return isAutoUpdateInstallEnabled; }
			set
			{
				isAutoUpdateInstallEnabled = value;
				OnPropertyChanged("IsAutoUpdateInstallEnabled");
			}
		}
		/// <summary>
		/// Beta builds always get automatic update installs, because GetUserPreferences forces the
		/// flag true, so the checkbox is read-only there.
		/// </summary>
		public bool IsAutoUpdateInstallEnabledEditable { get { return !InstallSettings.IsBetaVersion; } }

		public bool IsBetaVersion { get { return InstallSettings.IsBetaVersion; } }

		/// <summary>
		/// True while a pack list or pack download request is in flight.
		/// LoadLocalizedPackageListAsync returns early while it is set, and every success and error
		/// callback resets it.
		/// </summary>
		private bool isLoadingLocalizedPackages;
		public bool IsLoadingLocalizedPackages
		{
			get { return isLoadingLocalizedPackages; }
			protected set
			{
				isLoadingLocalizedPackages = value;
				OnPropertyChanged("IsLoadingLocalizedPackages");
			}
		}

		protected bool isLocalizedPackPanelOpen;
		public bool IsLocalizedPackPanelOpen
		{
			get { return isLocalizedPackPanelOpen; }
			set
			{
				isLocalizedPackPanelOpen = value;
				OnPropertyChanged("IsLocalizedPackPanelOpen");
			}
		}

		/// <summary>
		/// Bindable row for a downloadable language pack, filled from a server LanguagePackInfo.
		/// </summary>
		public class LocalizedPackageVM : BaseVM, INotifyPropertyChanged
		{
			#region Properties (backed by members)

			protected string flagUrl;
			public string Culture { get; private set; }
			/// <summary>
			/// Setting a different URL starts an async image load, and the callback assigns
			/// FlagData. Setting the same URL again starts no new load, because flagDataUrl keeps
			/// the last requested URL. The backing flagData is cleared without a notification, so
			/// the view changes only when the callback runs.
			/// </summary>
			public string FlagUrl
			{
				get { return flagUrl; }
				set
				{
					flagUrl = value;
					OnPropertyChanged("FlagUrl");

					if (flagUrl != flagDataUrl)
					{
						flagDataUrl = flagUrl;
						flagData = null;
						ImageTools.LoadImageAsync(flagDataUrl, bi =>
						{
							FlagData = bi;
							return true;
						});
					}
				}
			}

			private BitmapImage flagData;
			public BitmapImage FlagData
			{
				get { return flagData; }
				private set
				{
					flagData = value;
					OnPropertyChanged("FlagData");
				}
			}

			/// <summary>
			/// URL of the last flag image load started; FlagUrl compares against it to skip repeat
			/// loads.
			/// </summary>
			private string flagDataUrl;

			protected string cultureLabel;
			public string CultureLabel
			{
				get { return cultureLabel; }
				set
				{
					cultureLabel = value;
					OnPropertyChanged("CultureLabel");
				}
			}

			protected readonly ObservableCollection<string> contributors = new ObservableCollection<string>();
			public ObservableCollection<string> Contributors { get { return contributors; } }
			/// <summary>
			/// Recomputed on every read; the view refreshes it through
			/// Contributors_CollectionChanged. For example, contributors "A" and "B" give the
			/// translated Common_By text followed by " A, B".
			/// </summary>
			public string ContributorsLabel { get { return Translator.GetString("Common_By") + " " + string.Join(", ", Contributors); } }

			protected int completionPercent;
			public int CompletionPercent
			{
				get { return completionPercent; }
				set
				{
					completionPercent = value;
					OnPropertyChanged("CompletionPercent");
					OnPropertyChanged("IsCompletePack");
				}
			}
			/// <summary>
			/// True only at exactly 100 after rounding; 999 of 1000 strings gives 99.9, which
			/// rounds to 100 and counts as complete.
			/// </summary>
			public bool IsCompletePack { get { return CompletionPercent == 100; } }

			protected DateTime dateLastModification;
			public DateTime DateLastModification
			{
				get { return dateLastModification; }
				set
				{
					dateLastModification = value;
					OnPropertyChanged("DateLastModification");
					OnPropertyChanged("DateLastModificationLabel");
				}
			}
			/// <summary>
			/// The "G" format uses the current culture's short date plus long time pattern.
			/// </summary>
			public string DateLastModificationLabel { get { return DateLastModification.ToString("G"); } }

			protected bool isInstallEnabled;
			public bool IsInstallEnabled
			{
				get { return isInstallEnabled; }
				set
				{
					isInstallEnabled = value;
					OnPropertyChanged("IsInstallEnabled");
				}
			}

			#endregion

			#region Constructors

			/// <summary>
			/// Hooking CollectionChanged here means each later add, including those in the pack
			/// constructor, refreshes ContributorsLabel.
			/// </summary>
			public LocalizedPackageVM(string culture)
			{
				Culture = culture;
				Contributors.CollectionChanged += Contributors_CollectionChanged;
			}

			/// <summary>
			/// Chains to the culture constructor first so the Contributors handler is attached
			/// before the loop adds names. Completion is rounded: 150 of 200 strings gives 75. A
			/// TotalStringCount of 0 divides by 1 instead, so a pack with 0 strings shows 0.
			/// </summary>
			public LocalizedPackageVM(CooltweakProxy.GetLanguagePackListResponseData.LanguagePackInfo pack)
			: this(pack.Culture)
			{
				FlagUrl = pack.FlagUrl;
				CultureLabel = pack.CultureLabel;
				CompletionPercent = (int)Math.Round(pack.CompleteStringCount * 100f / Math.Max(1, pack.TotalStringCount));
				DateLastModification = pack.DateLastUpdate;
				foreach (var contributor in pack.Contributors)
				{
					Contributors.Add(contributor);
				}
			}

			#endregion

			#region Event Handlers

			private void Contributors_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
			{
				OnPropertyChanged("ContributorsLabel");
			}

			#endregion

			/// <summary>
			/// Explicit implementation that forwards subscriptions to the base PropertyChanged
			/// event, so listeners attached through the interface receive the notifications this
			/// class raises.
			/// </summary>
			event PropertyChangedEventHandler INotifyPropertyChanged.PropertyChanged
			{
				add
				{
					base.PropertyChanged += value;
				}

				remove
				{
					base.PropertyChanged -= value;
				}
			}
		}
		/// <summary>
		/// Emptied before each list request and each install. IsAdditionalPackageAvailable is
		/// refreshed through the handler hooked in the constructor.
		/// </summary>
		private readonly ObservableCollection<LocalizedPackageVM> additionalPackages = new ObservableCollection<LocalizedPackageVM>();
		public bool IsAdditionalPackageAvailable { get { return AdditionalPackages.Count > 0; } }
		public ObservableCollection<LocalizedPackageVM> AdditionalPackages { get { return additionalPackages; } }

		protected bool isProgressWindowVisible;
		public bool IsProgressWindowVisible
		{
			get { return isProgressWindowVisible; }
			// Turning the progress window on also turns tray balloons off, and turning it off
			// leaves the balloon setting unchanged. Initialize depends on this order.
			set
			{
				isProgressWindowVisible = value;
				OnPropertyChanged("IsProgressWindowVisible");
				if (value) IsTrayIconBalloonEnabled = false;
			}
		}

		protected bool isProcessEndNotificationWindowEnabled;
		public bool IsProcessEndNotificationWindowEnabled
		{
			get { return isProcessEndNotificationWindowEnabled; }
			set
			{
				isProcessEndNotificationWindowEnabled = value;
				OnPropertyChanged("IsProcessEndNotificationWindowEnabled");
			}
		}

		protected bool isTrayIconBalloonEnabled;
		public bool IsTrayIconBalloonEnabled
		{
			get { return isTrayIconBalloonEnabled; }
			set
			{
				isTrayIconBalloonEnabled = value;
				OnPropertyChanged("IsTrayIconBalloonEnabled");
			}
		}

		protected bool isOnlyCoolTweakNews;
		public bool IsOnlyCoolTweakNews
		{
			get { return isOnlyCoolTweakNews; }
			set
			{
				isOnlyCoolTweakNews = value;
				OnPropertyChanged("IsOnlyCoolTweakNews");
			}
		}

		protected bool isNewsNotificationEnabled;
		public bool IsNewsNotificationEnabled
		{
			get { return isNewsNotificationEnabled; }
			set
			{
				isNewsNotificationEnabled = value;
				OnPropertyChanged("IsNewsNotificationEnabled");
			}
		}

		protected bool isIdSaveEnabled;
		public bool IsIdSaveEnabled
		{
			get { return isIdSaveEnabled; }
			set
			{
				isIdSaveEnabled = value;
				OnPropertyChanged("IsIdSaveEnabled");
				// The isInitialized check keeps Initialize from raising the event while it
				// restores the stored value.
				if (isInitialized && !IsIdSaveEnabled && SavedAccounts.Count > 0)
				{
					OnSaveCredentialUncheckedWithSavedAccounts();
				}
			}
		}


		protected readonly ObservableCollection<PrefSavedAccountVM> savedAccounts = new ObservableCollection<PrefSavedAccountVM>();
		public ObservableCollection<PrefSavedAccountVM> SavedAccounts { get { return savedAccounts; } }
		public bool IsClearDataButtonEnabled { get { return SavedAccounts.Count > 0; } }
		/// <summary>
		/// Chooses among three translated strings by count; with 3 accounts, the "several" string
		/// is formatted with 3 as its argument.
		/// </summary>
		public string SavedAccountCountLabel
		{
			get
			{
				if (SavedAccounts.Count == 0) return Translator.GetString("WebLoginWindow_NoAccountSaved");
				if (SavedAccounts.Count == 1) return Translator.GetString("WebLoginWindow_OneAccountSaved");
				return string.Format(Translator.GetString("WebLoginWindow_SeveralAccountsSaved"), SavedAccounts.Count);
			}
		}

		protected readonly ObservableCollection<DpiResolutionVM> resolutions = new ObservableCollection<DpiResolutionVM>();
		/// <summary>
		/// Exposed as IList, while the backing collection still raises change notifications for the
		/// view.
		/// </summary>
		public IList<DpiResolutionVM> Resolutions { get { return resolutions; } }

		#endregion

		#region Constructors

		/// <summary>
		/// Hooks both collections so the derived button state, label and availability flag stay
		/// current.
		/// </summary>
		public UserPreferencesBoxVM()
		{
			SavedAccounts.CollectionChanged += SavedAccounts_CollectionChanged;
			AdditionalPackages.CollectionChanged += AdditionalPackages_CollectionChanged;
		}

		#endregion

		#region Types

		/// <summary>
		/// One DPI setting for one SizeUnits value. Before Initialize assigns a value, Dpi holds
		/// WpfBitmapTools.WpfWorkingDPI.
		/// </summary>
		public class DpiResolutionVM : BaseVM, INotifyPropertyChanged
		{
			protected SizeUnits unit;
			public SizeUnits Unit
			{
				get { return unit; }
				set
				{
					unit = value;
					OnPropertyChanged("Unit");
				}
			}
			public int Dpi
			{
				get { return dpi; }
				set
				{
					// Non-positive values are clamped, so 0 or -72 becomes 1; the value is never
					// below 1.
					dpi = value > 0 ? value : 1;
					OnPropertyChanged("Dpi");
				}
			}
			protected int dpi = WpfBitmapTools.WpfWorkingDPI;

			event PropertyChangedEventHandler INotifyPropertyChanged.PropertyChanged
			{
				add
				{
					base.PropertyChanged += value;
				}

				remove
				{
					base.PropertyChanged -= value;
				}
			}
		}

		/// <summary>
		/// Row for one stored login of one service. Generic equality compares SecuredKeyName and
		/// Login joined by "***", so rows with the same key and login match even if ServiceName or
		/// IconPath differ. GetHashCode hashes the same joined string. SavedAccounts.Remove in
		/// RemoveAccount goes through this equality.
		/// </summary>
		public class PrefSavedAccountVM : BaseVM, IEquatable<PrefSavedAccountVM>, INotifyPropertyChanged
		{
			#region Properties (backed by members)

			protected string serviceName;
			public string ServiceName
			{
				get { return serviceName; }
				set
				{
					serviceName = value;
					OnPropertyChanged("ServiceName");
				}
			}

			protected Uri iconPath;
			public Uri IconPath
			{
				get { return iconPath; }
				set
				{
					iconPath = value;
					OnPropertyChanged("IconPath");
				}
			}

			protected string securedKeyName;
			public string SecuredKeyName
			{
				get { return securedKeyName; }
				set
				{
					securedKeyName = value;
					OnPropertyChanged("SecuredKeyName");
				}
			}

			protected string login;
			public string Login
			{
				get { return login; }
				set
				{
					login = value;
					OnPropertyChanged("Login");
				}
			}

			#endregion

			#region Constructors

			public PrefSavedAccountVM(string serviceName, string securedKeyName, string iconeName, string login)
			{
				ServiceName = serviceName;
				SecuredKeyName = securedKeyName;
				// Builds a resource path from iconeName. LoadAllSavedAccounts passes the
				// lowercased operation type name, so each service's icon file is that name
				// followed by "_20.png".
				IconPath = new Uri(string.Format("/Ixviro.Cooltweak.Editor;component/Resources/images/operators/{0}_20.png", iconeName), UriKind.RelativeOrAbsolute);
				Login = login;
			}

			#endregion

			#region IEquatable

			public bool Equals(PrefSavedAccountVM other)
			{
				return other != null && other.SecuredKeyName + "***" + other.Login == SecuredKeyName + "***" + Login;
			}

			public override int GetHashCode()
			{
				return (SecuredKeyName + "***" + Login).GetHashCode();
			}

			#endregion

			event PropertyChangedEventHandler INotifyPropertyChanged.PropertyChanged
			{
				add
				{
					base.PropertyChanged += value;
				}

				remove
				{
					base.PropertyChanged -= value;
				}
			}
		}

		#endregion

		#region Methods

		/// <summary>
		/// Rebuilds all dialog state from userPreferences. isInitialized is cleared first so the
		/// IsIdSaveEnabled setter stays quiet, and accounts are loaded before that flag is set. The
		/// balloon flag is assigned before the progress window flag because that setter can force
		/// balloons off. Each Silent flag maps to an inverted option. For example, a mode with only
		/// SilentEnd set gives progress on and end window off, and balloons end up off because the
		/// progress window is visible.
		/// </summary>
		public void Initialize(UserPreferenceInfo userPreferences, ApplicationInfo applicationInfo)
		{
			initialPreferences = userPreferences;
			isInitialized = false;

			Resolutions.Clear();
			// Adds one row per SizeUnits value: the stored DPI when present, otherwise 300.
			foreach(SizeUnits size in Enum.GetValues(typeof(SizeUnits)))
			{
				if (userPreferences.Resolutions.ContainsKey(size))
					Resolutions.Add(new DpiResolutionVM { Unit = size, Dpi = userPreferences.Resolutions[size].Dpi });
				else
					Resolutions.Add(new DpiResolutionVM { Unit = size, Dpi = 300 });
			}
			InitializeLocaleList(userPreferences);
			UserWorkingDirectory = userPreferences.WorkingDirectory;
			IsAutoUpdateInstallEnabled = userPreferences.IsAutoUpdateInstallEnabled;
			IsTrayIconBalloonEnabled = !((userPreferences.EngineDisplayMode & EngineActionSettings.EngineDisplayModes.SilentConsole) == EngineActionSettings.EngineDisplayModes.SilentConsole);
			IsProgressWindowVisible = !((userPreferences.EngineDisplayMode & EngineActionSettings.EngineDisplayModes.SilentProgress) == EngineActionSettings.EngineDisplayModes.SilentProgress);
			IsProcessEndNotificationWindowEnabled = !((userPreferences.EngineDisplayMode & EngineActionSettings.EngineDisplayModes.SilentEnd) == EngineActionSettings.EngineDisplayModes.SilentEnd);
			IsOnlyCoolTweakNews = userPreferences.IsCooltweakOnlyNews;
			IsNewsNotificationEnabled = userPreferences.IsNewsNotificationEnabled;

			SavedAccounts.Clear();
			foreach (var entry in LoadAllSavedAccounts())
			{
				SavedAccounts.Add(entry);
			}
			IsIdSaveEnabled = userPreferences.IsCredentialStorageEnabled;

			isInitialized = true;
		}
		/// <summary>
		/// Base that GetUserPreferences clones, so settings the dialog doesn't show pass through
		/// unchanged.
		/// </summary>
		protected UserPreferenceInfo initialPreferences;
		private bool isInitialized = false;
		/// <summary>
		/// Reads packages from Application.Current as ILocalizedApplication. The stored culture
		/// matches by two-letter language name, so any regional variant of the same language
		/// selects that pack. Without a match or a stored culture, the first entry is chosen. First
		/// throws if the application has no packages, so at least one is required.
		/// </summary>
		private void InitializeLocaleList(UserPreferenceInfo userPreferences)
		{
			var app = System.Windows.Application.Current as ILocalizedApplication;
			UiCultures.Clear();
			foreach (var kvp in app.LocalizedPackages)
			{
				UiCultures.Add(kvp.Value);
			}
			if (userPreferences.Culture != null)
			{
				SelectedUiCulture = UiCultures.FirstOrDefault(c => c.Culture.TwoLetterISOLanguageName == userPreferences.Culture.TwoLetterISOLanguageName) ?? UiCultures.First();
			}
			else
			{
				SelectedUiCulture = UiCultures.First();
			}
		}
		/// <summary>
		/// Requires a prior Initialize, since it clones initialPreferences. Error reports,
		/// statistics reports and tooltips are always written as true. Each Silent flag is set to
		/// the negation of its option. Resolutions is cleared and rebuilt with one entry per row,
		/// keyed by unit.
		/// </summary>
		public UserPreferenceInfo GetUserPreferences()
		{
			var preferences = initialPreferences.Clone();
			preferences.Culture = SelectedUiCulture.Culture;
			preferences.IsErrorReportEnabled = true;
			preferences.IsStatsReportEnabled = true;
			preferences.IsAutoUpdateInstallEnabled = InstallSettings.IsBetaVersion || IsAutoUpdateInstallEnabled;
			preferences.WorkingDirectory = UserWorkingDirectory;
			preferences.IsTooltipEnabled = true;
			preferences.SetEngineDisplayModeFlag(EngineActionSettings.EngineDisplayModes.SilentProgress, !IsProgressWindowVisible);
			preferences.SetEngineDisplayModeFlag(EngineActionSettings.EngineDisplayModes.SilentEnd, !IsProcessEndNotificationWindowEnabled);
			preferences.SetEngineDisplayModeFlag(EngineActionSettings.EngineDisplayModes.SilentConsole, !IsTrayIconBalloonEnabled);
			preferences.IsNewsNotificationEnabled = IsNewsNotificationEnabled;
			preferences.IsCooltweakOnlyNews = IsOnlyCoolTweakNews;
			preferences.IsCredentialStorageEnabled = IsIdSaveEnabled;
			preferences.Resolutions.Clear();
			foreach(var res in Resolutions)
			{
				preferences.Resolutions.Add(res.Unit, new UnitResolutionInfo { Unit = res.Unit, Dpi = res.Dpi });
			}
			return preferences;
		}

		/// <summary>
		/// Six services each map a display name to an operation type and a secured key name. For
		/// each service, the secured entry is read and skipped when empty. Otherwise it is
		/// deserialized as a credentials list, and one row is added per login with the name
		/// upper-cased and the icon named after the lowercased operation type.
		/// </summary>
		private IList<PrefSavedAccountVM> LoadAllSavedAccounts()
		{
			var listSavedAccount = new List<PrefSavedAccountVM>();
			IDictionary<string, KeyValuePair<OperationTypes, string>> services = new Dictionary<string, KeyValuePair<OperationTypes, string>>
			{
				{ "Facebook", new KeyValuePair<OperationTypes, string>(OperationTypes.FacebookUploadPicture, FacebookWebLoginVM.SecuredKeyName) },
				{ "Flickr", new KeyValuePair<OperationTypes, string>(OperationTypes.FlickrUploadPicture, FlickrWebLoginVM.SecuredKeyName) },
				{ "Picasa / Google +", new KeyValuePair<OperationTypes, string>(OperationTypes.PicasaUploadPicture, PicasaRequestLoginVM.SecuredKeyName) },
				{ "Tumblr", new KeyValuePair<OperationTypes, string>(OperationTypes.TumblrUploadPicture, TumblrWebLoginVM.SecuredKeyName) },
				{ "Twitter", new KeyValuePair<OperationTypes, string>(OperationTypes.TwitterUploadPicture, TwitterWebLoginVM.SecuredKeyName) },
				{ "500px.com", new KeyValuePair<OperationTypes, string>(OperationTypes.Web500pxUploadPicture, Web500pxWebLoginVM.SecuredKeyName) },
			};
			foreach (var serviceInfo in services)
			{
				// Failures are caught per service, so one unreadable entry doesn't stop the others
				// from loading. A CryptographicException is logged as info, and any other
				// exception is wrapped and logged as an error.
				try
				{
					var webCredentialsString = ConfigurationManager.GetUserSecuredEntry(serviceInfo.Value.Value);
					if (string.IsNullOrEmpty(webCredentialsString)) continue;
					var webCredentialsList = webCredentialsString.JSonDeserialize<List<WebFormCredentials>>();
					foreach (var credentials in webCredentialsList)
					{
						listSavedAccount.Add(new PrefSavedAccountVM(serviceInfo.Key.ToUpperInvariant(), serviceInfo.Value.Value, serviceInfo.Value.Key.ToString().ToLowerInvariant(), credentials.Login));
					}
				}
				catch (System.Security.Cryptography.CryptographicException )
				{
					Tracer.Info("Les données ne sont pas déchiffrables car elles ont été encodées par une version antérieure de l'application ou par un autre utilisateur");
				}
				catch (Exception ex)
				{
					var error = new WrappedErrorException("UserPreferencesBoxVM_00001", string.Format("Impossible de désérialiser les identifiants de l'utilisateur pour {0}", serviceInfo.Value), ex);
					Tracer.Error("Erreur lors de la lecture des identifiants de l'utilisateur", error, manualResetEvent: false);
				}
			}
			return listSavedAccount;
		}
		/// <summary>
		/// Null or an empty stored entry returns without touching SavedAccounts. Otherwise the
		/// stored list is rewritten without the credentials equal to a new object carrying only
		/// this login. The row is removed and the deletion counter bumped only after that write
		/// succeeds; on any exception the row stays.
		/// </summary>
		public void RemoveAccount(PrefSavedAccountVM account)
		{
			if (account == null) return;
			try
			{
				var webCredentialsString = ConfigurationManager.GetUserSecuredEntry(account.SecuredKeyName);
				if (string.IsNullOrEmpty(webCredentialsString)) return;
				var webCredentialsList = webCredentialsString.JSonDeserialize<List<WebFormCredentials>>();
				webCredentialsList.Remove(new WebFormCredentials { Login = account.Login });
				ConfigurationManager.SetUserSecuredEntry(account.SecuredKeyName, webCredentialsList.JSonSerialize(), UserEntryScopes.Unknown);
				SavedAccounts.Remove(account);
				ApplicationStatistics.Editor.SecuredEntryDeletionCount++;
			}
			catch (System.Security.Cryptography.CryptographicException )
			{
				Tracer.Info("Les données ne sont pas déchiffrables car elles ont été encodées par une version antérieure de l'application ou par un autre utilisateur");
			}
			catch (Exception ex)
			{
				var error = new WrappedErrorException("UserPreferencesBoxVM_00002", string.Format("Impossible de supprimer le compte de l'utilisateur pour {0}", account.SecuredKeyName), ex);

				Tracer.Error("Erreur lors de la mise à jour des identifiants de l'utilisateur", error, manualResetEvent: false);
			}
		}

		/// <summary>
		/// Ignored while a request is running. The list is cleared before the request so stale rows
		/// don't remain, and the panel opens at once while results arrive through the callbacks.
		/// </summary>
		public void LoadLocalizedPackageListAsync()
		{
			if (IsLoadingLocalizedPackages) return;

			IsLoadingLocalizedPackages = true;
			AdditionalPackages.Clear();
			CooltweakProxy proxy = ConfigurationManager.GetCooltweakProxy();
			proxy.GetLanguagePackListAsync(GetLanguagePackListAsync_Success, GetLanguagePackListAsync_Error);
			IsLocalizedPackPanelOpen = true;
		}
		/// <summary>
		/// Skips packs whose PackageId is already installed according to LocalizationManager; a
		/// pack with an empty id is always listed.
		/// </summary>
		private bool GetLanguagePackListAsync_Success(CooltweakProxy.GetLanguagePackListResponseData response)
		{
			IsLoadingLocalizedPackages = false;
			foreach (var package in response.Packages)
			{
				if (!string.IsNullOrEmpty(package.PackageId) && LocalizationManager.Current.LocalizedPackages.Any(p => p.Value.PackageId == package.PackageId)) continue;
				AdditionalPackages.Add(new LocalizedPackageVM(package));
			}
			return true;
		}
		private bool GetLanguagePackListAsync_Error(Exception error)
		{
			IsLoadingLocalizedPackages = false;
			return true;
		}

		/// <summary>
		/// Clears the list and keeps the panel open as a loading state. The success callback closes
		/// the panel; the error callback leaves it open and empty.
		/// </summary>
		public void InstallLocalizedPackage(LocalizedPackageVM package)
		{
			IsLoadingLocalizedPackages = true;
			IsLocalizedPackPanelOpen = true;
			AdditionalPackages.Clear();
			var proxy = ConfigurationManager.GetCooltweakProxy();
			var requestData = new CooltweakProxy.DownloadLanguagePackRequestData { Culture = package.Culture };
			proxy.DownloadLanguagePackAsync(requestData, DownloadLanguagePackAsync_Success, DownloadLanguagePackAsync_Error);
		}
		/// <summary>
		/// Passing GetUserPreferences() keeps the user's current culture choice when the list is
		/// rebuilt. Then the pack with the downloaded PackageId is selected if it appears. If the
		/// import returns false, only the loading and panel flags change.
		/// </summary>
		private bool DownloadLanguagePackAsync_Success(CooltweakProxy.DownloadLanguagePackResponseData response)
		{
			IsLoadingLocalizedPackages = false;
			IsLocalizedPackPanelOpen = false;
			if(LocalizationManager.Current.ImportExternalLocalizedPackage(response))
			{
				InitializeLocaleList(GetUserPreferences());
				var currentSelection = UiCultures.Where(c => c.PackageId == response.PackageId).FirstOrDefault();
				if (currentSelection != null) SelectedUiCulture = currentSelection;
			}
			return true;
		}
		/// <summary>
		/// Only clears the loading flag; the panel stays open with an empty list.
		/// </summary>
		private bool DownloadLanguagePackAsync_Error(Exception error)
		{
			IsLoadingLocalizedPackages = false;
			return true;
		}

		#endregion

		#region Event Handlers

		/// <summary>
		/// Both properties are derived from SavedAccounts.Count, so they are re-raised on every
		/// add, remove or clear.
		/// </summary>
		private void SavedAccounts_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
		{
			OnPropertyChanged("IsClearDataButtonEnabled");
			OnPropertyChanged("SavedAccountCountLabel");
		}
		private void AdditionalPackages_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
		{
			OnPropertyChanged("IsAdditionalPackageAvailable");
		}

		#endregion


		#region Event Triggers

		private void OnSaveCredentialUncheckedWithSavedAccounts()
		{
			// The handler is copied to a local so an unsubscription between the null check and the
			// call can't leave it null.
			var handler = SaveCredentialUncheckedWithSavedAccounts;
			if (handler != null) handler(this, new EventArgs());
		}

		#endregion
		/// <summary>
		/// Forwards interface subscriptions to the base event so bindings receive this class's
		/// notifications.
		/// </summary>
		event PropertyChangedEventHandler INotifyPropertyChanged.PropertyChanged
		{
			add
			{
				base.PropertyChanged += value;
			}

			remove
			{
				base.PropertyChanged -= value;
			}
		}
	}
}
