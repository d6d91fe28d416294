using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;

using Newtonsoft.Json;

using Ixviro.Core;
using Ixviro.Core.Data;
using Ixviro.Core.Utils;

using Ixviro.Cooltweak.Web.Api;
using Ixviro.Cooltweak.Web.Requests;
using Ixviro.Cooltweak.Web.Requests.V3;
using Ixviro.Cooltweak.Web.Responses;

namespace Ixviro.Cooltweak.Web
{
    /// <summary>
    /// Client of the web API. Each call posts the <see cref="ApiRequestData"/> of the application,
    /// with its action and its own data, as JSON to <see cref="ApiUrl"/>, and reads the JSON
    /// <see cref="ApiResponse"/> envelope whose Data holds the action's response data. The actions,
    /// licence status, latest news and HTTPS state that a response carries raise the static events.
    /// </summary>
    public class CooltweakProxy
    {
        #region ProxyEventArgs
        /// <summary>
        /// Arguments of the proxy's events
        /// </summary>
        public class ProxyEventArgs<T> : EventArgs<T>
        {
            public ProxyEventArgs(T value) : base(value)
            {
            }
        }
        #endregion

        #region Events
        /// <summary>
        /// Raised for each action that a response asks the application to carry out
        /// </summary>
        public static event EventHandler<ProxyEventArgs<ApiResponseAction>> ActionRequested;

        /// <summary>
        /// Raised when a response gives the state of a licence (its id and status)
        /// </summary>
        public static event EventHandler<ProxyEventArgs<KeyValuePair<long, LicenceValidationStatus>>> LicenceStateUpdated;

        /// <summary>
        /// Raised when a response names a latest news other than the one known so far
        /// </summary>
        public static event EventHandler<ProxyEventArgs<long>> LatestNewsIdUpdated;

        /// <summary>
        /// Raised when a response says that the API's HTTPS state differs from the proxy's
        /// </summary>
        public static event EventHandler<ProxyEventArgs<bool>> IsHttpsEnabledChanged;
        #endregion

        #region Settings
        private static string apiEndpointUrl = "http://www.cooltweak.com/";
        private static CooltweakProxy current;
        private static long latestNewsId;

        /// <summary>
        /// Synchronization context of the thread that started the async call running on this thread
        /// </summary>
        [ThreadStatic]
        private static SynchronizationContext callerContext;

        /// <summary>
        /// Root address of the web site and of its API; a setting, set by the configuration
        /// </summary>
        public static string ApiEndpointUrl
        {
            get { return apiEndpointUrl; }
            set { apiEndpointUrl = value; }
        }

        /// <summary>
        /// Address of the user's account pages
        /// </summary>
        public static string WebUserAccountUrl
        {
            get { return Combine(ApiEndpointUrl, "account"); }
        }

        /// <summary>
        /// The proxy the application uses
        /// </summary>
        public static CooltweakProxy Current
        {
            get { return current ?? (current = new CooltweakProxy()); }
        }

        public string ApplicationId { get; set; }

        public string ApplicationToken { get; set; }

        public string ApplicationVersion { get; set; }

        public string ApplicationSessionId { get; set; }

        public long? LicenceId { get; set; }

        public bool IsOnlyCoolTweakNews { get; set; }

        /// <summary>
        /// True once the API has said it is ready for HTTPS: the calls then use https
        /// </summary>
        public bool IsHttpsEnabled { get; set; }

        /// <summary>
        /// Time out of a call, in milliseconds
        /// </summary>
        public int Timeout { get; set; }

        /// <summary>
        /// Address the API calls are posted to
        /// </summary>
        public string ApiUrl
        {
            get
            {
                string root = ApiEndpointUrl;
                if (IsHttpsEnabled && root.StartsWith("http://", StringComparison.OrdinalIgnoreCase))
                    root = "https://" + root.Substring("http://".Length);
                return Combine(root, "api");
            }
        }
        #endregion

