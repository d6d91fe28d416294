/*
 * Routes exceptions to the tracer, to the application's error statistics and, when the user's
 * preferences allow, to a remote error report sent through the proxy. Every public overload ends
 * in the private TraceErrorAsync(BaseException, ErrorGravities, bool), and plain exceptions are
 * wrapped first; the flag picks a fire-and-forget send or a blocking one. The static constructor
 * subscribes to Tracer.ErrorTrace, so errors traced elsewhere come back here as Critical. The only
 * shared state is the pending-send counter, changed atomically.
 */
using System;
using System.Threading;
using Ixviro.Core.Enums;
using Ixviro.Core.Exceptions;
using Ixviro.Core.Utils;
using Ixviro.Cooltweak.Web;

namespace Ixviro.Cooltweak.Configuration
{
    public static class ErrorManager
    {
        /// <summary>
        /// Counts blocking sends in progress; it changes only through BeginTask and EndTask, and
        /// asynchronous sends never touch it.
        /// </summary>
        private static Int32 _pendingActionCount;

        /// <summary>
        /// Runs once, the first time any member of ErrorManager is used, so the event subscription
        /// exists from then on.
        /// </summary>
        static ErrorManager()
        {
            Tracer.ErrorTrace += ErrorManagerOnErrorTrace;
        }

        public static Int32 PendingActionCount
        {
            get { return _pendingActionCount; }
        }

        /// <summary>
        /// Sends through SendErrorReportAsync without waiting and leaves PendingActionCount
        /// unchanged.
        /// </summary>
        public static void TraceErrorAsync(BaseException ex, ErrorGravities severity)
        {
            TraceErrorAsync(ex, severity, isAsync: true);
        }

        /// <summary>
        /// An error handed on without a code or a gravity is reported with the gravity it carries:
        /// a library error keeps its own, any other is wrapped as Error.
        /// </summary>
        public static void TraceErrorAsync(Exception ex)
        {
            if (ex == null)
                return;

            var wrapped = new WrappedErrorException(ex);
            TraceErrorAsync(wrapped, wrapped.Gravity);
        }

        /// <summary>
        /// A null exception is dropped silently; otherwise the wrapper carries the given code and
        /// message, and the severity passed in is used rather than the wrapper's own gravity.
        /// </summary>
        public static void TraceErrorAsync(Exception ex, string code, string message, ErrorGravities severity)
        {
            if (ex == null)
                return;

            TraceErrorAsync(new WrappedErrorException(code, message, ex), severity);
        }


        /// <summary>
        /// Blocking variant: returns only after the send has finished or its failure has been
        /// logged.
        /// </summary>
        public static void TraceError(BaseException ex, ErrorGravities severity)
        {
            TraceErrorAsync(ex, severity, isAsync: false);
        }

        public static void TraceError(Exception ex, string code, string message, ErrorGravities severity)
        {
            if (ex == null)
                return;

            TraceError(new WrappedErrorException(code, message, ex), severity);
        }



        /// <summary>
        /// Logging comes first and happens for every severity; statistics are updated before the
        /// preference check, so counters grow even when reporting is turned off.
        /// </summary>
        private static void TraceErrorAsync(BaseException ex, ErrorGravities severity, bool isAsync)
        {
            if (ex == null)
                return;

            CooltweakProxy proxy = null;
            try
            {
                Tracer.Error("ErrorManager", ex, true);

                // Fatal and Critical raise ErrorCount, Warning only records its code, and any
                // other gravity is logged and ends here with no send.
                if (severity == ErrorGravities.Fatal || severity == ErrorGravities.Critical)
                {
                    ApplicationStatistics.ReportData.Application.AddErrorCode(ex.ErrorCode);
                    ApplicationStatistics.ReportData.Application.ErrorCount++;
                }
                else if (severity == ErrorGravities.Warning)
                {
                    ApplicationStatistics.ReportData.Application.AddWarningCode(ex.ErrorCode);
                }
                else
                {
                    return;
                }

                // Turning reporting off stops only the send; the log entry and statistics above
                // are already written.
                if (!ConfigurationManager.Current.User.Preferences.IsErrorReportEnabled)
                    return;

                proxy = ConfigurationManager.GetCooltweakProxy();
                if (isAsync)
                {
                    proxy.SendErrorReportAsync(
                        ex,
                        ApplicationStatistics.ApplicationSessionId,
                        null,
                        null);
                }
                else
                {
                    // The count goes up before the blocking send and down after it, so
                    // PendingActionCount shows a send in progress. If the send throws, the
                    // decrement still runs so the count is restored.
                    ErrorManager.BeginTask();
                    try
                    {
                        proxy.SendErrorReport(ex, ApplicationStatistics.ApplicationSessionId);
                    }
                    finally
                    {
                        ErrorManager.EndTask();
                    }
                }
            }
            catch (Exception e)
            {
                // Donguye girilmesin diye try-catch icine alindi.
                Tracer.Error("ErrorManager.TraceError", e, true);
                // The error being reported is logged again next to the failure so the two can be
                // matched, and no exception leaves this method.
                Tracer.Error("ErrorManager.OriginalError", ex, true);

            } // catch
        }

        static int BeginTask()
        {
            // Interlocked keeps the count exact when several threads send at once; the returned
            // new value is ignored by the callers here.
            return Interlocked.Increment(ref _pendingActionCount);
        }

        static int EndTask()
        {
            return Interlocked.Decrement(ref _pendingActionCount);
        }

        /// <summary>
        /// Each ErrorTrace event is reported asynchronously as Critical, so it always adds its code
        /// and raises ErrorCount.
        /// </summary>
        private static void ErrorManagerOnErrorTrace(object sender, EventArgs<WrappedErrorException> e)
        {
            TraceErrorAsync(e.Value, ErrorGravities.Critical);
        }
    }
}
