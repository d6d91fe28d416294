/*
 * Runs a delegate on a BackgroundWorker and reports each call through static events. Every
 * StartAsync call raises the shared counter and AsyncCallStarted before the worker starts. Its
 * completion handler lowers the counter, raises AsyncCallEnd with the elapsed milliseconds and
 * hands the result to the callback. The worker sets the returned AutoResetEvent as soon as the
 * delegate returns or throws, so a caller can block on it without waiting for the callback.
 * AsyncMethodCallInfo tags a call with a fresh Guid, and AsyncMethodCallDoneInfo pairs that tag
 * with the duration.
 */
using System;
using Ixviro.Core.Utils;
using System.ComponentModel;
using System.Threading;

namespace Ixviro.Core
{
    public static class AsyncManager
    {
        public static event EventHandler<EventArgs<int>> AsyncTaskCountChanged;
        public static event EventHandler<EventArgs<AsyncMethodCallInfo>> AsyncCallStarted;
        public static event EventHandler<EventArgs<AsyncMethodCallDoneInfo>> AsyncCallEnd;

        /// <summary>
        /// Shared by all calls and changed only through Interlocked, so overlapping starts and ends
        /// on different threads keep an exact count.
        /// </summary>
        private static int asyncTaskCount;

        /// <summary>
        /// Raised with a null sender because the class is static; handlers get the new count, for
        /// example 2 after a second overlapping start.
        /// </summary>
        private static void RaiseAsyncTaskCountChanged(int count)
        {
            if (AsyncTaskCountChanged != null)
                AsyncTaskCountChanged(null, new EventArgs<int>(count));
        }

        private static void RaiseAsyncCallStarted(AsyncMethodCallInfo info)
        {
            // The counter moves even when info is null, so untagged calls still show in
            // AsyncTaskCount.
            RaiseAsyncTaskCountChanged(Interlocked.Increment(ref asyncTaskCount));

            if (AsyncCallStarted != null && info != null)
                AsyncCallStarted(null, new EventArgs<AsyncMethodCallInfo>(info));
        }

        private static void RaiseAsyncCallEnd(AsyncMethodCallDoneInfo info)
        {
            RaiseAsyncTaskCountChanged(Interlocked.Decrement(ref asyncTaskCount));

            // For an untagged call AsyncCallStarted was skipped, but this event still fires
            // because the done info is always created; its CallInfo is then null.
            if (AsyncCallEnd != null && info != null)
                AsyncCallEnd(null, new EventArgs<AsyncMethodCallDoneInfo>(info));
        }

        /// <summary>
        /// Plain read outside Interlocked, so it is a snapshot that may change right after it is
        /// taken.
        /// </summary>
        public static int AsyncTaskCount { get { return asyncTaskCount; } }

        public delegate T AsyncMethodDelegate<T>() where T:class;
        public delegate U AsyncMethodDelegate<T, U>(T parameter) where T : class;

        public delegate void AsyncMethodCallbackDelegate<T>(T parameter) where T:class;

        public class AsyncMethodParam<T>
        {
            private T parameter;
            public T Parameter
            {
                get { return parameter; }
                set { parameter = value; }
            }

            public AsyncMethodParam(T parameter)
            {
                this.Parameter = parameter;
            }
        }

        public class AsyncMethodResults<T>
        {
            private bool isSuccess;
            public bool IsSuccess
            {
                get { return isSuccess; }
                set { isSuccess = value; }
            }

            private Exception error;
            public Exception Error
            {
                get { return error; }
                set { error = value; }
            }

            private T data;
            public T Data
            {
                get { return data; }
                set { data = value; }
            }

            public AsyncMethodResults(T data)
            {
                this.Data = data;
            }
        }

        public class AsyncMethodCallInfo
        {
            /// <summary>
            /// Created per instance, so start and end events of one call can be matched by CallId
            /// even when Code repeats.
            /// </summary>
            private readonly Guid callId = Guid.NewGuid();
            public Guid CallId { get { return callId; } }

            private string code;
            public string Code
            {
                get { return code; }
                set { code = value; }
            }

            private string description;
            public string Description
            {
                get { return description; }
                set { description = value; }
            }

            public AsyncMethodCallInfo(string code, string description)
            {
                this.Code = code;
                this.Description = description;
            }
        }

