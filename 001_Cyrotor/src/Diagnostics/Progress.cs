namespace Cyrotor.Diagnostics
{
    /// <summary>
    /// The progress of a long task (loading, connecting) as its steps report it: the fraction done and the step's
    /// text, which a loading screen may show.
    /// </summary>
    public static class Progress
    {
        public static float Value { get; private set; }

        public static string Message { get; private set; }

        /// <summary>
        /// Records the fraction done (0 to 1) and the step's text; tags name the step's kind (e.g. "NETWORKING").
        /// </summary>
        public static void SetProgress(float value, string message, params object[] tags)
        {
            Progress.Value = value;
            Progress.Message = message;
        }
    }
}
