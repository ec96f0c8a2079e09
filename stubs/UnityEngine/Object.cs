// Stands in for the engine's UnityEngine.Object: the base of every engine object (skeleton).
using System;

namespace UnityEngine
{
    /// <summary>
    /// Base of every engine object; a destroyed object compares equal to null.
    /// </summary>
    public class Object
    {
        public string name { get; set; }

        public int GetInstanceID()
        {
            return 0;
        }

        public static Object Instantiate(Object original)
        {
            return original;
        }

        public static void Destroy(Object obj)
        {
        }

        public static void DestroyObject(Object obj)
        {
        }

        public static void DestroyImmediate(Object obj)
        {
        }

        public static void DestroyImmediate(Object obj, bool allowDestroyingAssets)
        {
        }

        public static void DontDestroyOnLoad(Object target)
        {
        }

        public static Object FindObjectOfType(Type type)
        {
            return null;
        }

        public static Object[] FindObjectsOfType(Type type)
        {
            return new Object[0];
        }
    }
}
