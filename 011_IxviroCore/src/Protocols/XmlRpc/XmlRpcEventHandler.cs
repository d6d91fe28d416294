/*
 * Declares callback signatures for events that carry XML-RPC request or response arguments.
 */
namespace Ixviro.Core.Protocols.XmlRpc
{
    public delegate void XmlRpcRequestEventHandler(object sender, XmlRpcRequestEventArgs args);
    public delegate void XmlRpcResponseEventHandler(object sender, XmlRpcResponseEventArgs args);
}
