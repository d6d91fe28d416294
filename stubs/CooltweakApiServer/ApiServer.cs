// Stand-in for the product's web API server (the one CooltweakProxy talks to), which can't be had.
// A small HTTP server on 127.0.0.1 that answers each API action from the request it gets: the
// update check compares the request's version with the version the server was started with and
// serves a stand-in setup file of that version (not a real installer), the language packs are the
// *.locale assemblies of a folder, and the reports are kept and counted.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Threading;

using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

using Ixviro.Cooltweak.Localization;
using Ixviro.Cooltweak.Web.Api;
using Ixviro.Cooltweak.Web.Responses;

namespace CooltweakApiServer
{
    public class ApiServer : IDisposable
    {
        /// <summary>
        /// A language pack of the folder: its file's bytes and what its loader gives
        /// </summary>
        public class Pack
        {
            public byte[] Bytes;
            public ILocalizedPackage Package;
        }

        private readonly HttpListener listener = new HttpListener();
        private readonly Version version;
        private readonly List<Pack> packs = new List<Pack>();
        private readonly List<JObject> feedbackReports = new List<JObject>();
        private readonly List<JObject> errorReports = new List<JObject>();
        private readonly List<JObject> statsReports = new List<JObject>();

        /// <param name="version">Latest version of the application that the server offers</param>
        /// <param name="packFolder">Folder of the language packs (*.locale); may be null</param>
        /// <param name="port">Port on 127.0.0.1, 0 for a free one</param>
        public ApiServer(string version, string packFolder, int port = 0)
        {
            this.version = new Version(version);
            if (port == 0)
            {
                var probe = new TcpListener(IPAddress.Loopback, 0);
                probe.Start();
                port = ((IPEndPoint)probe.LocalEndpoint).Port;
                probe.Stop();
            }
            Url = "http://127.0.0.1:" + port + "/";
            listener.Prefixes.Add(Url);
            if (packFolder != null && Directory.Exists(packFolder))
                foreach (string file in Directory.GetFiles(packFolder, "*.locale").OrderBy(f => f, StringComparer.Ordinal))
                    LoadPack(file);
        }

        /// <summary>Root address; the proxy's ApiEndpointUrl</summary>
        public string Url { get; private set; }

        public IList<Pack> Packs { get { return packs; } }

        public int FeedbackReportCount { get { lock (feedbackReports) return feedbackReports.Count; } }

        public int StatsReportCount { get { lock (statsReports) return statsReports.Count; } }

        public IList<JObject> ErrorReports { get { lock (errorReports) return errorReports.ToList(); } }

        public ApiServer Start()
        {
            listener.Start();
            new Thread(Listen) { IsBackground = true, Name = "CooltweakApiServer" }.Start();
            return this;
        }

        public void Dispose()
        {
            try { listener.Close(); } catch { }
        }

        private void LoadPack(string file)
        {
            try
            {
                byte[] bytes = File.ReadAllBytes(file);
                Type loader = Assembly.Load(bytes).GetExportedTypes().First(t => typeof(IPackageLoader).IsAssignableFrom(t) && !t.IsAbstract);
                var package = ((IPackageLoader)Activator.CreateInstance(loader)).LoadLocalizedPackage();
                packs.Add(new Pack { Bytes = bytes, Package = package });
            }
            catch (Exception ex)
            {
                Console.Error.WriteLine("Language pack {0} left out: {1}", file, ex.Message);
            }
        }

        private void Listen()
        {
            while (listener.IsListening)
            {
                HttpListenerContext context;
                try { context = listener.GetContext(); }
                catch { return; }
                ThreadPool.QueueUserWorkItem(_ => Serve(context));
            }
        }

        private void Serve(HttpListenerContext context)
        {
            try
            {
                string path = context.Request.Url.AbsolutePath.Trim('/');
                if (context.Request.HttpMethod == "POST" && path == "api")
                {
                    string body;
                    using (var reader = new StreamReader(context.Request.InputStream, Encoding.UTF8))
                        body = reader.ReadToEnd();
                    Write(context, "application/json", JsonConvert.SerializeObject(Answer(body)));
                }
                else if (context.Request.HttpMethod == "GET" && path == "download/" + SetupFileName)
                {
                    Write(context, "application/octet-stream", SetupFile());
                }
                else if (path.Length > 0)
                {
                    // The site's pages (home, account, legal/privacypolicy, releasenotes, survey...),
                    // got, or posted the application's request data when opened as internal pages
                    Write(context, "text/html", "<html><body><h1>" + WebUtility.HtmlEncode(path) + "</h1></body></html>");
                }
                else
                {
                    context.Response.StatusCode = 404;
                    context.Response.Close();
                }
            }
            catch (Exception ex)
            {
                Console.Error.WriteLine(ex);
                try { context.Response.StatusCode = 500; context.Response.Close(); } catch { }
            }
        }

