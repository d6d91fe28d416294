/*
 * Runs an interactive publishing workflow inside a window. A workflow view model is attached once,
 * through the constructor or SetWorkflow, which subscribes to its completion, error and dialog
 * events and gives each workflow item to the child control that matches its step. Dialog and error
 * requests become a message box view model shown in the modal dialog control, and the button the
 * user picks is passed back to the workflow. On completion everything is unbound and the window
 * either shuts the application down or closes as a dialog. The window also hosts a help popup
 * centered over itself.
 */
#region using

using System;

using Ixviro.Core.Exceptions;
using Ixviro.Core.Utils;
using Ixviro.Cooltweak.Editor.Controls.Dialogs;
using Ixviro.Cooltweak.Editor.Controls.Publishing;
using Ixviro.Cooltweak.Editor.ViewModels;
using Ixviro.Messaging;
using Ixviro.Web.Social.CoolTweak.CooltweakProxy;
using Ixviro.Wpf;
using Ixviro.Cooltweak.Editor.Controls.Login;
using System.Windows;
using System.Collections.Generic;
using System.Linq;

#endregion

namespace Ixviro.Cooltweak.Editor.Windows
{
    public partial class WorkflowWindow : Window, IHelpPanelHost
    {
        #region tools

        /// <summary>
        /// Created with the window, but its Owner is only set in Window_Loaded, because WPF refuses
        /// an owner window that has not been shown yet.
        /// </summary>
        private HelpWindow HelpBox = new HelpWindow();

        #endregion

        #region variables

        private bool isStarted;

        #endregion

        #region properties

        /// <summary>
        /// Set only through SetWorkflow and cleared by UnbindWorkflow; the closing and dialog
        /// handlers read it, so it is null before a workflow is attached and after completion.
        /// </summary>
        protected InteractiveWorkflowVM Workflow
        {
            get;
            private set;
        }

        #endregion

        #region constructors

        public WorkflowWindow()
        {
            InitializeComponent();

            // Links clicked inside the help popup are routed to HelpBox_InternalLinkRequest for
            // the whole life of the window.
            HelpBox.ViewModel.InternalLinkRequest += HelpBox_InternalLinkRequest;
        }

        public WorkflowWindow(InteractiveWorkflowVM workflow)
            : this()
        {
            SetWorkflow(workflow);
        }

        #endregion

        #region public

        /// <summary>
        /// The existing-workflow check runs first, so a second call throws even when the argument
        /// is null. Once UnbindWorkflow has cleared the property after completion, a new workflow
        /// can be attached again.
        /// </summary>
        public void SetWorkflow(InteractiveWorkflowVM workflow)
        {
            if (Workflow != null)
            {
                throw new InvalidArgumentException("WorkflowWindow_00004", "Un autre workflow est déjà défini");
            }

            if (workflow == null)
            {
                throw new InvalidArgumentException("WorkflowWindow_00001", "Aucun workflow n'a été transmis");
            }

            Workflow = workflow;

            BindWorkflow();
        }

        /// <summary>
        /// Throws if no workflow has been attached, so SetWorkflow or the workflow constructor must
        /// come first; the workflow's own Start begins the steps.
        /// </summary>
        public void Start()
        {
            if (isStarted)
            {
                throw new InvalidArgumentException("WorkflowWindow_00002", "Le workflow est déjà démarré");
            }

            if (Workflow == null)
            {
                throw new InvalidArgumentException("WorkflowWindow_00003", "Aucun workflow n'a été défini");
            }

            Workflow.Start();
        }

        #endregion

        #region private

