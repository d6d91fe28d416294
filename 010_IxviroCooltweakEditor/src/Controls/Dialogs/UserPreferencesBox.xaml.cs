/*
 * Lets the user edit preferences through a UserPreferencesBoxVM held as the control's DataContext.
 * The OK and Cancel buttons only raise Validate or Cancel, so the hosting code decides whether to
 * apply or discard the view model. The other handlers pass work to the view model or to
 * ConfigurationManager: choosing a working directory, deleting saved accounts, opening the privacy
 * page or EULA, and listing or installing localized packages. Assigning ViewModel moves the
 * subscription to the "save credentials unchecked" event from the old view model to the new one.
 */
using System;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Ixviro.Cooltweak.Configuration;
using Ixviro.Cooltweak.Editor.Dialogs;
using Ixviro.Cooltweak.Editor;
using Ixviro.Core.Utils;
using System.IO;
using Ixviro.Web.Social;
using Ixviro.Web.Social.CoolTweak;
using Ixviro.Cooltweak.Configuration.Debugging;
using System.Windows.Threading;

namespace Ixviro.Cooltweak.Editor.Controls.Dialogs
{
	public partial class UserPreferencesBox : UserControl
	{
		/// <summary>
		/// Subscribers get the current ViewModel, which is null when DataContext holds something
		/// other than a UserPreferencesBoxVM.
		/// </summary>
		public event EventHandler<Ixviro.Core.Utils.EventArgs<UserPreferencesBoxVM>> Validate;
		protected void OnValidate()
		{
			if (Validate != null)
				Validate(this, new Ixviro.Core.Utils.EventArgs<UserPreferencesBoxVM>(ViewModel));
		}

		public event EventHandler Cancel;
		protected void OnCancel()
		{
			if (Cancel != null)
				Cancel(this, new EventArgs());
		}

		public UserPreferencesBoxVM ViewModel
		{
			get { return DataContext as UserPreferencesBoxVM; }
			set
			{
				// Unsubscribing before DataContext changes stops a replaced view model from still
				// opening the confirmation dialog; assigning null leaves no subscription.
				if (ViewModel != null)
					ViewModel.SaveCredentialUncheckedWithSavedAccounts -= new EventHandler(ViewModel_SaveCredentialUncheckedWithSavedAccounts);
				DataContext = value;
				if (ViewModel != null)
					ViewModel.SaveCredentialUncheckedWithSavedAccounts += new EventHandler(ViewModel_SaveCredentialUncheckedWithSavedAccounts);
			}
		}

		public UserPreferencesBox()
		{
			this.InitializeComponent();
			this.ViewModel = new UserPreferencesBoxVM();
		}

		/// <summary>
		/// On Yes, every user-scope secured entry is cleared along with the displayed account list;
		/// on No, nothing is changed here.
		/// </summary>
		void ViewModel_SaveCredentialUncheckedWithSavedAccounts(object sender, EventArgs e)
		{
			if (MessageBox.Show(Translator.GetString("Preferences_UncheckOneClickConnectAndDeleteAccounts"),
				Translator.GetString("Preferences_RemoveAllAccountsConfirmTitle"),
				MessageBoxButton.YesNo,
				MessageBoxImage.Warning) == MessageBoxResult.Yes)
			{
				ConfigurationManager.ClearUserAllSecuredEntries(UserEntryScopes.User);
				if (ViewModel != null)
					ViewModel.SavedAccounts.Clear();
			}
		}

		private void ButOk_Click(object sender, RoutedEventArgs e)
		{
			OnValidate();
		}

		private void ButCancel_Click(object sender, RoutedEventArgs e)
		{
			OnCancel();
		}

