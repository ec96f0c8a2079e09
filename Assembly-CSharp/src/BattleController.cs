/*
 * Runs a battle as a coroutine that the owner steps by calling Update repeatedly. The constructor
 * builds a seeded random generator and a BattleSimulation over the current game's world. It then
 * fixes the mode once: an interactive run that waits on listener coroutines, or a simulated run
 * that yields once per round. Both modes apply each phase's named modifiers when the phase begins
 * and remove them when it ends. Both finish by raising BattleEnd with a report whose phase and
 * round indices are -1.
 */
using Cyrotor;
using Cyrotor.Diagnostics;
using Cyrotor.Unity;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Simulation;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Random = Cyrotor.Utilities.Random;

[Tag("Battle")]
public class BattleController : IDisposable
{
	public delegate void BattleEndHandler(object sender, BattleEndHandlerArgs args);
	public delegate void BattlePhaseHandler(object sender, BattlePhase currentBattlePhase);

	public delegate IEnumerator BattleRoundUpdateHandler(object sender, BattleRoundUpdateEventArgs args);
	public delegate IEnumerator BattleTargetingPhaseHandler(object sender, RoundReport report);

	/// <summary>
	/// Created once in the constructor; each Update call advances it to its next yield.
	/// </summary>
	private readonly Cyrotor.Coroutine battleCoroutine;
	private readonly Random random;
	private readonly int seed;
	private readonly IDatabase<SimulationDescriptor> simulationDescriptorDatabase;

	public BattleController(BattleEncounter encounter, BattleSequence battleSequence, int seed)
	{
		if (encounter == null)
			throw new ArgumentNullException("encounter");

		if (battleSequence == null)
			throw new ArgumentNullException("battleSequence");

		this.seed = seed;
		// The simulation receives this generator, so its random draws follow from the seed passed
		// in.
		this.random = new Random(this.seed);
		this.Encounter = encounter;
		this.BattleSequence = battleSequence;
		// Looked up once here; OnBeginPhase resolves each phase's modifier names against it.
		this.simulationDescriptorDatabase = Databases.GetDatabase<SimulationDescriptor>(false);

		IGameService gameService = Services.GetService<IGameService>();
		Game game = gameService.Game as Game;
		this.BattleSimulation = new BattleSimulation(game.World, this.Encounter, this.random);
		// The mode is chosen only here, so changing the order's Simulated flag later has no effect
		// on this battle.
		if (this.Encounter.OrderCreateEncounter.Simulated)
			battleCoroutine = new UnityCoroutine(this.RunBattleSimulated(), null);
		else
			battleCoroutine = new UnityCoroutine(this.RunBattle(), null);
	}

	public event BattleEndHandler BattleEnd;
	public event BattlePhaseHandler PhaseBegin;
	public event BattlePhaseHandler PhaseEnd;
	public event BattleRoundUpdateHandler RoundUpdate;
	public event BattleTargetingPhaseHandler TargetingPhase;

	~BattleController()
	{
		this.Dispose(false);
	}

	public BattleSequence BattleSequence { get; private set; }
	public BattleSimulation BattleSimulation { get; private set; }

	private BattleEncounter Encounter { get; set; }

	public void Dispose()
	{
		this.Dispose(true);
	}

	public void Update()
	{
		// Each call runs the battle until its next yield, so the battle advances only as often as
		// the owner calls Update.
		this.battleCoroutine.Run();
	}

	/// <summary>
	/// Only the Dispose() path disposes the simulation; the finalizer path just drops the
	/// references.
	/// </summary>
	protected virtual void Dispose(bool disposing)
	{
		if (disposing && this.BattleSimulation != null)
		{
			this.BattleSimulation.Dispose();
			this.BattleSimulation = null;
		}
		this.BattleSequence = null;
		this.BattleSimulation = null;
		this.Encounter = null;
	}

	private void OnBeginBattle()
	{

	}

	private void OnBeginPhase(BattlePhase phase)
	{
		if (phase.Simulation != null && phase.Simulation.Modifiers != null)
		{
			foreach (string modifierName in phase.Simulation.Modifiers)
			{
				SimulationDescriptor simulationDescriptor;
				// Names missing from the database are skipped without notice; found descriptors
				// are applied in list order before PhaseBegin fires.
				if (this.simulationDescriptorDatabase.TryGetValue((StaticString)modifierName, out simulationDescriptor))
				{
					this.BattleSimulation.ApplyDescriptor(simulationDescriptor);
				}
			}
		}

		if (this.PhaseBegin == null)
			return;

		this.PhaseBegin(this, phase);
	}

	private void OnEndBattle(RoundReport report)
	{
		if (this.BattleEnd == null)
			return;

		this.BattleEnd(this, new BattleEndHandlerArgs(report));
	}

	private IEnumerator OnTargetingPhase(RoundReport report)
	{
		if (this.TargetingPhase == null)
			yield break;

		yield return this.TargetingPhase(this, report);
	}

