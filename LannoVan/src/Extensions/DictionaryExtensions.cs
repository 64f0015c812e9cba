/*
 * Dictionary lookups that return a fallback instead of throwing when the key is missing.
 */
using System.Collections.Generic;

namespace LannoVan.Extensions
{
    public static class DictionaryExtensions
    {
        public static T GetValueOrDefault<T>(this Dictionary<T, T> dictionary, T key)
        {
            // The key itself is the fallback. Example: with {"a": "b"}, key "a" gives "b" and key
            // "c" gives "c".
            return GetValueOrDefault(dictionary, key, key);
        }

        public static T GetValueOrDefault<TKey, T>(this Dictionary<TKey, T> dictionary, TKey key, T @default)
        {
            // A null key makes TryGetValue throw ArgumentNullException.
            if (dictionary.TryGetValue(key, out var val))
            {
                return val;
            }

            return @default;
        }
    }
}
