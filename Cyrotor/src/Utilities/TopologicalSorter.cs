using System;
using System.Collections.Generic;

namespace Cyrotor.Utilities
{
	/// <summary>
	/// Orders the vertices of a directed graph so that each edge goes from an earlier vertex to a later one.
	/// </summary>
	public class TopologicalSorter
	{
		/// <summary>
		/// The value held by each vertex, by vertex number.
		/// </summary>
		private readonly List<int> vertices;

		/// <summary>
		/// The vertices that each vertex points to, by vertex number.
		/// </summary>
		private readonly List<List<int>> edges;

		/// <summary>
		/// Initializes a new instance of the TopologicalSorter class for the expected number of vertices.
		/// </summary>
		/// <param name="size">The expected number of vertices.</param>
		public TopologicalSorter(int size)
		{
			this.vertices = new List<int>(size);
			this.edges = new List<List<int>>(size);
		}

		/// <summary>
		/// Adds a vertex holding the specified value.
		/// </summary>
		/// <param name="value">The value of the vertex.</param>
		/// <returns>The number of the new vertex, counting from 0 in the order of the calls.</returns>
		public int AddVertex(int value)
		{
			this.vertices.Add(value);
			this.edges.Add(new List<int>());
			return this.vertices.Count - 1;
		}

		/// <summary>
		/// Adds an edge: the vertex start comes before the vertex end in the sorted order.
		/// </summary>
		/// <param name="start">The number of the first vertex.</param>
		/// <param name="end">The number of the vertex that must come after it.</param>
		public void AddEdge(int start, int end)
		{
			this.edges[start].Add(end);
		}

		/// <summary>
		/// Sorts the vertices.
		/// </summary>
		/// <returns>The values of the vertices, each edge's start before its end.</returns>
		/// <exception cref="System.InvalidOperationException">The graph has a cycle.</exception>
		public int[] Sort()
		{
			int[] incoming = new int[this.vertices.Count];
			foreach (List<int> targets in this.edges)
			{
				foreach (int target in targets)
				{
					incoming[target]++;
				}
			}

			Queue<int> ready = new Queue<int>();
			for (int vertex = 0; vertex < incoming.Length; ++vertex)
			{
				if (incoming[vertex] == 0)
				{
					ready.Enqueue(vertex);
				}
			}

			List<int> sorted = new List<int>(this.vertices.Count);
			while (ready.Count > 0)
			{
				int vertex = ready.Dequeue();
				sorted.Add(this.vertices[vertex]);
				foreach (int target in this.edges[vertex])
				{
					if (--incoming[target] == 0)
					{
						ready.Enqueue(target);
					}
				}
			}

			if (sorted.Count != this.vertices.Count)
			{
				throw new InvalidOperationException("The graph has at least one cycle.");
			}

			return sorted.ToArray();
		}
	}
}
