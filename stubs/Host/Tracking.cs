// Stand-in for the host client: the application-tracking contracts that document retrievers
// and status providers implement, and the logging, the tracker's file schema and the document
// cache that the custom window-title plug-in calls. Plain, not the real host.
using System;
using System.Text;

namespace ManicTime.Client.Tracker.EventTracking.Publishers.ApplicationTracking
{
    public class DocumentInfo
    {
        public string Document { get; set; }
        public string DocumentName { get; set; }
        public string DocumentType { get; set; }
        public string DocumentGroup { get; set; }
        public string Url { get; set; }
        public string Title { get; set; }
        public string Comment { get; set; }
    }

    /// <summary>The foreground application the host asks a document retriever about.</summary>
    public class ApplicationInfo
    {
        public string ProcessName { get; set; }
        public int? ProcessId { get; set; }
        public string Caption { get; set; }
    }

    public class ActiveProcess
    {
        public string Name { get; set; }
        public int Id { get; set; }
        public string ProcessName => Name;
    }

    public enum ApplicationStatus
    {
        Normal,
        Private,
        Focused,
        UnFocused,
    }

    public interface IDocumentRetreiver
    {
        DocumentInfo GetDocument(ApplicationInfo application);
    }

    public interface IApplicationStatusProvider
    {
        ApplicationStatus? GetApplicationStatus(ActiveProcess process, IntPtr windowHandle);
    }

    [Flags]
    public enum DocumentCacheOption
    {
        None = 0,
        RecentFileCache = 1,
    }

    /// <summary>Orders the host's calls to document retrievers, lowest first.</summary>
    [AttributeUsage(AttributeTargets.Class)]
    public class DocumentRetreiverAttribute : Attribute
    {
        public DocumentCacheOption DocumentCacheOption { get; set; }
        public int CallOrder { get; set; }
    }
}

namespace Finkit.ManicTime.Shared.Plugins.ServiceProviders.Manager
{
    public static class Trace
    {
        public static void Error(Exception exception) => System.Diagnostics.Trace.TraceError(exception.ToString());

        public static void Info(string format, params object[] args) => System.Diagnostics.Trace.TraceInformation(format, args);
    }
}

namespace ManicTime.Client.Tracker.Helper.IO
{
    /// <summary>How the tracker's own text files are written and read.</summary>
    public static class Schema
    {
        public static Encoding Encoding => Encoding.UTF8;
    }
}

namespace ManicTime.Client.Tracker.EventTracking.Publishers.ApplicationTracking
{
    public static class ApplicationLog
    {
        public static void Error(Exception exception) => System.Diagnostics.Trace.TraceError(exception.ToString());
    }

    /// <summary>
    /// A document remembered for the application window it was found in, valid while that window
    /// still shows it.
    /// </summary>
    public class DocumentCache
    {
        private readonly ApplicationInfo applicationInfo;
        private readonly DocumentInfo documentInfo;
        private readonly DocumentCacheOption cacheTypes;

        public DocumentCache(ApplicationInfo applicationInfo, DocumentInfo documentInfo, DocumentCacheOption cacheTypes)
        {
            this.applicationInfo = applicationInfo;
            this.documentInfo = documentInfo;
            this.cacheTypes = cacheTypes;
        }

        /// <summary>Whether the entry was cached as a recent file.</summary>
        public bool IsMatchRecentFile() => cacheTypes.HasFlag(DocumentCacheOption.RecentFileCache);

        /// <summary>Whether the application is the same process showing the same caption.</summary>
        public bool IsMatchLocalFile(ApplicationInfo application) =>
            string.Equals(application.ProcessName, applicationInfo.ProcessName, StringComparison.OrdinalIgnoreCase)
            && application.ProcessId == applicationInfo.ProcessId
            && application.Caption == applicationInfo.Caption;

        public DocumentInfo GetDocumentInfo() => documentInfo;
    }
}
