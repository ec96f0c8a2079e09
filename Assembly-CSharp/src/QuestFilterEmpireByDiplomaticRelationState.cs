/*
 * Keeps an empire only when the current major empire's foreign affairs agency reports a relation
 * with it in exactly the configured state, read from the DiplomaticRelationStateToCheck attribute.
 */
using System.Xml.Serialization;

public class QuestFilterEmpireByDiplomaticRelationState
{
	[XmlAttribute("DiplomaticRelationStateToCheck")]
	public DiplomaticRelationState DiplomaticRelationStateToCheck
	{
		get;
		set;
	}

	public QuestFilterEmpireByDiplomaticRelationState()
	{
	}

	public bool Check(MajorEmpire currentMajorEmpire, Empire empireToCheck)
	{
		DepartmentOfForeignAffairs agency = currentMajorEmpire.GetAgency<DepartmentOfForeignAffairs>();
		return agency.GetDiplomaticRelation(empireToCheck).State == this.DiplomaticRelationStateToCheck;
	}
}
