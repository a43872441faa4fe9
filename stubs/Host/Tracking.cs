// Stand-in for the host client: the application-tracking contracts that document retrievers
// and status providers implement. Plain, not the real host.
using System;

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
