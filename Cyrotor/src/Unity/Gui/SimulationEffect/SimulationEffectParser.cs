using System.Collections.Generic;
using System.Globalization;
using Cyrotor.Path;
using Cyrotor.Unity.Simulation;
using Cyrotor.Unity.Simulation.SimulationModifierDescriptors;

namespace Cyrotor.Unity.Gui.SimulationEffect
{
    /// <summary>
    /// Turns the modifiers of simulation descriptors into the lines that effect tooltips show.
    /// </summary>
    /// <remarks>
    /// Names are shown through the localization: a property, class or descriptor X as the text of "%XTitle", a property
    /// symbol as that of "%XSymbol", else as the title, else as X itself.
    /// </remarks>
    public class SimulationEffectParser
    {
        public IGuiService GuiService { get; set; }

        /// <summary>
        /// Gets or sets the descriptor types whose local modifiers property breakdowns leave out.
        /// </summary>
        public List<StaticString> LocalDescriptorTypeException { get; set; }

        /// <summary>
        /// Adds a line for each modifier of the descriptor (a descriptor without any gets a line with its name only when
        /// displayEmptyDescriptors is set). The values are computed on context when it is the source that holds the
        /// descriptor; without a context, a value read from properties is shown by their names.
        /// </summary>
        public void ParseSimulationDescriptor(SimulationDescriptor descriptor, List<EffectDescription> effectDescriptions, StaticString defaultClass, bool displayEmptyDescriptors = false, SimulationObject context = null, bool isContextTheSource = true)
        {
            SimulationModifierDescriptor[] modifiers = descriptor.SimulationModifierDescriptors;
            if (modifiers.Length == 0 && displayEmptyDescriptors)
            {
                effectDescriptions.Add(new EffectDescription { From = this.ComputeReadableString(descriptor.Name, true) });
            }

            for (int index = 0; index < modifiers.Length; index++)
            {
                EffectDescription effectDescription;
                this.ParseModifier(modifiers[index], defaultClass, context, isContextTheSource, out effectDescription);
                if (effectDescription != null)
                {
                    effectDescriptions.Add(effectDescription);
                }
            }
        }

        /// <summary>
        /// Names the kind of objects the path ends on.
        /// </summary>
        public void GetScope(SimulationPath path, out string to)
        {
            to = this.ComputeReadableString(path.GetScope(), true);
        }

        /// <summary>
        /// Names the scope of path tokens; Cyrotor.Path.PathTokens carries no tokens, so it names none.
        /// </summary>
        public void GetScope(PathTokens pathTokens, out string to)
        {
            to = string.Empty;
        }

        /// <summary>
        /// Builds the line of a modifier, or none (null) for an Ignore modifier or a value that shows as 0.
        /// </summary>
        protected virtual void ParseModifier(SimulationModifierDescriptor modifierDescriptor, StaticString defaultClass, SimulationObject source, bool isContextSource, out EffectDescription effectMapperElementDescription)
        {
            effectMapperElementDescription = null;
            if (modifierDescriptor.Operation == SimulationModifierDescriptor.ModifierOperation.Ignore)
            {
                return;
            }

            string operatorToken = string.Empty;
            string formatProvider = string.Empty;
            bool isPercent = false;
            float factor = this.ComputeOperationTypeToken(modifierDescriptor.Operation, ref operatorToken, ref formatProvider, ref isPercent);

            string value;
            bool negative = false;
            if (source != null || this.IsConstant(modifierDescriptor))
            {
                float number = modifierDescriptor.ComputeValue(source, isContextSource ? source : null, SimulationPropertyRefreshContext.GetContext());
                value = this.ComputeReadableFloat(number, isPercent, formatProvider, factor);
                negative = number < 0f;
            }
            else
            {
                value = this.ComputeReadableOperands(modifierDescriptor);
            }

            if (string.IsNullOrEmpty(value))
            {
                return;
            }

            string scope = modifierDescriptor.Path.GetScope();
            string on = string.Empty;
            if (scope.Length > 0 && scope != defaultClass)
            {
                this.GetScope(modifierDescriptor.Path, out on);
            }

            effectMapperElementDescription = new EffectDescription
            {
                Operator = negative ? string.Empty : operatorToken,
                Value = value,
                Symbol = this.ComputePropertySymbol(modifierDescriptor.TargetPropertyName),
                On = on
            };
        }

