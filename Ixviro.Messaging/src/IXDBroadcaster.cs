namespace Ixviro.Messaging
{
    /// <summary>
    /// Sends messages to every listener registered on a channel.
    /// </summary>
    public interface IXDBroadcaster
    {
        /// <summary>
        /// Sends <paramref name="message"/> to the listeners registered on <paramref name="channel"/>.
        /// </summary>
        void SendToChannel(string channel, string message);
    }
}
