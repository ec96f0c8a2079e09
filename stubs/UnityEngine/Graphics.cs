// Stands in for the engine's UnityEngine.Graphics: draw calls. Nothing is drawn; a blit, as in the engine, leaves its
// destination as the active render target.
namespace UnityEngine
{
    /// <summary>
    /// Draw calls; nothing is drawn.
    /// </summary>
    public static class Graphics
    {
        /// <summary>
        /// Draws the sub-mesh for one frame (there is nothing to draw it on).
        /// </summary>
        public static void DrawMesh(Mesh mesh, Matrix4x4 matrix, Material material, int layer, Camera camera, int submeshIndex, MaterialPropertyBlock properties, bool castShadows, bool receiveShadows)
        {
        }

        public static void Blit(Texture source, RenderTexture dest, Material mat)
        {
            RenderTexture.active = dest;
        }

        public static void BlitMultiTap(Texture source, RenderTexture dest, Material mat, params Vector2[] offsets)
        {
            RenderTexture.active = dest;
        }

        public static void SetRenderTarget(RenderTexture rt)
        {
            RenderTexture.active = rt;
        }
    }
}
