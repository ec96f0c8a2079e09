using System.Text;

namespace Cyrotor.Unity.Gui.SimulationEffect
{
    /// <summary>
    /// One line of an effects tooltip, e.g. "+2 Food on City from Granary (3 turns)".
    /// </summary>
    public class EffectDescription
    {
        /// <summary>
        /// Gets or sets the sign or operator before the value ("+", "x", "="; empty when the value has its own sign).
        /// </summary>
        public string Operator { get; set; }

        public string Value { get; set; }

        /// <summary>
        /// Gets or sets the name or symbol of the property that the line changes.
        /// </summary>
        public string Symbol { get; set; }

        /// <summary>
        /// Gets or sets the kind of objects that the change applies to, when it is not the default one.
        /// </summary>
        public string On { get; set; }

        /// <summary>
        /// Gets or sets where the change comes from.
        /// </summary>
        public string From { get; set; }

        public string TurnDuration { get; set; }

        public override string ToString()
        {
            StringBuilder line = new StringBuilder();
            line.Append(this.Operator).Append(this.Value);
            EffectDescription.Append(line, " ", this.Symbol, string.Empty);
            EffectDescription.Append(line, " on ", this.On, string.Empty);
            EffectDescription.Append(line, " from ", this.From, string.Empty);
            EffectDescription.Append(line, " (", this.TurnDuration, " turns)");
            return line.ToString().Trim();
        }

        private static void Append(StringBuilder line, string before, string text, string after)
        {
            if (!string.IsNullOrEmpty(text))
            {
                line.Append(before).Append(text).Append(after);
            }
        }
    }
}