        private static void Write(HttpListenerContext context, string contentType, string text)
        {
            Write(context, contentType + "; charset=utf-8", Encoding.UTF8.GetBytes(text));
        }

        private static void Write(HttpListenerContext context, string contentType, byte[] bytes)
        {
            context.Response.ContentType = contentType;
            context.Response.ContentLength64 = bytes.Length;
            context.Response.OutputStream.Write(bytes, 0, bytes.Length);
            context.Response.Close();
        }

        /// <summary>
        /// The answer to one API call: {Request: ApiRequestData, Data: the action's data}
        /// </summary>
        public ApiResponse Answer(string body)
        {
            JObject call, request;
            try
            {
                call = JObject.Parse(body);
                request = call["Request"] as JObject;
            }
            catch (JsonException ex)
            {
                return Error(400, "Malformed request: " + ex.Message);
            }
            if (request == null)
                return Error(400, "The request data is missing");

            JObject data = call["Data"] as JObject;
            var action = (ApiActions)(int)request["Action"];
            string culture = (string)request["UserCulture"] ?? "";
            object result;
            switch (action)
            {
                case ApiActions.Ping:
                    result = new PingResponseData { ApiInfo = "CooltweakApiServer " + version };
                    break;
                case ApiActions.UpdateCheck:
                    result = UpdateCheck(request, data);
                    break;
                case ApiActions.AboutBox:
                    result = new AboutBoxResponseData
                    {
                        IsUpdateNeeded = ClientVersion(request, data == null ? null : data["UpdateCheckData"] as JObject) < version,
                        ThanksList = packs.SelectMany(p => p.Package.Contributors.Values.Select(c => new { c.Label, p.Package.CultureLabel }))
                                          .GroupBy(c => c.Label)
                                          .ToDictionary(g => g.Key, g => String.Join(", ", g.Select(c => c.CultureLabel).Distinct()))
                    };
                    break;
                case ApiActions.GetNewsList:
                    result = new GetNewsListResponseData { Culture = culture, NewsList = News(culture) };
                    break;
                case ApiActions.SurveyForm:
                case ApiActions.FeedbackForm:
                    string form = action == ApiActions.SurveyForm ? "survey" : "feedback";
                    result = new SurveyFormResponseData { Url = Url + form + "?session=" + (string)request["ApplicationSessionId"], FinishUrl = Url + form + "/done", FormWidth = 800, FormHeight = 600 };
                    break;
                case ApiActions.GetLanguagePackList:
                    result = new GetLanguagePackListResponseData
                    {
                        Packages = packs.Select(p => new GetLanguagePackListResponseData.LanguagePackInfo
                        {
                            PackageId = p.Package.Id,
                            Culture = p.Package.Culture.Name,
                            CultureLabel = p.Package.CultureLabel,
                            TotalStringCount = p.Package.Values.Count,
                            CompleteStringCount = p.Package.Values.Values.Count(v => !v.IsEmpty),
                            ValidatedStringCount = p.Package.Values.Values.Count(v => v.IsValidated),
                            IsOfficial = true,
                            DateLastUpdate = p.Package.DateCreation,
                            Contributors = p.Package.Contributors.Values.Select(c => c.Label).ToList()
                        }).ToList()
                    };
                    break;
                case ApiActions.DownloadLanguagePack:
                    string wanted = data == null ? null : (string)data["Culture"];
                    Pack pack = packs.Where(p => String.Equals(p.Package.Culture.Name, wanted, StringComparison.OrdinalIgnoreCase))
                                     .OrderByDescending(p => new Version(p.Package.Version)).FirstOrDefault();
                    if (pack == null)
                        return Error(404, "No language pack for the culture '" + wanted + "'");
                    result = new DownloadLanguagePackResponseData
                    {
                        PackageId = pack.Package.Id,
                        Culture = pack.Package.Culture.Name,
                        Data = pack.Bytes,
                        DataLength = pack.Bytes.Length,
                        DataHash = Md5Hex(pack.Bytes)
                    };
                    break;
                case ApiActions.FeedbackReport:
                    result = new FeedbackReportResponseData { Message = "Feedback report #" + Keep(feedbackReports, data) + " received" };
                    break;
                case ApiActions.ErrorReport:
                    result = new ErrorReportResponseData { Message = "Error report #" + Keep(errorReports, new JObject { ["Request"] = request, ["Data"] = data }) + " received" };
                    break;
                case ApiActions.StatsReport:
                    result = new StatsReportResponseData { Message = "Stats report #" + Keep(statsReports, data) + " received" };
                    break;
                default:
                    return Error(501, "The action " + action + " is not served");
            }

            // What every response carries: this server serves plain HTTP and, standing in for the
            // licence server too, knows no licence.
            JObject answer = JObject.FromObject(result);
            long? licenceId = (long?)request["LicenceId"];
            answer["Ticks"] = DateTime.UtcNow.Ticks;
            answer["LicenceId"] = licenceId ?? 0;
            answer["LicenceStatus"] = (int)(licenceId.HasValue ? LicenceValidationStatus.InvalidId : LicenceValidationStatus.NoLicence);
            answer["LastAvailableNews"] = packs.Count == 0 ? (long?)null : packs.Count;
            answer["IsHttpsEnabled"] = false;
            answer["Actions"] = new JArray();
            return new ApiResponse { IsSuccess = true, Code = 200, Data = answer.ToString(Formatting.None) };
        }

