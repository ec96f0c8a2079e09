/*
 * A target-selection army action that lets an army talk to minor-faction villages. CanExecute and
 * FillTargets both fill the inherited PointsOfInterest list, then prune it in
 * FilterPointOfInterest, which also adds the reason flags. Execute posts an OrderInteractWith
 * tagged "Talk" for the first target given. IsConcernedByEvent decides which events make this
 * action be checked again.
 */
using System;
using System.Collections.Generic;
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Localization;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Gui;
using Cyrotor;
using System.Linq;

[ArmyActionWorldCursorAttribute(typeof(ArmyActionTargetSelectionWorldCursor))]
public class ArmyAction_Parley : ArmyAction_BaseVillage, IArmyActionWithTargetSelection
{
	public static readonly StaticString VillageAlreadyVisited = new StaticString("ArmyActionVillageAlreadyVisited");

	public static readonly StaticString OneVillageOrManyDestroyed = new StaticString("OneVillageOrManyDestroyed");

	public static readonly StaticString OneVillageOrManyLocked = new StaticString("OneVillageOrManyLocked");

	public override bool CanExecute(Army army, ref List<StaticString> failureFlags, params object[] parameters)
	{
		if (!base.CanExecute(army, ref failureFlags, parameters))
		{
			return false;
		}
		if (army.Empire == null)
		{
			failureFlags.Add(ArmyAction.Hidden);
			return false;
		}
		DepartmentOfScience agency = army.Empire.GetAgency<DepartmentOfScience>();
		// An empire that has not unlocked parley through DepartmentOfScience does not see the
		// action at all.
		if (!agency.CanParley())
		{
			failureFlags.Add(ArmyAction.Hidden);
			return false;
		}
		// The list is shared state, so it is emptied before each check to drop targets left from
		// earlier calls.
		PointsOfInterest.Clear();
		for (int i = 0; i < parameters.Length; i++)
		{
			if (parameters[i] is Village)
			{
				PointsOfInterest.Add((parameters[i] as Village).PointOfInterest);
			}
			else if (parameters[i] is PointOfInterest)
			{
				PointsOfInterest.Add(parameters[i] as PointOfInterest);
			}
			// If input object is a list of entities
			else if (parameters[i] is List<IGameEntity>)
			{
				List<IGameEntity> entityList = parameters[i] as List<IGameEntity>;
				// An empty entity list hides the action at once; entities that are not points of
				// interest are skipped.
				if (entityList.Count == 0)
				{
					failureFlags.Add(ArmyAction.Hidden);
					return false;
				}
				// Add any entities that are points of interest to the list
				for (int j = 0; j < entityList.Count; j++)
				{
					var entity = entityList[j];
					var PoI = entity as PointOfInterest;
					if (PoI != null)
					{
						// Add it to the list
						PointsOfInterest.Add(entityList[j] as PointOfInterest);
					}
				}
			}
		}
		FilterPointOfInterest(army, ref failureFlags);
		if (PointsOfInterest.Count > 0)
		{
			if (army.IsInEncounter)
			{
				failureFlags.Add(ArmyAction.LockedInBattle);
				return false;
			}
			// Any flag blocks the action, even one from a village that was filtered out. For
			// example, one visited village and one new village leave one target plus
			// VillageAlreadyVisited, so the result is false.
			return failureFlags.Count == 0;
		}
		failureFlags.Add(ArmyAction.Hidden);
		return false;
	}

	public override void Execute(Army army, PlayerController playerController, out Ticket ticket, EventHandler<TicketRaisedEventArgs> ticketRaisedEventHandler, params object[] parameters)
	{
		ticket = null;
		PointOfInterest pointOfInterest = null;
		// Only the first parameter is used; if it is neither a PointOfInterest nor a Village, no
		// order is posted and ticket stays null.
		if (parameters != null && parameters.Length != 0 && parameters[0] is PointOfInterest)
		{
			pointOfInterest = (parameters[0] as PointOfInterest);
		}
		else if (parameters != null && parameters.Length != 0 && parameters[0] is Village)
		{
			pointOfInterest = (parameters[0] as Village).PointOfInterest;
		}
		// The static failure list is cleared even when nothing is posted.
		ArmyAction.FailureFlags.Clear();
		if (pointOfInterest == null)
		{
			return;
		}
		OrderInteractWith order = new OrderInteractWith(army.Empire.Index, army.GUID, this.Name)
		{
			WorldPosition = army.WorldPosition
		};
		order.Tags.AddTag("Talk");
		order.TargetGUID = pointOfInterest.GUID;
		order.ArmyActionName = base.Name;
		playerController.PostOrder(order, out ticket, ticketRaisedEventHandler);
	}

