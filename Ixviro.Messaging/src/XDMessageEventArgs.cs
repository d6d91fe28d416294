using System;
using Ixviro.Messaging.Messages;

namespace Ixviro.Messaging
{
    /// <summary>
    /// The message received by an <see cref="IXDListener"/>.
    /// </summary>
    public class XDMessageEventArgs : EventArgs
    {
        /// <summary>
        /// The channel and the message text.
        /// </summary>
        public DataGram DataGram { get; private set; }

        public XDMessageEventArgs(DataGram dataGram)
        {
            DataGram = dataGram;
        }
    }
}
