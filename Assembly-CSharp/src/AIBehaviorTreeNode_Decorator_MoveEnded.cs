/*
 * Reads the army and a path from the behaviour tree's variables. When asked, it first checks that
 * the army is next to a target entity. It then compares the army's position, its own current path
 * and its remaining movement to pick a state. Each check returns early, so the order of the tests
 * decides which state wins.
 */
using System;
using System.Xml.Serialization;
using Cyrotor;
using Cyrotor.Unity.AI.BehaviourTree;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Framework;

public class AIBehaviorTreeNode_Decorator_MoveEnded : AIBehaviorTreeNode_Decorator
{
	/// <summary>
	/// With the default "Regular", the target checks are skipped. They run only when the XML sets
	/// TypeOfCheck to "IsAttackingPositionReached".
	/// </summary>
	public AIBehaviorTreeNode_Decorator_MoveEnded()
	{
		this.TypeOfCheck = "Regular";
	}

	[XmlAttribute]
	public string PathVarName { get; set; }

	[XmlAttribute]
	public string TypeOfCheck { get; set; }

	[XmlAttribute]
	public string TargetVarName { get; set; }

	protected override Cyrotor.Unity.AI.BehaviourTree.State Execute(AIBehaviorTree aiBehaviorTree, params object[] parameters)
	{
		if (!aiBehaviorTree.Variables.ContainsKey("$Army"))
		{
			aiBehaviorTree.LogError("$Army not set", new object[0]);
			return Cyrotor.Unity.AI.BehaviourTree.State.Failure;
		}
		Army army = aiBehaviorTree.Variables["$Army"] as Army;
		// The path variable must exist even when the target check fails first, so a missing path
		// always gives Failure.
		if (!aiBehaviorTree.Variables.ContainsKey(this.PathVarName))
		{
			aiBehaviorTree.LogError("${0} not set", new object[]
			{
				this.PathVarName
			});
			return Cyrotor.Unity.AI.BehaviourTree.State.Failure;
		}
		if (!string.IsNullOrEmpty(this.TypeOfCheck) && this.TypeOfCheck.Equals("IsAttackingPositionReached"))
		{
			if (!aiBehaviorTree.Variables.ContainsKey(this.TargetVarName))
			{
				aiBehaviorTree.LogError("{0} not set", new object[]
				{
					this.TargetVarName
				});
				return Cyrotor.Unity.AI.BehaviourTree.State.Failure;
			}
			IGameService service = Services.GetService<IGameService>();
			IGameEntityRepositoryService gameEntityRepositoryService = service.Game.Services.GetService<IGameEntityRepositoryService>();
			IGameEntity gameEntity = aiBehaviorTree.Variables[this.TargetVarName] as IGameEntity;
			if (gameEntity == null)
			{
				aiBehaviorTree.LogError("Target is not a game entity.", new object[0]);
				return Cyrotor.Unity.AI.BehaviourTree.State.Failure;
			}
			// A target that is absent from the entity repository yields Running, not Failure.
			if (!gameEntityRepositoryService.Contains(gameEntity.GUID))
			{
				return Cyrotor.Unity.AI.BehaviourTree.State.Running;
			}
			IWorldPositionable worldPositionable = aiBehaviorTree.Variables[this.TargetVarName] as IWorldPositionable;
			if (worldPositionable == null)
			{
				aiBehaviorTree.LogError("Target is not positonable.", new object[0]);
				return Cyrotor.Unity.AI.BehaviourTree.State.Failure;
			}
			IWorldPositionningService worldPositionningService = service.Game.Services.GetService<IWorldPositionningService>();
			// A target two tiles away sets ErrorCode 12 and fails. A distance of 0 or 1 passes on
			// to the movement checks.
			if (worldPositionningService.GetDistance(army.WorldPosition, worldPositionable.WorldPosition) > 1)
			{
				aiBehaviorTree.ErrorCode = 12;
				return Cyrotor.Unity.AI.BehaviourTree.State.Failure;
			}
		}
		WorldPath worldPath = aiBehaviorTree.Variables[this.PathVarName] as WorldPath;
		// Success when the army stands on the given path's destination.
		if (army.WorldPosition == worldPath.Destination)
		{
			return Cyrotor.Unity.AI.BehaviourTree.State.Success;
		}
		// Running when the army has no path of its own, or its path ends where it stands.
		if (army.WorldPath == null || army.WorldPath.Destination == army.WorldPosition)
		{
			return Cyrotor.Unity.AI.BehaviourTree.State.Running;
		}
		// Otherwise Success only when none of the Running tests matched.
		if (army.GetPropertyValue(SimulationProperties.Movement) == 0f)
		{
			return Cyrotor.Unity.AI.BehaviourTree.State.Running;
		}
		return Cyrotor.Unity.AI.BehaviourTree.State.Success;
	}
}
