// Stands in for the engine's UnityEngine.ExecuteInEditMode: lets a behaviour run in the editor; this player has no
// editor.
using System;

namespace UnityEngine
{
    /// <summary>
    /// Lets a behaviour run in the editor.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ExecuteInEditMode : Attribute
    {
    }
}