        /// <summary>
        /// Gives the operator token, the number format and whether values are percentages for an operation, and
        /// returns the factor that values are shown multiplied by.
        /// </summary>
        protected float ComputeOperationTypeToken(SimulationModifierDescriptor.ModifierOperation operation, ref string operatorToken, ref string formatProvider, ref bool isPercent)
        {
            isPercent = operation == SimulationModifierDescriptor.ModifierOperation.Percent;
            formatProvider = isPercent ? "#####0.#'%'" : "#####0.##";
            operatorToken = new[] { "+", "+", "x", "=", ">=", "<=", string.Empty }[(int)operation];
            return isPercent ? 100f : 1f;
        }

        /// <summary>
        /// Formats value times factor (a factor of 0 leaves it as it is) with the format; a value that shows as 0 gives an
        /// empty text.
        /// </summary>
        protected string ComputeReadableFloat(float value, bool isPercent, string formatProvider, float factor)
        {
            if (factor != 0f)
            {
                value *= factor;
            }

            string formatted = value.ToString(formatProvider, CultureInfo.InvariantCulture);
            return formatted.Trim('-', '0', '.', '%', ' ').Length == 0 ? string.Empty : formatted;
        }

        /// <summary>
        /// Gets the localized title of a name, or the name itself when it has none (or when localize is not set).
        /// </summary>
        protected string ComputeReadableString(string name, bool localize)
        {
            if (!localize || string.IsNullOrEmpty(name))
            {
                return name;
            }

            string key = "%" + name + "Title";
            string title = AgeLocalizer.Instance.LocalizeString(key);
            return title == key ? name : title;
        }

        protected string ComputePropertySymbol(StaticString propertyName)
        {
            string key = "%" + propertyName + "Symbol";
            string symbol = AgeLocalizer.Instance.LocalizeString(key);
            return symbol == key ? this.ComputeReadableString(propertyName, true) : symbol;
        }

        private bool IsConstant(SimulationModifierDescriptor modifierDescriptor)
        {
            SingleSimulationModifierDescriptor single = modifierDescriptor as SingleSimulationModifierDescriptor;
            BinarySimulationModifierDescriptor binary = modifierDescriptor as BinarySimulationModifierDescriptor;
            return single != null ? single.PrecomputedValue is float : binary.LeftPrecomputedValue is float && binary.RightPrecomputedValue is float;
        }

        /// <summary>
        /// Writes the operands of a modifier whose value reads properties, e.g. "FoodPopulation x BaseFoodPerPopulation".
        /// </summary>
        private string ComputeReadableOperands(SimulationModifierDescriptor modifierDescriptor)
        {
            SingleSimulationModifierDescriptor single = modifierDescriptor as SingleSimulationModifierDescriptor;
            if (single != null)
            {
                return this.ComputeReadableOperand(single.PrecomputedValue);
            }

            BinarySimulationModifierDescriptor binary = (BinarySimulationModifierDescriptor)modifierDescriptor;
            string[] symbols = { "+", "-", "x", "/" };
            return this.ComputeReadableOperand(binary.LeftPrecomputedValue) + " " + symbols[(int)binary.BinaryOperation] + " " + this.ComputeReadableOperand(binary.RightPrecomputedValue);
        }

        private string ComputeReadableOperand(object operand)
        {
            return operand is float ? ((float)operand).ToString(CultureInfo.InvariantCulture) : this.ComputeReadableString((StaticString)operand, true);
        }
    }
}
