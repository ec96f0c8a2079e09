/*
 * Combines two operands into the value that a modifier applies with its Operation. Each operand
 * text is read once, when set, into a float or a trimmed property name. ComputeValue then resolves
 * both through Evaluate, on the target or, with IsBindOnSource, on the source, and applies
 * BinaryOperation.
 */
using System.Xml.Serialization;

namespace Cyrotor.Unity.Simulation.SimulationModifierDescriptors
{
    /// <summary>
    /// A modifier whose operand combines two: <c>&lt;BinarySimulationModifierDescriptor TargetProperty="WorkedFood"
    /// Operation="Flat" Left="FoodPopulation" BinaryOperation="Multiplication" Right="BaseFoodPerPopulation"/&gt;</c>.
    /// </summary>
    public class BinarySimulationModifierDescriptor : SimulationModifierDescriptor
    {
        private string left;
        private string right;

        public BinarySimulationModifierDescriptor()
        {
            // An operand left unset stays 0.
            this.LeftPrecomputedValue = 0f;
            this.RightPrecomputedValue = 0f;
        }

        public enum BinaryOperationType
        {
            Addition,
            Subtraction,
            Multiplication,

            /// <summary>Divides the left operand by the right one; a right operand of 0 gives 0.</summary>
            Division
        }

        [XmlAttribute]
        public BinaryOperationType BinaryOperation { get; set; }

        /// <summary>
        /// Gets the left operand: a float, or the StaticString name of a property.
        /// </summary>
        [XmlIgnore]
        public object LeftPrecomputedValue { get; private set; }

        [XmlIgnore]
        public object RightPrecomputedValue { get; private set; }

        [XmlAttribute("Left")]
        public string XmlSerializableLeft
        {
            get
            {
                return this.left;
            }

            set
            {
                this.left = value;
                // "1.5" is kept as 1.5, "FoodPopulation" as its StaticString name, and an empty
                // text as 0.
                this.LeftPrecomputedValue = SimulationModifierDescriptor.Precompute(value);
            }
        }

        [XmlAttribute("Right")]
        public string XmlSerializableRight
        {
            get
            {
                return this.right;
            }

            set
            {
                this.right = value;
                this.RightPrecomputedValue = SimulationModifierDescriptor.Precompute(value);
            }
        }

        public override float ComputeValue(SimulationObject target, SimulationObject source, SimulationPropertyRefreshContext context)
        {
            // Both operands are resolved before the switch, so property names are read each time
            // the value is computed.
            float left = this.Evaluate(this.LeftPrecomputedValue, target, source, context);
            float right = this.Evaluate(this.RightPrecomputedValue, target, source, context);
            switch (this.BinaryOperation)
            {
                case BinaryOperationType.Addition:
                    return left + right;
                case BinaryOperationType.Subtraction:
                    return left - right;
                // For Left FoodPopulation 4 and Right BaseFoodPerPopulation 2 this gives 8, which
                // the Flat operation adds to WorkedFood.
                case BinaryOperationType.Multiplication:
                    return left * right;
                // Division lands here, and a right operand of 0 gives 0 instead of infinity: 6
                // over 3 gives 2, and 6 over 0 gives 0.
                default:
                    return right == 0f ? 0f : left / right;
            }
        }
    }
}
