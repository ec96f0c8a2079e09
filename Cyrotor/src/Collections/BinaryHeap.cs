using System;
using System.Collections.Generic;

namespace Cyrotor.Collections
{
    /// <summary>
    /// A binary min-heap: <see cref="Remove"/> takes out the smallest item.
    /// </summary>
    /// <typeparam name="T">The type of the items, ordered by their comparison.</typeparam>
    public class BinaryHeap<T> where T : IComparable<T>
    {
        private readonly List<T> items;

        public BinaryHeap(int capacity)
        {
            this.items = new List<T>(capacity);
        }

        public int Count
        {
            get
            {
                return this.items.Count;
            }
        }

        public void Add(T item)
        {
            this.items.Add(item);
            int index = this.items.Count - 1;
            while (index > 0)
            {
                int parent = (index - 1) / 2;
                if (this.items[parent].CompareTo(item) <= 0)
                {
                    break;
                }

                this.items[index] = this.items[parent];
                index = parent;
            }

            this.items[index] = item;
        }

        public void Clear()
        {
            this.items.Clear();
        }

        /// <summary>
        /// Takes out and returns the smallest item.
        /// </summary>
        /// <exception cref="InvalidOperationException">The heap is empty.</exception>
        public T Remove()
        {
            if (this.items.Count == 0)
            {
                throw new InvalidOperationException("The heap is empty.");
            }

            T smallest = this.items[0];
            T last = this.items[this.items.Count - 1];
            this.items.RemoveAt(this.items.Count - 1);
            if (this.items.Count > 0)
            {
                // The last item sinks from the root until no child is smaller.
                int index = 0;
                for (int child = 1; child < this.items.Count; child = 2 * index + 1)
                {
                    if (child + 1 < this.items.Count && this.items[child + 1].CompareTo(this.items[child]) < 0)
                    {
                        child++;
                    }

                    if (last.CompareTo(this.items[child]) <= 0)
                    {
                        break;
                    }

                    this.items[index] = this.items[child];
                    index = child;
                }

                this.items[index] = last;
            }

            return smallest;
        }
    }
}
