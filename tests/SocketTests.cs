using System;
using System.IO;
using System.Net.WebSockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Finkit.ManicTime.Shared.Plugins;
using ManicTime.Client.Tracker.EventTracking.Publishers.ApplicationTracking;
using Plugins.Socket;
using Xunit;

// Plug-ins keep process-wide state (the socket server, settings read from the environment), so
// test classes run one after another.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    public class SocketTests
    {
        /// <summary>
        /// Built once for the whole test process and shared by every test. The Guid keeps each run
        /// in its own temp directory.
        /// </summary>
        private static readonly Lazy<Finkit.ManicTime.Shared.ObjectBuilding.ObjectBuilder> Host = new(() =>
        {
            var host = PluginHost.Create(Path.Combine(Path.GetTempPath(), "socket-tests-" + Guid.NewGuid()));
            PluginHost.Load(host, typeof(Plugins.Socket.PluginRegistrator));
            return host;
        });

        [Fact]
        public async Task MessageSentToTheServerIsReadBackAsDocumentAndStatus()
        {
            // Reading Host.Value loads the plug-in, and the connect below depends on that, so it
            // must come first.
            var host = Host.Value;
            using var client = new ClientWebSocket();
            await client.ConnectAsync(new Uri("ws://127.0.0.1:17017/Document"), CancellationToken.None);
            await Task.Delay(300);
            var message = "{\"ProcessName\":\"firefox.exe\",\"ProcessId\":4242,\"Url\":\"https://example.org/a?b=1\",\"IsPrivate\":true}";
            await client.SendAsync(Encoding.UTF8.GetBytes(message), WebSocketMessageType.Text, true, CancellationToken.None);

            DocumentInfo document = null;
            // The message is handled asynchronously, so this polls up to 50 times at 100 ms, about
            // 5 s. If nothing arrives, document stays null and the test fails below.
            for (var i = 0; i < 50 && document == null; i++)
            {
                await Task.Delay(100);
                // The message said "firefox.exe" but the lookup uses "firefox", so the match
                // relies on the server dropping the extension.
                document = host.GetAll<IDocumentRetreiver>()[0].GetDocument(new ApplicationInfo { ProcessName = "firefox", ProcessId = 4242 });
            }

            Assert.Equal("https://example.org/a?b=1", document.Document);
            Assert.Equal("firefox", document.DocumentType);
            var status = host.GetAll<IApplicationStatusProvider>()[0].GetApplicationStatus(new ActiveProcess { Name = "firefox", Id = 4242 }, IntPtr.Zero);
            Assert.Equal(ApplicationStatus.Private, status);
        }

        [Fact]
        public void ReaderNamesAreRemappedToTheMessageOfAcroRd32()
        {
            _ = Host.Value;
            var message = new BrowserMessage { ProcessName = "AcroRd32.exe", DocumentType = ".pdf", Url = "file:///tmp/docs/report.pdf" };
            DocumentSocketServer.DocumentCacheByProcessName.Put("AcroRd32", message);

            // FoxitPDFReader has no entry of its own and gets the AcroRd32 message. Notepad has no
            // mapping and gets null.
            Assert.Equal("report.pdf", DocumentSocketServer.GetDocument("FoxitPDFReader", 7).DocumentName);
            Assert.Null(DocumentSocketServer.GetDocument("notepad", 8));
        }

        [Fact]
        public void FileDocumentsAreNamedByTheirFileAndOthersByThemselves()
        {
            _ = Host.Value;
            // The caches are static and shared across tests, so each test uses its own ids.
            DocumentSocketServer.DocumentCacheById[501] = new BrowserMessage { DocumentType = "file:///", Document = "file:///home/u/notes.txt" };
            DocumentSocketServer.DocumentCacheById[502] = new BrowserMessage { DocumentType = "chrome", Url = "https://example.org/x", DocumentName = "X" };

            Assert.Equal("notes.txt", DocumentSocketServer.GetDocument("any", 501).DocumentName);
            var named = DocumentSocketServer.GetDocument("any", 502);
            Assert.Equal("X", named.DocumentName);
            Assert.Equal("https://example.org/x", named.Document);
        }

        [Fact]
        public void MessageWithoutTypeIsAFirefoxPageAndWithoutFlagIsNotPrivate()
        {
            _ = Host.Value;
            DocumentSocketServer.DocumentCacheById[601] = new BrowserMessage { Url = "https://example.org/p", Title = "P" };

            var document = DocumentSocketServer.GetDocument("firefox", 601);
            Assert.Equal("firefox", document.DocumentType);
            Assert.Equal("https://example.org/p", document.DocumentName);
            Assert.False(DocumentSocketServer.IsPrivate("firefox", 601));
            // Id 602 was never cached, so it reads as not private.
            Assert.False(DocumentSocketServer.IsPrivate("firefox", 602));
        }
    }
}
