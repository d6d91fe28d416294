/*
 * Drives one notification popup and stacks it with other popups of the same kind by exchanging
 * JSON messages over a shared Windows-message channel. Each instance gets a random Id, and its
 * WindowInfo (position, size, Parent) is sent as the source of every message. AttachMessaging
 * broadcasts Show, collects Update replies for a short wait to find the highest window on screen,
 * and then OnShowingTimeout places this window just above it and raises ShowRequest. After that,
 * Update and Hide messages from the Parent window move this one so the stack stays packed.
 * HideAndDetach announces Hide before tearing down the listener, and the nested content view
 * models supply the title, size and data for each kind of notification.
 */
namespace Ixviro.Cooltweak.Editor.Windows
{
    using Ixviro.Core;
    using Ixviro.Core.Data;
    using Ixviro.Core.Utils;
    using Ixviro.Cooltweak.Configuration;
    using Ixviro.Cooltweak.Editor.Messaging;
    using Ixviro.Cooltweak.Localization;
    using Ixviro.Messaging;
    using Ixviro.Messaging.Transport.WindowsMessaging;
    using Ixviro.Messaging.Utils.Serialization;
    using Ixviro.Web.Social.CoolTweak.CooltweakProxy.GetNewsListResponseData;
    using Ixviro.Wpf.ViewModels;
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Linq;
    using System.Threading;
    using System.Threading.Tasks;
    using System.Windows;

    public class NotificationWindowVM : BaseVM, INotifyPropertyChanged
    {
        /// <summary>
        /// Every Show, Update and Hide message uses this one channel; the receive handler drops
        /// messages whose Source.Id is this window's own Id.
        /// </summary>
        public const string MessagingChannelEvents = "Cooltweak.Notifications.Events";

        /// <summary>
        /// Within this class it is raised only with false, by HideAndDetach.
        /// </summary>
        public event EventHandler<EventArgs<bool>> VisibilityChanged;
        public void OnVisibilityChanged(bool isVisible)
        {
            if (VisibilityChanged != null)
            {
                VisibilityChanged(this, new EventArgs<bool>(isVisible));
            }
        }

        public event EventHandler ShowRequest;
        /// <summary>
        /// Raised by OnShowingTimeout once X and Y hold the final slot for the window.
        /// </summary>
        protected void OnShowRequest()
        {
            if (ShowRequest != null)
            {
                ShowRequest(this, new EventArgs());
            }
        }

        /// <summary>
        /// Carries the new top-left corner after X and Y have been recomputed from the Parent
        /// window's geometry.
        /// </summary>
        public event EventHandler<EventArgs<Point>> MoveRequest;
        protected void OnMoveRequest(Point point)
        {
            if (MoveRequest != null)
            {
                MoveRequest(this, new EventArgs<Point>(point));
            }
        }

        public event EventHandler HideRequest;
        protected void OnHideRequest()
        {
            if (HideRequest != null)
            {
                HideRequest(this, new EventArgs());
            }
        }

        public event EventHandler Closed;
        protected void OnClosed()
        {
            if (Closed != null)
            {
                Closed(this, new EventArgs());
            }
        }

        /// <summary>
        /// A fresh Guid per instance lets windows tell each other apart. Height stays 0 until
        /// Content is set. This object is the Source of every outgoing message, so other windows
        /// read its values.
        /// </summary>
        private readonly MessageSourceInfo windowInfo = new MessageSourceInfo { Id = Guid.NewGuid().ToString(), Width = 337 };
        public MessageSourceInfo WindowInfo
        {
            get { return windowInfo; }
        }

        public string Id
        {
            get { return WindowInfo.Id; }
        }
        /// <summary>
        /// Id of the window this one is stacked above; only that window's Update and Hide messages
        /// move this one.
        /// </summary>
        public string Parent
        {
            get { return WindowInfo.Parent; }
            set
            {
                WindowInfo.Parent = value;
                OnPropertyChanged("Parent");
            }
        }

