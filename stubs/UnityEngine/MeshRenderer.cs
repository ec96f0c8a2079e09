// Stands in for the engine's UnityEngine.MeshRenderer: the renderer that draws the mesh of the GameObject's
// MeshFilter (it draws nothing).
namespace UnityEngine
{
    /// <summary>
    /// Draws the mesh of the GameObject's MeshFilter.
    /// </summary>
    public class MeshRenderer : Renderer
    {
    }
}
