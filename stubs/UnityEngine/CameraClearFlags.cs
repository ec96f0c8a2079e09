// Stands in for the engine's UnityEngine.CameraClearFlags: what a camera clears its target with before drawing.
namespace UnityEngine
{
    /// <summary>
    /// What a camera clears before drawing.
    /// </summary>
    public enum CameraClearFlags
    {
        Skybox = 1,
        SolidColor = 2,
    }
}