        /// <summary>
        /// Screen coordinate of the top edge. During the Show phase, 0 means no reply has been
        /// taken yet.
        /// </summary>
        public double X
        {
            get { return WindowInfo.X; }
            set
            {
                WindowInfo.X = value;
                OnPropertyChanged("X");
            }
        }
        public double Y
        {
            get { return WindowInfo.Y; }
            set
            {
                WindowInfo.Y = value;
                OnPropertyChanged("Y");
            }
        }

        public double Width
        {
            get { return WindowInfo.Width; }
            set
            {
                WindowInfo.Width = value;
                OnPropertyChanged("Width");
            }
        }

        public double Height
        {
            get { return WindowInfo.Height; }
            set
            {
                WindowInfo.Height = value;
                OnPropertyChanged("Height");
            }
        }

        protected bool isMouseOver;
        /// <summary>
        /// While true, Update and Hide from the Parent do not move the window, so it stays put
        /// under the pointer.
        /// </summary>
        public bool IsMouseOver
        {
            get { return isMouseOver; }
            set
            {
                isMouseOver = value;
                OnPropertyChanged("IsMouseOver");
            }
        }

        /// <summary>
        /// True from the Show broadcast until OnShowingTimeout or DetachMessaging. During that time
        /// Update replies choose the slot instead of moving the window.
        /// </summary>
        public bool IsShowing { get; protected set; }

        protected bool isAutoHideEnabled = true;
        public bool IsAutoHideEnabled
        {
            get { return isAutoHideEnabled; }
            set
            {
                isAutoHideEnabled = value;
                OnPropertyChanged("IsAutoHideEnabled");
            }
        }

        /// <summary>
        /// Values of zero or below are replaced by 1000, so setting 0 or -5 stores 1000.
        /// </summary>
        protected int autoHideDelay = 7000;
        public int AutoHideDelay
        {
            get { return autoHideDelay; }
            set
            {
                autoHideDelay = value > 0 ? value : 1000;
                OnPropertyChanged("AutoHideDelay");
            }
        }

        private NotificationWindowContentBaseVM content;
        /// <summary>
        /// Sets Height from ContentSize: Small gives 88 and Medium gives 111. Null leaves Height
        /// unchanged. Set it before AttachMessaging, because Height goes out in the Show message
        /// and OnShowingTimeout subtracts it.
        /// </summary>
        public NotificationWindowContentBaseVM Content
        {
            get { return content; }
            set
            {
                content = value;
                OnPropertyChanged("Content");
                if (Content != null)
                {
                    switch (Content.ContentSize)
                    {
                        case NotificationSizes.Small:
                            Height = 88;
                            break;
                        case NotificationSizes.Medium:
                            Height = 111;
                            break;
                    }
                }
            }
        }

        /// <summary>
        /// Needs AttachMessaging to have run, since SendEvent uses the broadcaster it creates. Hide
        /// goes out first, while WindowInfo still holds this slot, so a window stacked above can
        /// drop into it and take over this Parent. Only then is the listener released.
        /// </summary>
        public void HideAndDetach()
        {
            SendEvent(MessageInfo.Events.Hide);
            OnVisibilityChanged(false);
            DetachMessaging();
            OnClosed();
        }

        /// <summary>
        /// The broadcaster and listener both use JSON. A non-null listener means messaging is
        /// attached.
        /// </summary>
        private IXDBroadcaster MessagingBroadcaster;
        private IXDListener MessagingListener;

        /// <summary>
        /// A second call returns early because the listener already exists. The channel is
        /// registered before Show is sent, so replies from the other windows are received.
        /// </summary>
        public void AttachMessaging()
        {
            if (MessagingListener != null)
            {
                return;
            }

            MessagingBroadcaster = new XDWinMsgBroadcaster(new JsonSerializer());
            MessagingListener = new XDWinMsgListener(new JsonSerializer());
            MessagingListener.MessageReceived += MessagingListener_MessageReceived;
            MessagingListener.RegisterChannel(MessagingChannelEvents);

            var message = new MessageInfo(MessageInfo.Events.Show, WindowInfo);
            SendEventAndProcess(message, OnShowingTimeout);
        }

