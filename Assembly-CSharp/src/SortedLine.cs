/*
 * Base for table lines that are compared by looking up properties by name on the runtime subclass.
 * Every sort field must therefore name a public property of that subclass whose value implements
 * IComparable.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;

public abstract class SortedLine : MonoBehaviour
{
    public AgeTransform AgeTransform
    {
        get
        {
            AgeTransform ageTransform = this.GetComponent<AgeTransform>();
            return ageTransform;
        }
    }

    public int CompareTo(SortedLine other, List<string> fields, List<int> orders)
    {
        // Walks the keys in priority order and returns the first nonzero comparison multiplied by
        // that key's order, so an order of -1 reverses it. Lines equal on all keys give 0. Both
        // values are fetched by reflection on every comparison.
        for (int i = 0; i < fields.Count; i++)
        {
            Type type = base.GetType();
            PropertyInfo property = type.GetProperty(fields[i]);
            IComparable ownValue = (IComparable)property.GetValue(this, null);
            IComparable otherValue = (IComparable)property.GetValue(other, null);
            int comparison = ownValue.CompareTo(otherValue);
            if (comparison != 0)
            {
                return comparison * orders[i];
            }
        }
        return 0;
    }
}
