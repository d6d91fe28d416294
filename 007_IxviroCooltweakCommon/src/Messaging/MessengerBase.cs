/*
 * Wraps a Windows-messaging broadcaster and listener bound to one named channel. Outgoing messages
 * of type T are sent as JSON, and incoming ones are parsed back into T and raised through
 * MessageReceived. AttachMessaging builds both endpoints over a shared JSON serializer and
 * registers the channel. DetachMessaging unregisters and disposes the listener. Subclasses can add
 * setup and teardown through the two Internal hooks.
 */
using System;
using Ixviro.Messaging;
using Ixviro.Messaging.Transport.WindowsMessaging;
using Ixviro.Messaging.Utils.Serialization;
using Ixviro.Core.Utils;
using Ixviro.Core.Serializers;
using Ixviro.Core;

namespace Ixviro.Cooltweak.Common.Messaging
{
    public abstract class MessengerBase<T> where T : MessageInfo
    {
        /// <summary>
        /// Both endpoints stay null until AttachMessaging runs, and a null listener is what marks
        /// the messenger as detached.
        /// </summary>
        private IXDBroadcaster MessagingBroadcaster;
        private IXDListener MessagingListener;

        public event EventHandler<EventArgs<T>> MessageReceived;

        // ------------
        private void OnMessageReceived(T message)
        {
            // The event is null when nothing has subscribed, so the message is dropped.
            if (MessageReceived != null)
                MessageReceived(this, new EventArgs<T>(message));
        }
        // -----------
        public string ChannelName { get; private set; }

        // ---------
        protected MessengerBase(string channelName)
        {
            ChannelName = channelName;
        }

        #region Attach - Detach -----------

        // --------------------
        public void AttachMessaging()
        {
            // Repeat calls return here instead of creating a second listener and subscribing
            // twice.
            if (this.MessagingListener != null)
                return;

            Ixviro.Messaging.Utils.Serialization.ISerializer serializer = new Ixviro.Messaging.Utils.Serialization.JsonSerializer();

            // Broadcaster
            this.MessagingBroadcaster = new XDWinMsgBroadcaster(serializer);

            // listener
            this.MessagingListener = new XDWinMsgListener(serializer);
            this.MessagingListener.MessageReceived += this.MessagingListener_MessageReceived;
            this.MessagingListener.RegisterChannel(this.ChannelName);

            // Runs only after the channel is registered, so the subclass hook sees a live
            // listener.
            this.AttachMessagingInternal();
        }

        // -------------------
        protected virtual void AttachMessagingInternal() { }

        // -----------------
        public void DetachMessaging()
        {
            // Does nothing if the messenger was never attached. Clearing the listener lets a later
            // AttachMessaging attach again.
            if (this.MessagingListener != null)
            {
                this.MessagingListener.UnRegisterChannel(this.ChannelName);
                this.MessagingListener.MessageReceived -= this.MessagingListener_MessageReceived;
                this.MessagingListener.Dispose();
                this.MessagingListener = null;
                // The hook runs only when a listener was actually torn down.
                this.DetachMessagingInternal();
            }
        }

        // ---------------------
        protected virtual void DetachMessagingInternal() { }

        #endregion
        // -------------
        protected virtual T LoadMessage(string json)
        {
            // Override to parse the payload differently from the default JSON mapping.
            return json.JSonDeserialize<T>();
        }
        
        // -------------
        protected virtual void SendMessage(T message)
        {
            // Needs the broadcaster created by AttachMessaging. The message is serialized with the
            // NoMeta option.
            this.MessagingBroadcaster.SendToChannel(this.ChannelName, message.JSonSerialize(JSonSerializeOptions.NoMeta));
        }

        // ------------
        void MessagingListener_MessageReceived(object sender, Ixviro.Messaging.XDMessageEventArgs e)
        {
            T responseMessage = default(T);
            // A payload that fails to parse is dropped silently, as is any exception thrown by a
            // MessageReceived subscriber.
            try
            {
                // Datagrams from other channels are ignored.
                if (e.DataGram.Channel != this.ChannelName)
                    return;

                responseMessage = LoadMessage(e.DataGram.Message);

                this.OnMessageReceived(responseMessage);
            }
            catch (Exception)
            { }
        }
    }
}
