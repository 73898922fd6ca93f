/*
 * Keeps Android typefaces in a dictionary keyed by string. Storing under an existing key replaces
 * the old typeface, and entries stay until removed or purged.
 */
using System.Collections.Generic;
using Android.Graphics;

namespace com.norvirex.mall.Droid.Extensions
{
    /// <summary>
    /// The cache TypefaceCache.SharedCache makes when none was set: typefaces by key, kept until purged.
    /// </summary>
    public class DefaultTypefaceCache : ITypefaceCache
    {
        readonly Dictionary<string, Typeface> cache = new Dictionary<string, Typeface>();

        public void StoreTypeface(string key, Typeface typeface)
        {
            cache[key] = typeface;
        }

        public void RemoveTypeface(string key)
        {
            cache.Remove(key);
        }

        public Typeface RetrieveTypeface(string key)
        {
            Typeface typeface;
            // A missing key gives null instead of throwing, so callers can treat null as a cache
            // miss.
            return cache.TryGetValue(key, out typeface) ? typeface : null;
        }

        public void PurgeCache()
        {
            cache.Clear();
        }
    }
}
