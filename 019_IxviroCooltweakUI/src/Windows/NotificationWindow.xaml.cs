/*
 * Shows a small popup near the bottom-right of the primary screen that slides up into place,
 * waits, and slides down again. The view model drives it: its ShowRequest event positions the
 * window and starts the rising storyboard, and its MoveRequest event animates the window to a new
 * height. When the rising storyboard completes, a background worker counts down the auto-hide
 * delay. Pointer entry cancels that countdown and pointer exit restarts it, and its completion
 * starts the falling storyboard. When the falling storyboard completes, the window is hidden, the
 * view model is detached and, in modal mode, the dialog ends. Buttons and links in the content run
 * an action on the matching content view model and then close the popup the same way.
 */
namespace Ixviro.Cooltweak.UI.Windows
{
    using System;
    using System.ComponentModel;
    using System.Threading;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;
    using System.Windows.Media.Animation;

    public partial class NotificationWindow : Window
    {
        /// <summary>
        /// Set by ShowNotification; it decides whether the window opens with ShowDialog or Show,
        /// and whether closing sets DialogResult.
        /// </summary>
        private bool IsModalMode;

        /// <summary>
        /// Counts down the auto-hide delay off the UI thread. Each start is guarded by IsBusy,
        /// because RunWorkerAsync throws when the worker is already running.
        /// </summary>
        private BackgroundWorker waitWorker;
        private Storyboard sbGoUp;
        private Storyboard sbGoDown;
        private Storyboard sbMove;

        public NotificationWindowVM ViewModel
        {
            get { return this.DataContext as NotificationWindowVM; }
            private set { this.DataContext = value; }
        }
        /// <summary>
        /// Each storyboard is looked up by key on first use and then cached. FindResource throws
        /// for a missing key, so a bad key for SbGoUp or SbGoDown already fails in the constructor.
        /// </summary>
        protected Storyboard SbGoUp
        {
            get 
            {
                if (sbGoUp == null)
                {
                    sbGoUp = (Storyboard)this.FindResource(Util.Common.STORYBOARD_SHOWPOPUP_UPGOING);
                }
    
                return sbGoUp; 
            }
        }
        protected Storyboard SbGoDown
        {
            get 
            {
                if (sbGoDown == null)
                {
                    sbGoDown = (Storyboard)this.FindResource(Util.Common.STORYBOARD_SHOWPOPUP_DOWNGOING);
                }
    
                return sbGoDown; 
            }
        }
        protected Storyboard SbMove
        {
            get 
            {
                if (sbMove == null)
                {
                    sbMove = (Storyboard)this.FindResource(Util.Common.STORYBOARD_POPUP_MOVE);
                }
    
                return sbMove; 
            }
        }

        public NotificationWindow()
        {
            this.InitializeComponent();

            this.ViewModel = new NotificationWindowVM();
            this.ViewModel.ShowRequest += ViewModel_ShowRequest;
            this.ViewModel.MoveRequest += ViewModel_MoveRequest;

            // These handlers are attached once here, so they fire on every later run of the
            // storyboards.
            this.SbGoUp.Completed += new EventHandler(SbGoUp_Completed);
            this.SbGoDown.Completed += new EventHandler(SbGoDown_Completed);

            this.waitWorker = new BackgroundWorker() { WorkerSupportsCancellation = true };
            this.waitWorker.RunWorkerCompleted += WaitWorker_RunWorkerCompleted;
            this.waitWorker.DoWork += new DoWorkEventHandler(WaitWorker_DoWork);
        }

        /// <summary>
        /// Modal mode opens the dialog at once and blocks until it ends. A non-modal call only
        /// attaches messaging; the window is shown later by ShowNotificationInternal when
        /// ShowRequest fires.
        /// </summary>
        public void ShowNotification(bool isModal)
        {
            if (ViewModel == null)
            {
                return;
            }

            this.IsModalMode = isModal;

            ViewModel.AttachMessaging();

            if (!this.IsVisible && this.IsModalMode)
            {
                this.ShowDialog();
            }
        }