		private void PrefBrowse_Click(object sender, RoutedEventArgs e)
		{
			var someFolderBrowserDialog = new System.Windows.Forms.FolderBrowserDialog
			{
				Description = Translator.GetString("Preferences_ChooseWorkingDir"),
				SelectedPath = ViewModel.UserWorkingDirectory,
				ShowNewFolderButton = true
			};

			if (someFolderBrowserDialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
			{
				string workingDir = someFolderBrowserDialog.SelectedPath;
				// The trailing backslash lets the probe file name be built by plain concatenation,
				// e.g. "C:\Work" becomes "C:\Work\" and the probe becomes "C:\Work\<guid>.txt".
				if (!workingDir.EndsWith("\\"))
					workingDir += "\\";
				var dir = new DirectoryInfo(workingDir);
				// If the chosen folder no longer exists, the selection is dropped without a
				// message.
				if (dir.Exists)
				{
					// Write probe: the directory is stored and the statistics flag set only if
					// creating and deleting a uniquely named file both succeed; any exception
					// keeps the previous directory and shows a message.
					try
					{
						string tempFile = String.Format("{0}{1}.txt", workingDir, Guid.NewGuid());
						using (File.CreateText(tempFile)) { }
						File.Delete(tempFile);
						ViewModel.UserWorkingDirectory = workingDir;
						ApplicationStatistics.Editor.UIWorkingDirChanged = true;
					}
					catch
					{
						System.Windows.MessageBox.Show(Translator.GetString("Preferences_UnreachableWorkingDir"));
					}
				}
			}
		}

		private void SavedAccountDeleteAllLink_MouseDown(object sender, RoutedEventArgs e)
		{
			if (MessageBox.Show(Translator.GetString("Preferences_RemoveAllAccountsConfirmDescription"),
				Translator.GetString("Preferences_RemoveAllAccountsConfirmTitle"),
				MessageBoxButton.YesNo,
				MessageBoxImage.Warning) == MessageBoxResult.Yes)
			{
				ConfigurationManager.ClearUserAllSecuredEntries(UserEntryScopes.User);
				if (ViewModel != null)
					ViewModel.SavedAccounts.Clear();
			}
		}

		private void SavedAccountDeleteLink_MouseDown(object sender, RoutedEventArgs e)
		{
			if (ViewModel == null)
				return;
			FrameworkElement fe = sender as FrameworkElement;
			if (fe == null)
				return;
			// The clicked element inherits the list item as its DataContext; elements bound to
			// anything else are ignored.
			var account = fe.DataContext as UserPreferencesBoxVM.PrefSavedAccountVM;
			if (account == null)
				return;
			// The localized format string receives the login as {0} and the service name as {1}.
			if (MessageBox.Show(String.Format(Translator.GetString("Preferences_RemoveAccountConfirmDescription"), account.Login, account.ServiceName),
				Translator.GetString("Preferences_RemoveAccountConfirmTitle"),
				MessageBoxButton.YesNo,
				MessageBoxImage.Warning) == MessageBoxResult.Yes)
			{
				ViewModel.RemoveAccount(account);
			}
		}

		private void PrivacyLink_MouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
		{
			CooltweakProxy proxy = ConfigurationManager.GetCooltweakProxy();
			System.Diagnostics.Process.Start(proxy.GetWebPrivacyUrl());
		}

		private void EulaLink_MouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
		{
			// The EULA file is chosen by the current thread's UI culture.
			string eulaFilePath = ConfigurationManager.Current.Application.GetEulaFilePath(System.Threading.Thread.CurrentThread.CurrentUICulture);
			System.Diagnostics.Process.Start(eulaFilePath);
		}

		private void GetLocalizedPackageList_MouseUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
		{
			if (ViewModel == null)
				return;
			ViewModel.LoadLocalizedPackageListAsync();
		}

		private void CloseLocalizedPackageList_MouseUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
		{
			if (ViewModel == null)
				return;
			// Emptying the loaded list before closing the panel means the next open shows only
			// what LoadLocalizedPackageListAsync fetches again.
			ViewModel.AdditionalPackages.Clear();
			ViewModel.IsLocalizedPackPanelOpen = false;
		}

		private void InstallLocalizedPackage_MouseUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
		{
			if (ViewModel == null)
				return;
			FrameworkElement fe = sender as FrameworkElement;
			if (fe == null)
				return;
			var package = fe.DataContext as UserPreferencesBoxVM.LocalizedPackageVM;
			if (package == null)
				return;
			ViewModel.InstallLocalizedPackage(package);
		}
	}
}
