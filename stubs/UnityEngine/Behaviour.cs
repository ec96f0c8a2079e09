// Stands in for the engine's UnityEngine.Behaviour: a component that can be enabled or disabled (skeleton).
namespace UnityEngine
{
    /// <summary>
    /// A component that can be enabled or disabled.
    /// </summary>
    public class Behaviour : Component
    {
        public bool enabled { get; set; } = true;
    }
}
