/*
 * Runs a local WebSocket server that takes page reports and answers tracker lookups by process id
 * or name. Incoming messages land in two static caches; GetMessage tries the id cache first, then
 * the name cache with a few names remapped. GetDocumentImpl turns a message into a DocumentInfo,
 * filling a missing document or name from the URL. Constructing the class resets both caches,
 * starts the server and sets a retry timer.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Timers;
using Finkit.ManicTime.Shared;
using Finkit.ManicTime.Shared.Plugins;
using ManicTime.Client.Tracker.EventTracking.Publishers.ApplicationTracking;
using Newtonsoft.Json;
using WebSocketSharp;
using WebSocketSharp.Server;

namespace Plugins.Socket
{
	public class DocumentSocketServer
	{
		/// <summary>
		/// Process names, without extension, whose lookups are redirected to the cache entry of
		/// another name.
		/// </summary>
		public static Dictionary<string, string> _mapProcessNames = new Dictionary<string, string>()
		{
			{ "Acrobat", "AcroRd32" },
			{ "FoxitPDFReader", "AcroRd32" },
			{ "PDFXEdit", "AcroRd32" },
		};

		/// <summary>
		/// One entry per each browser opened
		/// </summary>
		public static LruCache<int?, BrowserMessage> DocumentCacheById { get; private set; }
		
		/// <summary>
		/// One entry for all connected browsers of the specific type
		/// </summary>
		public static LruCache<string, BrowserMessage> DocumentCacheByProcessName { get; private set; }

		private int _port = 17017;
		private WebSocketServer ws;

		public DocumentSocketServer()
		{
			// Both caches get a seven-day time to live and a null maximum count.
			var ttl = TimeSpan.FromDays(7);

			int? lruMaxCount = null;
			// The caches are static, so each new instance replaces them and drops what earlier
			// instances stored.
			DocumentCacheById = new LruCache<int?, BrowserMessage>(
				lruMaxCount,
				ttl
				);

			DocumentCacheByProcessName = new LruCache<string, BrowserMessage>(
				lruMaxCount,
				ttl
				);

			// Retries Init every eight hours; Init returns at once once ws is set, so this matters
			// only after all ports failed.
			var timer = new System.Timers.Timer();
			timer.AutoReset = true;
			timer.Interval = TimeSpan.FromHours(8).TotalMilliseconds;
			timer.Elapsed += DocumentSocketServer_Elapsed;
			timer.Enabled = true;

			Init();
		}

		public static DocumentInfo GetDocument(string processName, int? processId)
		{
			var message = GetMessage(processName, processId);
			if (message != null)
			{
				return GetDocumentImpl(message);
			}

			return null;
		}

		private static DocumentInfo GetDocumentImpl(BrowserMessage message)
		{
			// A message without a type is treated as Firefox; the recursion runs once since the
			// type is then set, and it writes into the cached message.
			if (message.DocumentType == null)
			{
				return GetFirefoxDocument(message);
			}

			string documentType = message.DocumentType;

			// An explicit document wins; otherwise it comes from the URL, and null means nothing
			// is reported.
			string document = message.Document ?? CollapseFileUrl(message.Url, documentType);
			if (document == null)
			{
				return null;
			}

			string documentName = message.DocumentName ?? ExtractBestSuffix(document, documentType);

			return new DocumentInfo()
			{
				DocumentName = documentName,
				Document = document,
				DocumentType = documentType,
				DocumentGroup = message.DocumentGroup,
			};
		}

		private static DocumentInfo GetFirefoxDocument(BrowserMessage message)
		{
			message.Document = message.Url;
			message.DocumentType = "firefox";
			return GetDocumentImpl(message);
		}

		private static string CollapseFileUrl(string url, string documentType)
		{
			// Only Firefox types are reparsed and reprinted; an unparsable URL yields null, other
			// types return it unchanged.
			if (documentType?.Contains("firefox") == true)
			{
				var uri = UrlHelper.Parse(url);
				if (uri == null)
				{
					return null;
				}

				return uri.ToString();
			}

			return url;
		}

		public static bool IsPrivate(string processName, int? processId)
		{
			var message = GetMessage(processName, processId);

			if (message is { } m && m.IsPrivate is { } p)
			{
				return p;
			}

			return false;
		}


		static BrowserMessage GetMessage(string processName, int? processId)
		{
			var message = DocumentCacheById.GetValueOrDefault(processId);
			if (message == null)
			{
				string proc = Path.GetFileNameWithoutExtension(processName);
				var remapped = _mapProcessNames.GetValueOrDefault(Path.GetFileNameWithoutExtension(processName));
				// The remapped name replaces the original only when UrlHelper returns a file name
				// for it.
				if (remapped != null)
				{
					var fileName = UrlHelper.GetFileNameWithoutExtension(remapped);
					if (fileName != null)
					{
						proc = fileName;
					}
				}

				message = DocumentCacheByProcessName.Get(proc);
			}

			return message;
		}

		private static string ExtractBestSuffix(string document, string documentType)
		{
			if (documentType?.Contains(".pdf") == true)
			{
				var uri = UrlHelper.Parse(document);
				if (uri == null)
				{
					return null;
				}

				return UrlHelper.GetFileName(uri);
			}
			else if (documentType?.Contains("file:///") == true)
			{
				return UrlHelper.GetFileName(document);
			}
			else
			{
				return document;
			}
		}

		private void DocumentSocketServer_Elapsed(object sender, ElapsedEventArgs e)
		{
			Init();
		}

		private void Init()
		{
			if (ws != null)
			{
				return;
			}

			// Tries ports 17017 through 17026 and stops at the first that starts; a failure resets
			// ws so later attempts proceed.
			for (int i = 0; i < 10; i++)
			{
				try
				{
					ws = new WebSocketServer($"ws://127.0.0.1:{_port + i}");
					ws.Log.Level = LogLevel.Trace;
					ws.Log.Output = (data, path) => ExceptionLogger.LogSilently(new Exception(data.ToString()));

					Log.Debug($"Server started: {_port + i}");

					ws.AddWebSocketService<DocumentExtension>("/Document");

					ws.Start();
					break;
				}
				catch (Exception ex)
				{
					ExceptionLogger.LogSilently(ex);
					ws = null;
				}
			}
		}
	}
}
