using ManicTime.Client.Tracker.EventTracking.Publishers.ApplicationTracking;
using System;

namespace Plugins.CustomTitle
{
    /// <summary>
    /// Holds at most one document found through the jump list, together with a retry counter for
    /// lookups that fail.
    /// </summary>
    public class RecentFileCache
    {
        internal class ApplicationDocumentCache : DocumentCache
        {
            public IntPtr NativeHandle { get; set; }

            public ApplicationDocumentCache(ApplicationInfo applicationInfo, DocumentInfo documentInfo, DocumentCacheOption cacheTypes)
                : base(applicationInfo, documentInfo, cacheTypes)
            {
                // The top window handle is taken when the entry is cached. A later handle that
                // differs means another window, and the entry is dropped.
                NativeHandle = JumpListRecentFileRetriever.GetTopWindowHandle(applicationInfo);
            }

            /// <summary>
            /// Tests whether the current cache is valid for the current application.
            /// The check requires a recent file match, the same top window handle and a local file match.
            /// </summary>
            public bool MatchesApplication(ApplicationInfo applicationInfo)
            {
                return IsMatchRecentFile() && JumpListRecentFileRetriever.GetTopWindowHandle(applicationInfo) == NativeHandle && IsMatchLocalFile(applicationInfo);
            }
        }

        private RecentFileCache.ApplicationDocumentCache Document;

        public int _retryCount;

        public void Cache(ApplicationInfo applicationInfo, DocumentInfo documentInfo)
        {
            this.Document = new ApplicationDocumentCache(applicationInfo, documentInfo, DocumentCacheOption.RecentFileCache);
        }

        public DocumentInfo GetOrClearFromCache(ApplicationInfo applicationInfo)
        {
            if (this.Document == null)
                return null;

            if (Document.MatchesApplication(applicationInfo))
            {
                return Document.GetDocumentInfo();
            }

            // A mismatch drops the entry and resets the retry counter, so a new application or
            // window gets a fresh set of attempts.
            Document = null;
            _retryCount = 0;
            return null;
        }

        /// <summary>
        /// Tests whether we still have to retrieve from jump list
        /// </summary>
        public bool CheckJumpListFileRetryExceeded(bool incrementCounter = true)
        {
            // Each counted call also drops the cached document. Passing false only reads the
            // state.
            if (incrementCounter)
            {
                Document = null;
                _retryCount++;
            }

            // The limit is passed on the eighth counted attempt, when the count becomes 8. Only a
            // cache mismatch resets it.
            return _retryCount > 7;
        }
    }
}
