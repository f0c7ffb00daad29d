/*
 * Keeps a process-wide, thread-safe key/value store. Adding overwrites an existing key, and
 * reading a missing key returns null instead of throwing.
 */
using System.Collections.Concurrent;

namespace JalriMex.AI
{
    /// <summary>
    /// 进程内缓存
    /// </summary>
    public class CacheUtil
    {
        private static readonly ConcurrentDictionary<string, object> cache = new ConcurrentDictionary<string, object>();

        public static void AddCache(string key, object value)
        {
            cache[key] = value;
        }

        public static object GetCache(string key)
        {
            return cache.TryGetValue(key, out var value) ? value : null;
        }
    }
}
