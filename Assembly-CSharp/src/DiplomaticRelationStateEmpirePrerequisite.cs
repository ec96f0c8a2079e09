/*
 * Passes a diplomatic term only if one of its two empires satisfies every listed prerequisite, the
 * empire being chosen by the Responsible role.
 */
using Cyrotor;
using Cyrotor.Unity.Simulation;
using Cyrotor.Unity.Simulation.Advanced;
using Cyrotor.Xml.Serialization;
using System.Xml.Serialization;

public class DiplomaticRelationStateEmpirePrerequisite : DiplomaticPrerequisite
{
	#region Constructors

	#endregion

	#region Properties

	/// <summary>
	/// Each XML element name maps to its own prerequisite type when loaded.
	/// </summary>
	[XmlElement(Type = typeof(InterpreterPrerequisite), ElementName = "InterpreterPrerequisite")]
	[XmlElement(Type = typeof(PathPrerequisite), ElementName = "PathPrerequisite")]
	public Prerequisite[] Prerequisites { get; set; }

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

	[XmlAttribute("Responsible")]
	public DiplomaticCostResponsible Responsible { get; set; }

	#endregion

	#region Methods

	/// <summary>
	/// Only EmpireWhichProvides selects the provider; every other role, EmpireWhichProposes
	/// included, checks the receiver.
	/// </summary>
	public override bool Check(DiplomaticContract diplomaticContract, Empire empireWhichProvides, Empire empireWhichReceives)
	{
		if (this.Responsible == DiplomaticCostResponsible.EmpireWhichProvides)
			return this.CheckPrerequisites(empireWhichProvides);

		return this.CheckPrerequisites(empireWhichReceives);
	}

	/// <summary>
	/// A null empire fails; an absent or empty list passes; otherwise the first failing
	/// prerequisite ends the loop with false.
	/// </summary>
	private bool CheckPrerequisites(Empire context)
	{
		if (context == null)
			return false;

		if(this.Prerequisites == null || this.Prerequisites.Length == 0)
			return true;

		for (int i = 0; i < this.Prerequisites.Length; i++)
		{
			if (this.Prerequisites[i].Check(context) == false)
				return false;
		}

		return true;
	}

	#endregion
}
