using ManicTime.Client.Tracker.EventTracking.Publishers.ApplicationTracking;
using Microsoft.Extensions.Logging;
using Plugins.Socket;

namespace ManicTime.Client.Plugins.Edge
{
    /// <summary>
    /// Gives Edge's current document, as Edge's browser extension last reported it to the browser
    /// socket; other processes are left to other retrievers.
    /// </summary>
    public class EdgeDocumentRetreiver : IDocumentRetreiver
    {
        private readonly ILogger logger;

        public EdgeDocumentRetreiver(ILoggerFactory loggerFactory)
        {
            logger = loggerFactory.CreateLogger<EdgeDocumentRetreiver>();
        }

        public DocumentInfo GetDocument(ApplicationInfo application)
        {
            if (!TextMatcher.ContainsMarker(application.ProcessName))
                return null;

            var document = DocumentSocketServer.GetDocument(application.ProcessName, application.ProcessId);
            logger.LogDebug("Edge document: {Document}", document?.Document);
            return document;
        }
    }
}
