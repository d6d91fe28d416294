/*
 * Sizes the process's HTTP connection limit and thread pool for parallel uploads, and copies each
 * file's progress notification onto the matching BatchDocumentVM. When uploads must finish in list
 * order, the calling thread sleeps in a loop until no document ahead of it that is still
 * Processing is behind it. The wait ends only when other threads change those documents' state.
 */
namespace Ixviro.Cooltweak.UI.Services
{
    using System;
    using System.Collections.Concurrent;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.Linq;
    using Ixviro.Cooltweak.UI.Controls.Publishing;
    using Ixviro.Core;
    using Ixviro.Medias.Tools;
    using Ixviro.Messaging;
    using Ixviro.Web.Social;

    internal static class MultiThreadBatchProgressManager
    {
        /// <summary>
        /// Allows count simultaneous connections per HTTP endpoint and asks ThreadUtils for a pool
        /// of count + 1; with count 4 the limit is 4 and the pool request is 5.
        /// </summary>
        public static Core.Utils.ThreadUtils.ThreadPoolInfo SetWebThreadContext(int count)
        {
            System.Net.ServicePointManager.DefaultConnectionLimit = count;

            return Core.Utils.ThreadUtils.SetThreadPoolInfo(count + 1, null);
        }

        /// <summary>
        /// Sets the connection limit back to 2 and applies the given pool info, such as the one the
        /// other overload returned.
        /// </summary>
        public static Core.Utils.ThreadUtils.ThreadPoolInfo SetWebThreadContext(Core.Utils.ThreadUtils.ThreadPoolInfo poolInfo)
        {
            System.Net.ServicePointManager.DefaultConnectionLimit = 2;

            return Core.Utils.ThreadUtils.SetThreadPoolInfo(poolInfo);
        }

        public static void HandleProgressNotification(IList<BatchDocumentVM> documents, FileProgressInfo progressInfo, bool isOrdered)
        {
            // Find document
            var doc = documents.Where(d => d.Document.File.FullName == progressInfo.FileId).FirstOrDefault();
            if (doc == null)
            {
                return;
            }

            // Update state
            doc.Progress = progressInfo.Progress;

            // A finished upload is never held; only its end time is recorded.
            if (progressInfo.Progress == 100)
            {
                TraceInfo("Upload terminé", doc);
                doc.ThreadUploadEndDate = DateTime.Now;
                return;
            }

            // show must go on;
            if (!isOrdered) return;

            // ignore first steps
            if (doc.ThreadInternalProgress <= 10 || !doc.ThreadInternalProgress.HasValue) return;

            // In Youtube you have to upload in the good order the video.
            // So we block a thread if needed
            bool mustRetry;
            // Each pass checks only the first Processing document ahead of this one in the list.
            // That document blocks if its known progress is lower, or in every case when this is
            // the last complete buffer. Example: A, Processing at 30, ahead of this file at 50,
            // keeps this file waiting until A reaches 50 or leaves Processing.
            do
            {
                mustRetry = false;

                foreach (var other in documents)
                {
                    if (other.Document.File.FullName == progressInfo.FileId)
                    {
                        // it's me
                        doc = other;
                        break;
                    }
                    
                    // A document ahead in another state, such as a failed one, never holds the
                    // rest.
                    if (other.ThreadInternalState != BatchDocumentVM.States.Processing)
                    {
                        // it's not a blocker, it may be in validation or error state
                        continue;
                    }

                    // find blocking document
                    mustRetry = (other.ThreadInternalProgress < doc.ThreadInternalProgress
                                && other.ThreadInternalProgress.HasValue
                                && doc.ThreadInternalProgress.HasValue)
                                || progressInfo.IsLastCompleteBuffer;

                    if (!mustRetry)
                    {
                        // No, it's not
                        break;
                    }
                    
                    TraceBlockingDocument(doc, other);

                    break;
                }

                // block
                if (!mustRetry) continue;               

                // The loop also stops once this document itself leaves Processing.
                System.Threading.Thread.Sleep(250);

            } while (mustRetry && doc.ThreadInternalState == BatchDocumentVM.States.Processing);
        }

        /// <summary>
        /// Without TRACE defined, calls to these methods and their arguments are dropped, so
        /// DebugText is set only in TRACE builds.
        /// </summary>
        [Conditional("TRACE")]
        private static void TraceInfo(string message, BatchDocumentVM document)
        {
            document.DebugText = string.Format("{0} {1} {2}", document.ThreadInternalState, document.ThreadInternalProgress, message);
            TraceInfo(string.Format("{0}, state: {1}, progress: {2} ::: {3}", document.Document.ThumbUrl, document.ThreadInternalState, document.ThreadInternalProgress, message));
        }

        [Conditional("TRACE")]
        private static void TraceBlockingDocument(BatchDocumentVM me, BatchDocumentVM blocking)
        {
            blocking.DebugText = "BLOCKING";
            TraceInfo(string.Format(
                "{0} ({1}% - {2}) is blocking {3} ({4})",
                blocking.Document.ThumbUrl,
                blocking.ThreadInternalProgress, blocking.ThreadInternalState,
                me.Document.ThumbUrl, me.ThreadInternalProgress));
        }

        [Conditional("TRACE")]
        private static void TraceInfo(string message)
        {
        }
    }
}
