/*
 * One army's current task, built from an AIArmyMissionDefinition row: a copy of the definition's
 * behaviour tree whose variables hold the army ("$Army") and the parameters the commander mission
 * gave, each under the variable name its definition maps the parameter index to. Each Tick runs the
 * tree once; a failing tree leaves its error code, which the commander mission reads to decide
 * whether to retry next turn, pick a new target or give up.
 */
using System.Collections.Generic;
using Cyrotor;
using Cyrotor.Unity.AI.BehaviourTree;

/// <summary>
/// An army's behaviour-tree task with its completion and the error code of its last failure.
/// </summary>
public class AIArmyMission
{
	private readonly AIBehaviorTree behaviorTree;

	public AIArmyMission(AIArmyMissionDefinition definition, Army army, AICommander commander, List<object> parameters)
	{
		this.Definition = definition;
		this.behaviorTree = new AIBehaviorTree(definition.Root);
		this.behaviorTree.AICommander = commander;
		this.behaviorTree.Variables[(StaticString)"$Army"] = army;
		if (definition.Parameters != null && parameters != null)
		{
			for (int i = 0; i < definition.Parameters.Length; i++)
			{
				int index = definition.Parameters[i].ParameterIndex;
				if (index >= 0 && index < parameters.Count)
				{
					this.behaviorTree.Variables[(StaticString)definition.Parameters[i].VarName] = parameters[index];
				}
			}
		}
		this.Completion = AIArmyMission.AIArmyMissionCompletion.Running;
		this.ErrorCode = AIArmyMission.AIArmyMissionErrorCode.None;
	}

	public AIArmyMissionDefinition Definition { get; private set; }

	public AIArmyMission.AIArmyMissionCompletion Completion { get; private set; }

	public AIArmyMission.AIArmyMissionErrorCode ErrorCode { get; private set; }

	/// <summary>
	/// Runs the tree once while the mission runs; a failure keeps the tree's error code.
	/// </summary>
	public void Tick()
	{
		if (this.Completion != AIArmyMission.AIArmyMissionCompletion.Running)
		{
			return;
		}
		switch (this.behaviorTree.Execute())
		{
		case State.Success:
			this.Completion = AIArmyMission.AIArmyMissionCompletion.Success;
			break;
		case State.Failure:
			this.ErrorCode = (AIArmyMission.AIArmyMissionErrorCode)this.behaviorTree.ErrorCode;
			this.Completion = AIArmyMission.AIArmyMissionCompletion.Fail;
			break;
		}
	}

	/// <summary>
	/// Starts the tree over, keeping its variables, so the same task is tried again.
	/// </summary>
	public void Reset()
	{
		this.behaviorTree.Reset();
		this.behaviorTree.ErrorCode = 0;
		this.ErrorCode = AIArmyMission.AIArmyMissionErrorCode.None;
		this.Completion = AIArmyMission.AIArmyMissionCompletion.Running;
	}

	public void Release()
	{
		this.behaviorTree.Release();
	}

	public enum AIArmyMissionCompletion
	{
		Running,
		Success,
		Fail
	}

	/// <summary>
	/// The values are the codes that the behaviour-tree nodes set (see the comments of the nodes).
	/// </summary>
	public enum AIArmyMissionErrorCode
	{
		None = 0,
		OrderGoToFail = 1,
		InvalidDestination = 2,
		PathNotFound = 3,
		SearchFail = 8,
		EnemyOnPath = 9,
		NoTargetSelected = 10,
		DestinationNotReached = 12,
		TargetBesieging = 19,
		NoMovementPoint = 20,
		NoSavingPosition = 21,
		TargetLocked = 22,
		AlreadyInPosition = 23,
		WaitForHeal = 26,
		InvalidState = 27
	}
}
