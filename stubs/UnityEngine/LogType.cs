// Stands in for the engine's UnityEngine.LogType: the kind of a log message.
namespace UnityEngine
{
    /// <summary>
    /// The kind of a log message.
    /// </summary>
    public enum LogType
    {
        Error,
        Assert,
        Warning,
        Log,
        Exception,
    }
}