        /// <summary>
        /// Events are hooked before the DataContext is set and the items are spread to their
        /// controls.
        /// </summary>
        private void BindWorkflow()
        {
            Workflow.Completed += Workflow_Completed;
            Workflow.Error += Workflow_Error;
            Workflow.DialogRequest += Workflow_ModalDialogRequest;

            DataContext = Workflow;

            // Each item goes to the child control named for its step. The as cast gives that
            // control null when the item's type does not match the step, and if two items share a
            // step the later one wins. A step with no case stops binding with an exception, after
            // the events and DataContext are already set.
            foreach (WorkflowItemBaseVM windowItem in Workflow.Items)
            {
                switch (windowItem.WorkflowStep)
                {
                    case WorkflowItemBaseVM.WorkflowSteps.Authentication:
                        LoginBox.ViewModel = windowItem as Controls.Login.MainVM;
                        break;

                    case WorkflowItemBaseVM.WorkflowSteps.CheckSettings:
                        SettingsChecker.ViewModel = windowItem as Controls.Publishing.CheckSettingsVM;
                        break;

                    case WorkflowItemBaseVM.WorkflowSteps.ChooseAlbum:
                        AlbumPicker.ViewModel = windowItem as Controls.Publishing.ChooseAlbumVM;
                        break;

                    case WorkflowItemBaseVM.WorkflowSteps.OrganizeDocuments:
                        DocOrganizer.ViewModel = windowItem as Controls.Publishing.OrganizeDocumentsVM;
                        break;

                    case WorkflowItemBaseVM.WorkflowSteps.ShowBatchProgress:
                        BatchProgress.ViewModel = windowItem as Controls.Publishing.ShowBatchProgressVM;
                        break;

                    case WorkflowItemBaseVM.WorkflowSteps.ProcessSummary:
                        FinalSummary.ViewModel = windowItem as Controls.Publishing.ProcessSummaryVM;
                        break;

                    default:
                        throw new Exception("Aucun composant bindé avec le type " + windowItem.WorkflowStep);
                }
            }
        }

        /// <summary>
        /// Undoes BindWorkflow: handlers are removed so the old workflow no longer calls back into
        /// this window, every child control loses its view model, and Workflow becomes null.
        /// Window_Closing then sees null and skips its confirmation.
        /// </summary>
        private void UnbindWorkflow()
        {
            //
            // désinscription aux events
            //

            Workflow.Completed -= Workflow_Completed;
            Workflow.Error -= Workflow_Error;
            Workflow.DialogRequest -= Workflow_ModalDialogRequest;

            LoginBox.ViewModel = null;
            SettingsChecker.ViewModel = null;
            AlbumPicker.ViewModel = null;
            DocOrganizer.ViewModel = null;
            BatchProgress.ViewModel = null;
            FinalSummary.ViewModel = null;

            Workflow = null;

            DataContext = null;
        }

        /// <summary>
        /// Builds a fresh message box view model from the dialog description; the caller decides
        /// whether it is shown modally.
        /// </summary>
        private UserMessageBoxVM GetUserMessageBoxVM(InteractiveWorkflowVM.DialogWindowInfo info)
        {
            UserMessageBoxVM result = new UserMessageBoxVM()
            {
                Title = info.Title,
                Message = info.Description,
                Data = info.Code
            };

            // The cast lets each key/value pair be added as it stands through the collection
            // interface.
            foreach (var button in info.ButtonsLabels)
            {
                ((ICollection<KeyValuePair<UserMessageBoxVM.DialogButtons, string>>)result.ButtonsLabels).Add(button);
            }

            // Expands the flags value into a list, in the enum's declaration order. For example,
            // MessageButtons set to Ok and Cancel adds Ok, then Cancel. None is skipped because
            // anything ANDed with zero equals zero, so it would always match.
            foreach (UserMessageBoxVM.DialogButtons button in Enum.GetValues(typeof(UserMessageBoxVM.DialogButtons)))
            {
                if (button != UserMessageBoxVM.DialogButtons.None)
                {
                    if ((info.MessageButtons & button) == button)
                    {
                        result.Buttons.Add(button);
                    }
                }
            }

            // Same flag expansion for the extra content types, again leaving None out.
            foreach (UserMessageBoxVM.SpecificContents contentType in Enum.GetValues(typeof(UserMessageBoxVM.SpecificContents)))
            {
                if (contentType != UserMessageBoxVM.SpecificContents.None)
                {
                    if ((info.AdditionalContents & contentType) == contentType)
                    {
                        result.AdditionalContents.Add(contentType);
                    }
                }
            }

            // Error dialogs carry the underlying error so the message box can expose it; plain
            // dialog requests leave InternalError unset.
            if (info is InteractiveWorkflowVM.DialogErrorInfo)
            {
                var errorObj = info as InteractiveWorkflowVM.DialogErrorInfo;
                if (errorObj != null)
                {
                    result.InternalError = errorObj.Error;
                }
            }

            // Each built dialog offering Retry counts once in the last workflow's statistics; when
            // no statistics are recorded, LastOrDefault gives null and nothing is counted.
            if ((info.MessageButtons & UserMessageBoxVM.DialogButtons.Retry) == UserMessageBoxVM.DialogButtons.Retry)
            {
                var workflowStatsV2 = Configuration.ApplicationStatistics.Engine.Workflows.LastOrDefault();
                if (workflowStatsV2 != null)
                {
                    workflowStatsV2.WorkflowRetryDialogCount++;
                }
            }

            return result;
        }

