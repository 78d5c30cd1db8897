/*
 * Lazily yields each element whose key has not been seen yet, so the first element per key wins
 * and input order is kept; keys compare by HashSet's default equality.
 */
using System;
using System.Collections.Generic;


namespace BrateBex.NewPresentation.Utils
{
    public static class CollectionUtils
    {
        public static IEnumerable<TSource> DistinctBy<TSource, TKey>(this IEnumerable<TSource> source, Func<TSource, TKey> keySelector)
        {
            HashSet<TKey> seenKeys = new HashSet<TKey>();
            foreach (TSource element in source)
            {
                if (seenKeys.Add(keySelector(element)))
                {
                    yield return element;
                }
            }
        }
    }
}
