using System;
using System.Collections.Generic;

namespace Cyrotor.Extensions
{
    /// <summary>
    /// Helpers on lists.
    /// </summary>
    public static class ListExtension
    {
        private static readonly Random random = new Random();

        /// <summary>
        /// Returns a new list that holds the items of the list in a random order.
        /// </summary>
        public static List<T> Randomize<T>(this List<T> list)
        {
            List<T> result = new List<T>(list);
            lock (ListExtension.random)
            {
                // Fisher-Yates: each item is swapped with one drawn among those not placed yet.
                for (int index = result.Count - 1; index > 0; index--)
                {
                    int other = ListExtension.random.Next(index + 1);
                    T item = result[index];
                    result[index] = result[other];
                    result[other] = item;
                }
            }

            return result;
        }

        /// <summary>
        /// Searches a sorted list with a comparison of each item against the sought one (negative when the item comes
        /// before it): the index of a match, else the bitwise complement of the index where it would be inserted.
        /// </summary>
        public static int BinarySearch<T>(this List<T> list, Func<T, int> comparison)
        {
            int low = 0;
            int high = list.Count - 1;
            while (low <= high)
            {
                int middle = low + ((high - low) / 2);
                int order = comparison(list[middle]);
                if (order == 0)
                {
                    return middle;
                }

                if (order < 0)
                {
                    low = middle + 1;
                }
                else
                {
                    high = middle - 1;
                }
            }

            return ~low;
        }
    }
}
