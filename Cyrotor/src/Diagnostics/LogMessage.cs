namespace Cyrotor.Diagnostics
{
    /// <summary>
    /// A message written to the diagnostics log, with the flags of the channels it was written on.
    /// </summary>
    public class LogMessage
    {
        public LogMessage(int flags, string message)
        {
            this.Flags = flags;
            this.Message = message;
        }

        public int Flags { get; private set; }

        public string Message { get; private set; }
    }
}
