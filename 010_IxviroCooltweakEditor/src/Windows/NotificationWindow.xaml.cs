/*
 * Shows a popup near the bottom right of the primary screen that slides up, may wait an auto-hide
 * delay, and slides down again, driven by requests from its view model. The view model raises
 * ShowRequest and MoveRequest, and the window answers with storyboards taken from its resources.
 * Their Completed handlers report visibility back, then either start the wait or detach the view
 * model. A BackgroundWorker counts the delay off the UI thread, and hovering cancels or restarts
 * it. ShowNotification must run first so the view model is attached and the modal flag is set.
 */
using System;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using System.Threading;

namespace Ixviro.Cooltweak.Editor.Windows
{
  public partial class NotificationWindow
  {
    public NotificationWindowVM ViewModel
    {
      get { return DataContext as NotificationWindowVM; }
      private set { DataContext = value; }
    }

    /// <summary>
    /// Set by ShowNotification. It is read when showing, to choose between ShowDialog and Show, and
    /// when the slide-down ends, to set DialogResult.
    /// </summary>
    private bool IsModalMode;
    /// <summary>
    /// Waits out the auto-hide delay on a worker thread; its completion hides the popup unless the
    /// mouse is over the window.
    /// </summary>
    private BackgroundWorker waitWorker;

    private Storyboard m_sbGoUp;
    protected Storyboard SbGoUp
    {
      // Storyboards are looked up in resources on first use and cached; the constructor touches
      // SbGoUp and SbGoDown to hook their Completed events.
      get { return m_sbGoUp ?? (m_sbGoUp = (Storyboard)FindResource("SbGoUp")); }
    }

    private Storyboard m_sbGoDown;
    protected Storyboard SbGoDown
    {
      get { return m_sbGoDown ?? (m_sbGoDown = (Storyboard)FindResource("SbGoDown")); }
    }

    private Storyboard m_sbMove;
    protected Storyboard SbMove
    {
      get { return m_sbMove ?? (m_sbMove = (Storyboard)FindResource("SbMove")); }
    }

    public NotificationWindow()
    {
      InitializeComponent();
          
      ViewModel = new NotificationWindowVM();
      ViewModel.ShowRequest += ViewModel_ShowRequest;
      ViewModel.MoveRequest += ViewModel_MoveRequest;

      SbGoUp.Completed += SbGoUp_Completed;
      SbGoDown.Completed += SbGoDown_Completed;

      waitWorker = new BackgroundWorker { WorkerSupportsCancellation = true };
      waitWorker.RunWorkerCompleted += WaitWorker_RunWorkerCompleted;
      waitWorker.DoWork += WaitWorker_DoWork;
    }

    /// <summary>
    /// Only attaches the view model to messaging; the slide-up starts later, when the view model
    /// raises ShowRequest. In modal mode a hidden window is opened here with ShowDialog, which
    /// blocks until DialogResult is set.
    /// </summary>
    public void ShowNotification(bool isModal)
    {
      if (ViewModel == null)
        return;

      IsModalMode = isModal;
      ViewModel.AttachMessaging();

      if (!IsVisible && IsModalMode)
      {
        ShowDialog();
      }
    }

    public void HideNotification()
    {
      if (ViewModel == null)
        return;

      if (IsVisible)
        HidePopup();
    }

    private void ShowNotificationInternal()
    {
      if (ViewModel == null)
        return;

      // The visible Top is the view model's Y, and the hidden Top lies the height plus 70 below
      // it; for example, Y 800 with Height 100 gives 970.
      double visiblePositionHeight = ViewModel.Y;
      double hiddenPositionHeight = ViewModel.Y + ViewModel.Height + 70;
      
      DoubleAnimation animationTopGoUp = (DoubleAnimation)FindResource("AnimationTopGoUp");      
      animationTopGoUp.From = hiddenPositionHeight;
      animationTopGoUp.To = visiblePositionHeight;
      SbGoUp.Children.Add(animationTopGoUp);

      DoubleAnimation animationTopGoDown = (DoubleAnimation)FindResource("AnimationTopGoDown");
      animationTopGoDown.From = visiblePositionHeight;
      animationTopGoDown.To = visiblePositionHeight + 20; //+20 so that it goes behind windows toolbar at the end
      SbGoDown.Children.Add(animationTopGoDown);

      // Places the window 20 pixels in from the right edge and at the bottom of the primary
      // screen; without auto-hide it is raised by the height plus 70.
      Left = (SystemParameters.PrimaryScreenWidth - ViewModel.Width - 20);
      Top = SystemParameters.PrimaryScreenHeight;

      if (!ViewModel.IsAutoHideEnabled)
      {
        Top -= ViewModel.Height + 70;
      }

      ShowPopup();

      // The storyboard starts before the window is shown, so an already visible window is only
      // animated, not shown again.
      if (IsVisible)
        return;

      if (IsModalMode)
        ShowDialog();
      else
        Show();
    }

    private void ShowPopup()
    {
      SbGoUp.Begin(this);
    }

    private void HidePopup()
    {
      SbGoDown.Begin(this);
    }

