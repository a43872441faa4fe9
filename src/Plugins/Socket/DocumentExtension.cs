/*
 * Receives JSON messages on the WebSocket endpoint and files each into a shared cache: by process
 * id when the message carries one, otherwise under the process name stripped of folder and
 * extension.
 */
using System.IO;
using Newtonsoft.Json;
using WebSocketSharp;
using WebSocketSharp.Server;

namespace Plugins.Socket
{
	public class DocumentExtension : WebSocketBehavior
	{
		public DocumentExtension()
		{
			// Skips negotiating handshake extensions such as compression.
			this.IgnoreExtensions = true;
		}

		protected override void OnMessage(MessageEventArgs e)
		{
			var message = JsonConvert.DeserializeObject<BrowserMessage>(e.Data);

			if (message?.ProcessId is { } id)
			{
				DocumentSocketServer.DocumentCacheById[id] = message;
			}
			else
			{
				DocumentSocketServer.DocumentCacheByProcessName.Put(
					Path.GetFileNameWithoutExtension(message.ProcessName),
					message
					);
			}
		}

		protected override void OnOpen()
		{
		}

		protected override void OnClose(CloseEventArgs e)
		{
		}

		protected override void OnError(WebSocketSharp.ErrorEventArgs e)
		{
		}
	}
}
