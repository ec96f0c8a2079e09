/*
 * Passes a term when the provider's relation with the receiver is in the named state, or, if
 * Inverted, when it is not.
 */
using Cyrotor;
using Cyrotor.Unity.Simulation;
using Cyrotor.Xml.Serialization;
using System.Xml.Serialization;

public class DiplomaticRelationStatePrerequisite : DiplomaticPrerequisite
{
	#region Constructors

	#endregion

	#region Properties

	[XmlIgnore]
	public StaticString DiplomaticRelationState { get; protected set; }

	[XmlText]
	public string XmlSerializableDiplomaticRelationState
	{
		get
		{
			return this.DiplomaticRelationState;
		}
		set
		{
			this.DiplomaticRelationState = value;
		}
	}

	#endregion

	#region Methods

	public override bool Check(DiplomaticContract diplomaticContract, Empire empireWhichProvides, Empire empireWhichReceives)
	{
		DepartmentOfForeignAffairs empireRelations = empireWhichProvides.GetAgency<DepartmentOfForeignAffairs>();

		DiplomaticRelation relation = empireRelations.GetDiplomaticRelation(empireWhichReceives);

		// A relation without a state fails whatever Inverted says.
		if (relation.State == null)
			return false;

		// For example, names match and Inverted is true: true != true gives false.
		return this.Inverted != (relation.State.Name == this.DiplomaticRelationState);
	}

	#endregion
}
