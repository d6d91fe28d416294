namespace Ixviro.Core.Protocols.XmlRpc
{
    /// <summary>
    /// The reply side of an IHttpRequestHandler call.
    /// </summary>
    public interface IHttpResponse
    {
    }
}
