using System.Collections.Generic;

namespace Cyrotor.Utilities
{
	/// <summary>
	/// Represents an abstract class for topologically sorted elements.
	/// </summary>
	/// <typeparam name="T">Type of the element.</typeparam>
	/// <typeparam name="R">Type of the matching keys.</typeparam>
	/// <remarks>
	/// This class is best suited when handling post-processing tasks for instance (e.g. "This should be added after B and C"). Retrieved results are still considered unsorted.
	/// </remarks>
	abstract public class TopologicalMapper<T, R>
	{
		/// <summary>
		/// Returns a IEnumerable list of all dependencies indexes declared by this element.
		/// </summary>
		/// <param name="element">The element subclassing TopologicalMapper to retrieve dependency indexes from.</param>
		/// <returns>IEnumerable list of all dependencies indexes declared by the specified element.</returns>
		public abstract IEnumerable<R> GetDependencies(T element);

		/// <summary>
		/// Returns the index key of the specified element.
		/// </summary>
		/// <param name="element">The element subclassing TopologicalMapper to retrieve index key from.</param>
		/// <returns>The index key of the specified element.</returns>
		public abstract R GetIndex(T element);
	}
}
