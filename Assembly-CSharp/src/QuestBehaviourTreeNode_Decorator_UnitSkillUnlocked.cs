/*
 * Completes a quest step when a particular unit unlocks a particular skill, or raises it past a
 * chosen level. Initialize fills the skill name, level and unit GUID from named quest variables
 * whenever they are still at their constructor defaults. It fails if any of those variables is
 * missing or has the wrong type. Execute then compares each skill-unlock event against these three
 * values.
 */
using System.Xml.Serialization;
using Cyrotor;
using Cyrotor.Unity.AI.BehaviourTree;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Simulation.Advanced;

public class QuestBehaviourTreeNode_Decorator_UnitSkillUnlocked : QuestBehaviourTreeNode_Decorator<EventUnitSkillUnlocked>
{
	public QuestBehaviourTreeNode_Decorator_UnitSkillUnlocked()
	{
		SkillName = string.Empty;
		// -1 means no level was given; after Initialize it remains only when the level variable
		// holds 0, and then Execute accepts the first unlock from level 0.
		SkillLevel = -1;
		TargetUnitGUID = 0uL;
	}

	[XmlAttribute("SkillNameVarName")]
	public string SkillNameVarName
	{
		get;
		set;
	}

	[XmlAttribute("SkillLevelVarName")]
	public string SkillLevelVarName
	{
		get;
		set;
	}

	[XmlAttribute("TargetUnitVarName")]
	public string TargetUnitVarName
	{
		get;
		set;
	}

	[XmlElement]
	public string SkillName
	{
		get;
		set;
	}

	[XmlElement]
	public int SkillLevel
	{
		get;
		set;
	}

	[XmlElement]
	public ulong TargetUnitGUID
	{
		get;
		set;
	}

	protected override State Execute(QuestBehaviour questBehaviour, EventUnitSkillUnlocked e, params object[] parameters)
	{
		if (!string.IsNullOrEmpty(SkillName) && (StaticString)SkillName == e.UnitSkillName && (GameEntityGUID)TargetUnitGUID == e.UnitGuid)
		{
			// With a level set, the event must cross it: SkillLevel 2 succeeds for old 1 and new 2
			// or 3, but not for old 2 and new 3.
			if (SkillLevel == -1)
			{
				if (e.OldUnitSkillLevel == 0)
				{
					return State.Success;
				}
			}
			else if (e.OldUnitSkillLevel < SkillLevel && e.NewUnitSkillLevel >= SkillLevel)
			{
				return State.Success;
			}
		}
		return State.Failure;
	}

	protected override bool Initialize(QuestBehaviour questBehaviour)
	{
		if (string.IsNullOrEmpty(SkillName))
		{
			IDroppable value;
			if (questBehaviour.TryGetQuestVariableValueByName(SkillNameVarName, out value))
			{
				DroppableString droppableString = value as DroppableString;
				if (droppableString == null || string.IsNullOrEmpty(droppableString.Value))
				{
					return false;
				}
				SkillName = droppableString.Value;
			}
			else
			{
				return false;
			}
		}
		if (SkillLevel == -1)
		{
			IDroppable levelValue;
			if (questBehaviour.TryGetQuestVariableValueByName(SkillLevelVarName, out levelValue))
			{
				DroppableInteger droppableInteger = levelValue as DroppableInteger;
				if (droppableInteger == null)
				{
					return false;
				}
				// The variable's level is lowered by one before it is stored, so a variable value
				// of 3 gives SkillLevel 2 for the crossing test in Execute.
				SkillLevel = droppableInteger.Value - 1;
			}
			else
			{
				return false;
			}
		}
		if ((GameEntityGUID)TargetUnitGUID == GameEntityGUID.Zero)
		{
			Unit targetUnit;
			if (questBehaviour.TryGetQuestVariableValueByName(TargetUnitVarName, out targetUnit))
			{
				if (targetUnit == null)
				{
					return false;
				}
				if (!targetUnit.GUID.IsValid)
				{
					return false;
				}
				TargetUnitGUID = (ulong)targetUnit.GUID;
			}
			else
			{
				return false;
			}
		}
		return base.Initialize(questBehaviour);
	}
}
