/*
 * Answers document lookups by passing the application's process name and id to the static socket
 * caches; constructing it starts the server.
 */
using ManicTime.Client.Tracker.EventTracking.Publishers.ApplicationTracking;

namespace Plugins.Socket
{
	public class SocketDocumentRetreiver : IDocumentRetreiver
	{
		private DocumentSocketServer server;

		public SocketDocumentRetreiver()
		{
			server = new DocumentSocketServer();
		}

		public DocumentInfo GetDocument(ApplicationInfo application)
		{
			return DocumentSocketServer.GetDocument(application.ProcessName, application.ProcessId);
		}
	}
}
