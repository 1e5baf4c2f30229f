using System.Runtime.Caching;

namespace AdvanceGuardCommon.Extensions
{
    public static class MemoryCacheExtensions
    {
        /// Wrap the older MemoryCache API since the new way of doing it doesn't support using types
        public static T Get<T>(this MemoryCache me, string key) where T : class => me.Get(key, null) as T;
        /// <summary>
        /// Returns null when the entry was newly added, and also when an existing entry is not a T.
        /// </summary>
        public static T AddOrGetExisting<T>(this MemoryCache me, string key, object value, CacheItemPolicy policy) where T : class => me.AddOrGetExisting(key, value, policy, null) as T;
    }
}