        /// <summary>
        /// Clearing IsShowing makes a pending OnShowingTimeout do nothing, so a window detached
        /// during the wait never raises ShowRequest.
        /// </summary>
        private void DetachMessaging()
        {
            if (MessagingListener == null)
            {
                return;
            }

            IsShowing = false;

            MessagingListener.UnRegisterChannel(MessagingChannelEvents);
            MessagingListener.MessageReceived -= MessagingListener_MessageReceived;
            MessagingListener.Dispose();
            MessagingListener = null;
        }

        /// <summary>
        /// Message carried as JSON on the channel. When Targets is null or empty, every window
        /// reacts; otherwise only the listed Ids do.
        /// </summary>
        [Serializable]
        public class MessageInfo
        {
            public enum Events
            {
                Show,
                Update,
                Hide,
            }

            public Events Event { get; set; }
            public MessageSourceInfo Source { get; set; }
            public IList<string> Targets { get; set; }

            public MessageInfo() { }
            public MessageInfo(Events evt, MessageSourceInfo windowData)
            {
                Event = evt;
                Source = windowData;
            }
        }

        [Serializable]
        public class MessageSourceInfo
        {
            public string Id { get; set; }
            public string Parent { get; set; }

            public double X { get; set; }
            public double Y { get; set; }

            public double Width { get; set; }
            public double Height { get; set; }
        }


        /// <summary>
        /// Serializes the current WindowInfo at send time, so receivers see this window's position
        /// at that moment.
        /// </summary>
        private void SendEvent(MessageInfo.Events evt, IList<string> targets = null)
        {
            var message = new MessageInfo(evt, WindowInfo)
            {
                Targets = targets
            };
            MessagingBroadcaster.SendToChannel(MessagingChannelEvents, message.JSonSerialize());
        }

        /// <summary>
        /// For Show, setting Y to 0 makes the first Update reply always win. The callback runs
        /// after waitTimeout milliseconds (100 by default) on the synchronization context captured
        /// here. This must be called on a thread that has one, such as the UI thread, because
        /// FromCurrentSynchronizationContext throws InvalidOperationException otherwise.
        /// </summary>
        private void SendEventAndProcess(MessageInfo message, Func<Task<MessageInfo>, bool> callback, int waitTimeout = 100)
        {
            if (message.Event == MessageInfo.Events.Show)
            {
                IsShowing = true;
                Y = 0;
            }

            MessagingBroadcaster.SendToChannel(MessagingChannelEvents, message.JSonSerialize());

            var ui = TaskScheduler.FromCurrentSynchronizationContext();
            Task.Factory.StartNew<MessageInfo>(() =>
                {
                    // This sleep is the window for collecting Update replies; replies that arrive
                    // later are handled as for a window already placed.
                    Thread.Sleep(waitTimeout);
                    return message;
                })
                .ContinueWith(callback, ui);
        }

        private MessageInfo LoadEvent(string json)
        {
            return json.JSonDeserialize<MessageInfo>();
        }

