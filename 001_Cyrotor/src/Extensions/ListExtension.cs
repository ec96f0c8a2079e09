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
    }
}
