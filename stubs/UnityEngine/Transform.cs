// Stands in for the engine's UnityEngine.Transform: position, rotation, scale and the hierarchy (skeleton).
namespace UnityEngine
{
    /// <summary>
    /// Position, rotation and scale of a GameObject, and its place in the hierarchy.
    /// </summary>
    public class Transform : Component
    {
        public Transform parent { get; set; }

        public int childCount
        {
            get { return 0; }
        }

        public Transform GetChild(int index)
        {
            return null;
        }
    }
}
