/*
 * Changes the process-wide ThreadPool limits and returns the values in force before the change, so
 * a caller can apply a temporary setting and later restore it. The first overload takes optional
 * counts and the second applies a full ThreadPoolInfo. Both read the current minimums and maximums
 * first, then set minimums before maximums.
 */
using System.Threading;

namespace Ixviro.Core.Utils
{
    /// <summary>
    /// Allocates Threads for ThreadPool 
    /// </summary>
    public static class ThreadUtils
    {
        /// <summary>
        /// Sets Thread Pool Settings, returns previous settings
        /// </summary>
        /// <param name="workerCount">Worker Thread Count If Any</param>
        /// <param name="ioCount">IO Thread Count If Any</param>
        /// <returns></returns>
        public static ThreadPoolInfo SetThreadPoolInfo(int? workerCount, int? ioCount)
        {
            int maxWorker = 0;
            int minWorker = 0;
            int maxIO = 0;
            int minIO = 0;
            ThreadPool.GetMinThreads(out minWorker, out minIO);
            ThreadPool.GetMaxThreads(out maxWorker, out maxIO);
            ThreadPoolInfo tpi_new = new ThreadPoolInfo(minWorker, maxWorker, minIO, maxIO);
            // A supplied count is used as both minimum and maximum, pinning that thread kind; e.g.
            // (50, null) makes workers min = max = 50 and leaves the IO limits as they were read.
            ThreadPool.SetMinThreads(workerCount != null ? (int)workerCount : tpi_new.MinWorker, ioCount != null ? (int)ioCount : tpi_new.MinIO);
            ThreadPool.SetMaxThreads(workerCount != null ? (int)workerCount : tpi_new.MaxWorker, ioCount != null ? (int)ioCount : tpi_new.MaxIO);
            // Repeats the values read before the change, ready to pass to the other overload to
            // restore them.
            return new ThreadPoolInfo(minWorker, maxWorker, minIO, maxIO);
        }
        /// <summary>
        /// Sets Thread Pool Settings
        /// </summary>
        /// <param name="info">ThreadPoolInfo, use ThreadUtils.SetThreadPoolInfo</param>
        /// <returns></returns>
        public static ThreadPoolInfo SetThreadPoolInfo(ThreadPoolInfo info)
        {
            int maxWorker = 0;
            int minWorker = 0;
            int maxIO = 0;
            int minIO = 0;
            ThreadPool.GetMinThreads(out minWorker, out minIO);
            ThreadPool.GetMaxThreads(out maxWorker, out maxIO);
            ThreadPoolInfo tpi_current = new ThreadPoolInfo(minWorker, maxWorker, minIO, maxIO);
            // All four values are applied exactly as given in the struct.
            ThreadPool.SetMinThreads(info.MinWorker, info.MinIO);
            ThreadPool.SetMaxThreads(info.MaxWorker, info.MaxIO);
            // Returns the settings read before this call, so nested changes can be undone in
            // reverse order.
            return tpi_current;
        }
        /// <summary>
        /// Current Thread Pool Settings
        /// </summary>
        public struct ThreadPoolInfo
        {
            /// <summary>
            /// Public fields on a value type: copies passed to or returned from ThreadUtils are
            /// independent, and editing one has no effect on the pool until it is passed back in.
            /// </summary>
            public int MinWorker;
            public int MaxWorker;
            public int MinIO;
            public int MaxIO;
            public ThreadPoolInfo(int minworker, int maxworker, int minio, int maxio)
            {
                this.MinWorker = minworker;
                this.MaxWorker = maxworker;
                this.MinIO = minio;
                this.MaxIO = maxio;
            }
        }
    }
}
