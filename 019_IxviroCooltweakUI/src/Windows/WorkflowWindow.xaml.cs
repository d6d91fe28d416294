/*
 * Runs a multi-step workflow view model inside a WPF window. The workflow is attached once, and
 * each of its items is handed to the step control that matches its step. Its Completed, Error and
 * DialogRequest events then drive the window. Errors and dialog requests become a message-box view
 * model shown in ModalDialog, and the button the user clicks goes back to the workflow through
 * OnUserDialogResult. Closing the window lets the current step veto it, asks for confirmation
 * before the last step and then force-quits the workflow. The window also hosts the help panel and
 * modal dialog boxes, switching the workflow's modal flags while they show.
 */
using Ixviro.Cooltweak.Common;
using Ixviro.Cooltweak.Configuration;
using Ixviro.Cooltweak.UI.Controls.Dialogs;
using Ixviro.Cooltweak.UI.Controls.Login;
using Ixviro.Cooltweak.UI.Controls.Publishing;
using Ixviro.Cooltweak.UI.ViewModels;
using Ixviro.Cooltweak.Web.Requests.V3;
using Ixviro.Core.Exceptions;
using Ixviro.Core.Utils;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Text;

namespace Ixviro.Cooltweak.UI.Windows
{
	public partial class WorkflowWindow : Window,IDialogHost,IHelpPanelHost
	{		
		/// <summary>
		/// Set only by SetWorkflow and cleared by UnbindWorkflow when the workflow completes. Only
		/// ShowDialog and Window_Closing check it for null; the other handlers expect it to be set.
		/// </summary>
		protected InteractiveWorkflowVM Workflow { get; private set; }
		/// <summary>
		/// Set only after Workflow.Start returns, so if Start throws, the flag stays false.
		/// </summary>
		bool isStarted;

		/// <summary>
		/// Created together with the window, but its Owner is assigned only in Window_Loaded; the
		/// help methods below drive it solely through its view model.
		/// </summary>
		HelpWindow HelpBox = new HelpWindow();

		public WorkflowWindow()
		{
			InitializeComponent();

			// The handler detaches itself on the first call, so only the first mouse move is
			// reported as user interaction.
			this.MouseMove += Window_MouseMove;

			//Listen to help link requests
			HelpBox.ViewModel.InternalLinkRequest += HelpBox_InternalLinkRequest;
		}

		public WorkflowWindow(InteractiveWorkflowVM workflow)
			: this()
		{
			this.SetWorkflow(workflow);
		}

		public void SetWorkflow(InteractiveWorkflowVM workflow)
		{
			// This check runs before the null check, so a second call throws this error even when
			// the argument is null.
			if (this.Workflow != null) throw new InvalidArgumentException("You can't set the workflow two times", "workflow");
			if (workflow == null) throw new InvalidArgumentException("Missing workflow", "workflow");

			this.Workflow = workflow;
			this.BindWorkflow();
		}

		public void Start()
		{
			if (this.isStarted) throw new InvalidArgumentException("Can't start the workflow two times", "Workflow");
			if (this.Workflow == null) throw new InvalidArgumentException("Missing workflow, please call SetWorflow() first", "Workflow");
			this.Workflow.Start(null);
			this.isStarted = true;
		}

		private void BindWorkflow()
		{
			this.Workflow.Completed += Workflow_Completed;
			this.Workflow.Error += Workflow_Error;
			this.Workflow.DialogRequest += this.Workflow_ModalDialogRequest;

			// XAML bindings see the workflow through DataContext. The `as` casts yield null when
			// an item's type does not match its step, which leaves that control without a view
			// model.
			this.DataContext = this.Workflow;
			foreach (WorkflowItemBaseVM cur in this.Workflow.Items)
			{
				switch (cur.WorkflowStep)
				{
					case WorkflowItemBaseVM.WorkflowSteps.Authentication:
						this.LoginBox.ViewModel = cur as MainVM;
						break;
					case WorkflowItemBaseVM.WorkflowSteps.CheckSettings:
						this.SettingsChecker.ViewModel = cur as CheckSettingsVM;
						break;
					case WorkflowItemBaseVM.WorkflowSteps.ChooseAlbum:
						this.AlbumPicker.ViewModel = cur as ChooseAlbumVM;
						break;
					case WorkflowItemBaseVM.WorkflowSteps.OrganizeDocuments:
						this.DocOrganizer.ViewModel = cur as OrganizeDocumentsVM;
						break;
					case WorkflowItemBaseVM.WorkflowSteps.ShowBatchProgress:
						this.BatchProgress.ViewModel = cur as ShowBatchProgressVM;
						break;
					case WorkflowItemBaseVM.WorkflowSteps.ProcessSummary:
						this.FinalSummary.ViewModel = cur as ProcessSummaryVM;
						break;
					default:
						// The events above are already subscribed when this throws, so a failed
						// bind leaves the handlers attached.
						throw new Exception("The workflow step " + cur.WorkflowStep + " has not been implemented");

				}
			}
		}