        /// <summary>
        /// Messages from other windows arrive on the listener's callback. Each one is filtered by
        /// sender and target, then handled by event type.
        /// </summary>
        private void MessagingListener_MessageReceived(object sender, XDMessageEventArgs e)
        {
            switch (e.DataGram.Channel)
            {
                case MessagingChannelEvents:
                    MessageInfo message = LoadEvent(e.DataGram.Message);
                    // Skips this window's own broadcasts.
                    if (message.Source.Id == Id)
                    {
                        return;
                    }
                    // A non-empty Targets list that lacks this Id means the message is for other
                    // windows only.
                    if ((message.Targets != null) && (message.Targets.Count > 0))
                    {
                        if (!message.Targets.Contains(Id))
                        {
                            return;
                        }
                    }

                    switch (message.Event)
                    {
                        // A newcomer is announcing itself; replying with Update gives it this
                        // window's geometry.
                        case MessageInfo.Events.Show:
                            SendEvent(MessageInfo.Events.Update);
                            break;
                        case MessageInfo.Events.Update:
                            if (IsShowing)
                            {
                                // Keeps the smallest Y, the highest window on screen, as the
                                // window to sit above. Replies at Y 700 from A, then 588 from B,
                                // leave Y 588 and Parent B. OnShowingTimeout then gives 588 - 88 =
                                // 500 for a Small window.
                                if (Y == 0 || Y > message.Source.Y)
                                {
                                    Y = message.Source.Y;
                                    Parent = message.Source.Id;
                                }
                            }
                            else if (message.Source.Id == Parent && !IsMouseOver)
                            {
                                // Right-aligns with the Parent and sits directly above it. With
                                // parent X 1000, width 337 and this width 337, X is 1000; with
                                // parent Y 500 and Height 111, Y is 389.
                                X = message.Source.X + message.Source.Width - Width;
                                Y = message.Source.Y - Height;
                                OnMoveRequest(new Point(X, Y));
                            }
                            break;
                        case MessageInfo.Events.Hide:
                            // When the Parent hides, this window takes over the Parent's own
                            // Parent and moves into the freed slot, bottom-aligned with it.
                            if (Parent == message.Source.Id)
                            {
                                Parent = message.Source.Parent;
                                if (!IsMouseOver)
                                {
                                    X = message.Source.X + message.Source.Width - Width;
                                    // With the hidden window at Y 500 and height 88, and this
                                    // Height 111, Y becomes 500 + 88 - 111 = 477.
                                    Y = message.Source.Y + message.Source.Height - Height;
                                    OnMoveRequest(new Point(X, Y));
                                }
                            }
                            // Sent whether or not this window moved, so any window stacked on this
                            // one re-aligns with its current position.
                            SendEvent(MessageInfo.Events.Update);                            
                            break;
                    }
                    break;
            }
        }

        /// <summary>
        /// Runs on the captured context after the reply wait. If Y is still 0, no window replied
        /// and the stack starts at screen height minus 70. On a 1080 screen a Small window gets Y =
        /// 1010 - 88 = 922. The bool return only fits the continuation signature.
        /// </summary>
        private bool OnShowingTimeout(Task<MessageInfo> task)
        {
            if (IsShowing)
            {
                IsShowing = false;
                if (Y == 0)
                {
                    Y = SystemParameters.PrimaryScreenHeight - 70;
                }
                Y -= Height;
                OnShowRequest();
            }
            return true;
        }

        /// <summary>
        /// Identifies which content view model a notification shows; each subclass returns a fixed
        /// value.
        /// </summary>
        public enum NotificationContents
        {
            None,
            ErrorNoFileToProcess,
            AppUpdateAvailable,
            ProcessInProgress,
            ProcessFinished,
            NewsAvailable,
        }

        /// <summary>
        /// Read by the Content setter to pick the window Height.
        /// </summary>
        public enum NotificationSizes
        {
            Small,
            Medium,
        }

        /// <summary>
        /// Common base for notification content. Subclasses fix ContentType and ContentSize, and
        /// set Title from translated strings.
        /// </summary>
        public abstract class NotificationWindowContentBaseVM : BaseVM, INotifyPropertyChanged
        {
            public abstract NotificationContents ContentType { get; }
            public abstract NotificationSizes ContentSize { get; }

            private bool isCloseButtonVisible = true;
            public bool IsCloseButtonVisible
            {
                get { return isCloseButtonVisible; }
                set
                {
                    isCloseButtonVisible = value;
                    OnPropertyChanged("IsCloseButtonVisible");
                }
            }

            private bool isSettingsButtonVisible;
            public bool IsSettingsButtonVisible
            {
                get { return isSettingsButtonVisible; }
                set
                {
                    isSettingsButtonVisible = value;
                    OnPropertyChanged("IsSettingsButtonVisible");
                }
            }

            private string title;
            public string Title
            {
                get { return title; }
                set
                {
                    title = value;
                    OnPropertyChanged("Title");
                }
            }
        }

        public class ErrorNoFileToProcessContentVM : NotificationWindowContentBaseVM
        {
            public override NotificationContents ContentType
            {
                get { return NotificationContents.ErrorNoFileToProcess; }
            }

