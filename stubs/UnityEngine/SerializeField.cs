// Stands in for the engine's UnityEngine.SerializeField: a private field that Instantiate copies into a clone.
using System;

namespace UnityEngine
{
    /// <summary>
    /// Marks a private field as serialized: Instantiate copies it into the clone.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field)]
    public sealed class SerializeField : Attribute
    {
    }
}
