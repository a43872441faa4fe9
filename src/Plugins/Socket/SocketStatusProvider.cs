/*
 * Reports Private when the cached message for the process flags it private, otherwise Normal,
 * never null.
 */
using ManicTime.Client.Tracker.EventTracking.Publishers.ApplicationTracking;

namespace Plugins.Socket
{
	public class SocketStatusProvider : IApplicationStatusProvider
	{
		public ApplicationStatus? GetApplicationStatus(ActiveProcess process, nint windowHandle)
		{
			return DocumentSocketServer.IsPrivate(process.Name, (int)process.Id) ? ApplicationStatus.Private : ApplicationStatus.Normal;
		}
	}
}
