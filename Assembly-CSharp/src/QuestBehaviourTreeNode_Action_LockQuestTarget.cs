/*
 * Locks or unlocks quest targets for the quest initiator through the quest management service.
 * RetrieveQuestTargets fills each still-null id array (entity GUIDs, empire indices, region
 * indices, world positions) from the quest variable named TargetVarName. It then builds targets
 * from the first non-null array in that order and ignores the rest. Initialize runs it so the
 * arrays are filled early, and Execute runs it again to rebuild the target objects and to fetch
 * the service it calls.
 */
using System.Collections.Generic;
using Cyrotor;
using Cyrotor.Unity.AI.BehaviourTree;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Simulation;
using UnityEngine;
using System.Linq;
using System;
using Cyrotor.Unity.Game.Orders;
using System.Xml.Serialization;

public class QuestBehaviourTreeNode_Action_LockQuestTarget : QuestBehaviourTreeNode_Action
{
	public QuestBehaviourTreeNode_Action_LockQuestTarget()
	{
		this.TargetVarName = string.Empty;
		this.TargetsGUID = null;
		this.TargetsEmpireIndex = null;
		this.TargetsRegionIndex = null;
		this.TargetsWorldPosition = null;
		this.Option = QuestBehaviourTreeNode_Action_LockQuestTarget.QuestTargetLockOption.Unlock;
	}

	[Flags]
	public enum QuestTargetLockOption
	{
		Lock,
		Unlock
	}

	[XmlAttribute("LockOption")]
	public QuestBehaviourTreeNode_Action_LockQuestTarget.QuestTargetLockOption Option { get; set; }

	[XmlAttribute("TargetVarName")]
	public string TargetVarName { get; set; }

	[XmlElement]
	public ulong[] TargetsGUID { get; set; }

	[XmlElement]
	public int[] TargetsEmpireIndex { get; set; }

	[XmlElement]
	public int[] TargetsRegionIndex { get; set; }

	[XmlElement]
	public WorldPosition[] TargetsWorldPosition { get; set; }

	/// <summary>
	/// Assigned by RetrieveQuestTargets on every call; Execute uses it only after that call has
	/// assigned it in the same run.
	/// </summary>
	protected IQuestManagementService questManagementService;

	protected override Cyrotor.Unity.AI.BehaviourTree.State Execute(QuestBehaviour questBehaviour, params object[] parameters)
	{
		List<QuestTarget> questTargets = this.RetrieveQuestTargets(questBehaviour);
		// A null list means a service or the game was missing or no array was filled; the node
		// then succeeds without locking anything.
		if (questTargets != null)
		{
			if (this.Option == QuestBehaviourTreeNode_Action_LockQuestTarget.QuestTargetLockOption.Lock)
			{
				for (int i = 0; i < questTargets.Count; i++)
				{
					this.questManagementService.LockQuestTarget(questTargets[i], questBehaviour.Initiator);
				}
			}
			else
			{
				for (int j = 0; j < questTargets.Count; j++)
				{
					this.questManagementService.UnlockQuestTarget(questTargets[j], questBehaviour.Initiator);
				}
			}
		}
		return Cyrotor.Unity.AI.BehaviourTree.State.Success;
	}

