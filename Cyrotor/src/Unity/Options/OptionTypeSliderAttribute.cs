/*
 * Describes a slider option whose range and step are fixed by the constructor and read-only
 * afterwards, while Priority and Latent from the base stay settable.
 */
namespace Cyrotor.Unity.Options
{
    /// <summary>
    /// A number chosen in a range (a float property).
    /// </summary>
    public class OptionTypeSliderAttribute : OptionTypeAttribute
    {
        public OptionTypeSliderAttribute(string title, float minValue, float maxValue, float increment)
            : base(title)
        {
            this.MinValue = minValue;
            this.MaxValue = maxValue;
            this.Increment = increment;
        }

        public float MinValue { get; private set; }

        public float MaxValue { get; private set; }

        public float Increment { get; private set; }
    }
}