		/// <summary>
		/// Undoes BindWorkflow in full, after which SetWorkflow would accept a new workflow.
		/// isStarted stays true, so Start would still refuse to run.
		/// </summary>
		void UnbindWorkflow()
		{
			this.Workflow.Completed -= Workflow_Completed;
			this.Workflow.Error -= Workflow_Error;
			this.Workflow.DialogRequest -= this.Workflow_ModalDialogRequest;

			this.LoginBox.ViewModel = null;
			this.SettingsChecker.ViewModel = null;
			this.AlbumPicker.ViewModel = null;
			this.DocOrganizer.ViewModel = null;
			this.BatchProgress.ViewModel = null;
			this.FinalSummary.ViewModel = null;
			this.DataContext = null;
			this.Workflow = null;
		}

		UserMessageBoxVM GetUserMessageBoxVM(InteractiveWorkflowVM.DialogWindowInfo info)
		{
			UserMessageBoxVM data = new UserMessageBoxVM(info.Code)
			{
				Title = info.Title,
				Message = info.Description,
				Data = info.Data
			};

			foreach (var pair in info.ButtonsLabels)
			{
				data.ButtonsLabels.Add(pair);
			}

			// MessageButtons is treated as a set of flags: each defined enum value whose bits are
			// all present is added. If MessageButtons holds Retry plus one other flag, both are
			// added, along with any defined value built from only those bits.
			foreach (UserMessageBoxVM.DialogButtons button in Enum.GetValues(typeof(UserMessageBoxVM.DialogButtons)))
			{
				// Without this skip, a zero-valued member would always pass the test below,
				// because x & 0 is always 0.
				if (button == 0) continue;
				if ((info.MessageButtons & button) != button) continue;
				data.Buttons.Add(button);
			}

			// Only error infos carry an internal error; plain dialog requests leave InternalError
			// unset.
			var error = info as InteractiveWorkflowVM.DialogErrorInfo;
			if (error != null)
			{
				data.InternalError = error.Error;
			}

			// Counts each dialog that offers Retry. UserDialog_ButtonClick adds one more to the
			// same counter when Retry is actually clicked.
			if ((info.MessageButtons & UserMessageBoxVM.DialogButtons.Retry) == UserMessageBoxVM.DialogButtons.Retry)
			{
				Ixviro.Cooltweak.Configuration.ApplicationStatistics.Update<IStatsEngineRequestDataV3>(
						(report) => report.Engine.UpdateCurrentWorkflow((workflow) =>
							{
								workflow.WorkflowRetryDialogCount += 1;
							}));
			}

			return data;
		}

		#region Event delegates
		void Window_MouseMove(object sender, MouseEventArgs e)
		{
			this.MouseMove -= Window_MouseMove;
			Ixviro.Cooltweak.Configuration.ApplicationStatistics.NotifyApplicationUserInteraction();
		}

		void Workflow_Completed(object sender, System.EventArgs e)
		{
			this.UnbindWorkflow();
			Application app = Application.Current;
			// Assigning DialogResult closes the window; WPF allows this only on a window opened
			// with ShowDialog.
			if (app.MainWindow == this) app.Shutdown();
			else this.DialogResult = true;
		}

