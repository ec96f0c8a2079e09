// Stands in for the engine's UnityEngine.Resources: the assets built into the player. No assets ship with this
// program, so a load answers null, as the engine does for a path that holds nothing, unless a scene made in code
// stands in for the assets under that path (Placeholders: the GUI scene gives its prefabs, the world view the art its
// cursors and battle markers load); a material (the region lines') is a blank one, as missing art is.
using System;

namespace UnityEngine
{
    /// <summary>
    /// Loads assets built into the player; none ship.
    /// </summary>
    public static class Resources
    {
        /// <summary>
        /// Gives the blank placeholder of an asset that a scene made in code stands in for (null for the others); each
        /// scene adds its own, the first that answers gives it.
        /// </summary>
        public static Func<string, Type, Object> Placeholders;

        public static Object Load(string path)
        {
            return Resources.Load(path, typeof(Object));
        }

        public static Object Load(string path, Type systemTypeInstance)
        {
            Object placeholder = null;
            foreach (Delegate placeholders in (Resources.Placeholders != null) ? Resources.Placeholders.GetInvocationList() : new Delegate[0])
            {
                placeholder = placeholder ?? ((Func<string, Type, Object>)placeholders)(path, systemTypeInstance);
            }

            if (placeholder == null && systemTypeInstance == typeof(Material))
            {
                placeholder = new Material(Shader.Find("Diffuse")) { name = path.Substring(path.LastIndexOf('/') + 1) };
            }

            return placeholder;
        }
    }
}
