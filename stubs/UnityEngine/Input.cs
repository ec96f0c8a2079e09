// Stands in for the engine's UnityEngine.Input: no input device is attached to this player, so no mouse button is
// ever down, the mouse stays where a caller that stands in for it puts it (mousePosition, the origin at first) and
// every axis reads 0; a key is held only while a caller that stands in for the keyboard holds it (HeldKeys), is down in
// the first frame it is held in and up in the frame after the last one (EngineLoop takes the held keys at each frame's
// start).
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

        private static readonly HashSet<KeyCode> previousFrameKeys = new HashSet<KeyCode>();

        private static readonly HashSet<KeyCode> frameKeys = new HashSet<KeyCode>();

        public static bool GetKey(KeyCode key)
        {
            return Input.HeldKeys.Contains(key);
        }

        /// <summary>
        /// Whether the key was pressed this frame: held in this frame, not in the last one.
        /// </summary>
        public static bool GetKeyDown(KeyCode key)
        {
            return Input.frameKeys.Contains(key) && !Input.previousFrameKeys.Contains(key);
        }

        /// <summary>
        /// Whether the key was let go this frame: held in the last frame, not in this one.
        /// </summary>
        public static bool GetKeyUp(KeyCode key)
        {
            return Input.previousFrameKeys.Contains(key) && !Input.frameKeys.Contains(key);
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

        /// <summary>
        /// Begins a frame: the keys held now are this frame's, those of the frame before are the last frame's.
        /// </summary>
        internal static void BeginFrame()
        {
            Input.previousFrameKeys.Clear();
            Input.previousFrameKeys.UnionWith(Input.frameKeys);
            Input.frameKeys.Clear();
            Input.frameKeys.UnionWith(Input.HeldKeys);
        }

        internal static void Reset()
        {
            Input.mousePosition = Vector3.zero;
            Input.HeldKeys.Clear();
            Input.previousFrameKeys.Clear();
            Input.frameKeys.Clear();
        }
    }
}
