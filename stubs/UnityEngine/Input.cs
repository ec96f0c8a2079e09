// Stands in for the engine's UnityEngine.Input: no input device is attached to this player, so no mouse button is
// ever down, the mouse stays where a caller that stands in for it puts it (mousePosition, the origin at first) and
// every axis reads 0; a key is held only while a caller that stands in for the keyboard holds it (HeldKeys).
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>
    /// The state of the keyboard and mouse; none is attached.
    /// </summary>
    public static class Input
    {
        public static Vector3 mousePosition { get; set; }

        public static readonly HashSet<KeyCode> HeldKeys = new HashSet<KeyCode>();

        public static bool GetKey(KeyCode key)
        {
            return Input.HeldKeys.Contains(key);
        }

        public static bool GetKeyUp(KeyCode key)
        {
            return false;
        }

        public static bool GetMouseButton(int button)
        {
            return false;
        }

        public static bool GetMouseButtonDown(int button)
        {
            return false;
        }

        public static bool GetMouseButtonUp(int button)
        {
            return false;
        }

        public static float GetAxis(string axisName)
        {
            return 0f;
        }
    }
}
