/*
 * Applying the term has each empire's foreign affairs department record the definition's relation
 * state toward the other, one call per direction. Saving and loading go straight to the base term.
 */
using Cyrotor.Xml;

public class DiplomaticTermDiplomaticRelationState : DiplomaticTerm, IDiplomaticTermManagement
{
    public DiplomaticTermDiplomaticRelationState(DiplomaticTermDiplomaticRelationStateDefinition definition, Empire empireWhichProposes, Empire empireWhichProvides, Empire empireWhichReceives) : base(definition, empireWhichProposes, empireWhichProvides, empireWhichReceives)
    {
    }


    /// <summary>
    /// Only the runtime type is compared, so two such terms with different definitions or empires
    /// still count as equal.
    /// </summary>
    public override bool Equals(DiplomaticTerm other)
    {
		return other is DiplomaticTermDiplomaticRelationState;
    }

    public override void ReadXml(XmlReader reader)
    {
        base.ReadXml(reader);
    }

    public override void WriteXml(XmlWriter writer)
    {
        base.WriteXml(writer);
    }

    void IDiplomaticTermManagement.ApplyEffects()
    {
        // If the definition is some other type, the cast yields null and the property reads below
        // throw.
        DiplomaticTermDiplomaticRelationStateDefinition diplomaticTermDiplomaticRelationStateDefinition = this.Definition as DiplomaticTermDiplomaticRelationStateDefinition;
        IForeignAffairsManagment agency = EmpireWhichProvides.GetAgency<DepartmentOfForeignAffairs>();
        IForeignAffairsManagment agency2 = EmpireWhichReceives.GetAgency<DepartmentOfForeignAffairs>();
        // Each agency sets the state toward the opposite empire, so both sides end up holding the
        // same relation.
        agency.SetDiplomaticRelationState(EmpireWhichReceives, diplomaticTermDiplomaticRelationStateDefinition.DiplomaticRelationStateReference, true);
        agency2.SetDiplomaticRelationState(EmpireWhichProvides, diplomaticTermDiplomaticRelationStateDefinition.DiplomaticRelationStateReference, true);
    }
}
