/*
 * Keeps checked marking information in memory, keyed by the result of Helper.NormalizeMarkingCode.
 * Every method normalizes its argument the same way, so Add, Get and Remove agree on keys. The
 * concurrent dictionary lets several threads share one instance.
 */
using BralaZa.LandeNor.Piot;
using System.Collections.Concurrent;

namespace BralaZa.LandeNor.KKMAgent.Data
{
    public sealed class CheckedMarkingCache
    {
        private readonly ConcurrentDictionary<string, CheckedMarkingInfo> _cache =
            new ConcurrentDictionary<string, CheckedMarkingInfo>();

        /// <summary>
        /// A later Add whose code normalizes to the same key replaces the earlier entry.
        /// </summary>
        public void Add(CheckedMarkingInfo info)
        {
            var normalized = Helper.NormalizeMarkingCode(info.MarkingCode);

            _cache[normalized] = info;
        }

        /// <summary>
        /// Returns the type's default value when no entry exists under the normalized key.
        /// </summary>
        public CheckedMarkingInfo Get(string markingCode)
        {
            var normalized = Helper.NormalizeMarkingCode(markingCode);

            _cache.TryGetValue(normalized, out var result);

            return result;
        }

        public bool Remove(string markingCode)
        {
            var normalized = Helper.NormalizeMarkingCode(markingCode);

            return _cache.TryRemove(normalized, out _);
        }

        public void Clear()
        {
            _cache.Clear();
        }
    }
}
