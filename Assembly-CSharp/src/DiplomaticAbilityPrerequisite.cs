/*
 * A contract prerequisite that passes when the providing empire's relation with the receiving
 * empire has a named diplomatic ability. Setting Inverted flips the result. The ability name comes
 * from the XML element's text.
 */
using Cyrotor;
using System.Xml;
using System.Xml.Serialization;

public class DiplomaticAbilityPrerequisite : DiplomaticPrerequisite
{
    [XmlIgnore]
    public virtual StaticString DiplomaticAbilityName { get; protected set; }

    [XmlText]
    public string XmlSerializableDiplomaticAbilityName
    {
        get
        {
            return this.DiplomaticAbilityName;
        }

        set
        {
            this.DiplomaticAbilityName = value;
        }
    }

    public override bool Check(DiplomaticContract diplomaticContract, Empire empireWhichProvides, Empire empireWhichReceives)
    {
        var agency = empireWhichProvides.GetAgency<DepartmentOfForeignAffairs>();
        var diplomaticRelation = agency.GetDiplomaticRelation(empireWhichReceives);
        // XOR with Inverted: when Inverted is true, having the ability fails the check and lacking
        // it passes.
        return this.Inverted ^ diplomaticRelation.HasAbility(this.DiplomaticAbilityName);
    }
}
