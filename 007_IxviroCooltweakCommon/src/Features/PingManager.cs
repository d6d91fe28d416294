/*
 * Runs two independent connectivity probes and records each outcome as a signed status code in a
 * PingTestInfo: first a ping through the configured proxy, then a direct request to a fixed HTTPS
 * address. Positive values are HTTP status codes and negated values mark failures. A negated OK
 * means an empty ping reply, and a negated WebExceptionStatus means a transport failure. A
 * separate method starts an asynchronous ping whose callbacks ignore the outcome. Small static
 * helpers wrap each proxy or framework call.
 */
using Ixviro.Cooltweak.Common.Data;
using Ixviro.Cooltweak.Configuration;
using Ixviro.Cooltweak.Web;
using Ixviro.Cooltweak.Web.Responses;
using System;
using System.Net;

namespace Ixviro.Cooltweak.Common.Features
{
    public static class PingManager
    {
        public static PingTestInfo PingTest()
        {
            var result = new PingTestInfo();

            try
            {
                var response = GetPingResponseData(GetCooltweakProxy());
                // A null reply and a reply without ApiInfo both count as failure and are recorded
                // as -200.
                if (response != null && GetApiInfo(response) != null)
                {
                    result.ApiAccessStatus = (int)HttpStatusCode.OK;
                }
                else
                {
                    result.ApiAccessStatus = -(int)HttpStatusCode.OK;
                }
            }
            catch (Core.Exceptions.WrappedErrorException axe)
            {
                result.ApiErrorMessage = GetStringRepresentation(axe);
                // Only a WebException wrapped inside the proxy's exception yields a transport
                // status. Any other inner exception, or none, leaves the status at 0.
                var webException = GetInnerException(axe) as WebException;
                if (webException == null)
                {
                    result.ApiAccessStatus = 0;
                }
                else
                {
                    // For example, a WebExceptionStatus of Timeout (14) is stored as -14.
                    result.ApiAccessStatus = -1 * (int)GetWebExceptionStatus(webException);
                }
            }
            catch (Exception ex)
            {
                result.ApiErrorMessage = GetStringRepresentation(ex);
                result.ApiAccessStatus = 0;
            }

            // This stage runs whatever the outcome of the proxy ping, so the two results can
            // differ.
            try
            {
                using (var response = GetWebResponse(GetWebRequestByUrl("https://www.cooltweak.com")))
                {
                    // GetResponse throws a WebException for error HTTP codes, so this line
                    // normally records success codes. A 404, for instance, lands in the handler
                    // below as -7 (ProtocolError).
                    result.NetworkAccessStatus = (int)GetHttpStatusCode(response as HttpWebResponse);
                }
            }
            catch (WebException webException)
            {
                result.NetworkErrorMessage = GetStringRepresentation(webException);
                result.NetworkAccessStatus = -(int)GetWebExceptionStatus(webException);
            }
            catch (Exception ex)
            {
                result.NetworkErrorMessage = GetStringRepresentation(ex);
                result.NetworkAccessStatus = 0;
            }

            return result;
        }

        public static void SendPingRequestAsync()
        {
            var proxy = GetCooltweakProxy();
            // Both callbacks return false and exceptions thrown while starting the ping are
            // discarded, so the caller learns nothing about the outcome.
            try
            {
                PingAsync(proxy,
                r =>
                {
                    return false;
                },
                exception =>
                {
                    return false;
                });
            }
            catch
            {

            }
        }

        static CooltweakProxy GetCooltweakProxy()
        {
            return ConfigurationManager.GetCooltweakProxy();
        }

        static PingResponseData GetPingResponseData(CooltweakProxy proxy)
        {
            return proxy.Ping();
        }

        static string GetApiInfo(PingResponseData response)
        {
            return response.ApiInfo;
        }

        static string GetStringRepresentation(object obj)
        {
            return obj.ToString();
        }

        static Exception GetInnerException(Exception exception)
        {
            return exception.InnerException;
        }

        static WebExceptionStatus GetWebExceptionStatus(WebException exception)
        {
            return exception.Status;
        }

        static WebRequest GetWebRequestByUrl(string url)
        {
            return WebRequest.Create(url);
        }

        static WebResponse GetWebResponse(WebRequest request)
        {
            return request.GetResponse();
        }

        /// <summary>
        /// If the response was not an HttpWebResponse, the `as` cast passes null here. The
        /// resulting exception is caught by the general handler and recorded as 0.
        /// </summary>
        static HttpStatusCode GetHttpStatusCode(HttpWebResponse response)
        {
            return response.StatusCode;
        }

        static void PingAsync(CooltweakProxy proxy, Func<PingResponseData, bool> callback, Func<Exception, bool> errorCallback)
        {
            proxy.PingAsync(callback, errorCallback);
        }
    }
}
