using System;

namespace Ixviro.Messaging
{
    /// <summary>
    /// Receives the messages sent on the channels it is registered on.
    /// </summary>
    public interface IXDListener : IDisposable
    {
        /// <summary>
        /// Raised for each message received on a registered channel.
        /// </summary>
        event EventHandler<XDMessageEventArgs> MessageReceived;

        /// <summary>
        /// Starts receiving the messages sent on <paramref name="channel"/>.
        /// </summary>
        void RegisterChannel(string channel);

        /// <summary>
        /// Stops receiving the messages sent on <paramref name="channel"/>.
        /// </summary>
        void UnRegisterChannel(string channel);
    }
}