	public void FillTargets(Army army, List<IGameEntity> targets, ref List<StaticString> failureFlags)
	{
		// Targets come from ListNearbyVillages through PointsOfInterest; if that list is empty,
		// targets is left unchanged.
		this.ListNearbyVillages(army);
		if (PointsOfInterest.Count == 0)
		{
			return;
		}
		this.FilterPointOfInterest(army, ref failureFlags);
		for (int i = 0; i < PointsOfInterest.Count; i++)
		{
			targets.Add(PointsOfInterest[i]);
		}
	}

	public override bool IsConcernedByEvent(Event gameEvent, Army army)
	{
		if (army == null || army.Empire == null)
		{
			return false;
		}
		EventTechnologyEnded eventTechnologyEnded = gameEvent as EventTechnologyEnded;
		// Finishing the parley technology concerns this army before the CanParley check, because
		// that technology is what enables the action.
		if (eventTechnologyEnded != null && eventTechnologyEnded.Empire == army.Empire && (eventTechnologyEnded.ConstructibleElement as TechnologyDefinition).Name == "TechnologyDefinitionMapActionParley")
		{
			return true;
		}
		DepartmentOfScience agency = army.Empire.GetAgency<DepartmentOfScience>();
		if (!agency.CanParley())
		{
			return false;
		}
		EventInteractionComplete eventInteractionComplete = gameEvent as EventInteractionComplete;
		// Once parley is allowed, a finished interaction started by this army also counts, and
		// other events are left to the base class.
		return eventInteractionComplete != null && eventInteractionComplete.InstigatorGUID == army.GUID || base.IsConcernedByEvent(gameEvent, army);
	}

	private void FilterPointOfInterest(Army army, ref List<StaticString> failureFlags)
	{
		IGameService gameService = Services.GetService<IGameService>();
		// Without the game service or game, the list is left unfiltered.
		if (gameService == null)
		{
			return;
		}
		Game game = gameService.Game as Game;
		if (game == null)
		{
			return;
		}
		IQuestManagementService questManagementService = gameService.Game.Services.GetService<IQuestManagementService>();
		IWorldPositionningService worldPositionningService = gameService.Game.Services.GetService<IWorldPositionningService>();
		IQuestRepositoryService questRepositoryService = gameService.Game.Services.GetService<IQuestRepositoryService>();
		Region region = null;
		Village village = null;
		BarbarianCouncil barbarianCouncil = null;
		// The loop walks backwards so RemoveAt does not skip the next entry.
		for (int i = PointsOfInterest.Count - 1; i >= 0; i--)
		{
			if (PointsOfInterest[i] == null)
			{
				PointsOfInterest.RemoveAt(i);
			}
			else
			{
				// The region and its BarbarianCouncil are looked up again only when the region
				// changes between entries.
				if (PointsOfInterest[i].Region != region)
				{
					region = PointsOfInterest[i].Region;
					if (region.MinorEmpire != null)
					{
						barbarianCouncil = region.MinorEmpire.GetAgency<BarbarianCouncil>();
					}
				}
				if (barbarianCouncil != null)
				{
					village = barbarianCouncil.GetVillageAt(PointsOfInterest[i].WorldPosition);
					if (village != null)
					{
						// A locked village stays in the list but adds OneVillageOrManyLocked,
						// which by itself makes CanExecute return false.
						if (PointsOfInterest[i].Interaction.IsLocked(army.Empire.Index, this.Name))
						{
							if (!failureFlags.Contains(ArmyAction_Parley.OneVillageOrManyLocked))
							{
								failureFlags.Add(ArmyAction_Parley.OneVillageOrManyLocked);
							}
							continue;
						}
						// A village stays as a target when none of its interaction bits match the
						// empire's bits and it is not pacified. For example, empire bits 0100 and
						// interaction bits 0011 give 0, so it is kept.
						if ((PointsOfInterest[i].Interaction.Bits & army.Empire.Bits) == 0 && !village.HasBeenPacified)
						{
							continue;
						}
						QuestMarker questMarker;
						Quest quest;
						// A village whose quest marker leads to a quest with exactly this empire's
						// bits also stays.
						if (questManagementService.TryGetMarkerByBoundTargetGUID(PointsOfInterest[i].GUID, out questMarker) && questRepositoryService.TryGetValue(questMarker.QuestGUID, out quest) && quest.EmpireBits == army.Empire.Bits)
						{
							continue;
						}
						// Every other village counts as already visited, and as destroyed too if
						// it was pacified, and is then removed.
						if (!failureFlags.Contains(ArmyAction_Parley.VillageAlreadyVisited))
						{
							failureFlags.Add(ArmyAction_Parley.VillageAlreadyVisited);
						}
						if (village.HasBeenPacified && !failureFlags.Contains(ArmyAction_Parley.OneVillageOrManyDestroyed))
						{
							failureFlags.Add(ArmyAction_Parley.OneVillageOrManyDestroyed);
						}
					}
				}
				// Entries that are not villages, or that have no council, also end up here and are
				// removed.
				PointsOfInterest.RemoveAt(i);
			}
		}
	}
}
