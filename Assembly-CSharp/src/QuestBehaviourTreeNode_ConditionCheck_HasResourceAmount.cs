/*
 * Succeeds when the initiating empire holds at least a wanted amount of a named resource.
 * Initialize fills an unset name from a string or DroppableString variable and an unset amount
 * from a QuestRegisterVariable, as the transfer action does. CheckCondition reads the stock from
 * the treasury department and compares it as a float.
 */
using System.Xml.Serialization;
using Cyrotor;
using Cyrotor.Unity.AI.BehaviourTree;
using Cyrotor.Unity.Simulation;

public class QuestBehaviourTreeNode_ConditionCheck_HasResourceAmount : QuestBehaviourTreeNode_ConditionCheck
{
	[XmlAttribute("ResourceNameVarName")]
	public string ResourceNameVarName
	{
		get;
		set;
	}

	[XmlAttribute("WantedAmountVarName")]
	public string WantedAmountVarName
	{
		get;
		set;
	}

	[XmlElement]
	public string ResourceName
	{
		get;
		set;
	}

	[XmlElement]
	public int WantedAmount
	{
		get;
		set;
	}

	/// <summary>
	/// An empty name and an amount of -1 mean unset. An amount of -1 given in XML is also replaced
	/// from the variable.
	/// </summary>
	public QuestBehaviourTreeNode_ConditionCheck_HasResourceAmount()
	{
		this.ResourceName = string.Empty;
		this.WantedAmount = -1;
	}

	public override Cyrotor.Unity.AI.BehaviourTree.State CheckCondition(QuestBehaviour questBehaviour, params object[] parameters)
	{
		if (!string.IsNullOrEmpty(this.ResourceName))
		{
			DepartmentOfTheTreasury departmentOfTheTreasury = questBehaviour.Initiator.GetAgency<DepartmentOfTheTreasury>();
			float stockValue;
			// Example: a stock of 12.5 with WantedAmount 12 succeeds, while a stock of 11.9 fails.
			// A missing treasury or a failed stock lookup counts as failure.
			if (departmentOfTheTreasury != null && departmentOfTheTreasury.TryGetResourceStockValue(questBehaviour.Initiator.SimulationObject, this.ResourceName, out stockValue, false) && stockValue >= this.WantedAmount)
			{
				return Cyrotor.Unity.AI.BehaviourTree.State.Success;
			}
		}
		return Cyrotor.Unity.AI.BehaviourTree.State.Failure;
	}

	public override bool Initialize(QuestBehaviour questBehaviour)
	{
		if (string.IsNullOrEmpty(this.ResourceName))
		{
			string value;
			// A failed string lookup falls back to the droppable lookup. A lookup that succeeds
			// with an empty string fails at once without trying the droppable.
			if (questBehaviour.TryGetQuestVariableValueByName<string>(this.ResourceNameVarName, out value))
			{
				if (string.IsNullOrEmpty(value))
				{
					return false;
				}
				this.ResourceName = value;
			}
			else
			{
				IDroppable droppable;
				if (!questBehaviour.TryGetQuestVariableValueByName<IDroppable>(this.ResourceNameVarName, out droppable))
				{
					return false;
				}
				DroppableString droppableString = droppable as DroppableString;
				if (droppableString == null || string.IsNullOrEmpty(droppableString.Value))
				{
					return false;
				}
				this.ResourceName = droppableString.Value;
			}
		}
		if (this.WantedAmount == -1)
		{
			QuestRegisterVariable questRegisterVariable;
			if (!questBehaviour.TryGetQuestVariableValueByName<QuestRegisterVariable>(this.WantedAmountVarName, out questRegisterVariable))
			{
				return false;
			}
			if (questRegisterVariable == null)
			{
				return false;
			}
			this.WantedAmount = questRegisterVariable.Value;
		}
		return base.Initialize(questBehaviour);
	}
}
