namespace Cyrotor.Diagnostics
{
    /// <summary>
    /// Receives each message written to the diagnostics log.
    /// </summary>
    public delegate void MessageLoggedEventHandler(LogMessage message);
}
