/*
 * Stacks notification windows on screen by exchanging Show, Update and Hide broadcasts, as JSON,
 * on a shared Windows-message channel. Each instance carries a GUID ID and its geometry.
 * AttachMessaging must run first: it creates the broadcaster and listener, announces Show, and 100
 * ms later OnShowingTimeout runs on the UI thread to place the window above the highest window
 * that replied, or near the bottom of the primary screen. After that, Update and Hide messages
 * make a window follow or replace the window it is stacked on. The view model never moves the
 * window itself. It raises ShowRequest and MoveRequest for the view to act on. HideAndDetach
 * announces Hide and then stops listening.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Ixviro.Core.Data;
using Ixviro.Wpf.ViewModels;
using Ixviro.Cooltweak.Configuration;
using Ixviro.Web.Social;
using Ixviro.Core.Utils;
using Ixviro.Media.IO;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Threading;

using Timer = System.Windows.Forms.Timer;
using Ixviro.Core;
using Ixviro.Cooltweak.Common;
using Ixviro.Messaging;
using Ixviro.Messaging.Messages;
using Ixviro.Messaging.Transport.WindowsMessaging;
using Ixviro.Messaging.Utils.Serialization;
using Ixviro.Cooltweak.Common.Messaging;
using Ixviro.Cooltweak.Web.Responses;

namespace Ixviro.Cooltweak.UI.Windows
{
    public partial class NotificationWindowVM : BaseVM, INotifyPropertyChanged
    {
        #region Constants

        /// <summary>
        /// Every instance registers on this channel and broadcasts to it, and messages arriving on
        /// any other channel are ignored.
        /// </summary>
        public const string MessagingChannelEvents = "Cooltweak.Notifications.Events";

        #endregion

        #region Events

        /// <summary>
        /// Events start with empty delegates so they can be raised without a null check.
        /// VisibilityChanged is raised from HideAndDetach with false.
        /// </summary>
        public event EventHandler<EventArgs<bool>> VisibilityChanged = delegate { };
        public void OnVisibilityChanged(bool isVisible)
        {
            VisibilityChanged(this, new EventArgs<bool>(isVisible));
        }

        public event EventHandler ShowRequest = delegate { };
        protected void OnShowRequest()
        {
            ShowRequest(this, new EventArgs());
        }

        public event EventHandler<EventArgs<Point>> MoveRequest = delegate { };
        protected void OnMoveRequest(Point point)
        {
            MoveRequest(this, new EventArgs<Point>(point));
        }

        public event EventHandler HideRequest = delegate { };
        protected void OnHideRequest()
        {
            HideRequest(this, new EventArgs());
        }

        public event EventHandler Closed = delegate { };
        protected void OnClosed()
        {
            Closed(this, new EventArgs());
        }

        #endregion

        #region Servce Classes

        /// <summary>
        /// Broadcast payload: the event kind, the sender's geometry, and optional target IDs. A
        /// null or empty Targets list means every other instance handles the message.
        /// </summary>
        [Serializable]
        public class MessageInfo
        {
            public enum Events
            {
                Show,
                Update,
                Hide
            };

            public Events Event { get; set; }
            public MessageSourceInfo Source { get; set; }
            public IList<string> Targets { get; set; }

            /// <summary>
            /// The parameterless constructor lets JSON deserialisation create the object before
            /// filling in its properties.
            /// </summary>
            public MessageInfo()
            { }

            public MessageInfo(Events evt, MessageSourceInfo windowData)
            {
                this.Event = evt;
                this.Source   = windowData;
            }
        }

        /// <summary>
        /// Geometry snapshot of one notification. Parent holds the ID of the notification this one
        /// sits on.
        /// </summary>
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

        #endregion

        #region Fields

        private IXDBroadcaster MessagingBroadcaster;
        private IXDListener MessagingListener;

        #endregion

        #region Properties

        /// <summary>
        /// Each view model gets a new GUID at construction. The ID is used to skip its own
        /// broadcasts and to match Targets. The width starts at 337, and the height is set later by
        /// Content.
        /// </summary>
        private readonly MessageSourceInfo windowInfo = new MessageSourceInfo()
        {
            Id = Guid.NewGuid().ToString(),
            Width = 337
        };
        /// <summary>
        /// Returns the same live object that SendEvent serialises, so the setters below change what
        /// later broadcasts report.
        /// </summary>
        public MessageSourceInfo WindowInfo
        {
            get
            {
                return windowInfo;
            }
        }

        public string Id
        {
            get
            {
                return WindowInfo.Id;
            }
        }

        public string Parent
        {
            get
            {
                return WindowInfo.Parent;
            }
            set
            {
                WindowInfo.Parent = value;
                OnPropertyChanged("Parent");
            }
        }

        public double X
        {
            get
            {
                return WindowInfo.X;
            }
            set
            {
                WindowInfo.X = value;
                OnPropertyChanged("X");
            }
        }

        public double Y
        {
            get
            {
                return WindowInfo.Y;
            }
            set
            {
                WindowInfo.Y = value;
                OnPropertyChanged("Y");
            }
        }

        public double Width
        {
            get
            {
                return WindowInfo.Width;
            }
            set
            {
                WindowInfo.Width = value;
                OnPropertyChanged("Width");
            }
        }

        public double Height
        {
            get
            {
                return WindowInfo.Height;
            }
            set
            {
                WindowInfo.Height = value;
                OnPropertyChanged("Height");
            }
        }

        protected bool isAutoHideEnabled = true;
        public bool IsAutoHideEnabled
        {
            get
            {
                return isAutoHideEnabled;
            }
            set
            {
                isAutoHideEnabled = value;
                OnPropertyChanged("IsAutoHideEnabled");
            }
        }

        protected int autoHideDelay = 7000;
        public int AutoHideDelay
        {
            get
            {
                return autoHideDelay;
            }
            set
            {
                // Zero or negative values become 1000 ms, so setting -5 stores 1000, while a value
                // of 1 is kept as it is.
                autoHideDelay = (value > 0 ? value : 1000); //force minimum visibility value to 1 second
                OnPropertyChanged("AutoHideDelay");
            }
        }

        protected bool isMouseOver = false;
        /// <summary>
        /// While this is true, incoming Update and Hide messages do not move the window. A Hide
        /// still updates Parent.
        /// </summary>
        public bool IsMouseOver
        {
            get
            {
                return isMouseOver;
            }
            set
            {
                isMouseOver = value;
                OnPropertyChanged("IsMouseOver");
            }
        }

        NotificationWindowContentBaseVM content = null;
        public NotificationWindowContentBaseVM Content
        {
            get
            {
                return content;
            }
            set
            {
                content = value;
                OnPropertyChanged("Content");

                //Adjust window size
                if (Content != null)
                {
                    if (Content.ContentSize == NotificationSizes.Medium)
                    {
                        Height = 111;
                    }
                    else
                    {
                        Height = 88;
                    }
                }
            }
        }

        /// <summary>
        /// True from the moment Show is sent until OnShowingTimeout runs or messaging is detached.
        /// During that time, Update replies are collected to choose the position.
        /// </summary>
        public bool IsShowing { get; protected set; }
        #endregion

        #region Methods

        /// <summary>
        /// Hide is broadcast first, with the current geometry, so that the window stacked on this
        /// one can move into its slot. Listening stops only afterwards. The broadcaster must
        /// already exist, which means AttachMessaging must have run.
        /// </summary>
        public void HideAndDetach()
        {
            //Detach from the holding window messages
            SendEvent(MessageInfo.Events.Hide);

            OnVisibilityChanged(false);
            
            //Detach messaging
            DetachMessaging();

            OnClosed();
        }

        #region Messaging

        /// <summary>
        /// A second call while attached returns at once. Otherwise this creates both endpoints,
        /// subscribes, registers the channel, and then sends Show. OnShowingTimeout is scheduled to
        /// run on the calling thread's synchronization context after 100 ms.
        /// </summary>
        public void AttachMessaging()
        {
            if (MessagingListener != null)
            {
                return;
            }

            //Create listener
            MessagingBroadcaster = new XDWinMsgBroadcaster(new JsonSerializer());
            MessagingListener = new XDWinMsgListener(new JsonSerializer());
            
            //Register message received event
            MessagingListener.MessageReceived += MessagingListener_MessageReceived;

            //Register to notification window events
            MessagingListener.RegisterChannel(MessagingChannelEvents);

            //Notify parent the notification is being shown
            MessageInfo message = new MessageInfo(MessageInfo.Events.Show, WindowInfo);
            SendEventAndProcess(message, OnShowingTimeout, 100);
        }

        private void DetachMessaging()
        {
            if (MessagingListener != null)
            {
                // Clearing IsShowing makes a pending OnShowingTimeout skip both positioning and
                // ShowRequest.
                IsShowing = false; 

                //Unregister from the notification window events
                MessagingListener.UnRegisterChannel(MessagingChannelEvents);
                MessagingListener.MessageReceived -= MessagingListener_MessageReceived;

                MessagingListener.Dispose();
                MessagingListener = null;
            }
        }
        
        /// <summary>
        /// Broadcasts the current WindowInfo together with the event. When targets is null, every
        /// other listener handles the message.
        /// </summary>
        private void SendEvent(MessageInfo.Events evt, IList<String> targets = null)
        {
            MessageInfo message = new MessageInfo(evt, WindowInfo)
            {
                Targets = targets
            };

            MessagingBroadcaster.SendToChannel(MessagingChannelEvents, message.JSonSerialize());
        }

        private void SendEventAndProcess(MessageInfo message, Func<Task<MessageInfo>, bool> callback, int waitTimeout = 100)
        {
            //Get current thread synchronization context
            TaskScheduler scheduler = TaskScheduler.FromCurrentSynchronizationContext();
            // For Show, Y is reset to 0 before the broadcast. Zero marks "no position yet", both
            // for the Update replies that follow and for the timeout.
            if (message.Event == MessageInfo.Events.Show)
            {
                IsShowing = true;
                //Force Y to 0
                Y = 0;
            }

            //Send event
            MessagingBroadcaster.SendToChannel(MessagingChannelEvents, message.JSonSerialize());

            //Create a new task to process sending process and wait for a delay poriod
            //Than ruturn to the GUI thread
            Task.Factory
                .StartNew<MessageInfo>(() =>
                {
                    //Wait some time
                    Thread.Sleep(waitTimeout);

                    //Return message
                    return message;
                }).ContinueWith<bool>(callback, scheduler);
        }

        /// <summary>
        /// Deserialize message from JSON
        /// </summary>
        private MessageInfo LoadEvent(string json)
        {
            return json.JSonDeserialize<MessageInfo>();
        }

        /// <summary>
        /// Filters by channel, sender and target, then acts on the event kind.
        /// </summary>
        private void MessagingListener_MessageReceived(object sender, XDMessageEventArgs e)
        {
            //Check message stream
            if (e.DataGram.Channel != MessagingChannelEvents) return;

            //Load message
            MessageInfo message = LoadEvent(e.DataGram.Message);

            //Ignore own messages
            if (message.Source.Id == Id) return;

            //Ignore messages addressed to other notifications
            if (message.Targets != null && message.Targets.Count > 0 && !message.Targets.Contains(Id)) return;

            //Process message
            switch (message.Event)
            {
                #region Show
                // Every other instance answers a Show with its own geometry, and the newcomer
                // collects these replies while IsShowing is true.
                case MessageInfo.Events.Show:

                    //Let the newcomer know the current position
                    SendEvent(MessageInfo.Events.Update);
                    break;
                #endregion

                #region Update
                case MessageInfo.Events.Update:

                    if (IsShowing)
                    {
                        //Stick to the highest visible notification
                        if (Y == 0 || Y > message.Source.Y)
                        {
                            Y = message.Source.Y;
                            Parent = message.Source.Id;
                        }
                    }
                    //Follow the parent if mouse not over current notification
                    else if (message.Source.Id == Parent && !IsMouseOver)
                    {
                        // Sits right-aligned directly above the parent: e.g. parent at (1000,
                        // 500), 337 wide, and this window 337 by 88 gives (1000, 412).
                        X = message.Source.X + message.Source.Width - Width;
                        Y = message.Source.Y - Height;
                        OnMoveRequest(new Point(X, Y));
                    }
                    break;
                #endregion

                #region Hide
                case MessageInfo.Events.Hide:

                    //Take the place of the hidden parent
                    if (Parent == message.Source.Id)
                    {
                        Parent = message.Source.Parent;

                        if (!IsMouseOver)
                        {
                            X = message.Source.X + message.Source.Width - Width;
                            Y = message.Source.Y + message.Source.Height - Height;
                            OnMoveRequest(new Point(X, Y));
                        }
                    }

                    //Update all opposing windows
                    SendEvent(MessageInfo.Events.Update);
                    break;
                #endregion
            }
        }
        
        /// <summary>
        /// Runs on the UI thread after the wait. If no reply set Y, the base is the primary screen
        /// height minus 70. For example, a screen 1080 high with a window 88 high gives 1080 - 70 -
        /// 88 = 922. Otherwise the window goes one height above the topmost reply, so a reply at Y
        /// 922 gives 834.
        /// </summary>
        private bool OnShowingTimeout(Task<MessageInfo> task)
        {
            //Update position
            if (IsShowing)
            {
                IsShowing = false;

                //Set default Y when no other notification answered
                if (Y == 0)
                {
                    Y = SystemParameters.PrimaryScreenHeight - 70;
                }
                Y -= Height;

                OnShowRequest();
            }

            //Return true to force transaction-terminator
            return true;
        }

        #endregion

        #endregion
    }
}