        public void HideNotification()
        {
            if (ViewModel == null)
            {
                return;
            }

            if (this.IsVisible)
            {
                this.HidePopup();
            }
        }

        private void ShowNotificationInternal()
        {
            if (ViewModel == null)
            {
                return;
            }

            // The slide starts 70 below the resting Y plus the popup height. With Y 600 and Height
            // 100 it rises from 770 to 600, and the falling animation later goes from 600 to 620.
            double top = ViewModel.Y + ViewModel.Height + 70;
            double y = ViewModel.Y;

            DoubleAnimation auf = (DoubleAnimation)this.FindResource(Util.Common.ANIMATION_POPUP_UPGOING);
            auf.From = top;
            auf.To = y;

            this.SbGoUp.Children.Add(auf);

            DoubleAnimation coming = (DoubleAnimation)this.FindResource(Util.Common.ANIMATION_POPUP_COMING);
            coming.From = y;
            coming.To = (y + 20);

            this.SbGoDown.Children.Add(coming);

            // Left leaves a 20 margin from the right edge: with a screen width of 1920 and Width
            // 300, Left is 1600. Top starts at the bottom edge; without auto-hide it is lifted by
            // Height plus 70, e.g. 1080 - 170 = 910.
            this.Left = SystemParameters.PrimaryScreenWidth - ViewModel.Width - 20;
            this.Top = SystemParameters.PrimaryScreenHeight;

            if (!ViewModel.IsAutoHideEnabled)
            {
                this.Top -= (ViewModel.Height + 70);
            }

            this.ShowPopup();

            // ShowPopup runs first, so an already visible window just replays the animation; only
            // a hidden window is opened here.
            if (this.IsVisible)
            {
                return;
            }

            if (IsModalMode)
            {
                this.ShowDialog();
            }
            else
            {
                this.Show();
            }
        }

        private void ShowPopup()
        {
            this.SbGoUp.Begin(this);
        }

        private void HidePopup()
        {
            this.SbGoDown.Begin(this);
        }

        private void SbGoUp_Completed(object sender, EventArgs e)
        {
            if (ViewModel == null)
                return;

            ViewModel.OnVisibilityChanged(true);

            // Skips a second countdown while one is still running, e.g. after a replayed show.
            if (waitWorker.IsBusy)
                return;

            if (ViewModel.IsAutoHideEnabled)
                waitWorker.RunWorkerAsync(ViewModel.AutoHideDelay);
        }

        /// <summary>
        /// Sleeps in one-second steps and checks for cancellation before each step, so the wait is
        /// rounded up to whole seconds. A delay of 2500 ends after three sleeps (3000 ms), and a
        /// delay of 0 still sleeps once. A cancel takes effect at the next check, up to one second
        /// later.
        /// </summary>
        private void WaitWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            int count = 0;

            while (true)
            {
                if (waitWorker.CancellationPending)
                {
                    e.Cancel = true;
                    return;
                }

                Thread.Sleep(1000);

                count += 1000;

                if (count >= (int)e.Argument)
                    break;
            }
        }

