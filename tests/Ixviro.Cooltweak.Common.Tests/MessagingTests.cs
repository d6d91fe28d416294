using System;
using System.Reflection;
using Ixviro.Cooltweak.Common.Messaging;
using Ixviro.Messaging;
using Ixviro.Messaging.Messages;
using Ixviro.Messaging.Utils.Serialization;
using Xunit;

namespace Ixviro.Cooltweak.Common.Tests
{
    /// <summary>
    /// The engine's progress message from the engine's messenger to the progress window's, without
    /// the windows that carry it on Windows: the datagram the sender hands its broadcaster is
    /// written and read back as the transport does, then given to the receiver's listener handler.
    /// </summary>
    public class MessagingTests
    {
        private class Broadcaster : IXDBroadcaster
        {
            public DataGram Sent;

            public void SendToChannel(string channel, string message) { Sent = new DataGram(channel, message); }
        }

        [Fact]
        public void EngineProgressReachesTheMessengerOfItsChannelOnly()
        {
            var id = Guid.NewGuid();
            var engine = new EngineProcessingMessenger(id);
            var window = new EngineProcessingMessenger(id);
            var broadcaster = new Broadcaster();
            var flags = BindingFlags.NonPublic | BindingFlags.Instance;
            engine.AttachMessaging();
            window.AttachMessaging();
            typeof(MessengerBase<EngineProcessingMessageInfo>).GetField("MessagingBroadcaster", flags).SetValue(engine, broadcaster);
            var handler = typeof(MessengerBase<EngineProcessingMessageInfo>).GetMethod("MessagingListener_MessageReceived", flags);
            EngineProcessingMessageInfo received = null;
            window.MessageReceived += (s, e) => received = e.Value;

            engine.SendProgressChangeMessage(37);
            var serializer = new JsonSerializer();
            var dataGram = serializer.Deserialize<DataGram>(serializer.Serialize(broadcaster.Sent));
            handler.Invoke(window, new object[] { null, new XDMessageEventArgs(dataGram) });

            Assert.Equal(id, received.ProcessingId);
            Assert.Equal(37, received.Progress);

            received = null;
            handler.Invoke(window, new object[] { null, new XDMessageEventArgs(new DataGram(SingleEditorInstanceMessenger.Channel, dataGram.Message)) });
            Assert.Null(received);
        }
    }
}
