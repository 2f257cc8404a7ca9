using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace BDS.Collections
{
    public static class CollectionExtensions
    {
        /// <summary>
        /// Adds the items one after the other, so every observer sees each addition.
        /// </summary>
        public static void AddRange<T>(this ObservableCollection<T> collection, IEnumerable<T> items)
        {
            foreach (var item in items.ToList())
                collection.Add(item);
        }

        /// <summary>
        /// Pairs each element with what the selector makes of it: Item1 is the element, Item2 the result.
        /// </summary>
        public static IEnumerable<Tuple<TSource, TResult>> SelectTuple<TSource, TResult>(this IEnumerable<TSource> source, Func<TSource, TResult> selector)
        {
            return source.Select(s => Tuple.Create(s, selector(s)));
        }
    }
}