		void Workflow_Error(object sender, EventArgs<InteractiveWorkflowVM.DialogErrorInfo> e)
		{
			if (e == null) return;
			if (e.Value == null) return;
			UserMessageBoxVM data = this.GetUserMessageBoxVM(e.Value);
			// The modal flags follow the error's IsModal.
			Workflow.IsInModalMode = e.Value.IsModal;
			Workflow.IsModalDialogVisible = e.Value.IsModal;
			ModalDialog.ViewModel = data;
			ModalDialog.ViewModel.ButtonClick += this.UserDialog_ButtonClick;
			// Handlers run in the order they were subscribed, so UserDialog_ButtonClick reports
			// the result to the workflow before ForceQuit runs.
			if (e.Value.Severity == InteractiveWorkflowVM.DialogErrorInfo.Severities.FatalError) ModalDialog.ViewModel.ButtonClick += new EventHandler<EventArgs<UserMessageBoxVM.ButtonClickInfo>>((s, args) => { Workflow.ForceQuit(); });
		}

		/// <summary>
		/// Show a Modal message dialog
		/// </summary>
		void Workflow_ModalDialogRequest(object sender, EventArgs<InteractiveWorkflowVM.DialogWindowInfo> e)
		{
			// Same mapping as Workflow_Error, but no fatal-error hook is attached.
			if (e == null) return;
			if (e.Value == null) return;
			UserMessageBoxVM data = this.GetUserMessageBoxVM(e.Value);
			Workflow.IsInModalMode = e.Value.IsModal;
			Workflow.IsModalDialogVisible = e.Value.IsModal;

			ModalDialog.ViewModel = data;
			ModalDialog.ViewModel.ButtonClick += this.UserDialog_ButtonClick;
		}

		/// <summary>
		/// Detaches from whatever view model ModalDialog currently holds. That is the originating
		/// one only if no other dialog replaced it in the meantime.
		/// </summary>
		void UserDialog_ButtonClick(object sender, EventArgs<UserMessageBoxVM.ButtonClickInfo> e)
		{
			//Stop listening to the originating dialog
			ModalDialog.ViewModel.ButtonClick -= UserDialog_ButtonClick;

			if (e.Value.Button == UserMessageBoxVM.DialogButtons.Retry)
			{
				Ixviro.Cooltweak.Configuration.ApplicationStatistics.Update<IStatsEngineRequestDataV3>((report) => report.Engine.UpdateCurrentWorkflow((workflow) =>
					{
						workflow.WorkflowRetryDialogCount += 1;
					}));

			}

			// Echoes the message id, the clicked button and the data back so the workflow can
			// match the answer to its request.
			this.Workflow.OnUserDialogResult(new InteractiveWorkflowVM.DialogResultInfo(e.Value.MessageId, e.Value.Button) { Data = e.Value.Data });
		}
		#endregion

		#region Event handlers

		private void Window_Loaded(object sender, RoutedEventArgs e)
		{
			// Owner is assigned here because WPF refuses an owner window that has not been shown
			// yet.
			this.Activate();

			//Add this window as the parent window for all modal dialogs								
			HelpBox.Owner = this;
			if (LoginBox.ViewModel != null && LoginBox.ViewModel.SaveCredentialDialog != null)
				LoginBox.ViewModel.SaveCredentialDialog.Owner	= this;
		}

		private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
		{
			// A nonzero exit code skips the veto, the prompt and ForceQuit entirely. After
			// Workflow_Completed has unbound the workflow, the null check lets the window close at
			// once.
			if (Environment.ExitCode == 0)
			{
				if (Workflow == null) return;

				//Let the current step veto the closing
				if (Workflow.SelectedItem != null && !Workflow.SelectedItem.OnWorkflowClosing())
				{
					e.Cancel = true;
					return;
				}

				//Ask for confirmation before closing inside data entry page
				if (Workflow.SelectedItem != null && Workflow.Items.Last() != Workflow.SelectedItem)
				{
					// Asked only while a step other than the last is selected. Cancel is the
					// default, so pressing Enter keeps the window open.
					MessageBoxResult res = MessageBox.Show(
						Translator.GetString("CancelExportMessage"),
						Translator.GetString("CancelExportCaption"),
						MessageBoxButton.OKCancel,
						MessageBoxImage.Question,
						MessageBoxResult.Cancel);

					if (res == MessageBoxResult.Cancel)
					{
						e.Cancel = true;
						return;
					}
				}

				// Reached only when neither the step nor the user blocked the close.
				Workflow.ForceQuit();
			}
		}

