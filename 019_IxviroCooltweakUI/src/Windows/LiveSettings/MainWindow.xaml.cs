/*
 * This is the code-behind for a live-settings wizard window. It forwards wizard navigation and
 * close requests to its MainWindowVM and shows modal dialogs that the view model asks for. It also
 * positions a shared HTML help panel. Swapping the view model goes through the ViewModel setter,
 * which moves the window's event subscriptions from the old view model to the new one. Modal state
 * is tracked in pairs: each opening sets IsInModalMode and the matching close clears it.
 */
using System;
using System.ComponentModel;
using System.Text;
using System.Windows;
using System.Windows.Resources;
using Forms = System.Windows.Forms;

using Ixviro.Cooltweak.Common;
using Ixviro.Cooltweak.Configuration;
using Ixviro.Cooltweak.UI.Controls;
using Ixviro.Cooltweak.UI.Features;
using Ixviro.Core;
using Ixviro.Core.Data;
using Ixviro.Media;
using Ixviro.Web.Social;

namespace Ixviro.Cooltweak.UI.Windows.LiveSettings
{
    public partial class MainWindow : IEditorWindow, IHelpPanelHost
    {
        #region Fields

        /// <summary>
        /// A single help window is reused for the whole life of this window; its view model holds
        /// the visibility, HTML and geometry that the help-panel methods change.
        /// </summary>
        private HelpWindow HelpBox = new HelpWindow();

        #endregion

        #region Properties

        public MainWindowVM ViewModel
        {
            get { return DataContext as MainWindowVM; }
            // The old view model is unbound before DataContext changes, so it can no longer raise
            // events into this window. The new one is bound afterwards, so handlers are never
            // attached twice. A DataContext that is not a MainWindowVM reads back as null here.
            set
            {
                UnbindViewmodel(ViewModel);
                DataContext = value;
                BindViewmodel(ViewModel);
            }
        }

        public IEditorWindowVM EditorViewModel { get { return ViewModel; } }

        public Controls.Dialogs.ColorPickerBox ColorPicker { get { return ModalColorPicker; } }
        public Controls.Dialogs.FontPickerBox FontPicker { get { return ModalFontPicker; } }
        public Controls.Dialogs.TweakPickerBox TweakPicker { get { return ModalTweakPicker; } }
        public Controls.Dialogs.UserPreferencesBox UserPreferences { get { return ModalUserPreferences; } }
        public Controls.Dialogs.NetworkCheckerBox NetworkChecker { get { return null; } }

        public Window PhysicalWindow { get { return this; } }

        #endregion

        #region Constructors

        public MainWindow()
        {
            // InitializeComponent runs under the application's shared initializer lock, and a
            // performance trace is timed around it.
            lock (Common.ApplicationBase.AppInitializerSyncLock)
            {
                var pft = Configuration.Tracer.StartPerfTrace("LIVESETTINGS-UI-MAINWINDOW-CTR");
                InitializeComponent();
                Configuration.Tracer.TracePerf(pft);
            }
            // The help window's internal links are routed through the host application instead of
            // being handled inside the help box.
            HelpBox.ViewModel.InternalLinkRequest += HelpBox_InternalLinkRequest;
        }

        #endregion

        #region Methods

        public void SaveChanges()
        {
            throw new Core.Exceptions.InvalidOperationException("TODO-546-663", "Not used by Cooltweak Real Estate Software!!!");
        }

        public void ShowHint(Controls.HintControlVM vm)
        {
            Features.HintManager.Current.TooltipContainer = HintContainer;
            Features.HintManager.Current.MainContainer = this;
            Features.HintManager.Current.ShowTooltip(new Controls.HintControl(vm));
        }

        public void ShowQuickStartTour(bool isFirstDisplay, bool isUpdate, bool noTour, Ixviro.Core.Data.ShortVersionInfo previousVersion)
        {
        }

        public void UpdateCulture(System.Globalization.CultureInfo culture)
        {
        }

        private void BindViewmodel(MainWindowVM vm)
        {
            if (vm != null)
            {
                vm.Cancel += Viewmodel_Cancel;
                vm.CommandLoaded += Viewmodel_CommandLoaded;
                vm.Validate += Viewmodel_Validate;
                vm.Change += Viewmodel_Change;
                vm.DialogRequest += Viewmodel_DialogRequest;
            }
        }

        private void UnbindViewmodel(MainWindowVM vm)
        {
            if (vm != null)
            {
                vm.Cancel -= Viewmodel_Cancel;
                vm.CommandLoaded -= Viewmodel_CommandLoaded;
                vm.Validate -= Viewmodel_Validate;
                vm.Change -= Viewmodel_Change;
                vm.DialogRequest -= Viewmodel_DialogRequest;
            }
        }

        /// <summary>
        /// The panel is centred on this window only when control is non-null; with null, X and Y
        /// keep whatever values they had before. For example, a window whose top-left is at screen
        /// point (100,50) and is 1000 wide gets a 400-wide panel at x = 100 + round(600/2) = 400.
        /// </summary>
        public void ShowHelpPanel(UIElement control, string html, int width = 400, int height = 300)
        {
            // Round-tripping through UTF-8 leaves normal text unchanged, but unpaired surrogate
            // characters come back as the replacement character.
            var enc = Encoding.UTF8;
            string s = enc.GetString(enc.GetBytes(html));

            HelpBox.ViewModel.IsVisible = true;
            HelpBox.ViewModel.Html = s;
            HelpBox.ViewModel.Width = width;
            HelpBox.ViewModel.Height = height;

            if (control != null)
            {
                // The window's top-left corner is converted to screen coordinates, so X and Y are
                // absolute screen positions.
                var mpos = PointToScreen(new Point(0, 0));
                var x = mpos.X + Math.Round((ActualWidth - HelpBox.ViewModel.Width) / 2);
                var y = mpos.Y + Math.Round((ActualHeight - HelpBox.ViewModel.Height) / 2);

                HelpBox.ViewModel.X = x;
                HelpBox.ViewModel.Y = y;
            }
        }