    private void SbGoUp_Completed(object sender, EventArgs e)
    {
      if (ViewModel == null)
        return;
    
      // Reports the popup as visible, then starts the wait only when auto-hide is on and no wait
      // is already running.
      ViewModel.OnVisibilityChanged(true);
      
      if (!ViewModel.IsAutoHideEnabled)
        return;
      
      if (!waitWorker.IsBusy)
        waitWorker.RunWorkerAsync(ViewModel.AutoHideDelay);
    }

    private void WaitWorker_DoWork(object sender, DoWorkEventArgs e)
    {
      // Waits in 1000 ms steps so a cancel is noticed within a second; a delay of 2500 gives three
      // sleeps, 3000 ms in all.
      int waitTime = (int)e.Argument;
      int interval = 1000;
      
      for (int i = 0; i < waitTime; i += interval)
      {
        if (waitWorker.CancellationPending)
          return;

        Thread.Sleep(interval);
      }
    }

    /// <summary>
    /// This also runs after a cancelled wait, since cancelling just returns from DoWork; hovering
    /// keeps the popup up.
    /// </summary>
    private void WaitWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
    {
      if (IsMouseOver)
        return;

      HidePopup();      
    }

    private void SbGoDown_Completed(object sender, EventArgs e)
    {      
      // Hides the window rather than closing it, then detaches the view model; in modal mode,
      // setting DialogResult ends the ShowDialog call.
      Visibility = Visibility.Hidden;      

      ViewModel.HideAndDetach();
      
      if (IsModalMode)
        DialogResult = true;
    }

    private void ViewModel_ShowRequest(object sender, EventArgs e)
    {
      ShowNotificationInternal();
    }

    /// <summary>
    /// Slides the popup to the new Y sent by the view model; when Top is not set yet, the slide
    /// starts one view-model height above that Y.
    /// </summary>
    private void ViewModel_MoveRequest(object sender, Core.Utils.EventArgs<Point> e)
    {
      SbMove.Children.Clear();                

      DoubleAnimation animationTopMove = (DoubleAnimation)FindResource("AnimationTopMove");
      animationTopMove.From = Double.IsNaN(Top) ? (e.Value.Y - ViewModel.Height) : Top;
      animationTopMove.To = e.Value.Y;
      SbMove.Children.Add(animationTopMove);

      // Updates the AnimationTopGoDown resource to go from the new Y to 20 below it; it is not
      // added to SbMove.
      DoubleAnimation animationTopGoDown = (DoubleAnimation)FindResource("AnimationTopGoDown");
      animationTopGoDown.From = e.Value.Y;
      animationTopGoDown.To = e.Value.Y + 20; //+20 so that it goes behind windows toolbar at the end

      // Stops the slide-up first so it no longer drives Top while the move runs.
      SbGoUp.Stop(this);
      SbMove.Begin(this);
    }

    /// <summary>
    /// Hovering cancels the auto-hide wait; the worker stops at its next one-second check.
    /// </summary>
    private void Me_MouseEnter(object sender, System.Windows.Input.MouseEventArgs e)
    {
      ViewModel.IsMouseOver = true;
      
      if (waitWorker.IsBusy)
        waitWorker.CancelAsync();      
    }

    private void Me_MouseLeave(object sender, System.Windows.Input.MouseEventArgs e)
    {
      ViewModel.IsMouseOver = false;
      
      // Leaving the window restarts the full delay when auto-hide is on.
      if (!ViewModel.IsAutoHideEnabled)
        return;
      
      if (!waitWorker.IsBusy)
        waitWorker.RunWorkerAsync(ViewModel.AutoHideDelay);
    }

    private void ButtonClose_Click(object sender, RoutedEventArgs e)
    {
      // Cancels any pending wait before sliding down; the action handlers below end by calling
      // this too.
      if (waitWorker.IsBusy)
        waitWorker.CancelAsync();
      
      Visibility = Visibility.Hidden;
      HidePopup();      
    }
    
    private void ButtonSettings_Click(object sender, RoutedEventArgs e)
    {
    }

    private void ReadNews_PreviewMouseUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
    {
      // Each action handler acts only when the current content is of its own type, then closes the
      // popup the way the close button does.
      NotificationWindowVM.NewsAvailableContentVM contentVM = ViewModel.Content as NotificationWindowVM.NewsAvailableContentVM;
      if (contentVM == null)
        return;

      contentVM.OnReadNewsClick();
      ButtonClose_Click(sender, e);
    }

    private void InstallUpdate_PreviewMouseUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
    {
      NotificationWindowVM.AppUpdateAvailableContentVM contentVM = ViewModel.Content as NotificationWindowVM.AppUpdateAvailableContentVM;
      if (contentVM == null)
        return;

      contentVM.OnInstallClick();
      ButtonClose_Click(sender, e);
    }

    private void ShowResulstDetails_PreviewMouseUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
    {
      NotificationWindowVM.ProcessFinishedContentVM contentVM = ViewModel.Content as NotificationWindowVM.ProcessFinishedContentVM;
      if (contentVM == null)
        return;

      contentVM.OnShowDetailsClick();
      ButtonClose_Click(sender, e);
    }

    private void ButtonAbort_Click(object sender, RoutedEventArgs e)
    {
      NotificationWindowVM.ProcessInProgressContentVM contentVM = ViewModel.Content as NotificationWindowVM.ProcessInProgressContentVM;
      if (contentVM == null)
        return;

      contentVM.OnAbortClick();
      ButtonClose_Click(sender, e);
    }
  }
}