        public class AsyncMethodCallDoneInfo
        {
            private AsyncMethodCallInfo callInfo;
            public AsyncMethodCallInfo CallInfo
            {
                get { return callInfo; }
                set { callInfo = value; }
            }

            /// <summary>
            /// Whole milliseconds; the fraction is cut off by the cast in StartAsync.
            /// </summary>
            private long duration;
            public long Duration
            {
                get { return duration; }
                set { duration = value; }
            }

            public AsyncMethodCallDoneInfo(AsyncMethodCallInfo info, long duration)
            {
                this.CallInfo = info;
                this.Duration = duration;
            }
        }

        /// <summary>
        /// Returns a handle that is set once the action returns. It is set before the callback
        /// runs, and it stays set for the caller, who owns it, after the call completes. If the
        /// action throws, the handle is still set and the callback gets null.
        /// </summary>
        public static AutoResetEvent StartAsync<T, U>(AsyncMethodDelegate<T, U> action, T parameters, AsyncMethodCallbackDelegate<U> callback, AsyncMethodCallInfo info = null) where T:class where U:class
        {
            BackgroundWorker bw = new BackgroundWorker();
            AutoResetEvent eventWaitHandle = new AutoResetEvent(false);
            // Timing starts before the worker is queued, so Duration includes waiting for a pool
            // thread and for the completion handler to be dispatched.
            var startTime = DateTime.Now;
            bw.RunWorkerCompleted += (sender, e) =>
                {
                    // Example: a start at 12.000 s and a completion at 13.2507 s give 1250.7 ms,
                    // which the cast turns into 1250.
                    var duration = DateTime.Now - startTime;
                    long d = (long)duration.TotalMilliseconds;
                    if (callback != null)
                        callback(e.Error == null ? e.Result as U : null);
                    // In this overload the callback runs before AsyncCallEnd and the counter
                    // decrement.
                    RaiseAsyncCallEnd(new AsyncMethodCallDoneInfo(info, d));
                    try
                    {
                        // The worker is disposed inside its own completion handler; any failure is
                        // swallowed so it cannot disturb the caller.
                        bw.Dispose();
                    }
                    catch
                    {
                        ;
                    }
                };
            bw.DoWork += (sender, e) =>
            {
                try
                {
                    // An exception here is not caught. BackgroundWorker stores it in e.Error for
                    // the completion handler.
                    e.Result = action(parameters);
                }
                finally
                {
                    try
                    {
                        // Set in finally so waiters are released even when the action throws.
                        eventWaitHandle.Set();
                    }
                    catch
                    {
                        ;
                    }
                }
            };
            RaiseAsyncCallStarted(info);
            // The argument goes to RunWorkerAsync, but DoWork reads parameters from the closure
            // instead.
            bw.RunWorkerAsync(parameters);

            return eventWaitHandle;
        }

        public static AutoResetEvent StartAsync<T>(AsyncMethodDelegate<T> action, AsyncMethodCallbackDelegate<T> callback, AsyncMethodCallInfo info = null) where T : class
        {
            BackgroundWorker bw = new BackgroundWorker();
            AutoResetEvent eventWaitHandle = new AutoResetEvent(false);
            var startTime = DateTime.Now;
            bw.RunWorkerCompleted += (sender, e) =>
                {
                    var duration = DateTime.Now - startTime;
                    long d = (long)duration.TotalMilliseconds;
                    // Unlike the two-parameter overload, the end event and counter decrement come
                    // before the callback, so AsyncCallEnd handlers see the count drop before the
                    // caller gets the result.
                    RaiseAsyncCallEnd(new AsyncMethodCallDoneInfo(info, d));
                    if (callback != null)
                        callback(e.Error == null ? e.Result as T : null);
                    try
                    {
                        bw.Dispose();
                    }
                    catch
                    {
                        ;
                    }
                };
            bw.DoWork += (sender, e) =>
            {
                try
                {
                    e.Result = action();
                }
                finally
                {
                    try
                    {
                        eventWaitHandle.Set();
                    }
                    catch
                    {
                        ;
                    }
                }
            };
            RaiseAsyncCallStarted(info);
            // RunWorkerCompleted is dispatched through the synchronization context current at this
            // call, so when started from a UI thread the callback runs on that thread.
            bw.RunWorkerAsync();

            return eventWaitHandle;
        }
    }
}
