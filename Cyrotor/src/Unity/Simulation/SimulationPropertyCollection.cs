/*
 * Stores properties in a dense array whose first Count slots are in use, with a dictionary from
 * name to slot for lookups. Add appends and doubles the array when it is full. Remove shifts the
 * later properties down one slot and updates their indexes, so the creation order is kept.
 */
using System.Collections.Generic;

namespace Cyrotor.Unity.Simulation
{
    /// <summary>
    /// The properties of a simulation object, in the order they were made: <see cref="Data"/> holds them in its first
    /// <see cref="Count"/> slots.
    /// </summary>
    public class SimulationPropertyCollection
    {
        private readonly Dictionary<StaticString, int> indexes = new Dictionary<StaticString, int>();

        public SimulationPropertyCollection()
        {
            this.Data = new SimulationProperty[8];
        }

        public int Count { get; private set; }

        public SimulationProperty[] Data { get; private set; }

        public SimulationProperty Find(StaticString name)
        {
            int index;
            // A null name returns null here rather than being passed to the dictionary, which
            // would throw.
            return !object.ReferenceEquals(name, null) && this.indexes.TryGetValue(name, out index) ? this.Data[index] : null;
        }

        internal void Add(SimulationProperty property)
        {
            if (this.Count == this.Data.Length)
            {
                SimulationProperty[] data = this.Data;
                // Doubles the capacity: the ninth Add grows the array from 8 to 16 slots.
                System.Array.Resize(ref data, this.Count * 2);
                this.Data = data;
            }

            // A duplicate name makes Dictionary.Add throw before the slot is written, so Count
            // stays unchanged.
            this.indexes.Add(property.Name, this.Count);
            this.Data[this.Count++] = property;
        }

        internal void Remove(StaticString name)
        {
            int index;
            if (!this.indexes.TryGetValue(name, out index))
            {
                return;
            }

            this.indexes.Remove(name);
            this.Count--;
            // Example: removing slot 1 of 4 sets Count to 3, moves slots 2 and 3 down to 1 and 2,
            // and updates their indexes.
            for (int next = index; next < this.Count; next++)
            {
                this.Data[next] = this.Data[next + 1];
                this.indexes[this.Data[next].Name] = next;
            }

            // Clears the last slot, which now holds a copy of the shifted property.
            this.Data[this.Count] = null;
        }
    }
}