        private static ApiResponse Error(int code, string message)
        {
            return new ApiResponse { IsSuccess = false, Code = code, Message = message, Error = message };
        }

        /// <summary>An MD5 digest as hexadecimal digits, as the client checks a download.</summary>
        private static string Md5Hex(byte[] bytes)
        {
            using (MD5 md5 = MD5.Create())
                return BitConverter.ToString(md5.ComputeHash(bytes)).Replace("-", "");
        }

        private static int Keep(List<JObject> reports, JObject report)
        {
            lock (reports)
            {
                reports.Add(report ?? new JObject());
                return reports.Count;
            }
        }

        /// <summary>
        /// The client's version: the request's application version, else the highest of the
        /// assemblies an update check lists
        /// </summary>
        private static Version ClientVersion(JObject request, JObject updateCheckData)
        {
            Version parsed;
            if (Version.TryParse((string)request["ApplicationVersion"] ?? "", out parsed))
                return parsed;
            var assemblies = updateCheckData == null ? null : updateCheckData["Assemblies"] as JArray;
            return assemblies == null ? new Version(0, 0)
                : assemblies.Select(a => Version.TryParse((string)a["Version"] ?? "", out parsed) ? parsed : new Version(0, 0)).DefaultIfEmpty(new Version(0, 0)).Max();
        }

        private string SetupFileName { get { return "setup-" + version + ".msi"; } }

        /// <summary>
        /// The setup file of the latest version: a stand-in, not an installer that msiexec takes
        /// </summary>
        private byte[] SetupFile()
        {
            return Encoding.UTF8.GetBytes("Stand-in setup file of version " + version + ", served by CooltweakApiServer.");
        }

        /// <summary>
        /// The V3 update check response, with the full package of the latest version
        /// </summary>
        private object UpdateCheck(JObject request, JObject data)
        {
            bool isNeeded = ClientVersion(request, data) < version;
            byte[] setup = SetupFile();
            var package = new UpdateCheckResponseData
            {
                IsUpdateNeeded = isNeeded,
                LatestVersion = version.ToString(),
                LatestVersionDownloadUrl = Url + "download/" + SetupFileName,
                LatestVersionFileSize = setup.Length,
                FileName = SetupFileName,
                ReleaseNotesUrl = Url + "releasenotes?version=" + version,
                FormWidth = 800,
                FormHeight = 600
            };
            package.CheckSum = Md5Hex(setup);
            return new UpdateCheckResponseDataV3
            {
                IsUpdateAvailable = isNeeded,
                LatestVersion = version.ToString(),
                FullPackage = package
            };
        }

        /// <summary>
        /// The news: one per language pack, newest first; a pack of the reader's culture is important
        /// </summary>
        private IList<GetNewsListResponseData.NewsData> News(string culture)
        {
            return packs.Select((p, i) => new GetNewsListResponseData.NewsData
            {
                Id = i + 1,
                Title = p.Package.CultureLabel + " (" + p.Package.Culture.Name + ") " + p.Package.Version,
                Content = "Language pack " + p.Package.CultureLabel + " " + p.Package.Version + ": "
                          + p.Package.Values.Values.Count(v => !v.IsEmpty) + " of " + p.Package.Values.Count + " texts translated.",
                ContentCulture = culture,
                ContentType = (int)NewsContentTypes.Text,
                Date = p.Package.DateCreation,
                NewsType = (byte)NewsTypes.Annoucement,
                Importance = (int)(String.Equals(p.Package.Culture.Name, culture, StringComparison.OrdinalIgnoreCase) ? NewsImportances.Important : NewsImportances.Normal),
                Link = Url + "news/read?n=" + (i + 1)
            }).OrderByDescending(n => n.Date).ToList();
        }
    }
}
