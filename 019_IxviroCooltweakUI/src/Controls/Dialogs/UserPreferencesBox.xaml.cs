/*
 * Code-behind for a preferences dialog control whose view model lives in its DataContext. It turns
 * button clicks and link presses into view model changes, Yes/No confirmations, shell launches and
 * usage statistics updates. The host learns the outcome through the Validate and Cancel events,
 * which are raised by the OK and Cancel buttons. Setting ViewModel moves the subscription to the
 * view model's "save credentials unchecked with saved accounts" event from the old instance to the
 * new one. As a result, only the current view model can trigger the delete-all-accounts prompt.
 */
using Ixviro.Cooltweak.Web;
using Ixviro.Cooltweak.Web.Requests.V3;
using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using System.Windows;
using System.Windows.Input;
using System.Windows.Controls;
using Ixviro.Cooltweak.Common;
using Ixviro.Cooltweak.Configuration;
using Ixviro.Wpf;
using Ixviro.Core.Utils;
using Microsoft.Win32;

namespace Ixviro.Cooltweak.UI.Controls.Dialogs
{
    public partial class UserPreferencesBox : UserControl
    {
        #region Events

        /// <summary>
        /// Carries the current view model so a handler can read the chosen preferences; only the OK
        /// button raises it.
        /// </summary>
        public event EventHandler<EventArgs<UserPreferencesBoxVM>> Validate;
        protected void OnValidate()
        {
            if (Validate != null)
                Validate(this, new EventArgs<UserPreferencesBoxVM>(ViewModel));
        }

        public event EventHandler Cancel;
        protected void OnCancel()
        {
            if (Cancel != null)
                Cancel(this, new EventArgs());
        }

        #endregion Events

        #region Properties

        /// <summary>
        /// The getter yields null whenever DataContext holds anything other than a
        /// UserPreferencesBoxVM, which is why most handlers below test ViewModel before using it.
        /// </summary>
        public UserPreferencesBoxVM ViewModel
        {
            get
            {
                return DataContext as UserPreferencesBoxVM;
            }
            set
            {
                // The old view model is unsubscribed before DataContext is replaced; otherwise a
                // detached view model could still open the delete prompt through this control.
                if (ViewModel != null)
                {
                    ViewModel.SaveCredentialUncheckedWithSavedAccounts -= ViewModel_SaveCredentialUncheckedWithSavedAccounts;
                }

                DataContext = value;

                if (ViewModel != null)
                {
                    ViewModel.SaveCredentialUncheckedWithSavedAccounts += ViewModel_SaveCredentialUncheckedWithSavedAccounts;
                }
            }
        }

        #endregion Properties

        #region Constructors

        public UserPreferencesBox()
        {
            InitializeComponent();
            // Assigning through the property rather than DataContext directly is what attaches the
            // view model event handler.
            ViewModel = new UserPreferencesBoxVM();
        }

        #endregion Constructors

        #region Methods

