using UnityEngine;

namespace Cyrotor.Extensions
{
    /// <summary>
    /// Helpers on game objects.
    /// </summary>
    public static class GameObjectExtension
    {
        /// <summary>
        /// Puts the game object and all the objects under it in the layer.
        /// </summary>
        public static void SetLayerRecursively(this GameObject gameObject, int layer)
        {
            gameObject.layer = layer;
            Transform transform = gameObject.transform;
            for (int index = 0; index < transform.childCount; index++)
            {
                transform.GetChild(index).gameObject.SetLayerRecursively(layer);
            }
        }

        /// <summary>
        /// Puts the game object and all the objects under it in the layer of that name.
        /// </summary>
        public static void SetLayerRecursively(this GameObject gameObject, string layerName)
        {
            gameObject.SetLayerRecursively(LayerMask.NameToLayer(layerName));
        }
    }
}