        #region Constructor
        public CooltweakProxy()
        {
            ApplicationSessionId = Guid.NewGuid().ToString();
            Timeout = 30000;
        }
        #endregion

        #region Web pages
        public string GetWebHomeUrl()
        {
            return Combine(ApiEndpointUrl, "home");
        }

        public string GetWebPrivacyUrl()
        {
            return Combine(ApiEndpointUrl, "legal/privacypolicy");
        }

        public string GetUpdateReleaseNotesUrl(ShortVersionInfo previousVersion)
        {
            string url = Combine(ApiEndpointUrl, "releasenotes");
            return previousVersion == null ? url : url + "?from=" + Uri.EscapeDataString(previousVersion.ToString());
        }

        /// <summary>
        /// A page of the site, posted the application's request data so that the site knows it
        /// </summary>
        public InternalPageRequestData BuildInternalPageRequestData(string url)
        {
            ApiRequestData request = GetApiRequestData();
            request.Action = ApiActions.InternalPage;
            return new InternalPageRequestData
            {
                Url = url,
                PostData = Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(new { Request = request })),
                AdditionnalHeaders = "Content-Type: application/json\r\n"
            };
        }

        /// <summary>
        /// The command that a site address of the form {endpoint}command/{name} asks for, or
        /// Unknown for any other address
        /// </summary>
        public RemoteCommands ParseRemoteCommandUrl(string url)
        {
            string prefix = Combine(ApiEndpointUrl, "command/");
            RemoteCommands command;
            if (url != null && url.StartsWith(prefix, StringComparison.OrdinalIgnoreCase)
                && Enum.TryParse(url.Substring(prefix.Length).Trim('/'), true, out command))
                return command;
            return RemoteCommands.Unknown;
        }
        #endregion

        #region API calls
        public ApiRequestData GetApiRequestData()
        {
            return new ApiRequestData
            {
                ApplicationId = ApplicationId,
                ApplicationToken = ApplicationToken,
                ApplicationVersion = ApplicationVersion,
                ApplicationSessionId = ApplicationSessionId,
                UserCulture = Thread.CurrentThread.CurrentUICulture.Name,
                SystemCulture = CultureInfo.InstalledUICulture.Name,
                Device = DeviceTypes.WindowsComputer,
                LicenceId = LicenceId,
                IsOnlyCoolTweakNews = IsOnlyCoolTweakNews
            };
        }

        public PingResponseData Ping()
        {
            return Send<PingResponseData>(ApiActions.Ping, null, null);
        }

        public void PingAsync(Func<PingResponseData, bool> callback, Func<Exception, bool> errorCallback)
        {
            StartAsync(Ping, callback, errorCallback, "PingAsync");
        }

        /// <summary>
        /// Update check of the given assemblies
        /// </summary>
        public void CheckUpdatesAsync(UpdateCheckRequestDataV3 request, Func<UpdateCheckResponseDataV3, bool> callback, Func<Exception, bool> errorCallback)
        {
            StartAsync(() => Send<UpdateCheckResponseDataV3>(ApiActions.UpdateCheck, request, null), callback, errorCallback, "CheckUpdatesAsync");
        }

        public void GetAboutBoxContentAsync(AboutBoxRequestDataV3 request, Func<AboutBoxResponseData, bool> callback, Func<Exception, bool> errorCallback)
        {
            StartAsync(() => Send<AboutBoxResponseData>(ApiActions.AboutBox, request, null), callback, errorCallback, "GetAboutBoxContentAsync");
        }

        public GetNewsListResponseData GetNewsList()
        {
            return Send<GetNewsListResponseData>(ApiActions.GetNewsList, null, null);
        }

        public void GetNewsListAsync(Func<GetNewsListResponseData, bool> callback, Func<Exception, bool> errorCallback)
        {
            StartAsync(GetNewsList, callback, errorCallback, "GetNewsListAsync");
        }

