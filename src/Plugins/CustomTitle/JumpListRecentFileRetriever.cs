using ManicTime.Client.Tracker.EventTracking.Publishers.ApplicationTracking;
using JumpList.Automatic;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;

namespace Plugins.CustomTitle
{
    /// <summary>
    /// Finds the full path of a file from its name in the jump list of the application that shows
    /// it. Each application's jump list is one file in the jump-list folder, named after its
    /// process; a jump list is read again only when its file changed.
    /// </summary>
    public class JumpListRecentFileRetriever
    {
        private const string JumpListExtension = ".jumplist";

        private readonly string m_jumpListFolder;
        private readonly Dictionary<string, AutomaticDestinationWithTimestamp> m_jumpLists = new Dictionary<string, AutomaticDestinationWithTimestamp>(StringComparer.OrdinalIgnoreCase);
        private readonly object m_syncRoot = new object();
        private volatile bool m_enabled;

        public JumpListRecentFileRetriever(string jumpListFolder)
        {
            m_jumpListFolder = jumpListFolder;
        }

        public void SetEnabled(bool enabled)
        {
            m_enabled = enabled;
        }

        /// <summary>
        /// Returns the path of the most recent jump-list entry whose file name is title, or null,
        /// and whether the process's jump list was found at all (false when disabled).
        /// </summary>
        public (string, bool) FindFile(string title, int processId)
        {
            if (!m_enabled)
                return (null, false);

            var processName = GetProcessName(processId);
            if (processName == null)
                return (null, false);

            var destination = GetAutomaticDestination(Path.Combine(m_jumpListFolder, processName + JumpListExtension));
            if (destination == null)
                return (null, false);

            var path = destination.Paths.FirstOrDefault(entry => string.Equals(Path.GetFileName(entry), title, StringComparison.OrdinalIgnoreCase));
            return (path, true);
        }

        /// <summary>The main window of the application's process; zero when it has none or is gone.</summary>
        public static IntPtr GetTopWindowHandle(ApplicationInfo applicationInfo) =>
            applicationInfo.ProcessId is int processId ? FromProcess(processId, process => process.MainWindowHandle, IntPtr.Zero) : IntPtr.Zero;

        private static string GetProcessName(int processId) => FromProcess(processId, process => process.ProcessName, null);

        /// <summary>What the running process tells; gone is the fallback when it has ended.</summary>
        private static T FromProcess<T>(int processId, Func<Process, T> read, T gone)
        {
            try
            {
                using var process = Process.GetProcessById(processId);
                return read(process);
            }
            catch (Exception ex) when (ex is ArgumentException || ex is InvalidOperationException)
            {
                return gone;
            }
        }

        private AutomaticDestination GetAutomaticDestination(string path)
        {
            lock (m_syncRoot)
            {
                if (!File.Exists(path))
                {
                    m_jumpLists.Remove(path);
                    return null;
                }

                var timestamp = File.GetLastWriteTimeUtc(path);
                if (!m_jumpLists.TryGetValue(path, out var jumpList) || jumpList.Timestamp != timestamp)
                {
                    jumpList = new AutomaticDestinationWithTimestamp(AutomaticDestination.Load(path), timestamp);
                    m_jumpLists[path] = jumpList;
                }

                return jumpList.AutomaticDestination;
            }
        }
    }
}
