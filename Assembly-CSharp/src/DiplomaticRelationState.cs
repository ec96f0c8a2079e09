/*
 * Defines a datatable element for one diplomatic relation state between two empires, with the
 * string keys that identify each state and an optional automatic transition to another state. The
 * transition keeps its destination as a StaticString but reads and writes it through a plain
 * string attribute, so XML loading goes through the string property. Each state also lists the
 * diplomatic ability changes that apply while it holds.
 */
using System.ComponentModel;
using System.Xml.Serialization;
using UnityEngine;
using Cyrotor;

/// <summary>
/// Describes a diplomatic relation state between two empires.
/// </summary>
public class DiplomaticRelationState : DatatableElement
{
    public DiplomaticRelationState()
        : base()
    { }

    #region Names
    /// <summary>
    /// Provides names for the <see cref="DiplomaticRelationState"/>.
    /// </summary>
    public static class Names
    {
        /// <summary>
        /// Reserved.
        /// </summary>
        public static readonly StaticString Unknown = "DiplomaticRelationStateUnknown";

        /// <summary>
        /// Indicates that two empires are at war and that one of them is completely occupying the other.
        /// </summary>
        public static readonly StaticString Dead = "DiplomaticRelationStateDead";

        /// <summary>
        /// Indicates that two empires are at war.
        /// </summary>
        public static readonly StaticString War = "DiplomaticRelationStateWar";

        /// <summary>
        /// Indicates that two empires are not at war but have not restored their relations.
        /// </summary>
        public static readonly StaticString Truce = "DiplomaticRelationStateTruce";

        /// <summary>
        /// Indicates that two empires do not agree to end their conflict but have rebuilt some form of communication.
        /// </summary>
        public static readonly StaticString ColdWar = "DiplomaticRelationStateColdWar";

        /// <summary>
        /// Indicates that two empires maintain a relation of friendship. Neither is at war with the other.
        /// </summary>
        public static readonly StaticString Peace = "DiplomaticRelationStatePeace";

        /// <summary>
        /// Indicates that two empires maintain a relation of friendship towards each other; This relation empowers the empires.
        /// </summary>
        public static readonly StaticString Alliance = "DiplomaticRelationStateAlliance";
    }
    #endregion

    #region Transition
    /// <summary>
    /// Describes a move from the enclosing state to the state named by DestinationState;
    /// TurnDurationPrerequisite holds a turn count read from the XML attribute of the same name.
    /// </summary>
    public class Transition
    {
        public Transition()
        { }

        /// <summary>
        /// Stays 0 when the attribute is absent from the XML, since an int property defaults to
        /// zero.
        /// </summary>
        [XmlAttribute("TurnDurationPrerequisite")]
        public int TurnDurationPrerequisite { get; protected set; }

        /// <summary>
        /// Gets the <see cref="DiplomaticRelationState"/>.
        /// </summary>
        [XmlIgnore]
        public StaticString DestinationState { get; protected set; }

        /// <summary>
        /// Provides xml serialization.
        /// </summary>
        [XmlAttribute("DestinationState")]
        public string XmlSerializableDestinationState
        {
            get
            {
                // The StaticString is returned where a string is expected, so the serializer sees
                // plain text.
                return DestinationState;
            }
            set
            {
                // The incoming string is stored as a StaticString, the same type as the Names
                // constants.
                DestinationState = value;
            }
        }
    }
    #endregion

    #region
    /// <summary>
    /// Gets the <see cref="DiplomaticRelationState.Transition"/> that is evaluated automatically.
    /// </summary>
    [XmlElement("DiplomaticRelationStateAutomaticTransition")]
    public DiplomaticRelationState.Transition AutomaticTransition { get; protected set; }

    /// <summary>
    /// Gets a collection of diplomatic abilities changes depending on this relation state.
    /// </summary>
    [DefaultValue(false)]
    [XmlElement("DiplomaticAbilityChange")]
    public DiplomaticAbilityChange[] DiplomaticAbilityChanges { get; set; }
    #endregion
}