        #endregion

        #region event handlers

        /// <summary>
        /// Unbinding comes first so that the Closing event raised by Shutdown or by setting
        /// DialogResult finds no workflow and closes without asking. As the main window it ends the
        /// application; otherwise it was shown with ShowDialog and closes with a true result.
        /// </summary>
        private void Workflow_Completed(object sender, EventArgs e)
        {
            UnbindWorkflow();

            if (Application.Current.MainWindow == this)
            {
                Application.Current.Shutdown();
            }
            else
            {
                DialogResult = true;
            }
        }

        /// <summary>
        /// Receives a DialogErrorInfo, which is also a DialogWindowInfo, so it goes through the
        /// same builder and also gets InternalError.
        /// </summary>
        private void Workflow_Error(object sender, Ixviro.Core.Utils.EventArgs<InteractiveWorkflowVM.DialogErrorInfo> e)
        {
            if (e == null || e.Value == null)
            {
                return;
            }

            UserMessageBoxVM dlgVM = GetUserMessageBoxVM(e.Value);

            // Modal mode and dialog visibility follow the request's IsModal flag.
            Workflow.IsInModalMode = e.Value.IsModal;
            Workflow.IsModalDialogVisible = e.Value.IsModal;

            ModalDialog.ViewModel = dlgVM;
            // Subscribed on each new dialog view model; UserDialog_ButtonClick removes it at the
            // first click, so each dialog reports one answer.
            ModalDialog.ViewModel.ButtonClick += UserDialog_ButtonClick;
        }

        /// <summary>
        /// Same flow as Workflow_Error for ordinary dialog requests; null event data is ignored.
        /// </summary>
        private void Workflow_ModalDialogRequest(object sender, Ixviro.Core.Utils.EventArgs<InteractiveWorkflowVM.DialogWindowInfo> e)
        {
            if (e == null || e.Value == null)
            {
                return;
            }

            UserMessageBoxVM dlgVM = GetUserMessageBoxVM(e.Value);

            Workflow.IsInModalMode = e.Value.IsModal;
            Workflow.IsModalDialogVisible = e.Value.IsModal;

            ModalDialog.ViewModel = dlgVM;
            ModalDialog.ViewModel.ButtonClick += UserDialog_ButtonClick;
        }

        private void UserDialog_ButtonClick(object sender, Ixviro.Core.Utils.EventArgs<UserMessageBoxVM.ButtonClickInfo> e)
        {
            ModalDialog.ViewModel.ButtonClick -= UserDialog_ButtonClick;

            // Counts the actual retry clicks, separate from WorkflowRetryDialogCount, which counts
            // retry dialogs shown.
            if (e.Value.Button == UserMessageBoxVM.DialogButtons.Retry)
            {
                var workflowStatsV2 = Configuration.ApplicationStatistics.Engine.Workflows.LastOrDefault();
                if (workflowStatsV2 != null)
                {
                    workflowStatsV2.WorkflowRetryCount++;
                }
            }

            // continuer le workflow avec les résultats de la boîte de dialogue
            Workflow.OnUserDialogResult(
                new InteractiveWorkflowVM.DialogResultInfo()
                {
                    Button = e.Value.Button,
                    Data = e.Value.Data,
                });
        }

