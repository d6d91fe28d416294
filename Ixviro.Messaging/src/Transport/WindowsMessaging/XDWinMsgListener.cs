using System;
using System.Collections.Generic;
using Ixviro.Messaging.Channel;
using Ixviro.Messaging.Manager;
using Ixviro.Messaging.Messages;
using Ixviro.Messaging.Utils.Serialization;

namespace Ixviro.Messaging.Transport.WindowsMessaging
{
    /// <summary>
    /// Receives the messages of its channels through a hidden message-only window created on the
    /// constructing thread; <see cref="MessageReceived"/> is raised on that thread. Without user32
    /// there is no window, and nothing is received.
    /// </summary>
    public class XDWinMsgListener : IXDListener
    {
        private readonly ISerializer serializer;
        private readonly ListenerWindow window;
        private readonly HashSet<string> channels = new HashSet<string>();

        public event EventHandler<XDMessageEventArgs> MessageReceived;

        public XDWinMsgListener(ISerializer serializer)
        {
            this.serializer = serializer;

            if (NativeMethods.IsAvailable)
            {
                window = new ListenerWindow(OnDataReceived);
            }
        }

        public void RegisterChannel(string channel)
        {
            if (channels.Add(channel) && window != null)
            {
                ChannelProperties.Set(window.Handle, channel);
            }
        }

        public void UnRegisterChannel(string channel)
        {
            if (channels.Remove(channel) && window != null)
            {
                ChannelProperties.Remove(window.Handle, channel);
            }
        }

        private void OnDataReceived(string payload)
        {
            DataGram dataGram = serializer.Deserialize<DataGram>(payload);

            // A window unregistered while a broadcast was under way may still get its datagram.
            if (dataGram == null || !channels.Contains(dataGram.Channel))
            {
                return;
            }

            EventHandler<XDMessageEventArgs> handler = MessageReceived;

            if (handler != null)
            {
                handler(this, new XDMessageEventArgs(dataGram));
            }
        }

        /// <summary>
        /// Unregisters every channel and destroys the window.
        /// </summary>
        public void Dispose()
        {
            if (window != null)
            {
                foreach (string channel in channels)
                {
                    ChannelProperties.Remove(window.Handle, channel);
                }

                window.DestroyHandle();
            }

            channels.Clear();
        }
    }
}
