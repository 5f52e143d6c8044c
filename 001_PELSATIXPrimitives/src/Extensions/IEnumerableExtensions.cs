/*
 * Adds small helpers over sequences and lists: wrapping one object in a list, copying a list in
 * reverse, filtering strings by substrings, and random selection or reordering. The methods that
 * use yield run lazily, so their work and any random draws happen only when the result is
 * enumerated.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace PELSATIX.Primitives.Extensions
{
    public static class IEnumerableExtensions
    {
        public static List<T> ObjectToList<T>(this T obj)
        {
            return new List<T>
            {
                obj
            };
        }

        public static List<T> Reversed<T>(this List<T> list)
        {
            // The list is copied first so the caller's list is never reversed in place.
            var toReverse = new List<T>(list);
            toReverse.Reverse();
            return toReverse;
        }

        public static IEnumerable<T> PickRandom<T>(this IEnumerable<T> items, int count, Random random)
        {
            // Each element gets a random sort key. Asking for more items than exist returns all of
            // them.
            return items.OrderBy(_ => random.Next()).Take(count);
        }

        public static IEnumerable<string> ContainsAny(this IEnumerable<string> items, IEnumerable<string> shouldContain, StringComparison comparison = StringComparison.OrdinalIgnoreCase)
        {
            foreach (var item in items)
            {
                foreach (var contain in shouldContain)
                {
                    if (item.Contains(contain, comparison))
                    {
                        yield return item;

                        // The loop breaks after the first match, so a string that matches several
                        // terms is yielded only once.
                        break;
                    }
                }
            }
        }

        public static IEnumerable<T> Shuffle<T>(this IEnumerable<T> items, Random random = null)
        {
            var itemList = items.ToList();
            // Positions are drawn without replacement, so each item appears exactly once.
            var indexList = Enumerable.Range(0, itemList.Count).ToList();
            int iters = itemList.Count;

            random ??= new Random();

            for (int i = 0; i < iters; i++)
            {
                int index = random.Next(0, indexList.Count);
                int valueIndex = indexList[index];
                indexList.RemoveAt(index);

                yield return itemList[valueIndex];
            }
        }
    }
}
