/*
 * Succeeds when any army of an empire hostile to the initiator stands in a given region. When no
 * region was set, Initialize takes the index from a Region quest variable. CheckCondition walks
 * every empire in the game and decides hostility from the initiator's diplomatic relations. It
 * then maps each army's world position to a region index through the world positioning service.
 */
using System;
using System.Xml.Serialization;
using Cyrotor;
using Cyrotor.Unity.AI.BehaviourTree;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using UnityEngine;

public class QuestBehaviourTreeNode_ConditionCheck_RegionContainsEnemy : QuestBehaviourTreeNode_ConditionCheck
{
	[XmlAttribute("RegionVarName")]
	public string RegionVarName
	{
		get;
		set;
	}

	[XmlElement]
	public int RegionIndex
	{
		get;
		set;
	}

	/// <summary>
	/// A value of -1 marks the region as unset; if it stays -1, the check always fails.
	/// </summary>
	public QuestBehaviourTreeNode_ConditionCheck_RegionContainsEnemy()
	{
		this.RegionIndex = -1;
	}

	public override Cyrotor.Unity.AI.BehaviourTree.State CheckCondition(QuestBehaviour questBehaviour, params object[] parameters)
	{
		if (this.RegionIndex != -1)
		{
			IGameService gameService = Services.GetService<IGameService>();
			Game game = gameService.Game as Game;
			if (game == null)
			{
				return Cyrotor.Unity.AI.BehaviourTree.State.Failure;
			}
			IWorldPositionningService worldPositionningService = gameService.Game.Services.GetService<IWorldPositionningService>();
			DepartmentOfForeignAffairs departmentOfForeignAffairs = questBehaviour.Initiator.GetAgency<DepartmentOfForeignAffairs>();
			for (int i = 0; i < game.Empires.Length; i++)
			{
				bool isHostile = false;
				// The empire at the array position equal to the initiator's Index is skipped.
				if (i != questBehaviour.Initiator.Index)
				{
					Empire empire = game.Empires[i];
					MajorEmpire majorEmpire = empire as MajorEmpire;
					if (majorEmpire != null)
					{
						DiplomaticRelation diplomaticRelation = departmentOfForeignAffairs.GetDiplomaticRelation(majorEmpire);
						// A major empire counts as hostile in cold war, war or unknown relations.
						// Any empire that is not a MajorEmpire counts as hostile without a
						// relation check.
						isHostile = (diplomaticRelation.State.Name == DiplomaticRelationState.Names.ColdWar || diplomaticRelation.State.Name == DiplomaticRelationState.Names.War || diplomaticRelation.State.Name == DiplomaticRelationState.Names.Unknown);
					}
					else
					{
						isHostile = true;
					}
					if (isHostile)
					{
						DepartmentOfDefense departmentOfDefense = empire.GetAgency<DepartmentOfDefense>();
						for (int j = 0; j < departmentOfDefense.Armies.Count; j++)
						{
							// The first army found in the region ends the search with Success. The
							// match depends only on the region index being equal.
							if (worldPositionningService.GetRegionIndex(departmentOfDefense.Armies[j].WorldPosition) == this.RegionIndex)
							{
								return Cyrotor.Unity.AI.BehaviourTree.State.Success;
							}
						}
					}
				}
			}
		}
		return Cyrotor.Unity.AI.BehaviourTree.State.Failure;
	}

	public override bool Initialize(QuestBehaviour questBehaviour)
	{
		if (this.RegionIndex == -1)
		{
			Region region;
			if (!questBehaviour.TryGetQuestVariableValueByName<Region>(this.RegionVarName, out region))
			{
				return false;
			}
			if (region == null)
			{
				return false;
			}
			this.RegionIndex = region.Index;
		}
		return base.Initialize(questBehaviour);
	}
}
