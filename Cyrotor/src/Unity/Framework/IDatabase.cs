using System.Collections.Generic;

namespace Cyrotor.Unity.Framework
{
    /// <summary>
    /// The rows of one type, found by name (a string or an XmlNamedReference converts to the name).
    /// </summary>
    public interface IDatabase<T> : IEnumerable<T>
    {
        bool ContainsKey(StaticString name);

        /// <summary>
        /// Gets the row of the specified name, or default(T) if no row has that name.
        /// </summary>
        T GetValue(StaticString name);

        /// <summary>
        /// Gets every row, in the order they were added.
        /// </summary>
        T[] GetValues();

        bool TryGetValue(StaticString name, out T value);
    }
}
