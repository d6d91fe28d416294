/*
 * Code-behind for the live settings window, a stepped wizard driven by LiveSettingsWindowVM.
 * Assigning ViewModel unhooks the old view model's events and hooks the new one's, so only the
 * current DataContext can raise dialog requests here. Help content is shown in a separate
 * HelpWindow whose view model this class fills in and centers over the window, and links clicked
 * inside it go back through the application host. A dialog request puts the view model in modal
 * mode until a button of that dialog is clicked. Saving from this window is refused with an
 * exception.
 */
namespace Ixviro.Cooltweak.Editor.Windows
{
	using Ixviro.Cooltweak.Editor.Controls;
	using Ixviro.Cooltweak.Editor.Controls.Dialogs;
	using Ixviro.Cooltweak.Editor.ViewModels;
	using System;
	using System.Windows;
	using System.Text;
	using Ixviro.Cooltweak.Configuration;
	using Ixviro.Cooltweak.Configuration.LanguageResources;
   using Ixviro.Core.Utils;
   using System.Windows.Controls;
   using System.Windows.Threading;

	/// <summary>
	/// Logique d'interaction pour LiveSettingsWindow.xaml
	/// </summary>
	public partial class LiveSettingsWindow : Window, IEditorWindow, IHelpPanelHost
	{
		/// <summary>
		/// Created with the window and reused for every help request; its Owner is set only once
		/// the window has loaded.
		/// </summary>
		private HelpWindow HelpBox = new HelpWindow();


		#region Public properties
		public LiveSettingsWindowVM ViewModel
		{
			get
			{
				return DataContext as LiveSettingsWindowVM;
			}

			set
			{
				// Must run before DataContext changes, because the getter reads DataContext; after
				// the assignment it returns the new value.
				UnbindViewmodel(ViewModel);

				DataContext = value;

				BindViewmodel(ViewModel);
			}
		}

		public IEditorWindowVM EditorViewModel
		{
			get { return ViewModel; }
		}

        public ColorPickerBox ColorPicker
        {
            get { return this.ModalColorPicker; }
        }

        public FontPickerBox FontPicker
        {
            get { return this.ModalFontPicker; }
        }

        public TweakPickerBox TweakPicker
        {
            get { return this.ModalTweakPicker; }
        }

        public UserPreferencesBox UserPreferences
        {
            get { return this.ModalUserPreferences; }
        }

        public NetworkCheckerBox NetworkChecker
        {
            get { return null; }
        }

		public Window PhysicalWindow
		{
			get { return this; }
		}
		#endregion


		#region Constructors
		public LiveSettingsWindow()
		{
         // InitializeComponent runs under an application-wide lock, so this window's XAML load
         // does not overlap with other loads that take the same lock.
         lock (App.LockAppLoadComponent)
         {
            InitializeComponent();
         }

         HelpBox.ViewModel.InternalLinkRequest += new EventHandler<EventArgs<string>>(HelpBox_InternalLinkRequest);
		}
		#endregion


		#region IEditorWindow Membres
		public void SaveChanges()
		{
         // Saving user configuration is not allowed from the live window; any caller reaching this
         // gets an InvalidOperationException with this code.
         throw new Core.Exceptions.InvalidOperationException("LiveSettingsWindow_00001", "Il est interdit de sauvegarder la configuration de l'utilisateur depuis la fenêtre live.");
		}
		#endregion


		#region Public instance methods

      /// <summary>
      /// Affiche une info-bulle en surimpression de la fenêtre courante.
      /// </summary>
      /// <param name="vm">Modèle de vue de l'info-bulle.</param>
      public void ShowHint(HintControlVM vm)
      {
         // The hint manager is shared, so its containers are pointed at this window before each
         // tooltip is shown.
         HintManager.Current.TooltipContainer = this.HintContainer;
         HintManager.Current.MainContainer = this;
         HintManager.Current.ShowTooltip(new HintControl(vm));
      }


      public void ShowQuickStartTour(bool isFirstDisplay, bool isUpdate, bool noTour)
		{
		}

		public void UpdateCulture(System.Globalization.CultureInfo culture)
		{
		}
		#endregion


		#region Event processing
		private void BindViewmodel(LiveSettingsWindowVM vm)
		{
			if(vm == null)
				return;

			vm.Cancel += new EventHandler(Viewmodel_Cancel);
			vm.CommandLoaded += new EventHandler<EventArgs<CommandInfo>>(Viewmodel_CommandLoaded);
			vm.Change += new EventHandler(Viewmodel_Change);
         vm.DialogRequest += new EventHandler<EventArgs<UserMessageBoxVM>>(Viewmodel_DialogRequest);
			vm.Validate += new EventHandler<EventArgs<CommandInfo>>(Viewmodel_Validate);
		}

		private void UnbindViewmodel(LiveSettingsWindowVM vm)
		{
			if(vm == null)
				return;
			
			vm.Cancel -= new EventHandler(Viewmodel_Cancel);
			vm.CommandLoaded -= new EventHandler<EventArgs<CommandInfo>>(Viewmodel_CommandLoaded);
			vm.Change -= new EventHandler(Viewmodel_Change);
         vm.DialogRequest -= new EventHandler<EventArgs<UserMessageBoxVM>>(Viewmodel_DialogRequest);
			vm.Validate -= new EventHandler<EventArgs<CommandInfo>>(Viewmodel_Validate);
		}


