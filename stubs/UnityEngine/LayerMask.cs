// Stands in for the engine's UnityEngine.LayerMask: layer names and numbers. The engine's built-in layers keep their
// numbers; the user layers (8 and up) are the names that the game's code asks for, as its project settings would
// list them.
namespace UnityEngine
{
    /// <summary>
    /// Looks up the 32 layers by name.
    /// </summary>
    public struct LayerMask
    {
        private static readonly string[] LayerNames = new string[]
        {
            "Default", "TransparentFX", "Ignore Raycast", null, "Water", "UI", null, null,
            "CursorTarget", "WorldEncounterCursorTarget", "WorldPlacementCursorTarget", "TransferUnitWorldPlacementCursor", "UnitViewportModal",
        };

        /// <summary>
        /// The layer number of a name, or -1 when no layer has that name.
        /// </summary>
        public static int NameToLayer(string layerName)
        {
            return string.IsNullOrEmpty(layerName) ? -1 : System.Array.IndexOf(LayerMask.LayerNames, layerName);
        }
    }
}
