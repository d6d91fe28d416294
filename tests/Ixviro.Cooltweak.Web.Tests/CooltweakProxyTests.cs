/*
 * Checks each CooltweakProxy call over HTTP against a local ApiServer. The constructor starts the
 * server, points the static ApiEndpointUrl at it, and builds a proxy with a fresh application id
 * and version 2.1.0, the same version the server is given. Dispose stops the server. Asynchronous
 * calls take a success callback and an error callback, and Await turns them into a blocking call
 * that returns the result and an error. The static LicenceStateUpdated event is subscribed and
 * removed inside try/finally, so no handler outlives its test.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading;

using CooltweakApiServer;
using Ixviro.Core;
using Ixviro.Core.Exceptions;
using Ixviro.Cooltweak.Web.Api;
using Ixviro.Cooltweak.Web.Requests;
using Ixviro.Cooltweak.Web.Requests.V3;
using Ixviro.Cooltweak.Web.Responses;
using Xunit;

namespace Ixviro.Cooltweak.Web.Tests
{
    /// <summary>
    /// Each proxy call end to end against the stand-in server, started here on a free port.
    /// </summary>
    public class CooltweakProxyTests : IDisposable
    {
        /// <summary>
        /// xUnit creates a new instance for each test, so each test gets a server of its own, with
        /// report counters starting at zero.
        /// </summary>
        readonly ApiServer server;
        readonly CooltweakProxy proxy;

        public CooltweakProxyTests()
        {
            // The version 2.1.0 given here is what Ping's ApiInfo and the update check's
            // LatestVersion are compared against below.
            server = new ApiServer("2.1.0", AppDomain.CurrentDomain.BaseDirectory).Start();
            CooltweakProxy.ApiEndpointUrl = server.Url;
            // ApplicationVersion equals the server's version, so an update check made without
            // changing it finds no update.
            proxy = new CooltweakProxy { ApplicationId = Guid.NewGuid().ToString(), ApplicationVersion = "2.1.0" };
        }

        public void Dispose()
        {
            server.Dispose();
        }

        /// <summary>Runs an async call and waits for one of its callbacks.</summary>
        static T Await<T>(Action<Func<T, bool>, Func<Exception, bool>> start, out Exception error) where T : class
        {
            // Whichever callback runs stores its value and releases the wait. Both return true.
            T result = null;
            Exception failure = null;
            using (var done = new ManualResetEventSlim())
            {
                // start receives the two callbacks, so a test can pass a method group such as
                // proxy.PingAsync, or a lambda that supplies the request argument.
                start(r => { result = r; done.Set(); return true; }, e => { failure = e; done.Set(); return true; });
                // If no callback runs within 30 seconds, the test fails with "no callback" instead
                // of hanging.
                Assert.True(done.Wait(30000), "no callback");
            }
            // On the error path the result stays null; the error tests below assert exactly that.
            error = failure;
            return result;
        }

        [Fact]
        public void PingNewsAboutBoxAndReportsAreAnswered()
        {
            // Collects each licence id and status the proxy raises, to see what the server
            // answered for licence 42.
            var licences = new List<KeyValuePair<long, LicenceValidationStatus>>();
            EventHandler<CooltweakProxy.ProxyEventArgs<KeyValuePair<long, LicenceValidationStatus>>> onLicence = (s, e) => licences.Add(e.Value);
            CooltweakProxy.LicenceStateUpdated += onLicence;
            try
            {
                // The licence id travels with the call. Ping is synchronous, so the event has
                // already been raised when the Single assertion runs.
                proxy.LicenceId = 42;
                Assert.Contains("2.1.0", proxy.Ping().ApiInfo);
                // The stand-in knows no licence: it refuses it.
                Assert.Equal(new KeyValuePair<long, LicenceValidationStatus>(42, LicenceValidationStatus.InvalidId), licences.Single());

                Exception error;
                GetNewsListResponseData newsList = Await<GetNewsListResponseData>(proxy.GetNewsListAsync, out error);
                Assert.Null(error);
                // The news list is expected to hold as many entries as the server has language
                // packs.
                Assert.Equal(server.Packs.Count, newsList.NewsList.Count);

                var about = new AboutBoxRequestDataV3 { UpdateCheckData = new UpdateCheckRequestDataV3() };
                AboutBoxResponseData aboutBox = Await<AboutBoxResponseData>((ok, ko) => proxy.GetAboutBoxContentAsync(about, ok, ko), out error);
                // An empty update check inside the about box request leaves IsUpdateNeeded false.
                Assert.False(aboutBox.IsUpdateNeeded);
                // Contributors of the server's packs appear in the thanks list, keyed by their
                // label.
                Assert.Contains(server.Packs.SelectMany(p => p.Package.Contributors.Values).First().Label, aboutBox.ThanksList.Keys);

                // Each report endpoint answers with its running number. It is #1 because this
                // test's server is new.
                Assert.Contains("#1", proxy.SendFeedbackReportData(new FeedbackReportRequestData { UserMessage = "hello" }).Message);
                Assert.Contains("#1", proxy.SendStatsReportData(new StatsReportRequestDataV3()).Message);
                var session = Guid.NewGuid();
                // The error code and the session id passed here are read back from the JSON report
                // that the server recorded.
                proxy.SendErrorReport(new WrappedErrorException("E42", "broken", new System.InvalidOperationException("inner")), session);
                Assert.Equal(1, server.FeedbackReportCount);
                Assert.Equal(1, server.StatsReportCount);
                var report = server.ErrorReports.Single();
                // The recorded report is indexed by its JSON structure, at Data.Error.ErrorCode
                // and Request.ApplicationSessionId.
                Assert.Equal("E42", (string)report["Data"]["Error"]["ErrorCode"]);
                Assert.Equal(session.ToString(), (string)report["Request"]["ApplicationSessionId"]);
            }
            finally
            {
                CooltweakProxy.LicenceStateUpdated -= onLicence;
            }
        }

        /// <summary>A thread's context that runs what is posted to it when the thread pumps.</summary>
        sealed class QueueContext : SynchronizationContext
        {
            /// <summary>
            /// Posted work only runs when the owning thread takes it from this queue, which shows
            /// which thread the proxy delivers its callbacks on.
            /// </summary>
            public readonly BlockingCollection<Action> Queue = new BlockingCollection<Action>();
            public override void Post(SendOrPostCallback d, object state) { Queue.Add(() => d(state)); }
        }

        [Fact]
        public void AnAsyncCallRaisesTheLicenceStateAndItsCallbackOnTheCallersContext()
        {
            // The three ids start at different values, so one that is never set fails its equality
            // check. callbackThread below zero also keeps the pump loop running, and the error
            // callback sets it to 0 to end the loop.
            int caller = 0, licenceThread = -1, callbackThread = -1;
            EventHandler<CooltweakProxy.ProxyEventArgs<KeyValuePair<long, LicenceValidationStatus>>> onLicence = (s, e) => licenceThread = Thread.CurrentThread.ManagedThreadId;
            CooltweakProxy.LicenceStateUpdated += onLicence;
            try
            {
                proxy.LicenceId = 42;
                var thread = new Thread(() =>
                {
                    var context = new QueueContext();
                    // The context is installed before PingAsync is called, so the proxy can
                    // capture it as the caller's context.
                    SynchronizationContext.SetSynchronizationContext(context);
                    caller = Thread.CurrentThread.ManagedThreadId;
                    proxy.PingAsync(r => { callbackThread = Thread.CurrentThread.ManagedThreadId; return true; }, e => { callbackThread = 0; return true; });
                    Action posted;
                    // Runs posted work until a callback has set callbackThread, or until 30
                    // seconds pass with nothing posted.
                    while (callbackThread < 0 && context.Queue.TryTake(out posted, 30000))
                        posted();
                });
                thread.Start();
                // Join waits for the pump to finish, so the recorded thread ids are final when
                // they are compared.
                thread.Join();
                Assert.Equal(caller, callbackThread);
                Assert.Equal(caller, licenceThread);
            }
            finally
            {
                CooltweakProxy.LicenceStateUpdated -= onLicence;
            }
        }

        [Fact]
        public void UpdateCheckComparesTheClientVersionWithTheServerVersion()
        {
            Exception error;
            // 2.0.5 is below the server's 2.1.0, so an update is offered with 2.1.0 as the latest
            // version; at 2.1.0 none is offered.
            proxy.ApplicationVersion = "2.0.5";
            var v3 = Await<UpdateCheckResponseDataV3>((ok, ko) => proxy.CheckUpdatesAsync(new UpdateCheckRequestDataV3(), ok, ko), out error);
            Assert.True(v3.IsUpdateAvailable);
            Assert.Equal("2.1.0", v3.LatestVersion);

            proxy.ApplicationVersion = "2.1.0";
            Assert.False(Await<UpdateCheckResponseDataV3>((ok, ko) => proxy.CheckUpdatesAsync(new UpdateCheckRequestDataV3(), ok, ko), out error).IsUpdateAvailable);
        }

        [Fact]
        public void LanguagePacksAreListedAndDownloadedWithTheirChecksum()
        {
            Exception error;
            // Package ids are compared as sets, so both sides are sorted before the comparison.
            var list = Await<GetLanguagePackListResponseData>(proxy.GetLanguagePackListAsync, out error);
            Assert.Null(error);
            Assert.Equal(server.Packs.Select(p => p.Package.Id).OrderBy(i => i), list.Packages.Select(p => p.PackageId).OrderBy(i => i));
            // es-ES must be among the server's packs, with a positive string count and at least
            // one contributor.
            var es = list.Packages.Single(p => p.Culture == "es-ES");
            Assert.True(es.TotalStringCount > 0 && es.Contributors.Count > 0);

            var request = new DownloadLanguagePackRequestData { Culture = "es-ES" };
            var pack = Await<DownloadLanguagePackResponseData>((ok, ko) => proxy.DownloadLanguagePackAsync(request, ok, ko), out error);
            string file = Path.GetTempFileName();
            try
            {
                // Checked the way the program checks a downloaded pack before it keeps it.
                File.WriteAllBytes(file, pack.Data);
                // Length, the MD5 of the written file, the package id and the raw bytes must all
                // match the server's pack. GetFileMD5 hashes a file, which is why the data is
                // written out first.
                Assert.Equal(pack.DataLength, pack.Data.Length);
                Assert.Equal(pack.DataHash, file.GetFileMD5());
                Assert.Equal(es.PackageId, pack.PackageId);
                Assert.Equal(server.Packs.Single(p => p.Package.Id == es.PackageId).Bytes, pack.Data);
            }
            finally
            {
                // The temporary file is removed even when an assertion fails.
                File.Delete(file);
            }
        }

        [Fact]
        public void ServerErrorsAndUnreachableEndpointsReachTheErrorPath()
        {
            Exception error;
            // The server has no xx-XX pack, so the call ends on the error path with a null result.
            var request = new DownloadLanguagePackRequestData { Culture = "xx-XX" };
            Assert.Null(Await<DownloadLanguagePackResponseData>((ok, ko) => proxy.DownloadLanguagePackAsync(request, ok, ko), out error));
            // The server's 404 arrives as a server-managed ApiResponseException whose message
            // names the culture.
            ApiResponseException apiError = Assert.IsType<ApiResponseException<DownloadLanguagePackResponseData>>(error);
            Assert.Equal("404", apiError.ErrorCode);
            Assert.Equal(ApiResponseException.ApiResponseErrorTypes.ServerManagedError, apiError.ErrorType);
            Assert.Contains("xx-XX", apiError.Message);

            // With the server stopped, the next call fails at the network level instead of getting
            // an HTTP answer.
            server.Dispose();
            Assert.Null(Await<PingResponseData>(proxy.PingAsync, out error));
            apiError = Assert.IsType<ApiResponseException<PingResponseData>>(error);
            Assert.Equal(ApiResponseException.ApiResponseErrorTypes.NetworkError, apiError.ErrorType);
            Assert.False(apiError.IsReportableErrorType);
            // The ping test reads a network failure as a wrapped WebException.
            var wrapped = Assert.IsAssignableFrom<WrappedErrorException>(Record.Exception(() => proxy.Ping()));
            // The synchronous Ping surfaces the same failure as a WrappedErrorException around the
            // WebException.
            Assert.IsType<WebException>(wrapped.InnerException);
        }
    }
}
