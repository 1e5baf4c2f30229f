/*
 * Empties the queue by dequeuing until TryDequeue fails; items enqueued concurrently during the
 * loop are removed too.
 */
using System.Collections.Concurrent;

namespace AdvanceGuardCommon.Extensions
{
    public static class ConcurrentQueueExtensions
    {
        public static void Clear<T>(this ConcurrentQueue<T> me)
        {
            while (me.TryDequeue(out T value)) { }
        }
    }
}
