/*
 * Login panel code-behind that connects a MainVM to two child login controls and passes user
 * clicks on saved accounts back to it. Setting ViewModel detaches from the old model, swaps
 * DataContext, then attaches to the new one. Mouse handlers read the clicked element's DataContext
 * to find which saved account or action was chosen, then call into the model.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Ixviro.Cooltweak.Configuration;
using Ixviro.Cooltweak.Editor.ViewModels;
using Ixviro.Web.Social.CoolTweak;

namespace Ixviro.Cooltweak.Editor.Controls.Login
{
	public partial class Main : UserControl
	{
		#region [====== Init ======]
		public MainVM ViewModel
		{
			get { return DataContext as MainVM; }
			set
			{
				// Unload runs while DataContext still holds the old model so its event is
				// unsubscribed; Load runs after so the new model is subscribed.
				Unload();
				DataContext = value;
				Load();
			}
		}

		public Main()
		{
			InitializeComponent();
		}
		#endregion

		#region [====== Load / Unload ======]
		private void Load()
		{
			if (ViewModel == null)
				return;

			ViewModel.ChangeBrowserVisibilityRequest +=
				ViewModel_ChangeBrowserVisibilityRequest;

			// Because of the as casts, at most one child gets a non-null model, e.g. a
			// WebBrowserLoginVM leaves RequestLogin with null.
			BrowserLogin.ViewModel =
				ViewModel.ServiceLogin as WebBrowserLoginVM;

			RequestLogin.ViewModel =
				ViewModel.ServiceLogin as WebRequestLoginVM;
		}

		private void Unload()
		{
			if (ViewModel == null)
				return;

			ViewModel.ChangeBrowserVisibilityRequest -=
				ViewModel_ChangeBrowserVisibilityRequest;

			BrowserLogin.ViewModel = null;
			RequestLogin.ViewModel = null;
		}
		#endregion

		#region [====== : ViewModel Events ======]
		void ViewModel_ChangeBrowserVisibilityRequest(object sender, Core.Utils.EventArgs<bool> e)
		{
			// Hidden keeps the box's layout space, unlike Collapsed.
			LoginBox.Visibility = e.Value ? Visibility.Visible : Visibility.Hidden;
		}
		#endregion

		private void ButtonWheel_Click(object sender, RoutedEventArgs e)
		{
			var button = sender as Button;
			button.ContextMenu.PlacementTarget = button;
			button.ContextMenu.Placement = System.Windows.Controls.Primitives.PlacementMode.Right;
			button.ContextMenu.IsOpen = true;

			// Marks the click handled so it does not keep routing to parent elements.
			e.Handled = true;
		}

		private void ActionItem_MouseUp(object sender, MouseButtonEventArgs e)
		{
			var vm = ((FrameworkElement)sender).DataContext as SavedAccountActionVM;

			if (vm == null)
				return;

			ViewModel.HandleAccountEntryAction(vm);
		}

		private void AccountListItem_MouseUp(object sender, MouseButtonEventArgs e)
		{
			if (ViewModel == null)
				return;

			var entry = ((FrameworkElement)sender).DataContext as SavedAccountVM;

			if (entry == null)
				return;

			object browser = null;
			// Only WebBrowser authentication passes the embedded browser; every other type passes
			// null.
			switch (ViewModel.ServiceLogin.AuthenticationType)
			{
				case LoginBaseVM.AuthenticationTypes.WebBrowser:
					browser = BrowserLogin.Browser;
					break;
			}

			// Flags the latest statistics workflow, if any, as a one-click connect before
			// authenticating.
			var report = ApplicationStatistics.Engine.Workflows.LastOrDefault();
			if (report != null)
				report.ServiceIsOneClickConnect = true;

			ViewModel.ServiceLogin.AuthenticateWithCredential(ViewModel.GetAccountEntry(entry.Login), browser);
		}

		private void PolicyLink_MouseDown(object sender, MouseButtonEventArgs e)
		{
			var proxy = ConfigurationManager.GetCooltweakProxy();
			Process.Start(proxy.GetWebPrivacyUrl());
		}

		private void ButDeleteSavedAccount_MouseDown(object sender, MouseButtonEventArgs e)
		{
			if (ViewModel == null)
				return;

			var entry = ((FrameworkElement)sender).DataContext as SavedAccountVM;
			
			if (entry == null)
				return;

			ViewModel.RemoveAccountEntry(entry.Login);

			// Reloads the list so the removed account disappears from the view.
			ViewModel.ReloadSavedAccountList();
		}
	}
}
