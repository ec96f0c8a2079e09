namespace Cyrotor.Unity.Options
{
    /// <summary>
    /// A text option (a string property): at most MaxLength characters among ValidChars (any when empty).
    /// </summary>
    public class OptionTypeTextfieldAttribute : OptionTypeAttribute
    {
        public OptionTypeTextfieldAttribute(string title, int maxLength, string validChars)
            : base(title)
        {
            this.MaxLength = maxLength;
            this.ValidChars = validChars ?? string.Empty;
        }

        public int MaxLength { get; private set; }

        public string ValidChars { get; private set; }
    }
}