        /// <summary>
        /// Asks for confirmation; on Yes, every secured entry in the StatsUsageReportAccount scope
        /// is cleared, then the view model's list is emptied so the UI matches. On No nothing
        /// changes. The flow is identical to the delete-all link handler.
        /// </summary>
        void ViewModel_SaveCredentialUncheckedWithSavedAccounts(object sender, EventArgs e)
        {
            if (MessageBox.Show(Translator.GetString((Words.Dialog_Message_Delete_All_Saved_Accounts)),
                    Translator.GetString(Words.Dialog_Title_Delete_All_Saved_Accounts),
                    MessageBoxButton.YesNo, MessageBoxImage.Warning) == MessageBoxResult.Yes)
            {
                ConfigurationManager.ClearUserAllSecuredEntries(UserEntryScopes.StatsUsageReportAccount);

                if (ViewModel != null)
                {
                    ViewModel.SavedAccounts.Clear();
                }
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
            string selectedPath;

            // The dialog opens at the current working directory and lets the user create a folder.
            var folderBrowser = new System.Windows.Forms.FolderBrowserDialog();

            folderBrowser.Description = Translator.GetString(Words.Window_Preferences_Dir_Dialog_Message);
            folderBrowser.SelectedPath = ViewModel.UserWorkingDirectory;
            folderBrowser.ShowNewFolderButton = true;

            if (folderBrowser.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                selectedPath = folderBrowser.SelectedPath;

                // A trailing backslash is ensured because both the stored path and the probe file
                // name below are built by plain concatenation. For example, C:\Work becomes
                // C:\Work\ and the probe becomes C:\Work\test_<guid>.txt.
                if (!selectedPath.EndsWith(@"\"))
                {
                    selectedPath += @"\";
                }

                // If the chosen folder does not exist, nothing happens and no message is shown.
                if (new DirectoryInfo(selectedPath).Exists)
                {
                    // We try to write a file in this directory to be sure that user has write access rights.
                    try
                    {
                        // The GUID makes a clash with an existing file in the folder very
                        // unlikely.
                        string filename = String.Format(@"{0}test_{1}.txt", selectedPath, Guid.NewGuid());

                        using (StreamWriter writer = File.CreateText(filename))
                        {
                        }
                        // The probe is removed straight away. If creating or deleting it throws,
                        // the catch shows the access error, and neither the working directory nor
                        // the statistics are updated.
                        File.Delete(filename);

                        ViewModel.UserWorkingDirectory = selectedPath;

                        // The change is recorded only after the write probe succeeded.
                        ApplicationStatistics.Update<IStatsPreferencesBoxRequestDataV3>(report =>
                        {
                            report.PreferencesBox.IsWorkingDirChanged = true;
                        });
                    }
                    catch
                    {
                        MessageBox.Show(Translator.GetString(Words.Message_Error_Invalid_Folder_Access));
                    }
                }
            }
        }

        /// <summary>
        /// Same confirm-then-clear sequence as the handler for the view model event: secured
        /// entries are cleared first, then the bound list.
        /// </summary>
        private void SavedAccountDeleteAllLink_MouseDown(object sender, RoutedEventArgs e)
        {
            if (MessageBox.Show(Translator.GetString((Words.Dialog_Message_Delete_All_Saved_Accounts)),
                    Translator.GetString(Words.Dialog_Title_Delete_All_Saved_Accounts),
                    MessageBoxButton.YesNo, MessageBoxImage.Warning) == MessageBoxResult.Yes)
            {
                ConfigurationManager.ClearUserAllSecuredEntries(UserEntryScopes.StatsUsageReportAccount);

                if (ViewModel != null)
                {
                    ViewModel.SavedAccounts.Clear();
                }
            }
        }

        /// <summary>
        /// The clicked element's data context identifies the account row. The prompt shows its
        /// login and translated service name, and the actual removal is left to the view model.
        /// </summary>
        private void SavedAccountDeleteLink_MouseDown(object sender, RoutedEventArgs e)
        {
            UserPreferencesBoxVM.PrefSavedAccountVM account;

            if (ViewModel == null)
                return;

            account = sender.GetControlDataContext<UserPreferencesBoxVM.PrefSavedAccountVM>();

            if (account == null)
                return;

            if (MessageBox.Show(String.Format(Translator.GetString((Words.Dialog_Message_Delete_Saved_Account)),
                                              account.UserLogin, Translator.GetString((account.Service))),
                                Translator.GetString(Words.Dialog_Title_Delete_Saved_Account),
                                MessageBoxButton.YesNo, MessageBoxImage.Warning) == MessageBoxResult.Yes)
            {
                ViewModel.RemoveAccount(account);
            }
        }

        private void PrivacyLink_MouseDown(object sender, MouseButtonEventArgs e)
        {
            ApplicationStatistics.ReportData.Application.AddLink("OpenPrivacy");
            // The privacy URL comes from the proxy configuration and is opened through the shell.
            Process.Start(ConfigurationManager.GetCooltweakProxy().GetWebPrivacyUrl());
        }

        private void EulaLink_MouseDown(object sender, MouseButtonEventArgs e)
        {
            ApplicationStatistics.ReportData.Application.AddLink("OpenEula");
            // The EULA file is chosen by the current UI culture and opened with its associated
            // program.
            Process.Start(ConfigurationManager.Current.Application.GetEulaFilePath(Thread.CurrentThread.CurrentUICulture));
        }

        private void Contributor_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            ContributorCardControlVM contributor;

            contributor = sender.GetControlDataContext<ContributorCardControlVM>();

            if (contributor == null)
                return;

            // Only non-empty URLs starting with "http" (so https too) are opened; anything else is
            // ignored without recording a statistic.
            if (String.IsNullOrEmpty(contributor.ProfileUrl))
                return;

            if (!contributor.ProfileUrl.StartsWith(@"http"))
                return;

            // The full name is appended with no separator to form the link name that is recorded.
            ApplicationStatistics.ReportData.Application.AddLink(String.Format("OpenContributor{0}", contributor.FullName));

            // A launch failure is swallowed; the link statistic has already been recorded at this
            // point.
            try
            {
                Process.Start(contributor.ProfileUrl);
            }
            catch
            {
            }
        }

        private void Contributor_MouseEnter(object sender, MouseEventArgs e)
        {
            ContributorCardControlVM contributor;

            contributor = sender.GetControlDataContext<ContributorCardControlVM>();

            if (contributor == null)
                return;

            // Hovering a contributor card sets IsInitialized on its view model; what that triggers
            // is up to the view model.
            contributor.IsInitialized = true;
        }

        private void GetLocalizedPackageList_MouseUp(object sender, MouseButtonEventArgs e)
        {
            if (ViewModel == null)
                return;

            // The flag is recorded before loading starts. The load call is not awaited, so this
            // handler returns at once.
            ApplicationStatistics.Update<IStatsPreferencesBoxRequestDataV3>(report =>
            {
                report.PreferencesBox.IsLocalizedPackageListLoaded = true;
            });

            ViewModel.LoadLocalizedPackageListAsync();
        }

        private void CloseLocalizedPackageList_MouseUp(object sender, MouseButtonEventArgs e)
        {
            if (ViewModel == null)
                return;

            // Empties the loaded package list before hiding the panel.
            ViewModel.AdditionalPackages.Clear();
            ViewModel.IsLocalizedPackPanelOpen = false;
        }

        private void InstallLocalizedPackage_MouseUp(object sender, MouseButtonEventArgs e)
        {
            UserPreferencesBoxVM.LocalizedPackageVM package;

            if (ViewModel == null)
                return;

            package = sender.GetControlDataContext<UserPreferencesBoxVM.LocalizedPackageVM>();

            if (package == null)
                return;

            ApplicationStatistics.Update<IStatsPreferencesBoxRequestDataV3>(report =>
            {
                // The install is recorded with the package culture before the view model performs
                // the installation.
                report.PreferencesBox.AddLocalizedPackageInstall(package.Culture);
            });

            ViewModel.InstallLocalizedPackage(package);
        }

        #endregion Methods
    }
}