        public SurveyFormResponseData GetSurveyForm()
        {
            return Send<SurveyFormResponseData>(ApiActions.SurveyForm, null, null);
        }

        public void GetLanguagePackListAsync(Func<GetLanguagePackListResponseData, bool> callback, Func<Exception, bool> errorCallback)
        {
            StartAsync(() => Send<GetLanguagePackListResponseData>(ApiActions.GetLanguagePackList, null, null), callback, errorCallback, "GetLanguagePackListAsync");
        }

        public void DownloadLanguagePackAsync(DownloadLanguagePackRequestData request, Func<DownloadLanguagePackResponseData, bool> callback, Func<Exception, bool> errorCallback)
        {
            StartAsync(() => Send<DownloadLanguagePackResponseData>(ApiActions.DownloadLanguagePack, request, null), callback, errorCallback, "DownloadLanguagePackAsync");
        }

        public FeedbackReportResponseData SendFeedbackReportData(FeedbackReportRequestData reportData)
        {
            return Send<FeedbackReportResponseData>(ApiActions.FeedbackReport, reportData, null);
        }

        public StatsReportResponseData SendStatsReportData(StatsReportRequestDataV3 reportData)
        {
            return Send<StatsReportResponseData>(ApiActions.StatsReport, reportData, null);
        }

        /// <summary>
        /// Reports an error of the given session
        /// </summary>
        public ErrorReportResponseData SendErrorReport(Exception error, Guid sessionId)
        {
            return Send<ErrorReportResponseData>(ApiActions.ErrorReport, new ErrorReportRequestData(error), sessionId.ToString());
        }

        public void SendErrorReportAsync(Exception error, Guid sessionId, Func<ErrorReportResponseData, bool> callback, Func<Exception, bool> errorCallback)
        {
            StartAsync(() => SendErrorReport(error, sessionId), callback, errorCallback, "SendErrorReportAsync");
        }
        #endregion

        #region Transport
        /// <summary>
        /// Posts the request and returns the response's data; every failure is an
        /// <see cref="ApiResponseException{T}"/> whose type tells where it failed, and whose code
        /// is the server's own code when the server answered with an error
        /// </summary>
        private T Send<T>(ApiActions action, object data, string sessionId) where T : ApiResponseData
        {
            ApiRequestData request = GetApiRequestData();
            request.Action = action;
            if (sessionId != null)
                request.ApplicationSessionId = sessionId;

            string code = "Api." + action;
            string text;
            try
            {
                byte[] body = Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(new { Request = request, Data = data }));
                HttpWebRequest http = (HttpWebRequest)WebRequest.Create(ApiUrl);
                http.Method = "POST";
                http.ContentType = "application/json; charset=utf-8";
                http.Timeout = Timeout;
                http.ContentLength = body.Length;
                using (Stream stream = http.GetRequestStream())
                    stream.Write(body, 0, body.Length);
                using (WebResponse response = http.GetResponse())
                using (StreamReader reader = new StreamReader(response.GetResponseStream(), Encoding.UTF8))
                    text = reader.ReadToEnd();
            }
            catch (WebException ex)
            {
                throw new ApiResponseException<T>(code, ex.Status == WebExceptionStatus.ProtocolError ? ApiResponseException.ApiResponseErrorTypes.InvalidHttpStatus : ApiResponseException.ApiResponseErrorTypes.NetworkError, ex);
            }

            if (String.IsNullOrEmpty(text))
                throw new ApiResponseException<T>(code, ApiResponseException.ApiResponseErrorTypes.EmptyResponseData, null);

            ApiResponse apiResponse;
            try
            {
                apiResponse = JsonConvert.DeserializeObject<ApiResponse>(text);
            }
            catch (Exception ex)
            {
                throw new ApiResponseException<T>(code, ApiResponseException.ApiResponseErrorTypes.InvalidResponseDataCast, ex);
            }
            if (apiResponse == null)
                throw new ApiResponseException<T>(code, ApiResponseException.ApiResponseErrorTypes.EmptyResponseData, null);

