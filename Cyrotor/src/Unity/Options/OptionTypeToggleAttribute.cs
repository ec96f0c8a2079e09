namespace Cyrotor.Unity.Options
{
    /// <summary>
    /// An on/off option (a bool property).
    /// </summary>
    public class OptionTypeToggleAttribute : OptionTypeAttribute
    {
        public OptionTypeToggleAttribute(string title)
            : base(title)
        {
            this.Group = string.Empty;
        }

        /// <summary>
        /// The group of toggles the option belongs to; empty for none.
        /// </summary>
        public string Group { get; set; }
    }
}
