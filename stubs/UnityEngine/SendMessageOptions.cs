// Stands in for the engine's UnityEngine.SendMessageOptions.
namespace UnityEngine
{
    /// <summary>
    /// Whether SendMessage reports an error when no component receives the message.
    /// </summary>
    public enum SendMessageOptions
    {
        RequireReceiver,
        DontRequireReceiver,
    }
}