		private void ButProblemReport_Click(object sender, RoutedEventArgs e)
		{
			// ShowDialog blocks until the feedback window closes, so modal mode lasts exactly as
			// long as that window.
			Workflow.IsInModalMode = true;
			FeedbackWindow wnd = new FeedbackWindow();
			wnd.Owner = this;
			wnd.ViewModel.UIWindow = Ixviro.Cooltweak.Web.Requests.FeedbackReportRequestData.UIWindows.WorkflowWindow;
			wnd.ShowDialog();
			Workflow.IsInModalMode = false;
		}

		private void MenuItem_Click(object sender, RoutedEventArgs e)
		{
			MenuItem menu = sender as MenuItem;
			if (menu == null) return;

			IHostApplication host = Application.Current as IHostApplication;
			if (host == null) return;

			// string.Concat turns a null Tag into an empty string, which falls through to the
			// default branch.
			string code = string.Concat(menu.Tag);
			switch (code)
			{
				case "Quit":
					host.Quit();
					return;

				case "MyAccount":
					host.ShowMyAccountWindow();
					return;

				case "MyLicence":
					host.ShowMyLicenceWindow();
					return;

				case "MyPreferences":
					host.ShowModalUserPreferences();
					return;

				case "Feedback":
					host.ShowModalFeedback();
					return;

				case "About":
					host.ShowModalAboutWindow();
					return;

				case "Survey":
					host.ShowModalSurvey();
					return;

				default:
					// The message names the item's DataContext, not the Tag that was matched.
					System.Windows.MessageBox.Show("Menu item " + menu.DataContext + " is not supported");
					return;
			}
		}
		#endregion

		#region IHelpPanelHost Members

		public void ShowHelpPanel(System.Windows.UIElement control, string html, int width, int height)
		{
			string xaml = System.Text.Encoding.UTF8.GetString(Encoding.UTF8.GetBytes(html));

			HelpBox.ViewModel.IsVisible = true;
			HelpBox.ViewModel.Html = xaml;
			HelpBox.ViewModel.Width = width;
			HelpBox.ViewModel.Height = height;
			// Visibility and size are applied even without a control. The control is tested only
			// for null; the position depends on this window alone.
			if (control == null) return;

			Point screenPos = this.PointToScreen(new Point(0, 0));
			// Centres the panel over the window in screen coordinates. For example, a window at
			// screen (100, 50) sized 800×600 with a 400×300 panel gives x = 100 + 200 = 300 and y
			// = 50 + 150 = 200.
			double x = screenPos.X + Math.Round((this.ActualWidth - HelpBox.ViewModel.Width) / 2);
			double y = screenPos.Y + Math.Round((this.ActualHeight - HelpBox.ViewModel.Height) / 2);

			HelpBox.ViewModel.X = x;
			HelpBox.ViewModel.Y = y;
		}

		public void HideHelpPanel()
		{
			// Resets visibility, size and position to zero, the counterpart of ShowHelpPanel.
			HelpBox.ViewModel.IsVisible = false;
			HelpBox.ViewModel.Width = 0; ;
			HelpBox.ViewModel.Height = 0;
			HelpBox.ViewModel.X = 0; ;
			HelpBox.ViewModel.Y = 0;
		}

		private void HelpBox_InternalLinkRequest(object sender, EventArgs<string> e)
		{
			IHostApplication app = Application.Current as IHostApplication;
			if (app == null) return;
			if (e == null) return;
			if (string.IsNullOrEmpty(e.Value)) return;
			// Forwarded to the application with no anchoring control.
			app.ShowHelpPanel(null, e.Value);
		}
		#endregion

		#region IDialogHost Members

		public Ixviro.Cooltweak.UI.Controls.Dialogs.DialogBox Dialog
		{
			get { return this.ModalDialogBox; }
		}

		public void ShowDialog(DataTemplate template, DialogBoxVM viewmodel)
		{
			// Without a workflow the request is ignored, because the modal flags live on it.
			if (this.Workflow == null) return;

			Workflow.IsInModalMode = true;
			Workflow.IsModalDialogBoxVisible = true;
			this.ModalDialogBox.BoxContentTemplate = template;
			this.ModalDialogBox.ViewModel = viewmodel;
		}

		public void CloseDialog()
		{
			// Clears the view model before the template, the reverse of the order ShowDialog uses.
			Workflow.IsInModalMode = false;
			Workflow.IsModalDialogBoxVisible = false;
			this.ModalDialogBox.ViewModel = null;
			this.ModalDialogBox.BoxContentTemplate = null;
		}

		#endregion
	}
}