            public override NotificationSizes ContentSize
            {
                get { return NotificationSizes.Small; }
            }

            private string description;
            public string Description
            {
                get { return description; }
                set
                {
                    description = value;
                    OnPropertyChanged("Description");
                }
            }

            public ErrorNoFileToProcessContentVM(int fileCount)
            {
                // Title and Description both come from fixed Translator keys.
                Title = Translator.GetString("Notification_NoSupportedFileTitle");
                Description = Translator.GetString("Notification_NoSupportedFileText");
            }
        }

        public class AppUpdateAvailableContentVM : NotificationWindowContentBaseVM
        {
            public event EventHandler InstallClick;
            public void OnInstallClick()
            {
                if (InstallClick != null)
                {
                    InstallClick(this, new EventArgs());
                }
            }

            public override NotificationContents ContentType
            {
                get { return NotificationContents.AppUpdateAvailable; }
            }

            public override NotificationSizes ContentSize
            {
                get { return NotificationSizes.Small; }
            }

            private string linkLabel;
            public string LinkLabel
            {
                get { return linkLabel; }
                set
                {
                    linkLabel = value;
                    OnPropertyChanged("LinkLabel");
                }
            }

            public AppUpdateAvailableContentVM(ShortVersionInfo version)
            {
                Title = Translator.GetString("Notification_AppUpdateAvailableTitle");
                // The short version string is placed into the translated format to build the link
                // text.
                LinkLabel = string.Format(Translator.GetString("Notification_AppUpdateAvailableText"), version.ToShortString());
            }
        }

        public class ProcessInProgressContentVM : NotificationWindowContentBaseVM
        {
            public event EventHandler ProcessingFinished;
            public void OnProcessingFinished()
            {
                if (ProcessingFinished != null)
                {
                    ProcessingFinished(this, new EventArgs());
                }
            }

            public event EventHandler AbortClick;
            public void OnAbortClick()
            {
                if (AbortClick != null)
                {
                    AbortClick(this, new EventArgs());
                }
            }

            /// <summary>
            /// Created only for a non-empty processing id. DetachMessaging unhooks and releases it,
            /// and a second call returns early.
            /// </summary>
            private EngineProcessingMessenger Messenger;

            public override NotificationContents ContentType
            {
                get { return NotificationContents.ProcessInProgress; }
            }

            public override NotificationSizes ContentSize
            {
                get { return NotificationSizes.Small; }
            }

            private Guid processingId;
            public Guid ProcessingId
            {
                get { return processingId; }
                protected set
                {
                    processingId = value;
                    OnPropertyChanged("ProcessingId");
                }
            }

            private int totalFileCount;
            public int TotalFileCount
            {
                get { return totalFileCount; }
                set
                {
                    totalFileCount = value;
                    OnPropertyChanged("TotalFileCount");

                    // Counts below 2, including 0, use the single-file title; 5 gives the
                    // multiple-files format filled with 5.
                    if (TotalFileCount < 2)
                    {
                        Title = Translator.GetString("Notification_ProcessingOneFileTitle");
                    }
                    else
                    {
                        Title = string.Format(Translator.GetString("Notification_ProcessingMultipleFilesTitle"), TotalFileCount);
                    }
                }
            }

            private int progress;
            public int Progress
            {
                get { return progress; }
                set
                {
                    progress = value;
                    OnPropertyChanged("Progress");
                }
            }

            public ProcessInProgressContentVM(Guid processingId, int fileCount)
            {
                ProcessingId = processingId;
                TotalFileCount = fileCount;

                // Guid.Empty means there is no engine progress to follow, so Progress stays 0 and
                // ProcessingFinished is never raised from here.
                if (ProcessingId != Guid.Empty)
                {
                    Messenger = new EngineProcessingMessenger(ProcessingId);
                    Messenger.MessageReceived += Messenger_MessageReceived;
                    Messenger.AttachMessaging();
                }
            }

