using UnityEngine;

namespace Cyrotor.Extensions
{
    /// <summary>
    /// Helpers on transforms.
    /// </summary>
    public static class TransformExtension
    {
        /// <summary>
        /// Finds the transform of the specified name: this one or one below it, depth first; null if there is none.
        /// </summary>
        public static Transform Search(this Transform transform, string name)
        {
            if (transform.name == name)
            {
                return transform;
            }

            for (int index = 0; index < transform.childCount; index++)
            {
                Transform found = transform.GetChild(index).Search(name);
                if (found != null)
                {
                    return found;
                }
            }

            return null;
        }
    }
}