        /// <summary>
        /// This runs after a cancelled wait as well as a finished one. The mouse check keeps the
        /// popup open when the wait was cancelled because the pointer entered it; a wait
        /// cancelled by the close button, which hid the window, does not hide it again.
        /// </summary>
        private void WaitWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            if (!IsMouseOver && (!e.Cancelled || IsVisible))
                HidePopup();
        }

        private void SbGoDown_Completed(object sender, EventArgs e)
        {
            // The window is hidden, not closed; in modal mode the DialogResult below is what ends
            // the dialog.
            this.Visibility = Visibility.Hidden;

            this.ViewModel.HideAndDetach();

            // Modalsa bile, istek halinde popup kapanabilmeli
            if (IsModalMode)
            {
                // Setting DialogResult on a window opened with ShowDialog closes it and returns
                // from that call; on a non-modal window it would throw, hence the check.
                this.DialogResult = true;
            }
        }

        private void ViewModel_ShowRequest(object sender, EventArgs e)
        {
            this.ShowNotificationInternal();
        }

        private void ViewModel_MoveRequest(object sender, Ixviro.Core.Utils.EventArgs<Point> e)
        {
            // Cleared first so each move runs only the animations set up for this request.
            this.SbMove.Children.Clear();

            DoubleAnimation From = (DoubleAnimation)this.FindResource(Util.Common.ANIMATION_POPUP_UPGOING);
            DoubleAnimation To = (DoubleAnimation)this.FindResource(Util.Common.ANIMATION_POPUP_COMING);

            // Top is NaN before the window has been positioned; in that case the move starts one
            // popup height above the target Y.
            From.From = (double.IsNaN(this.Top)) ? e.Value.Y - ViewModel.Height : this.Top;
            From.To = e.Value.Y;

            To.From = e.Value.Y;
            To.To = (e.Value.Y + 20);

            this.SbMove.Children.Add(From);

            // Halts a show animation that may still be in progress before the move storyboard
            // starts.
            this.SbGoUp.Stop(this);

            this.SbMove.Begin(this);
        }

        #region Actions
        private void Me_MouseEnter(object sender, MouseEventArgs e)
        {
            // Cancelling the countdown keeps the popup open while the pointer is over it, because
            // the completion handler then skips the hide.
            ViewModel.IsMouseOver = true;

            if (waitWorker.IsBusy)
                waitWorker.CancelAsync();
        }

        private void Me_MouseLeave(object sender, MouseEventArgs e)
        {
            ViewModel.IsMouseOver = false;

            // Leaving starts a fresh, full countdown, but only if auto-hide is on.
            if (!waitWorker.IsBusy)
            {
                if (ViewModel.IsAutoHideEnabled)
                {
                    waitWorker.RunWorkerAsync(ViewModel.AutoHideDelay);
                }
            }
        }

        private void ButtonClose_Click(object sender, RoutedEventArgs e)
        {
            // The countdown is cancelled so its completion does not start a second hide. The
            // window is then hidden at once, and the falling storyboard's completion detaches the
            // view model and ends a modal dialog.
            if (waitWorker.IsBusy)
                waitWorker.CancelAsync();

            this.Visibility = Visibility.Hidden;

            this.HidePopup();
        }

        /// <summary>
        /// The button shows only for a content that sets IsSettingsButtonVisible, which none does.
        /// </summary>
        private void ButtonSettings_Click(object sender, RoutedEventArgs e)
        {
        }

        private void ReadNews_PreviewMouseUp(object sender, MouseButtonEventArgs e)
        {
            // Each action handler acts only when the content is its matching view model type; for
            // other content the click does nothing. After running the action, it closes the popup
            // through the close-button path.
            NotificationWindowVM.NewsAvailableContentVM viewModel = ViewModel.Content as NotificationWindowVM.NewsAvailableContentVM;

            if (viewModel == null)
                return;

            viewModel.OnReadNewsClick();

            this.ButtonClose_Click(sender, e);
        }
        
        private void InstallUpdate_PreviewMouseUp(object sender, MouseButtonEventArgs e)
        {
            NotificationWindowVM.AppUpdateAvailableContentVM viewModel = ViewModel.Content as NotificationWindowVM.AppUpdateAvailableContentVM;

            if (viewModel == null)
                return;

            viewModel.OnInstallClick();

            this.ButtonClose_Click(sender, e);
        }
        
        private void ShowResulstDetails_PreviewMouseUp(object sender, MouseButtonEventArgs e)
        {
            NotificationWindowVM.ProcessFinishedContentVM viewModel = ViewModel.Content as NotificationWindowVM.ProcessFinishedContentVM;

            if (viewModel == null)
                return;

            viewModel.OnShowDetailsClick();

            this.ButtonClose_Click(sender, e);
        }

        private void ButtonAbort_Click(object sender, RoutedEventArgs e)
        {
            NotificationWindowVM.ProcessInProgressContentVM viewModel = ViewModel.Content as NotificationWindowVM.ProcessInProgressContentVM;

            if (viewModel == null)
                return;

            viewModel.OnAbortClick();

            this.ButtonClose_Click(sender, e);
        }
        #endregion

    }
}
