/*
 * An XML-loaded diplomatic term definition. It holds the ability changes the term applies, its
 * costs, a reference to a relation score modifier, how the term is proposed, and whether it is
 * symmetric.
 */
using System.ComponentModel;
using System.Xml.Serialization;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Xml;
using Cyrotor;

public class DiplomaticTermDefinition : DepartmentOfForeignAffairs.ConstructibleElement
{
    #region Constructors

    public DiplomaticTermDefinition()
    {
    }

    #endregion

    #region Properties

    [XmlElement("DiplomaticAbilityChange")]
    [DefaultValue(false)]
    public DiplomaticAbilityChange[] DiplomaticAbilityChanges { get; set; }

    /// <summary>
    /// The element name chooses the concrete cost type. DiplomaticCustomCost elements become
    /// DiplomaticCustomCost objects and DiplomaticCost elements become DiplomaticCost, and both go
    /// into one array.
    /// </summary>
    [XmlElement(Type = typeof(DiplomaticCustomCost), ElementName = "DiplomaticCustomCost")]
    [XmlElement(Type = typeof(DiplomaticCost), ElementName = "DiplomaticCost")]
    public IDiplomaticCost[] DiplomaticCosts { get; set; }

    [XmlElement("DiplomaticRelationScoreModifierReference")]
    public XmlNamedReference DiplomaticRelationScoreModifierReference { get; set; }

    [XmlAttribute("PropositionMethod")]
    public DiplomaticTerm.PropositionMethod PropositionMethod { get; set; }

    [XmlAttribute("Symetric")]
    [DefaultValue(false)]
    public bool Symetric { get; set; }

    #endregion
}
