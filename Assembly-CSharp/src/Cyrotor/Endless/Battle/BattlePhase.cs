namespace Cyrotor.Endless.Battle
{
    using System.Xml.Serialization;

    using Cyrotor.Unity.Framework;

    /// <summary>
    /// Defines a part of a <see cref="BattleSequence"/>.
    /// </summary>
    [XmlRoot("BattlePhase")]
    [XmlType("BattlePhase")]
    public class BattlePhase
    {
        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="BattlePhase"/> class.
        /// </summary>
        public BattlePhase()
        {
        }

        #endregion

        #region Properties

        /// <summary>
        /// Gets the name of this phase.
        /// </summary>
        [XmlAttribute("Name")]
        public string Name { get; private set; }

        /// <summary>
        /// Gets the <see cref="BattlePhaseSimulation"/>.
        /// </summary>
        [XmlElement("Simulation")]
        public BattlePhaseSimulation Simulation { get; private set; }

        /// <summary>
        /// Gets the <see cref="BattlePhaseRealization"/>.
        /// </summary>
        [XmlElement("Realization")]
        public BattlePhaseRealization Realization { get; private set; }

        /// <summary>
        /// Gets the duration of this phase
        /// </summary>
        public float PhaseDuration
        {
            get
            {
                if (Realization == null)
                {
                    // Without a Realization the phase lasts zero time. The value is the
                    // round duration multiplied by the number of rounds.
                    return 0f;
                }
                return this.NumberOfRounds * Realization.RoundDuration;
            }
        }

        /// <summary>
        /// Gets the number of rounds in this phase.
        /// </summary>
        public int NumberOfRounds
        {
            get
            {
                if (Simulation == null)
                {
                    // A phase without a Simulation element counts as having no rounds.
                    return 0;
                }
                return Simulation.NumberOfRounds;
            }
        }

        /// <summary>
        /// Gets the duration of each rounds in this phase.
        /// </summary>
        public float RoundDuration
        {
            get
            {
                if (Realization == null)
                {
                    return 0f;
                }
                return Realization.RoundDuration;
            }
        }

        #endregion
    }
}
