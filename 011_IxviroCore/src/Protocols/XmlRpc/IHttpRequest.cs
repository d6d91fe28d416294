/*
 * Abstracts the request body stream and HTTP method that handlers read.
 */
using System.IO;

namespace Ixviro.Core.Protocols.XmlRpc
{
    public interface IHttpRequest
    {
        Stream InputStream { get; }

        string HttpMethod { get; }
    }
}