        public void ShowHelpPanel(System.Windows.UIElement control, string html, int width, int height)
		{
            string output = System.Text.Encoding.UTF8.GetString(System.Text.Encoding.UTF8.GetBytes(html));

            // Width and height are stored before positioning, because the centering below reads
            // them back from the view model.
            HelpBox.ViewModel.IsVisible = true;
            HelpBox.ViewModel.Html = output;
            HelpBox.ViewModel.Width = width;
            HelpBox.ViewModel.Height = height;

			if(control != null)
			{
				// Screen position of the window's top-left corner; the panel is centered on the
				// window whatever control asked for it, and keeps its previous X and Y when
				// control is null.
				Point p = PointToScreen(new Point(0, 0));

                // Example: window at screen X 100 with ActualWidth 800 and a panel width of 400
                // gives 100 + round(200) = 300. A panel wider than the window gets an X left of
                // the window.
                double x = p.X + Math.Round((ActualWidth - HelpBox.ViewModel.Width) / 2);

                double y = p.Y + Math.Round((ActualHeight - HelpBox.ViewModel.Height) / 2);

                HelpBox.ViewModel.X = x;
                HelpBox.ViewModel.Y = y;
			}
	    }

		/// <summary>
		/// Zeroing size and position means a later ShowHelpPanel call with a null control leaves
		/// the panel at 0,0.
		/// </summary>
		public void HideHelpPanel()
		{
            HelpBox.ViewModel.IsVisible = false;
            HelpBox.ViewModel.Width = 0;
            HelpBox.ViewModel.Height = 0;
            HelpBox.ViewModel.X = 0;
            HelpBox.ViewModel.Y = 0;
		}

      /// <summary>
      /// A link clicked inside the help content is reopened through the host application with no
      /// anchor control.
      /// </summary>
      private void HelpBox_InternalLinkRequest(object sender, EventArgs<string> e)
      {
         IHostApplication application = App.Current as IHostApplication;

         if (application != null && e != null && !string.IsNullOrEmpty(e.Value))
         {
            application.ShowHelpPanel(null, e.Value);
         }
      }

		private void Window_Loaded(object sender, RoutedEventArgs e)
		{
			IHostApplication application = App.Current as IHostApplication;

			if(application != null)
			{
				application.OnApplicationLoaded();
			}

         // Owning makes the help window stay above this window and close with it.
         HelpBox.Owner = this;
		}

		private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
		{
            // When a nonzero exit code has been set, the window closes without confirmation and
            // without calling OnCancel.
            if (Environment.ExitCode != 0)
				return;
			
			// Confirmation is asked only once the wizard has left step 0; answering No, the
			// default button, cancels the close.
			if((ViewModel != null) && (ViewModel.SelectedStep != 0))
			{
				if(MessageBox.Show(
					Translator.GetString("LiveWindow_QuitConfirmMessage"),
					Translator.GetString("LiveWindow_QuitConfirmTitle"),
					MessageBoxButton.YesNo,
					MessageBoxImage.Question,
					MessageBoxResult.No) == MessageBoxResult.No)
				{
					e.Cancel = true;

					return;
				}
			}

			ViewModel.OnCancel(); 
		}

		private void NextButtonOperators_Click(object sender, RoutedEventArgs e)
		{
			if(ViewModel == null)
				return;

			ViewModel.GotoNextStep();
		}

		private void PreviousButtonOutputOptions_Click(object sender, RoutedEventArgs e)
		{
			if(ViewModel == null)
				return;

			ViewModel.GotoPreviousStep();
		}

		private void NextButtonOutputOptions_Click(object sender, RoutedEventArgs e)
		{
			if(ViewModel == null)
				return;

			ViewModel.GotoNextStep();
		}

        private void Viewmodel_Validate(object sender, EventArgs<CommandInfo> e)
        {
        }

        private void Viewmodel_DialogRequest(object sender, EventArgs<UserMessageBoxVM> e)
        {
            // Both flags stay set until ModalDialog_ButtonClick resets them.
            ViewModel.IsInModalMode = true;
            ViewModel.IsModalDialogVisible = true;

            ModalDialog.ViewModel = e.Value;
            // The handler removes itself on the first click, so each requested dialog ends modal
            // mode once.
            ModalDialog.ViewModel.ButtonClick += new EventHandler<EventArgs<UserMessageBoxVM.ButtonClickInfo>>(ModalDialog_ButtonClick);
        }

        private void Viewmodel_CommandLoaded(object sender, EventArgs<CommandInfo> e)
        {
        }

        private void Viewmodel_Change(object sender, EventArgs e)
        {
        }

        private void Viewmodel_Cancel(object sender, EventArgs e)
        {
        }

        private void ModalDialog_ButtonClick(object sender, EventArgs<UserMessageBoxVM.ButtonClickInfo> e)
        {
            ViewModel.IsInModalMode = false;
            ViewModel.IsModalDialogVisible = false;
            ModalDialog.ViewModel.ButtonClick -= new EventHandler<EventArgs<UserMessageBoxVM.ButtonClickInfo>>(ModalDialog_ButtonClick);
        }

		private void ButProblemReport_Click(object sender, RoutedEventArgs e)
		{
			// ShowDialog blocks until the feedback window closes, so modal mode covers exactly its
			// lifetime.
			ViewModel.IsInModalMode = true;

			FeedbackWindow w = new FeedbackWindow();
			w.Owner = this;
			w.ViewModel.UIWindow = Web.Social.CoolTweak.CooltweakProxy.FeedbackReportRequestData.UIWindows.EditorControlWindow;
			w.ShowDialog();

			ViewModel.IsInModalMode = false;
		}
		#endregion
    }
}
