using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Cyrotor.Utilities
{
	/// <summary>
	/// Represents a list of objects that can support index dependency mapping with <see cref="TopologicalMapper{T, R}"/>.
	/// </summary>
	/// <typeparam name="T">Type of the data to be stored in the list.</typeparam>
	/// <typeparam name="R">Type of the matching keys.</typeparam>
	/// <remarks>
	/// This class is best suited when handling post-processing tasks for instance (e.g. "This should be added after B and C"). Retrieved results are topologically sorted.
	/// </remarks>
	public class TopologicalSortedList<T, R> : IList<T>
	{
		private bool sorted = false;
		
		/// <summary>
		/// Gets the number of elements contained in the TopologicalSortedList<T, R>.
		/// </summary>
		public int Count
		{
			get
			{
				return list.Count;
			}
		}

		/// <summary>
		/// Indicates whether the TopologicalSortedList<T, R> is read-only.
		/// </summary>
		bool ICollection<T>.IsReadOnly
		{
			get
			{
				return ((ICollection<T>)this.list).IsReadOnly;
			}
		}

		/// <summary>
		/// Gets or sets the element at the specified index.
		/// </summary>
		/// <param name="index">The zero-based index of the element to get or set.</param>
		/// <returns>The element at the specified index.</returns>
		/// <exception cref="System.ArgumentOutOfRangeException">index is not a valid index in the TopologicalSortedList<T, R>.</exception>
		public T this[int index]
		{
			get
			{
				return list[index];
			}
			set
			{
				list[index] = value;
				sorted = false;
			}
		}

		/// <summary>
		/// Adds an object to the end of the TopologicalSortedList<T, R>.
		/// </summary>
		/// <param name="item">The object to be added to the end of the TopologicalSortedList<T, R>.</param>
		public void Add(T item)
		{
			list.Add(item);
			sorted = false;
		}

		/// <summary>
		/// Removes all elements from the TopologicalSortedList<T, R>.
		/// </summary>
		public void Clear()
		{
			list.Clear();
			sorted = true;
		}

		/// <summary>
		/// Determines whether an element is in the TopologicalSortedList<T, R>.
		/// </summary>
		/// <param name="item">The object to locate in the TopologicalSortedList<T, R>.</param>
		/// <returns>True if item is found in the TopologicalSortedList<T, R> ; otherwise, false.</returns>
		public bool Contains(T item)
		{
			return list.Contains(item);
		}

		/// <summary>
		/// Copies the entire TopologicalSortedList<T, R> to a compatible one-dimensional array, starting at the beginning of the target array.
		/// </summary>
		/// <param name="array">The one-dimensional Array that is the destination of the elements copied from TopologicalSortedList<T, R>. The Array must have zero-based indexing.</param>
		/// <param name="arrayIndex">The zero-based index in array at which copying begins.</param>
		/// <exception cref="System.ArgumentNullException">array is null.</exception>
		/// <exception cref="System.ArgumentOutOfRangeException">arrayIndex is less than zero.</exception>
		/// <exception cref="System.ArgumentException">arrayIndex is equal to or greater than the length of array.-or- The number of elements in the source TopologicalSortedList<T, R> is greater than the available space from arrayIndex to the end of the destination array.</exception>
		public void CopyTo(T[] array, int arrayIndex)
		{
			list.CopyTo(array, arrayIndex);
		}

		IEnumerator<T> IEnumerable<T>.GetEnumerator()
		{
			return list.GetEnumerator();
		}

		/// <summary>
		/// Returns an enumerator that iterates through the TopologicalSortedList<T, R>.
		/// </summary>
		/// <returns>An IEnumerator that iterates through the TopologicalSortedList<T, R>.</returns>
		public IEnumerator GetEnumerator()
		{
			return list.GetEnumerator();
		}

		/// <summary>
		/// Searches for the specified object and returns the zero-based index of the first occurrence within the entire TopologicalSortedList<T, R>.
		/// </summary>
		/// <param name="item">The object to locate in the TopologicalSortedList<T, R>. The value can be null for reference types.</param>
		public int IndexOf(T item)
		{
			return list.IndexOf(item);
		}

		/// <summary>
		/// Inserts an element into the TopologicalSortedList<T, R> at the specified index.
		/// </summary>
		/// <param name="index">The zero-based index at which item should be inserted.</param>
		/// <param name="item">The object to insert.</param>
		/// <exception cref="System.ArgumentOutOfRangeException">index is not a valid index in the TopologicalSortedList<T, R>.</exception>
		public void Insert(int index, T item)
		{
			list.Insert(index, item);
			sorted = false;
		}

		/// <summary>
		/// Removes the first occurrence of a specific object from the TopologicalSortedList<T, R>.
		/// </summary>
		/// <param name="item">The object to remove from the TopologicalSortedList<T, R>. The value can be null for reference types.</param>
		/// <returns>True if item is successfully removed ; otherwise, false. This method also returns false if item was not found in the TopologicalSortedList<T, R>.</returns>
		public bool Remove(T item)
		{
			return list.Remove(item);
		}
		
		/// <summary>
		/// Removes the element at the specified index of the TopologicalSortedList<T, R>.
		/// </summary>
		/// <param name="index">The zero-based index of the element to remove.</param>
		/// <exception cref="System.ArgumentOutOfRangeException">index is not a valid index in the TopologicalSortedList<T, R>.</exception>
		public void RemoveAt(int index)
		{
			list.RemoveAt(index);
		}

		/// <summary>
		/// Sort the elements of the list topologically according to the specified index mapping class.
		/// </summary>
		/// <typeparam name="Indexer">The Indexer class to use to sort the element.</typeparam>
		/// <remarks>
		/// Note that if one of the elements retrieved its index key with GetIndex, this element will appear at the first index. Thus, use this feature when handling post-processing tasks for instance (e.g. "This should be added after B and C").
		/// </remarks>
		public void Sort<Indexer>()
			where Indexer : TopologicalMapper<T, R>, new()
		{
			if (this.sorted)
				return;

			TopologicalSorter sorter = new TopologicalSorter(this.list.Count);
			Dictionary<R, int> vertexByIndex = new Dictionary<R, int>(this.list.Count);
			TopologicalMapper<T, R> indexer = new Indexer();

			// Add all vertices first
			for (int i = 0; i < this.list.Count; ++i)
			{
				vertexByIndex[indexer.GetIndex(this.list[i])] = sorter.AddVertex(i);
			}

			// Then add edges after we're sure all vertices were added.
			for (int i = 0; i < this.list.Count; ++i)
			{
				foreach (R dependency in indexer.GetDependencies(this.list[i]))
				{
					try
					{
						sorter.AddEdge(i, vertexByIndex[dependency]);
					}
					catch (KeyNotFoundException)
					{
						// Ignore any missing dependency.
					}
				}
			}

			// Finally sort dependencies
			int[] sortedIndexes = sorter.Sort().Reverse().ToArray();
			List<T> sortedList = new List<T>(sortedIndexes.Length);
			for (int i = 0; i < sortedIndexes.Length; ++i)
			{
				sortedList.Add(this.list[sortedIndexes[i]]);
			}
			this.list = sortedList;
			this.sorted = true;
		}

		/// <summary>
		/// Internal list.
		/// </summary>
		private List<T> list = new List<T>();
	}
}
