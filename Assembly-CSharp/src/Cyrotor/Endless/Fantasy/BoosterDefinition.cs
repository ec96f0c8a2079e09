/*
 * Describes a booster that players buy and activate, as a constructible element read from XML. It
 * holds its duration, whether it is bought and activated automatically, its simulation descriptors
 * and effects, and whether it targets the empire or a city. The constructor sets defaults, and
 * XmlSerializer overwrites them with any attributes present in the data. TargetPath is kept as a
 * SimulationPath, and XML reaches it only through a string property.
 */
using System.Xml.Serialization;

namespace Cyrotor.Endless.Fantasy
{
    public class BoosterDefinition : DepartmentOfPlanificationAndDevelopment.ConstructibleElement
    {
        #region Enumerations
        public enum TargetType
        {
            Empire = 0,
            City
        };

        public enum Type
        {
            Instant = 0,
            DelayingTime,
            ResettingTime
        }
        #endregion

        #region Constructor
        /// <summary>
        /// Defaults unless the XML overrides them: Duration 10, DelayingTime type, automatic
        /// activation, no automatic buy-out. Category and TooltipClass are both set to the
        /// "Booster" value of ReadOnlyCategory.
        /// </summary>
        public BoosterDefinition()
        {
            this.Duration = 10;
            this.Category = ReadOnlyCategory;
            this.TooltipClass = ReadOnlyCategory;
            this.BoosterType = Type.DelayingTime;
            this.AutoActivation = true;
            this.AutoBuyOut = false;
        }
        #endregion

        #region Local variables
        public static readonly string ReadOnlyCategory = "Booster";
        #endregion

        #region Properties
        [XmlAttribute]
        public int Duration { get; set; }

        [XmlAttribute]
        public bool AutoActivation { get; set; }

        [XmlAttribute]
        public bool AutoBuyOut { get; set; }

        [XmlElement(Type = typeof(ParentSimulationDescriptorReference), ElementName = "ParentSimulationDescriptorReference")]
        public ParentSimulationDescriptorReference[] DeportedSimulationDescriptors { get; set; }

        [XmlElement(Type = typeof(BoosterEffect), ElementName = "Effect")]
        public BoosterEffect[] Effects { get; set; }

        [XmlAttribute]
        public Type BoosterType { get; set; }

        [XmlAttribute("TargetType")]
        public TargetType Target
        {
            get;
            set;
        }

        /// <summary>
        /// Hidden from XML, which reads and writes this path through XmlSerializableTargetPath.
        /// </summary>
        [XmlIgnore]
        public Cyrotor.Unity.Simulation.SimulationPath TargetPath { get; set; }

        /// <summary>
        /// Reading the TargetPath attribute builds a new SimulationPath from its text, and writing
        /// it emits TargetPath.ToString(). Setting this string therefore replaces TargetPath
        /// entirely.
        /// </summary>
        [XmlAttribute("TargetPath")]
        public string XmlSerializableTargetPath
        {
            get
            {
                return TargetPath.ToString();
            }
            set
            {
                TargetPath = new Cyrotor.Unity.Simulation.SimulationPath(value);
            }
        }
        #endregion

    }
}
