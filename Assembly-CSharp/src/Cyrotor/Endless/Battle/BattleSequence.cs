namespace Cyrotor.Endless.Battle
{
    using Cyrotor.Unity.Framework;
    using System.Xml.Serialization;

    /// <summary>
    /// Defines a battle sequence
    /// </summary>
    [XmlType("BattleSequence")]
    [XmlRoot("BattleSequence")]
    public class BattleSequence : IDatatableElement
    {
        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="BattleSequence"/> class.
        /// </summary>
        public BattleSequence()
        {
        }
        #endregion

        #region Properties
        /// <summary>
        /// Gets or sets the phases of the battle sequence.
        /// </summary>
        [XmlElement(Type = typeof(BattlePhase), ElementName = "BattlePhase")]
        public BattlePhase[] BattlePhases { get; set; }

        /// <summary>
        /// Gets or sets the name of the battle sequence.
        /// </summary>
        [XmlIgnore]
        public StaticString Name { get; set; }

        /// <summary>
        /// Gets the name of the entity.
        /// </summary>
        [XmlAttribute("Name")]
        public string XmlSerializableName
        {
            get
            {
                // A null Name serializes as an empty Name attribute rather than leaving the
                // attribute out.
                if (null != this.Name)
                {
                    return this.Name.ToString();
                }

                return string.Empty;
            }

            // The XML setter is how Name gets filled when loading; XmlSerializer reads the
            // attribute through this property.
            set { this.Name = new StaticString(value); }
        } 
        #endregion

    }
}
