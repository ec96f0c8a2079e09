// Stands in for the FMOD sound middleware (its event API): see Event.cs.
namespace FMOD
{
    /// <summary>
    /// Where an event instance is in its life.
    /// </summary>
    public enum EventState
    {
        Ready,
        Playing,
        Paused,
        Stopped,
    }
}