	private void OnEndPhase(BattlePhase phase)
	{
		// Remove temporary simulation descriptors.
		if (phase.Simulation != null && phase.Simulation.Modifiers != null)
		{
			// Every listed name is removed, including names that were not found when the phase
			// began.
			foreach (string modifierName in phase.Simulation.Modifiers)
			{
				this.BattleSimulation.RemoveDescriptor(modifierName);
			}
		}

		if (this.PhaseEnd == null)
			return;

		this.PhaseEnd(this, phase);
	}

	private IEnumerator OnRoundUpdate(BattlePhase phase, RoundReport report)
	{
		if (this.RoundUpdate == null)
			yield break;

		// Yielding the listener's enumerator makes the calling coroutine wait until it finishes;
		// with no listener this ends at once.
		yield return this.RoundUpdate(this, new BattleRoundUpdateEventArgs(phase, report));
	}

	private IEnumerator RunBattle()
	{
		BattlePhase[] battlePhases = this.BattleSequence.BattlePhases;

		this.OnBeginBattle();

		bool targetingPhase = !GameManager.Preferences.EnableSkipBattleTargetingPhases;

		if (battlePhases != null)
		{
			for (int phaseIndex = 0; phaseIndex < battlePhases.Length; ++phaseIndex)
			{
				BattlePhase currentBattlePhase = battlePhases[phaseIndex];
				if (currentBattlePhase == null)
					continue;

				// The preference is read again for every phase, so a change takes effect from the
				// next phase.
				targetingPhase = !GameManager.Preferences.EnableSkipBattleTargetingPhases;

				// The targeting step runs before this phase's modifiers are applied; RoundIndex -1
				// marks its report as not being a round.
				if (targetingPhase && !this.BattleSimulation.IsBattleFinished())
				{
					RoundReport targetingPhaseReport = this.BattleSimulation.DoTargetingPhase();
					targetingPhaseReport.PhaseIndex = phaseIndex;
					targetingPhaseReport.RoundIndex = -1;
					yield return this.OnTargetingPhase(targetingPhaseReport);
				}

				this.OnBeginPhase(currentBattlePhase);

				if (currentBattlePhase.Simulation != null)
				{
					int numberOfRounds = currentBattlePhase.NumberOfRounds;
					for (int roundIndex = 0; roundIndex < numberOfRounds; ++roundIndex)
					{
						// The next round of this battle could be broken by effects
						// listening to the previous round's end.
						this.Encounter.SetContendersState(ContenderState.RoundInProgress);
						// Using continue instead of break skips the remaining rounds but still
						// reaches OnEndPhase, and the contender state is still set on each pass.
						if (this.BattleSimulation.IsBattleFinished())
							continue;

						// With targeting on, rounds 0, 1 and 2 pass false, true and true; with
						// targeting off, every round passes true.
						bool manageRoundInit = !targetingPhase || roundIndex > 0;

						RoundReport report = this.BattleSimulation.DoRound(null, manageRoundInit);
						report.PhaseIndex = phaseIndex;
						report.RoundIndex = roundIndex;
						yield return this.OnRoundUpdate(currentBattlePhase, report);
					}
				}

				this.OnEndPhase(currentBattlePhase);
			}
		}

		// End of battle.
		RoundReport endBattleReport = this.BattleSimulation.ReleaseBattle();
		// Index -1 marks this report as the end of the battle rather than part of a phase or
		// round.
		endBattleReport.PhaseIndex = -1;
		endBattleReport.RoundIndex = -1;
		this.OnEndBattle(endBattleReport);
	}

	private IEnumerator RunBattleSimulated()
	{
		BattlePhase[] battlePhases = this.BattleSequence.BattlePhases;

		this.OnBeginBattle();

		// This report is passed into the first DoRound and replaced by each round's result; if no
		// round runs, BattleEnd receives it as it is.
		RoundReportSimulation report = new RoundReportSimulation();

		if (battlePhases != null)
		{
			for (int phaseIndex = 0; phaseIndex < battlePhases.Length; ++phaseIndex)
			{
				BattlePhase currentBattlePhase = battlePhases[phaseIndex];
				if (currentBattlePhase == null)
					continue;

				this.OnBeginPhase(currentBattlePhase);

				if (currentBattlePhase.Simulation != null)
				{
					int numberOfRounds = currentBattlePhase.NumberOfRounds;
					for (int roundIndex = 0; roundIndex < numberOfRounds; ++roundIndex)
					{
						if (this.BattleSimulation.IsBattleFinished())
							continue;

						report = this.BattleSimulation.DoRound(report, true) as RoundReportSimulation;
						// Yielding null spreads the rounds over separate Update calls without
						// waiting on any listener.
						yield return null;
					}
				}
				this.OnEndPhase(currentBattlePhase);
			}
		}

		// End of battle.
		RoundReport endBattleReport = report;
		// As in the interactive mode, -1 marks the final report as belonging to no phase or round.
		endBattleReport.PhaseIndex = -1;
		endBattleReport.RoundIndex = -1;
		this.OnEndBattle(report);
	}
}
