/*
 * The client's side of an encounter: the contenders (one a side's garrison), the order that created it,
 * its state, the setup, deployment and targeting phase times, and the phase and round the battle is in.
 * The handlers of the server's orders feed it (Join, SetEncounterState, SetContenderState,
 * SetContenderDeployment, the phase times, StartTargetingPhase, UpdateRound, EndRound); it replays the
 * reports on the contenders and raises the events that the world encounter, the battle panels, the
 * notifications and the audio follow. It lies on the world's Encounters map and in the encounter
 * repository.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Cyrotor;
using Cyrotor.Unity.Framework;

/// <summary>
/// A battle between contenders on the world, as the game client sees it.
/// </summary>
public class Encounter : IGameEntity, IVisibilityProvider, IDisposable, IWorldEntityMappingOverride
{
	public static readonly StaticString DefaultBattleSequenceName = "Default";

	public Encounter(GameEntityGUID encounterGUID, OrderCreateEncounter orderCreateEncounter)
	{
		this.GUID = encounterGUID;
		this.OrderCreateEncounter = orderCreateEncounter;
		this.Contenders = new List<Contender>();
		this.WorldArea = new WorldArea();
		this.SetupPhaseTime = new Encounter.PhaseTime(0.0, 0.0);
		this.DeployementPhaseTime = new Encounter.PhaseTime(0.0, 0.0);
		this.TargetingPhaseTime = new Encounter.PhaseTime(0.0, 0.0);
		this.BattlePhaseIndex = -1;
		this.BattleRoundIndex = -1;
		this.EncounterState = EncounterState.Invalid;
	}

	public event EventHandler<BattleActionStateChangeEventArgs> BattleActionStateChange;

	public event EventHandler<ContenderCollectionChangeEventArgs> ContenderCollectionChange;

	public event EventHandler<ContenderDeploymentChangeEventArgs> ContenderDeploymentChange;

	public event EventHandler<ContenderStateChangeEventArgs> ContenderStateChange;

	public event EventHandler<DeployementPhaseTimeChangedEventArgs> DeployementPhaseTimeChanged;

	public event EventHandler<EncounterStateChangeEventArgs> EncounterStateChange;

	public event EventHandler<EncounterUnitSpawnEventArgs> EncounterUnitSpawn;

	public event EventHandler<EventArgs> RoundEnd;

	public event EventHandler<RoundUpdateEventArgs> RoundUpdate;

	public event EventHandler<TargetingPhaseStartEventArgs> TargetingPhaseStart;

	/// <summary>
	/// The phase of the battle sequence the last report came from; it stays set once the reports stop
	/// naming one.
	/// </summary>
	public BattlePhase BattlePhase { get; private set; }

	public int BattlePhaseIndex { get; private set; }

	/// <summary>
	/// The round of the last report; -1 for a targeting report and the final one.
	/// </summary>
	public int BattleRoundIndex { get; private set; }

	public List<Contender> Contenders { get; private set; }

	public Encounter.PhaseTime DeployementPhaseTime { get; private set; }

	public EncounterState EncounterState { get; private set; }

	public GameEntityGUID GUID { get; private set; }

	public IEnumerable<ILineOfSightEntity> LineOfSightEntities
	{
		get
		{
			return this.Contenders.Where(contender => contender.EncounterUnits != null).SelectMany(contender => contender.EncounterUnits).Cast<ILineOfSightEntity>();
		}
	}

	public OrderCreateEncounter OrderCreateEncounter { get; private set; }

	public Encounter.PhaseTime SetupPhaseTime { get; private set; }

	public Encounter.PhaseTime TargetingPhaseTime { get; private set; }

	public bool VisibilityDirty { get; set; }

	public IEnumerable<Empire> VisibilityEmpires
	{
		get
		{
			return this.Contenders.Select(contender => contender.Empire).Distinct();
		}
	}

	public IEnumerable<IVisibilityArea> VisibleAreas
	{
		get
		{
			return this.Contenders.Cast<IVisibilityArea>();
		}
	}

	/// <summary>
	/// The tiles of the battle: the contenders' deployment areas, or their positions before they have
	/// one.
	/// </summary>
	public WorldArea WorldArea { get; private set; }

	bool IWorldEntityMappingOverride.TryResolve(out string mappingName)
	{
		mappingName = "WorldEncounter";
		return true;
	}

	bool IWorldEntityMappingOverride.TryResolve(out Cyrotor.Unity.Simulation.Advanced.InterpreterContext context)
	{
		context = null;
		return true;
	}

	public void Dispose()
	{
		for (int index = 0; index < this.Contenders.Count; index++)
		{
			this.Contenders[index].BattleActionStateChange -= this.Contender_BattleActionStateChange;
			this.Contenders[index].EncounterUnitSpawn -= this.Contender_EncounterUnitSpawn;
			this.Contenders[index].Dispose();
		}
		this.Contenders.Clear();
		this.WorldArea = new WorldArea();
	}

	public IEnumerable<Contender> GetAlliedContendersFromEmpire(Empire empire)
	{
		byte group = this.GetGroupOfEmpire(empire);
		return this.Contenders.Where(contender => contender.Group == group);
	}

	/// <summary>
	/// A side wins when its contenders still stand and none of the other side's do; a draw when both or
	/// neither stand. Until the battle reports, it is still in progress.
	/// </summary>
	public EncounterResult GetEncounterResultForEmpire(Empire empire)
	{
		if (this.EncounterState != EncounterState.BattleIsReporting && this.EncounterState != EncounterState.BattleHasEnded)
		{
			return EncounterResult.BattleIsStillInProgress;
		}
		bool alliesStand = this.GetAlliedContendersFromEmpire(empire).Any(Encounter.IsStanding);
		bool enemiesStand = this.GetEnemiesContenderFromEmpire(empire).Any(Encounter.IsStanding);
		if (alliesStand == enemiesStand)
		{
			return EncounterResult.Draw;
		}
		return alliesStand ? EncounterResult.Victory : EncounterResult.Defeat;
	}

	public IEnumerable<Contender> GetEnemiesContenderFromEmpire(Empire empire)
	{
		byte group = this.GetGroupOfEmpire(empire);
		return this.Contenders.Where(contender => contender.Group != group);
	}

	public IEnumerable<Contender> GetOwnContenderFromEmpire(Empire empire)
	{
		return this.Contenders.Where(contender => contender.Empire == empire);
	}

	/// <summary>
	/// Whether a garrison is one of the contenders; an ended encounter counts only when asked to.
	/// </summary>
	public bool IsGarrisonInEncounter(GameEntityGUID guid, bool includeEndedEncounter)
	{
		if (!includeEndedEncounter && this.EncounterState == EncounterState.BattleHasEnded)
		{
			return false;
		}
		return this.Contenders.Any(contender => contender.GUID == guid);
	}

	public bool IsInDeploymentPhase()
	{
		return this.EncounterState == EncounterState.Deployment && this.Contenders.Any(contender => contender.ContenderState == ContenderState.Deployment);
	}

	public bool IsInResolutionPhaseStart()
	{
		return this.Contenders.Any(contender => contender.IsInARound);
	}

	public bool IsInTargetingPhase()
	{
		return this.Contenders.Any(contender => contender.ContenderState == ContenderState.TargetingPhaseInProgress || contender.ContenderState == ContenderState.ReadyForNextPhase);
	}

	/// <summary>
	/// Writes each contender's last snapshot to the log.
	/// </summary>
	public void LogLastSnapShot()
	{
		for (int index = 0; index < this.Contenders.Count; index++)
		{
			List<ContenderSnapShot> snapShots = this.Contenders[index].ContenderSnapShots;
			if (snapShots != null && snapShots.Count > 0)
			{
				Cyrotor.Diagnostics.Diagnostics.Log("Encounter {0}: {1}", this.GUID, snapShots[snapShots.Count - 1]);
			}
		}
	}

	public void Join(Contender contender)
	{
		this.Contenders.Add(contender);
		contender.BattleActionStateChange += this.Contender_BattleActionStateChange;
		contender.EncounterUnitSpawn += this.Contender_EncounterUnitSpawn;
		this.RefreshWorldArea();
		if (this.ContenderCollectionChange != null)
		{
			this.ContenderCollectionChange(this, new ContenderCollectionChangeEventArgs(ContenderCollectionChangeAction.Add, this, contender));
		}
	}

	/// <summary>
	/// A contender ready for battle takes its units to their deployment positions.
	/// </summary>
	public void SetContenderState(GameEntityGUID contenderGUID, ContenderState contenderState)
	{
		Contender contender = this.Contenders.Find(match => match.GUID == contenderGUID);
		if (contender == null)
		{
			return;
		}
		contender.ContenderState = contenderState;
		if (contenderState == ContenderState.ReadyForBattle && contender.Deployment != null)
		{
			contender.SetReadyForBattle();
		}
		if (this.ContenderStateChange != null)
		{
			this.ContenderStateChange(this, new ContenderStateChangeEventArgs(contender, contenderState));
		}
	}

	public void SetContenderDeployment(GameEntityGUID contenderGUID, Deployment deployment)
	{
		Contender contender = this.Contenders.Find(match => match.GUID == contenderGUID);
		if (contender == null)
		{
			return;
		}
		contender.Deployment = deployment;
		this.RefreshWorldArea();
		if (this.ContenderDeploymentChange != null)
		{
			this.ContenderDeploymentChange(this, new ContenderDeploymentChangeEventArgs(contender, deployment));
		}
	}

	public void SetDeployementPhaseTime(double endTime, double duration)
	{
		this.DeployementPhaseTime = new Encounter.PhaseTime(endTime, duration);
		if (this.DeployementPhaseTimeChanged != null)
		{
			this.DeployementPhaseTimeChanged(this, new DeployementPhaseTimeChangedEventArgs(this.DeployementPhaseTime));
		}
	}

	/// <summary>
	/// The contenders are snapshot when the battle is set up (its setup panel shows them), starts and reports; once it
	/// has ended the units take back what the battle sealed on them. The contenders' empires are told of the change
	/// (EventEncounterStateChange, the battle notifications).
	/// </summary>
	public void SetEncounterState(EncounterState encounterState)
	{
		this.EncounterState = encounterState;
		if (encounterState == EncounterState.Setup || encounterState == EncounterState.BattleIsInProgress || encounterState == EncounterState.BattleIsReporting)
		{
			this.TakeSnapShots();
		}
		if (encounterState == EncounterState.BattleHasEnded)
		{
			for (int index = 0; index < this.Contenders.Count; index++)
			{
				List<EncounterUnit> encounterUnits = this.Contenders[index].EncounterUnits;
				for (int unitIndex = 0; encounterUnits != null && unitIndex < encounterUnits.Count; unitIndex++)
				{
					if (encounterUnits[unitIndex].UnitDuplicatedSimulationObject != null)
					{
						encounterUnits[unitIndex].ApplyBattleSimulationModification();
					}
				}
			}
		}
		EncounterStateChangeEventArgs eventArgs = new EncounterStateChangeEventArgs(this, encounterState);
		if (this.EncounterStateChange != null)
		{
			this.EncounterStateChange(this, eventArgs);
		}
		Cyrotor.Unity.Event.IEventService eventService = Services.GetService<Cyrotor.Unity.Event.IEventService>();
		foreach (Empire empire in (eventService == null) ? new Empire[0] : this.VisibilityEmpires.ToArray())
		{
			eventService.Notify(new EventEncounterStateChange(empire, eventArgs));
		}
	}

	public void SetSetupPhaseTime(double endTime, double duration)
	{
		this.SetupPhaseTime = new Encounter.PhaseTime(endTime, duration);
	}

	public void StartTargetingPhase(RoundReport report, double endTime, double duration)
	{
		this.TargetingPhaseTime = new Encounter.PhaseTime(endTime, duration);
		this.AnalyseRoundReport(report);
		if (this.TargetingPhaseStart != null)
		{
			this.TargetingPhaseStart(this, new TargetingPhaseStartEventArgs(this, report, endTime));
		}
	}

	public void UpdateRound(RoundReport report)
	{
		this.AnalyseRoundReport(report);
		this.TakeSnapShots();
		if (this.RoundUpdate != null)
		{
			this.RoundUpdate(this, new RoundUpdateEventArgs(this, report));
		}
	}

	public void EndRound()
	{
		for (int index = 0; index < this.Contenders.Count; index++)
		{
			this.Contenders[index].OnRoundEnd();
		}
		if (this.RoundEnd != null)
		{
			this.RoundEnd(this, EventArgs.Empty);
		}
	}

	private static bool IsStanding(Contender contender)
	{
		if (contender.ContenderState == ContenderState.Defeated)
		{
			return false;
		}
		return contender.ContenderState == ContenderState.Survived || (contender.EncounterUnits != null && contender.EncounterUnits.Any(encounterUnit => (encounterUnit.UnitDuplicatedSimulationObject ?? encounterUnit.Unit.SimulationObject).GetPropertyValue(SimulationProperties.Health) > 0f));
	}

	/// <summary>
	/// Sets the phase and round of the report and replays each contender's part on it.
	/// </summary>
	private void AnalyseRoundReport(RoundReport report)
	{
		this.BattleRoundIndex = report.RoundIndex;
		if (report.PhaseIndex >= 0)
		{
			this.BattlePhaseIndex = report.PhaseIndex;
			IDatabase<BattleSequence> battleSequences = Databases.GetDatabase<BattleSequence>(false);
			BattleSequence battleSequence;
			if (battleSequences != null && battleSequences.TryGetValue(Encounter.DefaultBattleSequenceName, out battleSequence) && report.PhaseIndex < battleSequence.BattlePhases.Length)
			{
				this.BattlePhase = battleSequence.BattlePhases[report.PhaseIndex];
			}
		}
		foreach (RoundContenderReport roundContenderReport in report.RoundContenderReports)
		{
			Contender contender = this.Contenders.Find(match => match.GUID == roundContenderReport.ContenderGUID);
			if (contender != null)
			{
				contender.AnalyseRoundReport(report.RoundIndex, roundContenderReport);
			}
		}
	}

	private void Contender_BattleActionStateChange(object sender, BattleActionStateChangeEventArgs e)
	{
		if (this.BattleActionStateChange != null)
		{
			this.BattleActionStateChange(this, e);
		}
	}

	private void Contender_EncounterUnitSpawn(object sender, EncounterUnitSpawnEventArgs e)
	{
		if (this.EncounterUnitSpawn != null)
		{
			this.EncounterUnitSpawn(this, e);
		}
	}

	private byte GetGroupOfEmpire(Empire empire)
	{
		Contender own = this.Contenders.Find(contender => contender.Empire == empire);
		return (own != null) ? own.Group : byte.MaxValue;
	}

	private void RefreshWorldArea()
	{
		List<WorldPosition> worldPositions = new List<WorldPosition>();
		for (int index = 0; index < this.Contenders.Count; index++)
		{
			Contender contender = this.Contenders[index];
			if (contender.Deployment != null && contender.Deployment.DeploymentArea != null)
			{
				worldPositions.AddRange(contender.Deployment.DeploymentArea.GetWorldPositions());
			}
			else if (contender.WorldPositionable != null)
			{
				worldPositions.Add(contender.WorldPosition);
			}
		}
		this.WorldArea = new WorldArea(worldPositions.Distinct());
		this.VisibilityDirty = true;
	}

	private void TakeSnapShots()
	{
		for (int index = 0; index < this.Contenders.Count; index++)
		{
			this.Contenders[index].TakeSnapShot(this);
		}
	}

	/// <summary>
	/// When a timed phase ends and how long it lasts, in game time.
	/// </summary>
	public class PhaseTime
	{
		public PhaseTime(double endTime, double duration)
		{
			this.EndTime = endTime;
			this.Duration = duration;
		}

		public double Duration { get; private set; }

		public double EndTime { get; private set; }
	}
}
