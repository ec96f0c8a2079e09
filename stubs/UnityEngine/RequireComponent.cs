// Stands in for the engine's UnityEngine.RequireComponent: AddComponent first adds the component type it names
// when the GameObject has none.
using System;

namespace UnityEngine
{
    /// <summary>
    /// Names a component that a component needs on its GameObject.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class RequireComponent : Attribute
    {
        public RequireComponent(Type requiredComponent)
        {
            this.Type = requiredComponent;
        }

        internal Type Type { get; private set; }
    }
}
