/*
 * Succeeds when the initiating empire's current plan of a given class is at least a given level.
 * Class and level come from XML or, when unset, from droppable quest variables read in Initialize.
 * CheckCondition asks the planning department for the current plan definition of that class and
 * compares its level.
 */
using System.Xml.Serialization;
using Cyrotor.Unity.AI.BehaviourTree;

public class QuestBehaviourTreeNode_ConditionCheck_HasEmpirePlan : QuestBehaviourTreeNode_ConditionCheck
{
	[XmlAttribute("EmpirePlanClassVarName")]
	public string EmpirePlanClassVarName
	{
		get;
		set;
	}

	[XmlAttribute("EmpirePlanLevelVarName")]
	public string EmpirePlanLevelVarName
	{
		get;
		set;
	}

	[XmlElement]
	public string EmpirePlanClass
	{
		get;
		set;
	}

	[XmlElement]
	public int EmpirePlanLevel
	{
		get;
		set;
	}

	/// <summary>
	/// An empty class and a level of -1 mark the values as unset for Initialize.
	/// </summary>
	public QuestBehaviourTreeNode_ConditionCheck_HasEmpirePlan()
	{
		this.EmpirePlanClass = string.Empty;
		this.EmpirePlanLevel = -1;
	}

	public override Cyrotor.Unity.AI.BehaviourTree.State CheckCondition(QuestBehaviour questBehaviour, params object[] parameters)
	{
		// If either value is still unset, the check fails.
		if (!string.IsNullOrEmpty(this.EmpirePlanClass) && this.EmpirePlanLevel != -1)
		{
			DepartmentOfPlanificationAndDevelopment agency = questBehaviour.Initiator.GetAgency<DepartmentOfPlanificationAndDevelopment>();
			if (agency != null)
			{
				EmpirePlanDefinition currentEmpirePlanDefinition = agency.GetCurrentEmpirePlanDefinition(this.EmpirePlanClass);
				// Example: a current plan at level 2 passes a wanted level of 1 or 2 and fails a
				// wanted level of 3. A missing definition always fails.
				if (currentEmpirePlanDefinition != null && currentEmpirePlanDefinition.EmpirePlanLevel >= this.EmpirePlanLevel)
				{
					return Cyrotor.Unity.AI.BehaviourTree.State.Success;
				}
			}
		}
		return Cyrotor.Unity.AI.BehaviourTree.State.Failure;
	}

	public override bool Initialize(QuestBehaviour questBehaviour)
	{
		if (string.IsNullOrEmpty(this.EmpirePlanClass))
		{
			IDroppable droppable;
			if (!questBehaviour.TryGetQuestVariableValueByName<IDroppable>(this.EmpirePlanClassVarName, out droppable))
			{
				return false;
			}
			// Unlike the resource nodes, the class is read only as a DroppableString and never as
			// a plain string variable.
			DroppableString droppableString = droppable as DroppableString;
			if (droppableString == null || string.IsNullOrEmpty(droppableString.Value))
			{
				return false;
			}
			this.EmpirePlanClass = droppableString.Value;
		}
		if (this.EmpirePlanLevel == -1)
		{
			IDroppable levelDroppable;
			if (!questBehaviour.TryGetQuestVariableValueByName<IDroppable>(this.EmpirePlanLevelVarName, out levelDroppable))
			{
				return false;
			}
			// The level must be a DroppableInteger; any other droppable type fails Initialize.
			DroppableInteger droppableInteger = levelDroppable as DroppableInteger;
			if (droppableInteger == null)
			{
				return false;
			}
			this.EmpirePlanLevel = droppableInteger.Value;
		}
		return base.Initialize(questBehaviour);
	}
}
