// Stand-in for the host client: shared utilities (cache, URL helper, logging). Plain, not the
// real host, but LruCache and UrlHelper do their real work.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;

namespace Finkit.ManicTime.Shared
{
    /// <summary>
    /// Least-recently-used cache: at most capacity entries (none when null), each forgotten
    /// timeToLive after it was stored. A null key answers nothing and stores nothing.
    /// </summary>
    public class LruCache<TKey, TValue>
    {
        private readonly int? capacity;
        private readonly TimeSpan timeToLive;
        private readonly LinkedList<(TKey Key, TValue Value, DateTime Stored)> order = new LinkedList<(TKey, TValue, DateTime)>();
        private readonly Dictionary<TKey, LinkedListNode<(TKey Key, TValue Value, DateTime Stored)>> map = new Dictionary<TKey, LinkedListNode<(TKey, TValue, DateTime)>>();

        public LruCache(int? capacity, TimeSpan timeToLive)
        {
            this.capacity = capacity;
            this.timeToLive = timeToLive;
        }

        public TValue this[TKey key]
        {
            get => Get(key);
            set => Put(key, value);
        }

        public void Put(TKey key, TValue value)
        {
            if (key == null)
                return;
            lock (map)
            {
                if (map.TryGetValue(key, out var old))
                    order.Remove(old);
                map[key] = order.AddFirst((key, value, DateTime.UtcNow));
                while (capacity is { } max && map.Count > max)
                {
                    map.Remove(order.Last.Value.Key);
                    order.RemoveLast();
                }
            }
        }

        public TValue Get(TKey key)
        {
            if (key == null)
                return default;
            lock (map)
            {
                if (!map.TryGetValue(key, out var node))
                    return default;
                if (DateTime.UtcNow - node.Value.Stored > timeToLive)
                {
                    map.Remove(key);
                    order.Remove(node);
                    return default;
                }
                order.Remove(node);
                order.AddFirst(node);
                return node.Value.Value;
            }
        }

        public TValue GetValueOrDefault(TKey key) => Get(key);
    }

    public static class UrlHelper
    {
        /// <summary>An absolute URI, or null when the text is not one.</summary>
        public static Uri Parse(string url) =>
            Uri.TryCreate(url, UriKind.Absolute, out var uri) ? uri : null;

        /// <summary>The last segment of the URI's path, unescaped.</summary>
        public static string GetFileName(Uri uri) =>
            uri == null ? null : Path.GetFileName(Uri.UnescapeDataString(uri.AbsolutePath));

        public static string GetFileName(string url) =>
            Parse(url) is { } uri ? GetFileName(uri) : Path.GetFileName(url);

        public static string GetFileNameWithoutExtension(string url) =>
            Path.GetFileNameWithoutExtension(GetFileName(url));
    }

    public static class ExceptionLogger
    {
        public static void LogSilently(Exception exception) => Trace.WriteLine(exception);
    }

    public static class Log
    {
        public static void Debug(string message) => Trace.WriteLine(message);
    }
}
