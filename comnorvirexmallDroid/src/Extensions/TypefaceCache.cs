/*
 * Keeps one process-wide ITypefaceCache, built lazily as a DefaultTypefaceCache on first read;
 * ITypefaceCache is the string-keyed store, retrieve and remove contract that any replacement
 * assigned through the setter must implement.
 */
using Android.Content;
using Android.Graphics;

namespace com.norvirex.mall.Droid.Extensions
{
    public static class TypefaceCache
    {
        static ITypefaceCache sharedCache;
        public static ITypefaceCache SharedCache
        {
            get
            {
                if (sharedCache == null)
                {
                    sharedCache = new DefaultTypefaceCache();
                }
                return sharedCache;
            }
            set
            {
                // Only an exact DefaultTypefaceCache is purged before being replaced; subclasses
                // and other implementations are dropped untouched. Assigning null makes the next
                // read build a fresh default.
                if (sharedCache != null && sharedCache.GetType() == typeof(DefaultTypefaceCache))
                {
                    ((DefaultTypefaceCache)sharedCache).PurgeCache();
                }
                sharedCache = value;
            }
        }
    }

    public interface ITypefaceCache
    {
        void StoreTypeface(string key, Typeface typeface);
        void RemoveTypeface(string key);
        Typeface RetrieveTypeface(string key);
    }
}
