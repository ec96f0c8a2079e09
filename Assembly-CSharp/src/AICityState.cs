/*
 * Describes one city AI state read from an XML data table: its flags, thresholds, agent modifiers
 * and named groups of parameter modifiers. XML attributes arrive as plain strings and are turned
 * into StaticString values through wrapper properties, so Name and BuildingRepartition.Parameters
 * can only be set through those wrappers. Callers fetch a modifier group by its name with
 * GetParameterModiferByName.
 */
using Cyrotor;
using Cyrotor.Unity.AI.Amas.Simulation;
using Cyrotor.Unity.Framework;
using System.Xml.Serialization;

    public class AICityState : IDatatableElement
    {
        public static StaticString ExpansionParameterModifier = "Expansion";
        public static StaticString ProductionParameterModifier = "Production";
        public static StaticString PopulationParameterModifier = "Population";

        /// <summary>
        /// One weighted entry whose building parameters are stored in XML as a single
        /// semicolon-separated attribute.
        /// </summary>
        public class BuildingRepartition
        {
            [XmlIgnore]
            public StaticString[] Parameters { get; private set; }

            [XmlAttribute]
            public float Percent { get; set; }

            /// <summary>
            /// Joins Parameters with ';' when written and splits on ';' when read, so ["A", "B"]
            /// round-trips through "A;B". A null Parameters array is written as an empty attribute.
            /// </summary>
            [XmlAttribute("BuildingParameter")]
            public string XmlSerializableParameters
            {
                get
                {
                    string value = string.Empty;
                    if (this.Parameters != null)
                    {
                        for (int i = 0; i < this.Parameters.Length; i++)
                        {
                            if (i > 0)
                            {
                                value += ";";
                            }

                            value += (string)this.Parameters[i];
                        }
                    }
                    return value;
                }
                set
                {
                    string[] values = value.Split(new char[] { ';' });
                    this.Parameters = new StaticString[values.Length];
                    for (int i = 0; i < values.Length; i++)
                    {
                        this.Parameters[i] = (StaticString)values[i];
                    }
                }
            }
        }

        public AICityState()
        {

        }

        [XmlAttribute]
        public bool IsAmasRequired { get; set; }

        [XmlAttribute]
        public bool IsGuiCompliant { get; set; }

        [XmlAttribute]
        public float IncreaseUnitProductionUrgenceByTurn { get; set; }

        [XmlAttribute]
        public int NetPopulationForSettlerPreRequisit { get; set; }

        [XmlAttribute]
        public int ExtensionProductionrequency { get; set; }

        [XmlIgnore]
        public StaticString Name { get; private set; }

        /// <summary>
        /// The city layer applies this whole array to the city's agent group when this state
        /// matches the city's administration speciality and IsAmasRequired is set.
        /// </summary>
        public AgentModifier[] AgentModifiers { get; set; }

        [XmlElement(ElementName = "ParameterModifiers", Type = typeof(ParameterModifierGroupDefinition))]
        public ParameterModifierGroupDefinition[] ParameterModifierGroups { get; set; }

        /// <summary>
        /// Bridges the XML string attribute to the StaticString Name, whose setter is private.
        /// </summary>
        [XmlAttribute("Name")]
        public string XmlSerializableName
        {
            get
            {
                return this.Name;
            }
            set
            {
                this.Name = value;
            }
        }

        #region methodes
        /// <summary>
        /// Linear search over the groups that returns the modifiers of the first group whose Name
        /// matches. It returns null when no group has that name, so callers must handle null.
        /// </summary>
        public AIParameter.AIModifier[] GetParameterModiferByName(StaticString name)
        {
            for (int i = 0; i < ParameterModifierGroups.Length; i++)
            {
                if (ParameterModifierGroups[i].Name == name)
                {
                    return ParameterModifierGroups[i].ParameterModifiers;
                }
            }

            return null;
        }
        #endregion
    }
