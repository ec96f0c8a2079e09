using System.Linq;
using System.Runtime.CompilerServices;
using Cyrotor;
using Cyrotor.Unity.AI.BehaviourTree;
using Cyrotor.Unity.Framework;
using Cyrotor.Xml.Serialization;
using UnityEngine;


/// <summary>
/// Uses the framework bootloader under this name.
/// </summary>
public class Bootloader : global::Cyrotor.Unity.Framework.Bootloader
{
	/// <summary>
	/// Before the databases load: the controllers of a quest definition's behaviour tree also hold the quest nodes,
	/// each named after its class without "QuestBehaviourTreeNode_" (Decorator_Colonize, Action_UpdateStep...); those
	/// of an AI army mission definition hold the AI nodes, named without "AIBehaviorTreeNode_" (Action_Move...).
	/// </summary>
	protected override void Awake()
	{
		base.Awake();
		Bootloader.SetNodeOverrides<QuestDefinition>("QuestBehaviourTreeNode_");
		Bootloader.SetNodeOverrides<AIArmyMissionDefinition>("AIBehaviorTreeNode_");
	}

	private static void SetNodeOverrides<T>(string prefix)
	{
		Database<T> definitions = (Database<T>)Databases.GetDatabase<T>(true);
		if (definitions.Overrides == null)
		{
			XmlExtraType[] nodes = typeof(T).Assembly.GetTypes().Where(type => type.Name.StartsWith(prefix) && typeof(BehaviourTreeNode).IsAssignableFrom(type) && !type.IsAbstract).Select(type => new XmlExtraType { DataType = type, Name = type.Name.Substring(prefix.Length) }).ToArray();
			definitions.Overrides = new[] { new XmlAttributeOverride { DataType = typeof(BehaviourTreeNode_Controller), Name = "Children", ExtraTypes = nodes } };
		}
	}
}