        /// <summary>
        /// Visibility and all geometry are reset to zero, so the next ShowHelpPanel call without a
        /// control starts from (0,0).
        /// </summary>
        public void HideHelpPanel()
        {
            HelpBox.ViewModel.IsVisible = false;
            HelpBox.ViewModel.X = 0;
            HelpBox.ViewModel.Y = 0;
            HelpBox.ViewModel.Width = 0;
            HelpBox.ViewModel.Height = 0;
        }

        #endregion

        #region EventHandlers

        private void HelpBox_InternalLinkRequest(object sender, Core.Utils.EventArgs<string> e)
        {
            var app = System.Windows.Application.Current as IHostApplication;
            // The link target is shown through the application's help panel with no anchor
            // control, so no centring is applied.
            if (e != null && !string.IsNullOrEmpty(e.Value) && app != null)
                app.ShowHelpPanel(null, e.Value);
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            var app = System.Windows.Application.Current as IHostApplication;
            if (app != null)
                app.OnApplicationLoaded();
            // The help window's owner is set only once this window has loaded.
            HelpBox.Owner = this;
        }

        private void Window_Closing(object sender, CancelEventArgs e)
        {
            // A nonzero process exit code skips both the confirmation and OnCancel, so the window
            // closes without asking.
            if (Environment.ExitCode == 0)
            {
                if (ViewModel != null)
                {
                    // Leaving before the workflow ends (step None) needs a Yes; No is the default answer and
                    // keeps the window open.
                    if (ViewModel.SelectedStep != MainWindowVM.Steps.None)
                    {
                        if (MessageBox.Show(Translator.GetString("COOLTWEAKLIVE-CANCEL-QUESTION"), Translator.GetString("GENERIC-QUESTION"), MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No) == MessageBoxResult.No)
                        {
                            e.Cancel = true;
                            return;
                        }
                    }
                    // This is reached when the workflow is at step None or the user answered Yes.
                    ViewModel.OnCancel();
                }
            }
        }

        /// <summary>
        /// Both "next" buttons and the "previous" button do nothing when no view model is set.
        /// </summary>
        private void NextButtonOperators_Click(object sender, RoutedEventArgs e)
        {
            if (ViewModel == null) return;
            ViewModel.GotoNextStep();
        }

        private void PreviousButtonOutputOptions_Click(object sender, RoutedEventArgs e)
        {
            if (ViewModel == null) return;
            ViewModel.GotoPreviousStep();
        }

        private void NextButtonOutputOptions_Click(object sender, RoutedEventArgs e)
        {
            if (ViewModel == null) return;
            ViewModel.GotoNextStep();
        }

        private void Viewmodel_Validate(object sender, Core.Utils.EventArgs<Ixviro.Cooltweak.Configuration.CommandInfo> e)
        {
        }

        /// <summary>
        /// The dialog's button-click handler is attached here and detached in
        /// ModalDialog_ButtonClick, so each request gets one click handler that clears the modal
        /// flags.
        /// </summary>
        private void Viewmodel_DialogRequest(object sender, Core.Utils.EventArgs<Controls.Dialogs.UserMessageBoxVM> e)
        {
            ViewModel.IsInModalMode = true;
            {
                ModalDialog.ViewModel = e.Value;
                ModalDialog.ViewModel.ButtonClick += ModalDialog_ButtonClick;
                ViewModel.IsModalDialogVisible = true;
            }
        }

        private void Viewmodel_CommandLoaded(object sender, Core.Utils.EventArgs<CommandInfo> e)
        {
        }

        private void Viewmodel_Change(object sender, EventArgs e)
        {
        }

        private void Viewmodel_Cancel(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// This reverses Viewmodel_DialogRequest: it clears the modal flags and then unsubscribes,
        /// so a later dialog view model is not handled twice.
        /// </summary>
        private void ModalDialog_ButtonClick(object sender, Core.Utils.EventArgs<Controls.Dialogs.UserMessageBoxVM.ButtonClickInfo> e)
        {
            ViewModel.IsInModalMode = false;

            {
                ViewModel.IsModalDialogVisible = false;
            }

            ModalDialog.ViewModel.ButtonClick -= ModalDialog_ButtonClick;
        }

        /// <summary>
        /// ShowDialog blocks until the feedback window closes, so IsInModalMode stays true for
        /// exactly that period.
        /// </summary>
        private void ButProblemReport_Click(object sender, RoutedEventArgs e)
        {
            ViewModel.IsInModalMode = true;

            {
                var fbw = new FeedbackWindow();
                fbw.Owner = this;
                fbw.ViewModel.UIWindow = Web.Requests.FeedbackReportRequestData.UIWindows.MenuLiveEditor;
                fbw.ShowDialog();
            }

            ViewModel.IsInModalMode = false;
        }

        #endregion
    }
}
