// Stands in for the engine's UnityEngine.Resources: the assets built into the player. No assets ship with this
// program, so every load answers null, as the engine does for a path that holds nothing.
using System;

namespace UnityEngine
{
    /// <summary>
    /// Loads assets built into the player; none ship.
    /// </summary>
    public static class Resources
    {
        public static Object Load(string path)
        {
            return Resources.Load(path, typeof(Object));
        }

        public static Object Load(string path, Type systemTypeInstance)
        {
            return null;
        }
    }
}
