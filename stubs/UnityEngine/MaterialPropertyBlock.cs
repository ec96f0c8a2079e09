// Stands in for the engine's UnityEngine.MaterialPropertyBlock: property values handed with a draw call. The latest
// value added for a property is held.
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>
    /// Property values for one draw, held by property id.
    /// </summary>
    public sealed class MaterialPropertyBlock
    {
        private readonly Dictionary<int, Vector4> vectors = new Dictionary<int, Vector4>();

        public void AddVector(int nameID, Vector4 value)
        {
            this.vectors[nameID] = value;
        }

        public void Clear()
        {
            this.vectors.Clear();
        }

        public void AddColor(int nameID, Color value)
        {
            this.vectors[nameID] = value;
        }
    }
}
