/*
 * Shuffles a sequence with a Fisher–Yates pass over an array copy, so the source collection is
 * never reordered.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Fensalix.Core.Extensions
{
    public static class EnumerableExtensions
    {
        /// <summary>
        /// Being an iterator, it copies and shuffles only when enumeration starts, and each new
        /// enumeration reshuffles with fresh draws from rng.
        /// </summary>
        public static IEnumerable<T> Shuffle<T>(this IEnumerable<T> source, Random rng)
        {
            T[] elements = source.ToArray();

            for (int i = elements.Length - 1; i > 0; i--)
            {
                int swapIndex = rng.Next(i + 1);
                T tmp = elements[i];
                elements[i] = elements[swapIndex];
                elements[swapIndex] = tmp;
            }

            foreach (T element in elements)
            {
                yield return element;
            }
        }
    }
}
