/*
 * Turns battle round reports into queued playback events for each battle unit, and hands turns to
 * those units one at a time. Ignite registers one parse handler per instruction type,
 * OnBattleStart creates the unit lists, and ParseRoundReport then fills each unit's event queue,
 * ranks the units and starts the first one. When a unit's main states finish it is removed, and
 * the next waiting unit is activated; when the waiting list is empty, UnitsReadyForNextRound is
 * raised. When every battlefield unit has drained its queue, the encounter is told the round is
 * done. WorldContender pairs a contender with its battle units, and BoosterEnumerator is a panel
 * that groups vault boosters by definition name into table rows.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

using UnityEngine;

using Cyrotor;
using Cyrotor.Endless.Fantasy;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Localization;
using Cyrotor.Unity.Runtime;

public class WorldBattleDirector
{
	/// <summary>
	/// Called with the state ID each time OnUnitStateStart runs; it is a plain delegate field, so
	/// assigning it replaces any earlier listener.
	/// </summary>
	public UnitStateStartDelegate UnitStateStart;

	/// <summary>
	/// Battlefield units whose event queues have not yet finished this round; when the last one is
	/// removed, the encounter's round execution ends.
	/// </summary>
	private List<WorldBattleUnit> activeUnits;

	/// <summary>
	/// Fetched in Ignite; move and teleport parsing use it to turn the first two path steps into an
	/// orientation and a direction.
	/// </summary>
	private IWorldPositionningService worldPositionningService;

	private WorldEncounter worldEncounter;

	/// <summary>
	/// Units with at least one main state this round, sorted by rank; the head stays at index 0
	/// while it runs and is removed only in DeactivateUnit.
	/// </summary>
	private List<WorldBattleUnit> unitsWaitingToPlayThisRound;

	/// <summary>
	/// Units whose turn has started but whose main states have not finished; the next unit is
	/// activated only once this list is empty.
	/// </summary>
	private List<WorldBattleUnit> runningUnits;

	/// <summary>
	/// Keyed by the exact runtime type of an instruction, because ParseInstruction looks up
	/// GetType(); a subclass of a registered type finds no handler.
	/// </summary>
	private Dictionary<Type, ParseDelegate> parseDelegates = new Dictionary<Type, ParseDelegate>();

	~WorldBattleDirector()
	{
		this.worldEncounter = null;
	}

	public event EventHandler<WorldBattleDirectorUnitTurnEventArgs> UnitTurnStart;

	public event EventHandler<WorldBattleDirectorUnitTurnEventArgs> UnitTurnEnd;

	public event EventHandler UnitsReadyForNextRound;

	private delegate void ParseDelegate(WorldBattleUnit unit, IReportInstruction instruction);

	public delegate void UnitStateStartDelegate(WorldBattleDirector sender, int stateID);

	/// <summary>
	/// A unit already running is ignored, so repeated calls neither raise UnitTurnStart twice nor
	/// add a second MainStatesFinished subscription. The subscription is what later drives
	/// DeactivateUnit and the hand-off to the next unit.
	/// </summary>
	public void ActivateUnit(WorldBattleUnit unit, bool initiative = false)
	{
		if (!this.runningUnits.Contains(unit))
		{
			this.runningUnits.Add(unit);
			this.OnUnitTurnStart(unit, initiative);
			unit.MainStatesFinished += this.WorldBattleUnit_MainStatesFinished;
		}
	}

	/// <summary>
	/// Searches contenders in list order and returns the first encounter unit whose GUID matches
	/// the instruction's unit GUID, or null when no contender has it.
	/// </summary>
	public EncounterUnit GetEncounterUnit(BattleActionUpdateInstruction battleActionUpdateInstruction)
	{
		for (int i = 0; i < this.worldEncounter.WorldContenders.Count; i++)
		{
			EncounterUnit encounterUnit = this.worldEncounter.WorldContenders[i].Contender.EncounterUnits.FirstOrDefault((EncounterUnit unit) => unit.Unit.GUID == battleActionUpdateInstruction.UnitGUID);
			if (encounterUnit != null)
			{
				return encounterUnit;
			}
		}
		return null;
	}

	/// <summary>
	/// Nothing is yielded before the break, so all setup runs on the first MoveNext. It must run
	/// once per director: a second call would re-add the same keys, and Dictionary.Add throws on
	/// duplicates.
	/// </summary>
	public IEnumerator Ignite(WorldEncounter worldEncounter, Cyrotor.Unity.Framework.IServiceProvider serviceProvider)
	{
		IGameService gameService = Services.GetService<IGameService>();
		this.worldPositionningService = gameService.Game.Services.GetService<IWorldPositionningService>();
		this.worldEncounter = worldEncounter;
		this.parseDelegates.Add(typeof(UnitActionAttackInstruction), new ParseDelegate(this.ParseAttackInstruction));
		this.parseDelegates.Add(typeof(UnitActionMoveInstruction), new ParseDelegate(this.ParseMoveInstruction));
		this.parseDelegates.Add(typeof(UnitActionWaitInstruction), new ParseDelegate(this.ParseWaitInstruction));
		this.parseDelegates.Add(typeof(UnitActionDefendInstruction), new ParseDelegate(this.ParseDefendInstruction));
		this.parseDelegates.Add(typeof(UnitActionDeathInstruction), new ParseDelegate(this.ParseDeathInstruction));
		this.parseDelegates.Add(typeof(UnitActionTargetDeathInstruction), new ParseDelegate(this.ParseTargetDeathInstruction));
		this.parseDelegates.Add(typeof(BattleEffectUpdateInstruction), new ParseDelegate(this.ParseBattleEffectInstruction));
		this.parseDelegates.Add(typeof(BattleActionUpdateInstruction), new ParseDelegate(this.ParseBattleActionInstruction));
		this.parseDelegates.Add(typeof(UnitActionTeleportInstruction), new ParseDelegate(this.ParseTeleportInstruction));
		this.parseDelegates.Add(typeof(UnitSpawnInstruction), new ParseDelegate(this.ParseSpawnInstruction));
		this.parseDelegates.Add(typeof(UnitTargetingIntentionChangedInstruction), new ParseDelegate(this.ParseTargetingIntentionChangedInstruction));
		this.parseDelegates.Add(typeof(UnitTargetChangeInstruction), new ParseDelegate(this.ParseTargetChangeInstruction));
		yield break;
	}

	/// <summary>
	/// Returns quietly when the action or effect name has no database entry, or the entry has no
	/// visual effects. Every entry whose trigger equals the event name sends its own notification,
	/// so two matching entries give two notifications.
	/// </summary>
	public void NotifyBattleVisualEffectToUnitAndPawns(WorldBattleUnit initiator, WorldBattleUnit target, StaticString actionEventName, StaticString battleActionOrEffectName, IUnitReportInstruction linkedInstruction)
	{
		IDatabase<BattleVisualEffects> database = Databases.GetDatabase<BattleVisualEffects>(false);
		BattleVisualEffects battleVisualEffects;
		if (!database.TryGetValue(battleActionOrEffectName, out battleVisualEffects))
		{
			return;
		}
		if (battleVisualEffects.BattleVisualEffect == null)
		{
			return;
		}
		for (int i = 0; i < battleVisualEffects.BattleVisualEffect.Length; i++)
		{
			BattleVisualEffect battleVisualEffect = battleVisualEffects.BattleVisualEffect[i];
			if (battleVisualEffect.AlterationTrigger == actionEventName)
			{
				// The database entry itself is stamped with its set's name before it is passed on.
				battleVisualEffect.BattleVisualEffectName = battleVisualEffects.Name;
				initiator.AlterationController.NotifyEvent(Alteration.Events.AlterationBattleVisualEffect, new object[]
				{
					target,
					battleVisualEffect,
					linkedInstruction
				});
			}
		}
	}

	/// <summary>
	/// Must run before ParseRoundReport or ActivateUnit, because the three lists stay null until
	/// here.
	/// </summary>
	public void OnBattleStart()
	{
		for (int i = 0; i < this.worldEncounter.WorldContenders.Count; i++)
		{
			WorldContender worldContender = this.worldEncounter.WorldContenders[i];
			for (int j = 0; j < worldContender.WorldBattleUnits.Count; j++)
			{
				worldContender.WorldBattleUnits[j].UnitDie += this.WorldBattleUnit_UnitDie;
			}
		}
		this.runningUnits = new List<WorldBattleUnit>();
		this.activeUnits = new List<WorldBattleUnit>();
		this.unitsWaitingToPlayThisRound = new List<WorldBattleUnit>();
	}

	/// <summary>
	/// Units get RoundEnd before the lists are emptied, so the next ParseRoundReport starts from
	/// empty running, active and waiting lists.
	/// </summary>
	public void OnRoundEnd()
	{
		for (int i = 0; i < this.worldEncounter.WorldContenders.Count; i++)
		{
			WorldContender worldContender = this.worldEncounter.WorldContenders[i];
			for (int j = 0; j < worldContender.WorldBattleUnits.Count; j++)
			{
				worldContender.WorldBattleUnits[j].RoundEnd();
			}
		}
		this.activeUnits.Clear();
		this.runningUnits.Clear();
		this.unitsWaitingToPlayThisRound.Clear();
	}

	public void OnUnitStateStart(int stateID)
	{
		if (this.UnitStateStart != null)
		{
			this.UnitStateStart(this, stateID);
		}
	}

	/// <summary>
	/// Undoes what OnUnitTurnStart did for an initiative turn: it switches the initiative status
	/// effect off and stops the theoretical target's highlight, then raises UnitTurnEnd.
	/// </summary>
	public void OnUnitTurnEnd(WorldBattleUnit unit)
	{
		unit.AlterationController.NotifyEvent(Alteration.Events.UnitStatusFxInitiative, new object[]
		{
			false
		});
		if (unit.TargetTheorical != null)
		{
			unit.TargetTheorical.StopBeingTargeted();
		}
		if (this.UnitTurnEnd != null)
		{
			this.UnitTurnEnd(this, new WorldBattleDirectorUnitTurnEventArgs(unit));
		}
	}

	/// <summary>
	/// Only initiative activations, which are the ones ActivateNextUnit makes, turn on the
	/// initiative effect and mark the theoretical target; UnitTurnStart is raised either way.
	/// </summary>
	public void OnUnitTurnStart(WorldBattleUnit unit, bool initiative)
	{
		if (initiative)
		{
			unit.AlterationController.NotifyEvent(Alteration.Events.UnitStatusFxInitiative, new object[]
			{
				true
			});
			if (unit.TargetTheorical != null)
			{
				unit.TargetTheorical.StartBeingTargeted();
			}
		}
		if (this.UnitTurnStart != null)
		{
			this.UnitTurnStart(this, new WorldBattleDirectorUnitTurnEventArgs(unit));
		}
	}

	public void ParseRoundReport(RoundReport roundReport)
	{
		// Every unit gets RoundStart, even units that have no report this round.
		for (int i = 0; i < this.worldEncounter.WorldContenders.Count; i++)
		{
			WorldContender worldContender = this.worldEncounter.WorldContenders[i];
			for (int j = 0; j < worldContender.WorldBattleUnits.Count; j++)
			{
				worldContender.WorldBattleUnits[j].RoundStart();
			}
		}
		for (int contenderIndex = 0; contenderIndex < roundReport.RoundContenderReports.Count; contenderIndex++)
		{
			RoundContenderReport contenderReport = roundReport.RoundContenderReports[contenderIndex];
			// Each contender and unit GUID in the report must exist here; a miss returns null, and
			// the next member access throws.
			WorldContender worldContender = this.worldEncounter.WorldContenders.Find((WorldContender match) => match.Contender.GUID == contenderReport.ContenderGUID);
			for (int unitIndex = 0; unitIndex < contenderReport.RoundUnitReports.Count; unitIndex++)
			{
				RoundUnitReport unitReport = contenderReport.RoundUnitReports[unitIndex];
				WorldBattleUnit worldBattleUnit = worldContender.WorldBattleUnits.Find((WorldBattleUnit match) => match.Unit.GUID == unitReport.UnitGUID);
				worldBattleUnit.UnitReport = unitReport;
				worldBattleUnit.UnitRoundRank = unitReport.UnitRoundRank;
				// Unit-level instructions are parsed before any state, so their events are queued
				// ahead of the first state.
				for (int instructionIndex = 0; instructionIndex < unitReport.Instructions.Count; instructionIndex++)
				{
					this.ParseInstruction(worldBattleUnit, unitReport.Instructions[instructionIndex]);
				}
				// Sync waits are only added when the sync ID changes. With state sync IDs 5, 5, 7,
				// invalid, the queue gets a wait for state 5, no wait, a wait for 7, then a wait
				// for the unit's own turn. An invalid ID does not reset the last one, so 5,
				// invalid, 5 waits for 5 only once.
				int lastStateIDToSyncWith = BattleSimulation.UnitStateInvalidID;
				for (int stateIndex = 0; stateIndex < unitReport.RoundUnitStateReports.Count; stateIndex++)
				{
					RoundUnitStateReport stateReport = unitReport.RoundUnitStateReports[stateIndex];
					if (stateReport.StateIDToSyncWith != lastStateIDToSyncWith && stateReport.StateIDToSyncWith != BattleSimulation.UnitStateInvalidID)
					{
						worldBattleUnit.Enqueue(new WorldBattleEventWaitForUnitState(worldBattleUnit, stateReport.StateIDToSyncWith, this));
						lastStateIDToSyncWith = stateReport.StateIDToSyncWith;
					}
					else if (stateReport.StateIDToSyncWith == BattleSimulation.UnitStateInvalidID)
					{
						worldBattleUnit.Enqueue(new WorldBattleEventWaitForMyTurn(worldBattleUnit, this));
					}
					// The death wait sits between any sync wait and the state's begin event.
					if (stateReport.WaitingForDeath)
					{
						worldBattleUnit.Enqueue(new WorldBattleEventWaitForDeath(worldBattleUnit));
					}
					worldBattleUnit.Enqueue(new WorldBattleEventBeginUnitState(worldBattleUnit, stateReport.StateID, stateReport.IsMainState, this));
					// Only main states are counted; a unit with only non-main states never joins
					// the waiting list and never gets a turn of its own.
					if (stateReport.IsMainState)
					{
						worldBattleUnit.MainStatesToPlayThisRoundCount++;
					}
					for (int instructionIndex = 0; instructionIndex < stateReport.Instructions.Count; instructionIndex++)
					{
						this.ParseInstruction(worldBattleUnit, stateReport.Instructions[instructionIndex]);
					}
					worldBattleUnit.Enqueue(new WorldBattleEventEndUnitState(worldBattleUnit, stateReport.StateID, stateReport.IsMainState));
				}
				if (worldBattleUnit.MainStatesToPlayThisRoundCount > 0)
				{
					this.unitsWaitingToPlayThisRound.Add(worldBattleUnit);
				}
				// Units not on the battlefield are never tracked, so they cannot hold back
				// RoundExecutionDone.
				if (worldBattleUnit.EncounterUnit.IsOnBattlefield)
				{
					worldBattleUnit.AllEventsFinished += this.WorldBattleUnit_AllEventsFinished;
					this.activeUnits.Add(worldBattleUnit);
				}
				// The end-round wait is queued first, so post-round events play only after that
				// wait clears.
				if (unitReport.PostRoundInstructions.Count > 0)
				{
					worldBattleUnit.Enqueue(new WorldBattleEventWaitForEndRound(worldBattleUnit, this));
					for (int instructionIndex = 0; instructionIndex < unitReport.PostRoundInstructions.Count; instructionIndex++)
					{
						this.ParseInstruction(worldBattleUnit, unitReport.PostRoundInstructions[instructionIndex]);
					}
				}
			}
		}
		if (this.worldEncounter != null)
		{
			this.worldEncounter.OnUnitsRoundRankingRefreshed();
		}
		// Ascending rank, so the lowest rank plays first: ranks 3, 1, 2 play as 1, 2, 3. List.Sort
		// is not stable, so units with equal ranks may play in either order.
		this.unitsWaitingToPlayThisRound.Sort((WorldBattleUnit unit1, WorldBattleUnit unit2) => unit1.UnitRoundRank.CompareTo(unit2.UnitRoundRank));
		// If no unit has a main state, this raises UnitsReadyForNextRound at once.
		this.ActivateNextUnit();
	}

	/// <summary>
	/// Looks up contenders and units the same way as ParseRoundReport but parses only unit-level
	/// instructions. It queues no states, calls no RoundStart and touches none of the turn lists,
	/// then asks each unit to show its targeting.
	/// </summary>
	public void ParseRoundReportTargeting(RoundReport roundReport)
	{
		for (int contenderIndex = 0; contenderIndex < roundReport.RoundContenderReports.Count; contenderIndex++)
		{
			RoundContenderReport contenderReport = roundReport.RoundContenderReports[contenderIndex];
			WorldContender worldContender = this.worldEncounter.WorldContenders.Find((WorldContender match) => match.Contender.GUID == contenderReport.ContenderGUID);
			for (int unitIndex = 0; unitIndex < contenderReport.RoundUnitReports.Count; unitIndex++)
			{
				RoundUnitReport unitReport = contenderReport.RoundUnitReports[unitIndex];
				WorldBattleUnit worldBattleUnit = worldContender.WorldBattleUnits.Find((WorldBattleUnit match) => match.Unit.GUID == unitReport.UnitGUID);
				worldBattleUnit.TargetingPhaseStart();
				worldBattleUnit.UnitReport = unitReport;
				worldBattleUnit.UnitRoundRank = unitReport.UnitRoundRank;
				for (int instructionIndex = 0; instructionIndex < unitReport.Instructions.Count; instructionIndex++)
				{
					this.ParseInstruction(worldBattleUnit, unitReport.Instructions[instructionIndex]);
				}
				worldBattleUnit.AlterationController.NotifyEvent(Alteration.Events.DisplayUnitTargeting, new object[0]);
			}
		}
		if (this.worldEncounter != null)
		{
			this.worldEncounter.OnUnitsRoundRankingRefreshed();
		}
	}

	/// <summary>
	/// After this, every method that reads worldEncounter throws, while the registered parse
	/// handlers stay in place.
	/// </summary>
	public void Release()
	{
		for (int i = 0; i < this.worldEncounter.WorldContenders.Count; i++)
		{
			WorldContender worldContender = this.worldEncounter.WorldContenders[i];
			for (int j = 0; j < worldContender.WorldBattleUnits.Count; j++)
			{
				worldContender.WorldBattleUnits[j].UnitDie -= this.WorldBattleUnit_UnitDie;
			}
		}
		this.worldEncounter = null;
		this.worldPositionningService = null;
	}

	/// <summary>
	/// Queues an idle flag on every pawn of every unit, with no alive check, unlike the teleport
	/// path.
	/// </summary>
	public void Report()
	{
		for (int i = 0; i < this.worldEncounter.WorldContenders.Count; i++)
		{
			List<WorldBattleUnit> worldBattleUnits = this.worldEncounter.WorldContenders[i].WorldBattleUnits;
			for (int j = 0; j < worldBattleUnits.Count; j++)
			{
				WorldBattlePawn[] worldPawns = worldBattleUnits[j].WorldPawns;
				for (int k = 0; k < worldPawns.Length; k++)
				{
					worldPawns[k].Enqueue(new WorldBattleEventPawnFlags(worldPawns[k], WorldPawnAnimatorConstraint.PawnFlags.Idle, 0f));
				}
			}
		}
	}

	protected void WorldBattleUnit_UnitDie(object sender, WorldBattleUnitDieEventArgs args)
	{
	}

	/// <summary>
	/// Deactivation runs first and may start the next unit, so that unit's UnitTurnStart is raised
	/// before this unit's UnitTurnEnd.
	/// </summary>
	protected void WorldBattleUnit_MainStatesFinished(object sender, WorldBattleUnitActionsFinishedEventArgs args)
	{
		this.DeactivateUnit(args.BattleUnit);
		this.OnUnitTurnEnd(args.BattleUnit);
	}

	/// <summary>
	/// Each unit unsubscribes itself, so it is counted once; the last one to finish ends the
	/// round's execution.
	/// </summary>
	protected void WorldBattleUnit_AllEventsFinished(object sender, WorldBattleUnitActionsFinishedEventArgs args)
	{
		this.activeUnits.Remove(args.BattleUnit);
		args.BattleUnit.AllEventsFinished -= this.WorldBattleUnit_AllEventsFinished;
		if (this.activeUnits.Count == 0)
		{
			this.worldEncounter.RoundExecutionDone();
		}
	}

	/// <summary>
	/// Does not remove the head; DeactivateUnit removes it when its main states finish. That chain
	/// of Deactivate and Activate plays the units in rank order.
	/// </summary>
	private void ActivateNextUnit()
	{
		if (this.unitsWaitingToPlayThisRound.Count == 0)
		{
			if (this.UnitsReadyForNextRound != null)
			{
				this.UnitsReadyForNextRound(this, new EventArgs());
			}
			return;
		}
		this.ActivateUnit(this.unitsWaitingToPlayThisRound[0], true);
	}

	private void DeactivateUnit(WorldBattleUnit unit)
	{
		this.unitsWaitingToPlayThisRound.Remove(unit);
		this.runningUnits.Remove(unit);
		unit.MainStatesFinished -= this.WorldBattleUnit_MainStatesFinished;
		if (this.runningUnits.Count == 0)
		{
			this.ActivateNextUnit();
		}
	}

	/// <summary>
	/// An instruction type with no registered handler is silently skipped.
	/// </summary>
	private void ParseInstruction(WorldBattleUnit unit, IReportInstruction instruction)
	{
		ParseDelegate parseDelegate;
		if (this.parseDelegates.TryGetValue(instruction.GetType(), out parseDelegate))
		{
			parseDelegate(unit, instruction);
		}
	}

	/// <summary>
	/// Only a unit not in Normal formation is switched back to Normal and possibly turned; this
	/// branch needs a path of at least two steps. Orientations are compared as enum values, so
	/// values 0 and 2 (a difference of 2) trigger a reorientation, while 0 and 1 do not.
	/// </summary>
	private void ParseMoveInstruction(WorldBattleUnit worldBattleUnit, IReportInstruction reportInstruction)
	{
		UnitActionMoveInstruction moveInstruction = reportInstruction as UnitActionMoveInstruction;
		if (worldBattleUnit.WorldFormation.Type != WorldFormation.WorldFormationType.Normal)
		{
			worldBattleUnit.WorldFormation = WorldFormation.GetFormation(worldBattleUnit.WorldOrientation, worldBattleUnit.WorldPawns.Length, WorldFormation.WorldFormationType.Normal);
			WorldOrientation orientation = this.worldPositionningService.GetOrientation(moveInstruction.Path[0], moveInstruction.Path[1]);
			if (Mathf.Abs((int)worldBattleUnit.WorldOrientation - (int)orientation) > 1)
			{
				Vector2 direction = this.worldPositionningService.GetDirection(moveInstruction.Path[0], moveInstruction.Path[1]);
				worldBattleUnit.Reoriente(worldBattleUnit.WorldFormation, direction);
			}
		}
		// Pre-action events, the move, and post-action events are queued in that order around the
		// move event.
		this.ParseActionInstructions(worldBattleUnit, moveInstruction.UnitActionsInstructions, null);
		WorldBattleEventMove moveEvent = new WorldBattleEventMove(worldBattleUnit, moveInstruction.Path);
		moveEvent.FinalOrientation = moveInstruction.FinalOrientation;
		worldBattleUnit.Enqueue(moveEvent);
		this.ParseActionInstructions(worldBattleUnit, moveInstruction.PostUnitActionsInstructions, null);
	}

	/// <summary>
	/// Always reads the first two path steps, so a teleport path needs at least two entries. The
	/// move ends facing that first step, not any final orientation carried by the instruction.
	/// </summary>
	private void ParseTeleportInstruction(WorldBattleUnit worldBattleUnit, IReportInstruction reportInstruction)
	{
		UnitActionTeleportInstruction teleportInstruction = reportInstruction as UnitActionTeleportInstruction;
		WorldOrientation orientation = this.worldPositionningService.GetOrientation(teleportInstruction.Path[0], teleportInstruction.Path[1]);
		if (Mathf.Abs((int)worldBattleUnit.WorldOrientation - (int)orientation) > 1)
		{
			Vector2 direction = this.worldPositionningService.GetDirection(teleportInstruction.Path[0], teleportInstruction.Path[1]);
			worldBattleUnit.Reoriente(worldBattleUnit.WorldFormation, direction);
		}
		this.ParseActionInstructions(worldBattleUnit, teleportInstruction.UnitActionsInstructions, null);
		WorldBattleEventMove moveEvent = new WorldBattleEventMove(worldBattleUnit, teleportInstruction.Path);
		moveEvent.FinalOrientation = orientation;
		worldBattleUnit.Enqueue(moveEvent);
		this.ParseActionInstructions(worldBattleUnit, teleportInstruction.PostUnitActionsInstructions, null);
		// After the post actions, only living pawns are reset to idle.
		for (int i = 0; i < worldBattleUnit.WorldPawns.Length; i++)
		{
			if (worldBattleUnit.WorldPawns[i].IsAlive)
			{
				worldBattleUnit.WorldPawns[i].Enqueue(new WorldBattleEventPawnFlags(worldBattleUnit.WorldPawns[i], WorldPawnAnimatorConstraint.PawnFlags.Idle, 0f));
			}
		}
	}

	/// <summary>
	/// If the target GUID matches no unit, the whole instruction is dropped, including its nested
	/// pre and post actions.
	/// </summary>
	private void ParseAttackInstruction(WorldBattleUnit worldBattleUnit, IReportInstruction reportInstruction)
	{
		UnitActionAttackInstruction attackInstruction = reportInstruction as UnitActionAttackInstruction;
		WorldBattleUnit target = null;
		for (int i = 0; i < this.worldEncounter.WorldContenders.Count; i++)
		{
			target = this.worldEncounter.WorldContenders[i].WorldBattleUnits.Find((WorldBattleUnit match) => match.Unit.GUID == attackInstruction.TargetUnitGUID);
			if (target != null)
			{
				break;
			}
		}
		if (target == null)
		{
			return;
		}
		worldBattleUnit.TargetCurrent = target;
		this.ParseActionInstructions(worldBattleUnit, attackInstruction.UnitActionsInstructions, null);
		worldBattleUnit.Enqueue(new WorldBattleEventAttack(worldBattleUnit, target, attackInstruction));
		this.ParseActionInstructions(worldBattleUnit, attackInstruction.PostUnitActionsInstructions, null);
	}

	/// <summary>
	/// Nested instructions go back through ParseInstruction, so their events are queued in place
	/// around the caller's own event. Every caller here passes null, so no type filter is applied.
	/// </summary>
	private void ParseActionInstructions(WorldBattleUnit worldBattleUnit, List<UnitActionInstruction.UnitActionInstructions> actionInstructionsList, Type instructionPreferredType = null)
	{
		for (int i = 0; i < actionInstructionsList.Count; i++)
		{
			UnitActionInstruction.UnitActionInstructions actionInstructions = actionInstructionsList[i];
			for (int j = 0; j < actionInstructions.ReportInstructions.Length; j++)
			{
				IReportInstruction reportInstruction = actionInstructions.ReportInstructions[j];
				if (instructionPreferredType == null || reportInstruction.GetType() == instructionPreferredType)
				{
					this.ParseInstruction(worldBattleUnit, reportInstruction);
				}
			}
		}
	}

	/// <summary>
	/// A death has no event of its own; only its nested actions are queued.
	/// </summary>
	private void ParseDeathInstruction(WorldBattleUnit worldBattleUnit, IReportInstruction reportInstruction)
	{
		UnitActionDeathInstruction deathInstruction = reportInstruction as UnitActionDeathInstruction;
		this.ParseActionInstructions(worldBattleUnit, deathInstruction.UnitActionsInstructions, null);
		this.ParseActionInstructions(worldBattleUnit, deathInstruction.PostUnitActionsInstructions, null);
	}

	private void ParseTargetDeathInstruction(WorldBattleUnit worldBattleUnit, IReportInstruction reportInstruction)
	{
		UnitActionTargetDeathInstruction targetDeathInstruction = reportInstruction as UnitActionTargetDeathInstruction;
		this.ParseActionInstructions(worldBattleUnit, targetDeathInstruction.UnitActionsInstructions, null);
		this.ParseActionInstructions(worldBattleUnit, targetDeathInstruction.PostUnitActionsInstructions, null);
	}

	/// <summary>
	/// Unlike an attack, an unknown attacker does not stop parsing: the defense event is queued
	/// with a null attacker. Only the first strike-back is used, and the order is defend pre,
	/// strike-back pre, defense event, strike-back post, defend post.
	/// </summary>
	private void ParseDefendInstruction(WorldBattleUnit worldBattleUnit, IReportInstruction reportInstruction)
	{
		UnitActionDefendInstruction defendInstruction = reportInstruction as UnitActionDefendInstruction;
		WorldBattleUnit attacker = null;
		for (int i = 0; i < this.worldEncounter.WorldContenders.Count; i++)
		{
			attacker = this.worldEncounter.WorldContenders[i].WorldBattleUnits.Find((WorldBattleUnit match) => match.Unit.GUID == defendInstruction.AttackerGUID);
			if (attacker != null)
			{
				break;
			}
		}
		worldBattleUnit.TargetCurrent = attacker;
		this.ParseActionInstructions(worldBattleUnit, defendInstruction.UnitActionsInstructions, null);
		if (defendInstruction.StrikeBacks.Length > 0)
		{
			this.ParseActionInstructions(worldBattleUnit, defendInstruction.StrikeBacks[0].UnitActionsInstructions, null);
		}
		worldBattleUnit.Enqueue(new WorldBattleEventDefense(worldBattleUnit, attacker, defendInstruction));
		if (defendInstruction.StrikeBacks.Length > 0)
		{
			this.ParseActionInstructions(worldBattleUnit, defendInstruction.StrikeBacks[0].PostUnitActionsInstructions, null);
		}
		this.ParseActionInstructions(worldBattleUnit, defendInstruction.PostUnitActionsInstructions, null);
	}

	private void ParseWaitInstruction(WorldBattleUnit worldBattleUnit, IReportInstruction reportInstruction)
	{
		UnitActionWaitInstruction waitInstruction = reportInstruction as UnitActionWaitInstruction;
		this.ParseActionInstructions(worldBattleUnit, waitInstruction.UnitActionsInstructions, null);
		worldBattleUnit.Enqueue(new WorldBattleEventWait(worldBattleUnit));
		this.ParseActionInstructions(worldBattleUnit, waitInstruction.PostUnitActionsInstructions, null);
	}

	/// <summary>
	/// An invalid target GUID, or one matching no unit, queues nothing.
	/// </summary>
	private void ParseBattleEffectInstruction(WorldBattleUnit worldBattleUnit, IReportInstruction reportInstruction)
	{
		BattleEffectUpdateInstruction battleEffectUpdateInstruction = reportInstruction as BattleEffectUpdateInstruction;
		if (battleEffectUpdateInstruction.TargetGUID.IsValid)
		{
			WorldBattleUnit target = null;
			for (int i = 0; i < this.worldEncounter.WorldContenders.Count; i++)
			{
				target = this.worldEncounter.WorldContenders[i].WorldBattleUnits.Find((WorldBattleUnit match) => match.Unit.GUID == battleEffectUpdateInstruction.TargetGUID);
				if (target != null)
				{
					break;
				}
			}
			if (target == null)
			{
				return;
			}
			worldBattleUnit.Enqueue(new WorldBattleEventBattleEffect(worldBattleUnit, target, battleEffectUpdateInstruction, this));
		}
	}

	private void ParseBattleActionInstruction(WorldBattleUnit worldBattleUnit, IReportInstruction reportInstruction)
	{
		BattleActionUpdateInstruction battleActionUpdateInstruction = reportInstruction as BattleActionUpdateInstruction;
		worldBattleUnit.Enqueue(new WorldBattleEventBattleAction(worldBattleUnit, battleActionUpdateInstruction, this));
	}

	/// <summary>
	/// Applied at parse time rather than queued, so the spawn takes effect before any earlier
	/// queued events play.
	/// </summary>
	private void ParseSpawnInstruction(WorldBattleUnit worldBattleUnit, IReportInstruction instruction)
	{
		UnitSpawnInstruction spawnInstruction = instruction as UnitSpawnInstruction;
		worldBattleUnit.Spawn(spawnInstruction.SpawnPosition);
	}

	/// <summary>
	/// Also applied at once; the intention is stored on the unit's contender under the unit's GUID.
	/// </summary>
	private void ParseTargetingIntentionChangedInstruction(WorldBattleUnit worldBattleUnit, IReportInstruction instruction)
	{
		UnitTargetingIntentionChangedInstruction intentionInstruction = instruction as UnitTargetingIntentionChangedInstruction;
		worldBattleUnit.EncounterUnit.Contender.SetTargetingInstructionForUnit(worldBattleUnit.Unit.GUID, intentionInstruction.TargetingIntention);
	}

	/// <summary>
	/// A GUID matching no unit sets the theoretical target to null and clears the previous one, so
	/// turn start and end then skip the targeting highlight.
	/// </summary>
	private void ParseTargetChangeInstruction(WorldBattleUnit worldBattleUnit, IReportInstruction instruction)
	{
		UnitTargetChangeInstruction unitTargetChangeInstruction = instruction as UnitTargetChangeInstruction;
		WorldBattleUnit target = null;
		for (int i = 0; i < this.worldEncounter.WorldContenders.Count; i++)
		{
			target = this.worldEncounter.WorldContenders[i].WorldBattleUnits.Find((WorldBattleUnit match) => match.Unit.GUID == unitTargetChangeInstruction.TargetUnitGUID);
			if (target != null)
			{
				break;
			}
		}
		worldBattleUnit.TargetTheorical = target;
	}
}

/// <summary>
/// The unit list may be null until Bind or the setter assigns it; the director iterates it without
/// a null check, so it must be set before the battle starts.
/// </summary>
public class WorldContender
{
	public WorldContender(Contender contender, List<WorldBattleUnit> worldBattleUnits = null)
	{
		this.Contender = contender;
		this.WorldBattleUnits = worldBattleUnits;
	}

	~WorldContender()
	{
		this.Contender = null;
	}

	public Contender Contender { get; private set;}

	public List<WorldBattleUnit> WorldBattleUnits { get; set;}

	/// <summary>
	/// Hands the contender the battle units deployed for it, once they are all built.
	/// </summary>
	public void Bind(List<WorldBattleUnit> worldBattleUnits)
	{
		this.WorldBattleUnits = worldBattleUnits;
	}
}

/// <summary>
/// Groups the booster items in the bound empire's vault into one row per definition name and
/// refreshes the table whenever the vault changes while the panel is visible.
/// </summary>
public class BoosterEnumerator : GuiPlayerControllerPanel
{
	public AgeTransform BoostersTable;

	public Transform BoosterStockPrefab;

	private DepartmentOfEducation departmentOfEducation;

	private AgeTransform.RefreshTableItem<GuiStackedBooster> refreshDelegate;

	private List<GuiStackedBooster> stackedBoosters;

	private List<VaultItem> vaultBoosters;

	/// <summary>
	/// Moving the subscription in the setter keeps exactly one vault-change handler on the current
	/// department; setting null, as Unbind does, just detaches.
	/// </summary>
	private DepartmentOfEducation DepartmentOfEducation
	{
		get
		{
			return this.departmentOfEducation;
		}
		set
		{
			if (this.departmentOfEducation != null)
			{
				this.departmentOfEducation.VaultItemsCollectionChange -= new System.ComponentModel.CollectionChangeEventHandler(this.DepartmentOfEducation_VaultItemsCollectionChange);
			}
			this.departmentOfEducation = value;
			if (this.departmentOfEducation != null)
			{
				this.departmentOfEducation.VaultItemsCollectionChange += new System.ComponentModel.CollectionChangeEventHandler(this.DepartmentOfEducation_VaultItemsCollectionChange);
			}
		}
	}

	/// <summary>
	/// A hidden panel skips the refresh here, and OnShow refreshes it later.
	/// </summary>
	public override void Bind(Empire empire)
	{
		base.Bind(empire);
		this.DepartmentOfEducation = this.Empire.GetAgency<DepartmentOfEducation>();
		if (base.IsVisible)
		{
			this.RefreshContent();
		}
	}

	/// <summary>
	/// Needs OnLoadGame to have created the lists and delegate, and a bound department; otherwise
	/// it throws. Items are grouped by definition name, so a vault holding A, B, A gives two
	/// stacks, A with two items and B with one. Items whose constructible is not a booster
	/// definition are skipped.
	/// </summary>
	public override void RefreshContent()
	{
		this.stackedBoosters.Clear();
		this.vaultBoosters = this.DepartmentOfEducation.GetVaultItems<BoosterDefinition>();
		for (int i = 0; i < this.vaultBoosters.Count; i++)
		{
			BoosterDefinition boosterDefinition = this.vaultBoosters[i].Constructible as BoosterDefinition;
			if (boosterDefinition != null)
			{
				GuiStackedBooster guiStackedBooster = this.stackedBoosters.Find((GuiStackedBooster booster) => booster.BoosterDefinition.Name == boosterDefinition.Name);
				if (guiStackedBooster == null)
				{
					guiStackedBooster = new GuiStackedBooster(boosterDefinition);
					this.stackedBoosters.Add(guiStackedBooster);
				}
				guiStackedBooster.AddVaultBooster(this.vaultBoosters[i]);
			}
		}
		// Stacks are ordered by name with string CompareTo, which is culture-sensitive.
		this.stackedBoosters.Sort((GuiStackedBooster left, GuiStackedBooster right) => left.BoosterDefinition.Name.CompareTo(right.BoosterDefinition.Name));
		this.BoostersTable.ReserveChildren(this.stackedBoosters.Count, this.BoosterStockPrefab, "Item");
		this.BoostersTable.RefreshChildrenIList<GuiStackedBooster>(this.stackedBoosters, this.refreshDelegate, true, false);
	}

	public override void Unbind()
	{
		this.DepartmentOfEducation = null;
		base.Unbind();
	}

	/// <summary>
	/// Row contents are unset before the rows are destroyed, and the base unload runs last.
	/// </summary>
	protected override void OnUnloadGame(IGame game)
	{
		this.refreshDelegate = null;
		this.stackedBoosters.Clear();
		this.stackedBoosters = null;
		this.vaultBoosters.Clear();
		this.vaultBoosters = null;
		List<BoosterStock> children = this.BoostersTable.GetChildren<BoosterStock>(true);
		for (int i = 0; i < children.Count; i++)
		{
			children[i].UnsetContent();
		}
		this.BoostersTable.DestroyAllChildren();
		base.OnUnloadGame(game);
	}

	/// <summary>
	/// The lists and delegate exist only after this runs, and they are created after the base load.
	/// </summary>
	protected override IEnumerator OnLoadGame()
	{
		yield return base.OnLoadGame();
		this.vaultBoosters = new List<VaultItem>();
		this.stackedBoosters = new List<GuiStackedBooster>();
		this.refreshDelegate = new AgeTransform.RefreshTableItem<GuiStackedBooster>(this.RefreshBoosterStock);
		yield break;
	}

	protected override IEnumerator OnShow(params object[] parameters)
	{
		yield return base.OnShow(parameters);
		this.RefreshContent();
		yield break;
	}

	private void DepartmentOfEducation_VaultItemsCollectionChange(object sender, System.ComponentModel.CollectionChangeEventArgs e)
	{
		if (base.IsVisible)
		{
			this.RefreshContent();
		}
	}

	/// <summary>
	/// Each row is bound to the empire before its content is set and refreshed; nothing is done
	/// when no empire is bound or the row has no BoosterStock.
	/// </summary>
	private void RefreshBoosterStock(AgeTransform tableitem, GuiStackedBooster guiStackedBooster, int index)
	{
		if (this.Empire == null)
		{
			return;
		}
		BoosterStock boosterStock = tableitem.GetComponent<BoosterStock>();
		if (boosterStock != null)
		{
			boosterStock.Bind(this.Empire);
			boosterStock.SetContent(guiStackedBooster);
			boosterStock.RefreshContent();
		}
	}
}
