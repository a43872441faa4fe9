using System;
using System.Diagnostics;
using System.Linq;
using Plugins.Socket;

namespace ManicTime.Client.Plugins.Edge
{
    public partial class EdgeApplicationStatusProvider
    {
        /// <summary>
        /// A window is InPrivate when the browser extension of the process that owns it last
        /// reported a private page to the browser socket.
        /// </summary>
        private static bool IsInPrivate(IntPtr windowHandle)
        {
            var process = windowHandle == IntPtr.Zero ? null : Process.GetProcesses().FirstOrDefault(p => p.MainWindowHandle == windowHandle);
            return process != null && DocumentSocketServer.IsPrivate(process.ProcessName, process.Id);
        }
    }
}