            public void DetachMessaging()
            {
                if (Messenger == null)
                {
                    return;
                }

                Messenger.MessageReceived -= Messenger_MessageReceived;
                Messenger.DetachMessaging();
                Messenger = null;
            }

            /// <summary>
            /// Ignores progress for other processing ids. Every matching message at 100 or more
            /// raises ProcessingFinished again.
            /// </summary>
            private void Messenger_MessageReceived(object sender, EventArgs<EngineProcessingMessageInfo> e)
            {
                if (e.Value.ProcessingId != ProcessingId)
                {
                    return;
                }
                Progress = e.Value.Progress;
                if (Progress >= 100)
                {
                    OnProcessingFinished();
                }
            }
        }

        public class ProcessFinishedContentVM : NotificationWindowContentBaseVM
        {
            public event EventHandler<EventArgs<ActionResult>> ShowDetailsClick;
            public void OnShowDetailsClick()
            {
                if (ShowDetailsClick != null)
                {
                    ShowDetailsClick(this, new EventArgs<ActionResult>(Results));
                }
            }

            /// <summary>
            /// Commands that end with a warning still count as processed files.
            /// </summary>
            private static Func<CommandResult, bool> successCondition = c => c.ExecutionState == ExecutionStates.Succeeded || c.ExecutionState == ExecutionStates.Warning;

            public override NotificationContents ContentType
            {
                get { return NotificationContents.ProcessFinished; }
            }

            public override NotificationSizes ContentSize
            {
                get { return NotificationSizes.Small; }
            }

            public ActionResult Results { get; private set; }

            public int TotalFileCount
            {
                // These computed properties raise no PropertyChanged; Results is set only in the
                // constructor.
                get { return Results != null ? Results.Commands.Count : 0; }
            }
            public string TotalFileCountLabel
            {
                get
                {
                    int count = TotalFileCount;
                    // Three commands give "/3"; no commands or null Results give an empty string.
                    return count > 0 ? "/" + TotalFileCount : "";
                }
            }

            public int ProcessedFileCount
            {
                get { return Results != null ? Results.Commands.Count(successCondition) : 0; }
            }
            public string ProcessedFileLabel
            {
                get
                {
                    if (Results == null)
                    {
                        return "";
                    }
                    // Only exactly one successful command picks the singular text; zero uses the
                    // plural one.
                    return ProcessedFileCount == 1 ? Translator.GetString("Notification_FinishedOneFileText") : Translator.GetString("Notification_FinishedMultipleFilesText");
                }
            }

            public ProcessFinishedContentVM(ActionResult actionResult)
            {
                Title = Translator.GetString("Notification_FinishedTitle");
                Results = actionResult;
            }
        }

        public class NewsAvailableContentVM : NotificationWindowContentBaseVM
        {
            public event EventHandler<EventArgs<NewsData>> ReadNewsClick;
            public void OnReadNewsClick()
            {
                if (ReadNewsClick != null)
                {
                    ReadNewsClick(this, new EventArgs<NewsData>(News));
                }
            }

            public override NotificationContents ContentType
            {
                get { return NotificationContents.NewsAvailable; }
            }

            public override NotificationSizes ContentSize
            {
                get { return NotificationSizes.Medium; }
            }

            public NewsData News { get; private set; }
            public int UnreadNewsCount { get; private set; }

            public string UnreadNewsCountTitle
            {
                get
                {
                    // Counts the unread items beyond the one shown. Below 2 gives no text, 2 gives
                    // the one-other text, and 5 fills the multiple format with 4.
                    if (UnreadNewsCount < 2)
                    {
                        return "";
                    }
                    if (UnreadNewsCount == 2)
                    {
                        return Translator.GetString("Notification_NewsOneOtherText");
                    }
                    return string.Format(Translator.GetString("Notification_NewsMultipleOthersText"), UnreadNewsCount - 1);
                }
            }

            public NewsAvailableContentVM(NewsData news, int unreadNewsCount)
            {
                News = news;
                UnreadNewsCount = unreadNewsCount;

                // A null news item leaves Title unset.
                if (news != null)
                {
                    Title = news != null ? news.Title : "";
                }
            }
        }
    }
}
