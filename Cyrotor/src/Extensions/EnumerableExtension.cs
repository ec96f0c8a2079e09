using System;
using System.Collections.Generic;
using System.Linq;

namespace Cyrotor.Extensions
{
    /// <summary>
    /// Helpers on sequences.
    /// </summary>
    public static class EnumerableExtension
    {
        /// <summary>
        /// The items, each formatted, joined by the separator; the empty text when there is none.
        /// </summary>
        public static string ToString<T>(this IEnumerable<T> items, Func<T, string> format, string separator, string empty)
        {
            if (items == null || !items.Any())
            {
                return empty;
            }

            return string.Join(separator, items.Select(format));
        }
    }
}
