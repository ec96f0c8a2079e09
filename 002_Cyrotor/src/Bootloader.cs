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
	/// each named after its class without "QuestBehaviourTreeNode_" (Decorator_Colonize, Action_UpdateStep...).
	/// </summary>
	protected override void Awake()
	{
		base.Awake();
		Database<QuestDefinition> questDefinitions = (Database<QuestDefinition>)Databases.GetDatabase<QuestDefinition>(true);
		if (questDefinitions.Overrides == null)
		{
			XmlExtraType[] questNodes = typeof(QuestDefinition).Assembly.GetTypes().Where(type => type.Name.StartsWith("QuestBehaviourTreeNode_") && typeof(BehaviourTreeNode).IsAssignableFrom(type) && !type.IsAbstract).Select(type => new XmlExtraType { DataType = type, Name = type.Name.Substring("QuestBehaviourTreeNode_".Length) }).ToArray();
			questDefinitions.Overrides = new[] { new XmlAttributeOverride { DataType = typeof(BehaviourTreeNode_Controller), Name = "Children", ExtraTypes = questNodes } };
		}
	}
}
