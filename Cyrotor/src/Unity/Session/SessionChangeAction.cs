namespace Cyrotor.Unity.Session
{
    /// <summary>
    /// What happens to a session: it opens (its lobby is being made or joined), it is opened (in its lobby), it is
    /// released (closed; the handlers let go of it).
    /// </summary>
    public enum SessionChangeAction
    {
        Opening,
        Opened,
        Release,
    }
}
