/*
 * Base class for quest condition nodes. By default a check fails and Initialize succeeds without
 * doing anything. Clone makes a shallow memberwise copy, so reference members such as arrays are
 * shared with the copy.
 */
using System.Xml.Serialization;
using Cyrotor.Unity.AI.BehaviourTree;

public class QuestBehaviourTreeNode_ConditionCheck
{
	[XmlAttribute("Inverted")]
	public bool Inverted
	{
		get;
		set;
	}

	[XmlAttribute("IsFailureCondition")]
	public bool IsFailureCondition
	{
		get;
		set;
	}

	public virtual Cyrotor.Unity.AI.BehaviourTree.State CheckCondition(QuestBehaviour questBehaviour, params object[] parameters)
	{
		return Cyrotor.Unity.AI.BehaviourTree.State.Failure;
	}

	public virtual object Clone()
	{
		return base.MemberwiseClone();
	}

	public virtual bool Initialize(QuestBehaviour questBehaviour)
	{
		return true;
	}
}
