using System.Collections.Generic;
using System.Linq;

namespace Cyrotor
{
    /// <summary>
    /// Text helpers: the separators of the lists written in one string, splitting that keeps the separators, and the
    /// replacement of variables in a text.
    /// </summary>
    public static class StringHelper
    {
        /// <summary>
        /// The separators of the items of a list written in one string; the first one is the one written.
        /// </summary>
        public static readonly char[] Separators = new char[] { ',', ';' };

        /// <summary>
        /// Replaces, in the text, each key of the values with its value, the longer keys first so that a key that
        /// begins another one does not replace a part of it.
        /// </summary>
        public static void Replace(string text, Dictionary<string, string> values, ref string result)
        {
            result = text;
            foreach (KeyValuePair<string, string> pair in values.OrderByDescending(pair => pair.Key.Length))
            {
                result = result.Replace(pair.Key, pair.Value);
            }
        }

        /// <summary>
        /// Splits the text into its words and its separators, each separator alone, in their order, so that joining
        /// the parts gives the text back.
        /// </summary>
        public static IEnumerable<string> SplitAndKeep(string text, char[] separators)
        {
            int start = 0;
            for (int index = text.IndexOfAny(separators); index >= 0; index = text.IndexOfAny(separators, start))
            {
                if (index > start)
                {
                    yield return text.Substring(start, index - start);
                }

                yield return text.Substring(index, 1);
                start = index + 1;
            }

            if (start < text.Length)
            {
                yield return text.Substring(start);
            }
        }
    }
}
