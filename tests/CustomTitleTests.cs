using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using ManicTime.Client.Tracker.EventTracking.Publishers.ApplicationTracking;
using Plugins.CustomTitle;
using Xunit;

namespace Tests
{
    public class CustomTitleTests
    {
        /// <summary>
        /// Each test gets its own temp folder, so tests running in parallel never share files.
        /// </summary>
        private static string NewFolder()
        {
            var folder = Path.Combine(Path.GetTempPath(), "customtitle-tests-" + Guid.NewGuid());
            Directory.CreateDirectory(folder);
            return folder;
        }

        [Fact]
        public void RecentFileCacheRetriesAreExceededOnTheEighthCountedAttempt()
        {
            var cache = new RecentFileCache();
            // Seven attempts in a row stay within the limit.
            for (var attempt = 1; attempt < 8; attempt++)
                Assert.False(cache.CheckJumpListFileRetryExceeded());
            // Called with false, this attempt still reports not exceeded; the next plain call is
            // the one that trips the limit.
            Assert.False(cache.CheckJumpListFileRetryExceeded(false));
            Assert.True(cache.CheckJumpListFileRetryExceeded());
        }

        [Fact]
        public void RecentFileCacheMismatchClearsTheEntryAndResetsTheRetries()
        {
            var cache = new RecentFileCache();
            // Two retries first, so the test can see whether a hit keeps the count and a miss
            // resets it.
            cache.CheckJumpListFileRetryExceeded();
            cache.CheckJumpListFileRetryExceeded();
            var document = new DocumentInfo { Url = "a.txt" };
            cache.Cache(new ApplicationInfo { ProcessName = "editor", ProcessId = 1, Caption = "a.txt - Editor" }, document);

            // The process name is matched regardless of case, and a hit leaves the retry count at
            // 2.
            Assert.Same(document, cache.GetOrClearFromCache(new ApplicationInfo { ProcessName = "EDITOR", ProcessId = 1, Caption = "a.txt - Editor" }));
            Assert.Equal(2, cache._retryCount);
            // A different caption for the same process is a miss. It drops the cached entry and
            // sets the retries back to 0.
            Assert.Null(cache.GetOrClearFromCache(new ApplicationInfo { ProcessName = "editor", ProcessId = 1, Caption = "b.txt - Editor" }));
            Assert.Equal(0, cache._retryCount);
            // The entry is gone, so even the original caption no longer finds it.
            Assert.Null(cache.GetOrClearFromCache(new ApplicationInfo { ProcessName = "editor", ProcessId = 1, Caption = "a.txt - Editor" }));
        }

        [Fact]
        public void FileWatcherRaisesChangedForAChangeARenameAwayOrOntoItAndAFolderRenameUntilStopped()
        {
            var directory = Path.Combine(NewFolder(), "rules");
            Directory.CreateDirectory(directory);
            var path = Path.Combine(directory, "rules.txt");
            File.WriteAllText(path, "a");
            var watcher = new CustomTitleFileWatcher(path);
            // Counts raised events. Each check drains it first, so only the action's own event can
            // satisfy the wait.
            using var raised = new SemaphoreSlim(0);
            watcher.Changed += (sender, e) => raised.Release();
            watcher.Start();

            bool RaisesChanged(Action action, int waitMilliseconds = 10000)
            {
                // Gives events from the previous step time to arrive before they are drained.
                Thread.Sleep(500);
                while (raised.Wait(0)) { }
                action();
                return raised.Wait(waitMilliseconds);
            }

            Assert.True(RaisesChanged(() => File.AppendAllText(path, "b")));
            Assert.True(RaisesChanged(() => File.Move(path, path + ".old")));
            // The temp file is written outside the check, so only the rename onto the watched name
            // is tested.
            File.WriteAllText(path + ".tmp", "saved");
            Assert.True(RaisesChanged(() => File.Move(path + ".tmp", path)));
            Assert.True(RaisesChanged(() => Directory.Move(directory, directory + "2")));
            // Moves the folder back so the append after Stop goes to the watched path.
            Directory.Move(directory + "2", directory);
            watcher.Stop();
            // After Stop, no event may arrive within 2 seconds.
            Assert.False(RaisesChanged(() => File.AppendAllText(path, "c"), 2000));
        }

        [Fact]
        public void JumpListLookupFindsTheMostRecentPathByFileNameWhenEnabled()
        {
            var folder = NewFolder();
            // The retriever gets this test's own process id, so the list is named after this
            // process.
            var jumpList = Path.Combine(folder, Process.GetCurrentProcess().ProcessName + ".jumplist");
            // The first line is the most recent entry. The blank line must be tolerated.
            File.WriteAllLines(jumpList, new[] { "/docs/new/a.txt", "", "/docs/b.txt", "/docs/old/a.txt" });
            var retriever = new JumpListRecentFileRetriever(folder);
            var processId = Environment.ProcessId;

            // While disabled, a lookup gives (null, false), even for a name that is listed.
            Assert.Equal((null, false), retriever.FindFile("a.txt", processId));
            retriever.SetEnabled(true);
            // File names match regardless of case, and the most recent of the two a.txt entries
            // wins.
            Assert.Equal(("/docs/new/a.txt", true), retriever.FindFile("A.TXT", processId));
            // Enabled but not found gives null with true.
            Assert.Equal((null, true), retriever.FindFile("c.txt", processId));

            // A rewritten jump list is read again.
            File.WriteAllLines(jumpList, new[] { "/docs/c.txt" });
            // Moves the write time forward so the rewrite is noticed even within the file system's
            // timestamp resolution.
            File.SetLastWriteTimeUtc(jumpList, DateTime.UtcNow.AddMinutes(1));
            Assert.Equal(("/docs/c.txt", true), retriever.FindFile("c.txt", processId));
        }
    }
}