	protected List<QuestTarget> RetrieveQuestTargets(QuestBehaviour questBehaviour)
	{
		IGameService gameService = Services.GetService<IGameService>();
		if (gameService == null)
		{
			return null;
		}
		Game game = gameService.Game as Game;
		if (game == null)
		{
			return null;
		}
		IGameEntityRepositoryService gameEntityRepositoryService = gameService.Game.Services.GetService<IGameEntityRepositoryService>();
		if (gameEntityRepositoryService == null)
		{
			return null;
		}
		List<QuestTarget> questTargets = new List<QuestTarget>();
		this.questManagementService = gameService.Game.Services.GetService<IQuestManagementService>();
		IEnumerable<IGameEntity> entities;
		// The same TargetVarName is queried as entities, empires, regions and positions in turn;
		// each array is filled only when it is still null and its query succeeds.
		if (this.TargetsGUID == null && questBehaviour.TryGetQuestVariableValueByName<IGameEntity>(new StaticString(this.TargetVarName), out entities))
		{
			int entityCount = entities.Count<IGameEntity>();
			this.TargetsGUID = new ulong[entityCount];
			int targetIndex = 0;
			foreach (IGameEntity gameEntity in entities)
			{
				// Entities with an invalid GUID are skipped rather than failing retrieval, and the
				// slots after them keep their default of zero.
				if (gameEntity.GUID.IsValid)
				{
					this.TargetsGUID[targetIndex] = (ulong)gameEntity.GUID;
					targetIndex++;
				}
			}
		}
		// Empires from the Empire, MajorEmpire and MinorEmpire queries are merged into one list.
		// The array is created only when at least one empire was found, so an empty result leaves
		// it null and the lookup is retried on the next call. For example, two major empires with
		// indices 1 and 3 give TargetsEmpireIndex {1, 3}.
		if (this.TargetsEmpireIndex == null)
		{
			List<Empire> targetEmpires = new List<Empire>();
			IEnumerable<Empire> empires;
			if (questBehaviour.TryGetQuestVariableValueByName<Empire>(new StaticString(this.TargetVarName), out empires))
			{
				targetEmpires.AddRange(empires);
			}
			IEnumerable<MajorEmpire> majorEmpires;
			if (questBehaviour.TryGetQuestVariableValueByName<MajorEmpire>(new StaticString(this.TargetVarName), out majorEmpires))
			{
				targetEmpires.AddRange(from match in majorEmpires
				select match);
			}
			IEnumerable<MinorEmpire> minorEmpires;
			if (questBehaviour.TryGetQuestVariableValueByName<MinorEmpire>(new StaticString(this.TargetVarName), out minorEmpires))
			{
				targetEmpires.AddRange(from match in minorEmpires
				select match);
			}
			int count = targetEmpires.Count;
			if (count > 0)
			{
				this.TargetsEmpireIndex = new int[count];
				for (int i = 0; i < count; i++)
				{
					this.TargetsEmpireIndex[i] = targetEmpires[i].Index;
				}
			}
		}
		IEnumerable<Region> regions;
		if (this.TargetsRegionIndex == null && questBehaviour.TryGetQuestVariableValueByName<Region>(new StaticString(this.TargetVarName), out regions))
		{
			int regionCount = regions.Count<Region>();
			this.TargetsRegionIndex = new int[regionCount];
			int targetIndex = 0;
			foreach (Region region in regions)
			{
				this.TargetsRegionIndex[targetIndex] = region.Index;
				targetIndex++;
			}
		}
		IEnumerable<WorldPosition> worldPositions;
		if (this.TargetsWorldPosition == null && questBehaviour.TryGetQuestVariableValueByName<WorldPosition>(new StaticString(this.TargetVarName), out worldPositions))
		{
			int positionCount = worldPositions.Count<WorldPosition>();
			this.TargetsWorldPosition = new WorldPosition[positionCount];
			int targetIndex = 0;
			foreach (WorldPosition worldPosition in worldPositions)
			{
				this.TargetsWorldPosition[targetIndex] = worldPosition;
				targetIndex++;
			}
		}
		// Only the first non-null array is used; with both GUIDs and regions stored, only entity
		// targets are produced. GUIDs no longer found in the entity repository are dropped without
		// error.
		if (this.TargetsGUID != null)
		{
			for (int j = 0; j < this.TargetsGUID.Length; j++)
			{
				IGameEntity gameEntityToLock = null;
				if (gameEntityRepositoryService.TryGetValue((GameEntityGUID)this.TargetsGUID[j], out gameEntityToLock))
				{
					questTargets.Add(new QuestTargetGameEntity(gameEntityToLock));
				}
			}
			return questTargets;
		}
		if (this.TargetsEmpireIndex != null)
		{
			for (int k = 0; k < this.TargetsEmpireIndex.Length; k++)
			{
				int index = this.TargetsEmpireIndex[k];
				// Empire and region indices are used directly as positions in game.Empires and
				// game.World.Regions, so they must still be in range for the current game.
				questTargets.Add(new QuestTargetEmpire(game.Empires[index]));
			}
			return questTargets;
		}
		if (this.TargetsRegionIndex != null)
		{
			for (int l = 0; l < this.TargetsRegionIndex.Length; l++)
			{
				int regionIndex = this.TargetsRegionIndex[l];
				questTargets.Add(new QuestTargetRegion(game.World.Regions[regionIndex]));
			}
			return questTargets;
		}
		if (this.TargetsWorldPosition != null)
		{
			for (int m = 0; m < this.TargetsWorldPosition.Length; m++)
			{
				questTargets.Add(new QuestTargetWorldPosition(this.TargetsWorldPosition[m]));
			}
			return questTargets;
		}
		return null;
	}

	protected override bool Initialize(QuestBehaviour questBehaviour)
	{
		// The returned list is discarded because this call only fills the id arrays before the
		// first Execute. Retrieval never makes initialization fail.
		this.RetrieveQuestTargets(questBehaviour);
		return base.Initialize(questBehaviour);
	}
}