            T responseData = null;
            if (!String.IsNullOrEmpty(apiResponse.Data))
            {
                try
                {
                    responseData = JsonConvert.DeserializeObject<T>(apiResponse.Data);
                }
                catch (Exception ex)
                {
                    throw new ApiResponseException<T>(code, ApiResponseException.ApiResponseErrorTypes.InvalidSpecificDataCast, ex) { Response = apiResponse };
                }
            }
            if (responseData != null)
                ProcessResponseData(responseData);

            if (!apiResponse.IsSuccess)
                throw new ApiResponseException<T>(apiResponse.Code.ToString(CultureInfo.InvariantCulture), ApiResponseException.ApiResponseErrorTypes.ServerManagedError, new Exception(apiResponse.Message ?? apiResponse.Error)) { Response = apiResponse, ResponseData = responseData };
            if (responseData == null)
                throw new ApiResponseException<T>(code, ApiResponseException.ApiResponseErrorTypes.EmptyResponseData, null) { Response = apiResponse };

            return responseData;
        }

        /// <summary>
        /// Raises the events for what the response carries beside its own data
        /// </summary>
        private void ProcessResponseData(ApiResponseData data)
        {
            if (data.Actions != null)
                foreach (ApiResponseAction action in data.Actions)
                    Raise(ActionRequested, action);

            if (data.LicenceId != 0)
                Raise(LicenceStateUpdated, new KeyValuePair<long, LicenceValidationStatus>(data.LicenceId, data.LicenceStatus));

            if (data.LastAvailableNews.HasValue && Interlocked.Exchange(ref latestNewsId, data.LastAvailableNews.Value) != data.LastAvailableNews.Value)
                Raise(LatestNewsIdUpdated, data.LastAvailableNews.Value);

            if (data.IsHttpsEnabled != IsHttpsEnabled)
            {
                IsHttpsEnabled = data.IsHttpsEnabled;
                Raise(IsHttpsEnabledChanged, data.IsHttpsEnabled);
            }
        }

        /// <summary>
        /// Raises the event on the thread of the call, or, in an async call, on the synchronization
        /// context of the thread that started it
        /// </summary>
        private void Raise<T>(EventHandler<ProxyEventArgs<T>> handler, T value)
        {
            if (handler == null)
                return;
            ProxyEventArgs<T> args = new ProxyEventArgs<T>(value);
            if (callerContext != null)
                callerContext.Post(state => handler(this, args), null);
            else
                handler(this, args);
        }

        /// <summary>
        /// Runs the call in the background; the events that it raises and the callbacks run on the
        /// caller's synchronization context. An error that no callback handles is logged.
        /// </summary>
        private static void StartAsync<T>(Func<T> call, Func<T, bool> callback, Func<Exception, bool> errorCallback, string code) where T : class
        {
            SynchronizationContext context = SynchronizationContext.Current;
            AsyncManager.StartAsync<AsyncManager.AsyncMethodResults<T>>(
                () =>
                {
                    callerContext = context;
                    try
                    {
                        return new AsyncManager.AsyncMethodResults<T>(call()) { IsSuccess = true };
                    }
                    catch (Exception ex)
                    {
                        return new AsyncManager.AsyncMethodResults<T>(null) { Error = ex };
                    }
                    finally
                    {
                        callerContext = null;
                    }
                },
                result =>
                {
                    if (result.IsSuccess)
                    {
                        if (callback != null)
                            callback(result.Data);
                    }
                    else if (errorCallback == null || !errorCallback(result.Error))
                    {
                        LogManager.LogError("CooltweakProxy." + code, result.Error);
                    }
                },
                new AsyncManager.AsyncMethodCallInfo("CooltweakProxy." + code, null));
        }

        private static string Combine(string root, string path)
        {
            return (root ?? String.Empty).TrimEnd('/') + "/" + path;
        }
        #endregion
    }
}
