/*
 * Adds dictionary lookups that return a fallback value instead of throwing when the key is absent.
 */
using System.Collections.Generic;

namespace LannoVan.Core.Extensions
{
    public static class DictionaryExtensions
    {
        /// <summary>
        /// When a dictionary maps a type to itself, a missing key is returned as its own fallback.
        /// With {"a":"b"}, key "a" gives "b" and key "c" gives "c".
        /// </summary>
        public static T GetValueOrDefault<T>(this Dictionary<T,T> dictionary, T key)
        {
            return dictionary.GetValueOrDefault<T,T>(key, key);
        }

        public static T GetValueOrDefault<TKey, T>(this Dictionary<TKey, T> dictionary, TKey key, T @default)
        {
            if (dictionary.TryGetValue(key, out T value))
            {
                return value;
            }
            return @default;
        }
    }
}
