/*
 * Keeps the lines under this table ordered by a multi-key comparer whose key list is reordered on
 * each header click. Initialize installs the comparer as the table's children comparer. SetSort
 * updates the keys and re-sorts. SortLines sorts, re-arranges and applies the layout, so code that
 * changes line contents calls it again.
 */
using System;
using System.Collections.Generic;
using Cyrotor;
using Cyrotor.Unity.Gui;
using UnityEngine;

public class SortedLinesTable : MonoBehaviour
{
    private SortedLinesTable.SortedLineComparer sortedLineComparer;

    public AgeTransform AgeTransform
    {
        get
        {
            AgeTransform ageTransform = this.GetComponent<AgeTransform>();
            return ageTransform;
        }
    }

    public void Initialize()
    {
        this.sortedLineComparer = new SortedLinesTable.SortedLineComparer();
        this.AgeTransform.ChildrenComparer = this.sortedLineComparer;
    }

    public void Uninitialize()
    {
        this.sortedLineComparer = null;
    }

    public void SetSort(string field)
    {
        this.sortedLineComparer.SetSort(field);
        this.SortLines();
    }

    public void SortLines()
    {
        this.AgeTransform.Sort();
        this.AgeTransform.ArrangeChildren();
        this.AgeTransform.ApplyDirtyStructure();
    }

    /// <summary>
    /// Stores the sort keys as parallel lists. fields[i] names a property read through SortedLine,
    /// and orders[i] is +1 for ascending or -1 for descending.
    /// </summary>
    private class SortedLineComparer : IComparer<AgeTransform>
    {
        private List<string> fields;
        private List<int> orders;

        public SortedLineComparer()
        {
            this.fields = new List<string>();
            this.orders = new List<int>();
        }

        public int Compare(AgeTransform left, AgeTransform right)
        {
            SortedLine leftLine = left.GetComponent<SortedLine>();
            SortedLine rightLine = right.GetComponent<SortedLine>();
            return leftLine.CompareTo(rightLine, this.fields, this.orders);
        }

        public void SetSort(string field)
        {
            // Choosing the field that is already first only flips its direction.
            if (this.fields.Count > 0 && this.fields[0] == field)
            {
                this.orders[0] = -this.orders[0];
                return;
            }
            // Any other field moves to the front with ascending order, and earlier keys stay
            // behind it as tie-breakers in their previous order. Example: fields [Price, Name]
            // with orders [-1, 1]; SetSort("Name") gives [Name, Price] with [1, -1]; calling
            // SetSort("Name") again gives orders [-1, -1].
            List<string> previousFields = this.fields;
            List<int> previousOrders = this.orders;
            if (previousFields.Contains(field))
            {
                this.orders.RemoveAt(previousFields.IndexOf(field));
                previousFields.Remove(field);
            }
            this.fields = new List<string>();
            this.orders = new List<int>();
            this.fields.Add(field);
            this.fields.AddRange(previousFields);
            this.orders.Add(1);
            this.orders.AddRange(previousOrders);
        }
    }
}
