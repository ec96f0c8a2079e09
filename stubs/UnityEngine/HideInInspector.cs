// Stands in for the engine's UnityEngine.HideInInspector: keeps a field out of the editor's inspector; this player
// has no editor.
using System;

namespace UnityEngine
{
    /// <summary>
    /// Keeps a field out of the editor's inspector.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field)]
    public sealed class HideInInspector : Attribute
    {
    }
}
