/*
 * Contract for a component that reads one request and writes its response.
 */
namespace Ixviro.Core.Protocols.XmlRpc
{
    public interface IHttpRequestHandler
    {
        void HandleHttpRequest(IHttpRequest httpReq, IHttpResponse httpResp);
    }
}
