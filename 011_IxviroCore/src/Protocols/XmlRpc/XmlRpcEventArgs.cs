using System;

namespace Ixviro.Core.Protocols.XmlRpc
{
    /// <summary>
    /// Data of the XmlRpcRequestEventHandler event.
    /// </summary>
    public class XmlRpcRequestEventArgs : EventArgs
    {
    }

    /// <summary>
    /// Data of the XmlRpcResponseEventHandler event.
    /// </summary>
    public class XmlRpcResponseEventArgs : EventArgs
    {
    }
}