        /// <summary>
        /// Owners are set here rather than in the constructor because the window has been shown by
        /// now; the credential dialog exists only when a login view model was bound.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            HelpBox.Owner = this;

            if (LoginBox.ViewModel != null && LoginBox.ViewModel.SaveCredentialDialog != null)
            {
                LoginBox.ViewModel.SaveCredentialDialog.Owner = this;
            }
        }

        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // A nonzero exit code means the application is already ending with an error, so the
            // window closes without asking the workflow or the user.
            if (Environment.ExitCode != 0)
            {
                return;
            }

            if (Workflow == null)
            {
                return;
            }

            // The current item can veto the quit by returning false, which cancels the close.
            if (Workflow.SelectedItem != null && !Workflow.SelectedItem.OnWorkflowQuitRequest())
            {
                e.Cancel = true;
                return;
            }

            // Sauf pour le résumé de la publication, on demande confirmation
            if (Workflow.SelectedItem != null && Workflow.Items.Last() != Workflow.SelectedItem)
            {
                // Cancel is the default result, so pressing Enter or dismissing the box keeps the
                // window open.
                if (MessageBox.Show(Translator.GetString("Publising_QuitConfirmMessage"),
                                    Translator.GetString("Publising_QuitConfirmTitle"),
                            MessageBoxButton.OKCancel, MessageBoxImage.Question, MessageBoxResult.Cancel)
                    == MessageBoxResult.Cancel)
                {
                    e.Cancel = true;
                    return;
                }
            }

            // Reached when nothing vetoed the close, including on the last item, where no
            // confirmation is asked.
            Workflow.ForceQuit();
        }

        private void ButProblemReport_Click(object sender, RoutedEventArgs e)
        {
            // Modal mode stays on while ShowDialog blocks and is cleared once the feedback window
            // closes.
            Workflow.IsInModalMode = true;

            FeedbackWindow window = new FeedbackWindow()
            {
                Owner = this
            };

            window.ViewModel.UIWindow = FeedbackReportRequestData.UIWindows.PostLoginWindow;

            window.ShowDialog();

            Workflow.IsInModalMode = false;
        }

        #endregion

        public void ShowHelpPanel(System.Windows.UIElement control, string html, int width, int height)
        {
            // Encoding to UTF-8 and decoding back returns the same text for well-formed strings;
            // unpaired surrogates come back as replacement characters.
            string utf8Html = System.Text.Encoding.UTF8.GetString(System.Text.Encoding.UTF8.GetBytes(html));

            HelpBox.ViewModel.IsVisible = true;
            HelpBox.ViewModel.Html = utf8Html;
            HelpBox.ViewModel.Width = width;
            HelpBox.ViewModel.Height = height;

            // The control is only a switch for repositioning; with null the popup keeps its
            // previous X and Y, which are zero after HideHelpPanel. Example: window origin on
            // screen (100, 50), ActualWidth 800 and popup width 400 give X = 100 + 200 = 300.
            if (control != null)
            {
                var screenPosition = this.PointToScreen(new Point(0, 0));

                var positionX = screenPosition.X + Math.Round((this.ActualWidth - HelpBox.ViewModel.Width) / 2);
                var positionY = screenPosition.Y + Math.Round((this.ActualHeight - HelpBox.ViewModel.Height) / 2);

                HelpBox.ViewModel.X = positionX;
                HelpBox.ViewModel.Y = positionY;
            }
        }

        /// <summary>
        /// Resets size and position along with visibility, so the next ShowHelpPanel call starts
        /// from zero values.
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
        /// Forwards a link from the popup to the application's own help panel with no anchor
        /// control; nothing happens when the application does not implement IHostApplication or the
        /// link is empty.
        /// </summary>
        private void HelpBox_InternalLinkRequest(object sender, EventArgs<string> e)
        {
            var app = Application.Current as IHostApplication;

            if (app != null)
            {
                if (e != null && !string.IsNullOrEmpty(e.Value))
                {
                    app.ShowHelpPanel(null, e.Value);
                }
            }
        }
    }
}
