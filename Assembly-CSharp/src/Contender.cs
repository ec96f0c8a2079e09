/*
 * Represents one side of an encounter. The constructor resolves the game entity by GUID, marks its
 * garrison as taking part in the encounter, collects the targeting strategy names and picks the
 * current one, and wraps each garrison unit in an EncounterUnit whose spawn events are relayed
 * through this object. During battle, AnalyseRoundReport applies a round report in two passes:
 * contender-level instructions first, then per-unit reports, raising change events as it goes.
 * Deployment must be assigned before SetReadyForBattle, and TakeSnapShot appends one record per
 * call. Dispose unhooks and disposes the units and releases the garrison from the encounter.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using UnityEngine;

public class Contender : IDisposable, IVisibilityArea
{
    [field: NonSerialized]
    public event EventHandler<BattleActionStateChangeEventArgs> BattleActionStateChange;

    [field: NonSerialized]
    public event EventHandler<BattleTargetingStrategyChangeEventArgs> BattleTargetingStrategyChange;

    [field: NonSerialized]
    public event EventHandler<BattleReinforcementPriorityChangeEventArgs> BattleReinforcementPriorityChange;

    [field: NonSerialized]
    public event EventHandler<EncounterUnitSpawnEventArgs> EncounterUnitSpawn;

    /// <summary>
    /// The handler is kept in a field so that Dispose can remove the same delegate instance it
    /// added to each unit.
    /// </summary>
    protected EventHandler<EncounterUnitSpawnEventArgs> encounterUnitSpawnEventHandler = null;

    private Encounter encounter;

    /// <summary>
    /// Maps each battle action name to the last state reported for it; an entry is created the
    /// first time that name is reported.
    /// </summary>
    private readonly Dictionary<StaticString, BattleAction.State> battleActionStates = new Dictionary<StaticString, BattleAction.State>();

    public List<StaticString> BattleTargetingStrategy
    {
        get;
        private set;
    }

    public ContenderState ContenderState { get; set; }

    public ContenderEncounterOptionChoice ContenderEncounterOptionChoice
    {
        get;
        set;
    }

    public Deployment Deployment { get; set; }

    public ContenderTargetingIntentions TargetingInstructions { get; private set; }

    private List<ContenderSnapShot> contenderSnapShots;

    public List<ContenderSnapShot> ContenderSnapShots { get { return this.contenderSnapShots; } }

    public Empire Empire { get; private set; }

    /// <summary>
    /// True in both the running and the waiting-for-next-round states, so a contender that has
    /// finished its part of a round still counts as in the round.
    /// </summary>
    public bool IsInARound { get { return ContenderState == ContenderState.RoundInProgress || ContenderState == ContenderState.ReadyForNextRound; } }

    /// <summary>
    /// An abstaining contender stands in the encounter but deploys and fights nothing.
    /// </summary>
    public bool IsParticipating { get { return this.ContenderEncounterOptionChoice != ContenderEncounterOptionChoice.Abstaining; } }

    public bool IsRetreating { get { return this.ContenderEncounterOptionChoice == ContenderEncounterOptionChoice.Retreat; } }

    public List<EncounterUnit> EncounterUnits { get; private set; }

    public IGarrison Garrison { get; private set; }

    public GameEntityGUID GUID { get; private set; }

    public byte Group { get; private set; }

    public StaticString ReinforcementPriorityUnitBodyDefinitionReference { get; private set; }

    public StaticString Strategy { get; private set; }

    public bool VisibilityDirty
    {
        get;
        set;
    }

    /// <summary>
    /// A lazy iterator that is re-evaluated on each enumeration. It yields every position of the
    /// encounter area while the battle is active, and nothing once the encounter is cleared by
    /// Dispose, has ended or has no state.
    /// </summary>
    public IEnumerable<WorldPosition> VisibleWorldPositions
    {
        get
        {
            if (this.encounter == null)
            {
                yield break;
            }
            if (this.encounter.EncounterState == EncounterState.BattleHasEnded ||
                this.encounter.EncounterState == EncounterState.Invalid)
            {
                yield break;
            }
            for (int i = 0; i < this.encounter.WorldArea.Size; i++)
            {
                yield return this.encounter.WorldArea.WorldPositions[i];
            }
        }
    }

    /// <summary>
    /// Undefined until a Deployment is assigned; after that it follows the deployment area's
    /// forward direction.
    /// </summary>
    public WorldOrientation WorldOrientation
    {
        get
        {
            if (this.Deployment == null)
            {
                return WorldOrientation.Undefined;
            }
            return this.Deployment.DeploymentArea.Forward;
        }
    }

    public WorldPosition WorldPosition
    {
        get
        {
            return this.WorldPositionable.WorldPosition;
        }
    }

    public IWorldPositionable WorldPositionable { get; private set; }

    public Contender(GameEntityGUID guid, byte group, Encounter encounter)
    {
        this.GUID = guid;
        this.Group = group;
        this.encounter = encounter;

        var gameService = Services.GetService<IGameService>();
        var gameEntityRepositoryService = gameService.Game.Services.GetService<IGameEntityRepositoryService>();
        IGameEntity gameEntity = null;
        if (gameEntityRepositoryService.TryGetValue(guid, out gameEntity) == false)
        {
            throw new InvalidOperationException("Invalid game guid.");
        }

        // The rest of the constructor reads Empire and Units from Garrison, so the GUID must
        // resolve to an IGarrison.
        if (gameEntity is IGarrison)
        {
            this.Garrison = gameEntity as IGarrison;

            // Set the IGarrison has being in an encounter.
            this.Garrison.JoinEncounterAsContender(encounter);
        }

        if (gameEntity is IWorldPositionable)
        {
            this.WorldPositionable = gameEntity as IWorldPositionable;
        }

        this.Empire = this.Garrison.Empire;

        // Every strategy name is added in database order, and the first one flagged as default
        // becomes the current Strategy. For example, [A, B(default), C(default)] gives the list
        // [A, B, C] and Strategy B. If none is flagged, the first entry is used. With an empty
        // database both the list and Strategy stay empty.
        this.BattleTargetingStrategy = new List<StaticString>();
        var database = Databases.GetDatabase<BattleTargetingStrategy>(false);
        var values = database.GetValues();
        if (values.Length > 0)
        {
            bool defaultStrategyFound = false;
            foreach (var setting in values)
            {
                if (setting.IsDefaultStrategy)
                {
                    if (defaultStrategyFound == false)
                    {
                        this.Strategy = setting.Name;
                        defaultStrategyFound = true;
                    }
                }
                this.BattleTargetingStrategy.Add(setting.Name);
            }

            if (defaultStrategyFound == false)
            {
                this.Strategy = values[0].Name;
            }
        }

        this.EncounterUnits = new List<EncounterUnit>();
        foreach (var unit in this.Garrison.Units)
        {
            // Vision range and height are rounded to the nearest integer; Mathf.RoundToInt sends
            // halves to the even integer, so 2.5 becomes 2 and 3.5 becomes 4.
            this.EncounterUnits.Add(new EncounterUnit(unit, this, Mathf.RoundToInt(unit.GetPropertyValue(SimulationProperties.VisionRange)), Mathf.RoundToInt(unit.GetPropertyValue(SimulationProperties.VisionHeight))));
        }

        this.encounterUnitSpawnEventHandler = new EventHandler<EncounterUnitSpawnEventArgs>(EncounterUnit_EncounterUnitSpawn);
        foreach (EncounterUnit encounterUnit in this.EncounterUnits)
        {
            encounterUnit.EncounterUnitSpawn += this.encounterUnitSpawnEventHandler;
        }

        // Starts dirty so the first visibility pass picks up this contender.
        this.VisibilityDirty = true;

        this.TargetingInstructions = new ContenderTargetingIntentions();

        this.contenderSnapShots = new List<ContenderSnapShot>();
    }

    /// <summary>
    /// The finalizer calls Dispose(false), which leaves the units and the garrison untouched, so
    /// they are only released when Dispose is called.
    /// </summary>
    ~Contender()
    {
        this.Dispose(false);
    }

    /// <summary>
    /// Only this entry point checks for a null report. Contender instructions are applied before
    /// the unit reports are read.
    /// </summary>
    public void AnalyseRoundReport(int roundIndex, RoundContenderReport roundContenderReport)
    {
        if (roundContenderReport == null)
        {
            throw new ArgumentNullException("roundContenderReport");
        }

        this.AnalyseContenderRoundReport(roundIndex, roundContenderReport);
        this.AnalyseUnitRoundReport(roundIndex, roundContenderReport);
    }

    /// <summary>
    /// Instructions apply in list order, so later ones overwrite earlier ones. With two strategy
    /// changes in one report, the second becomes Strategy and two Applied events fire.
    /// </summary>
    public void AnalyseContenderRoundReport(int roundIndex, RoundContenderReport roundContenderReport)
    {
        for (int index = 0; index < roundContenderReport.Instructions.Count; index++)
        {
            IContenderReportInstruction instruction = roundContenderReport.Instructions[index];

            var strategyChangedInstruction = instruction as BattleTargetingStrategyChangeInstruction;
            if (strategyChangedInstruction != null)
            {
                // ReportStrategyChange assigns Strategy again, so this line only matters for the
                // value it passes on.
                this.Strategy = strategyChangedInstruction.StrategyName;
                this.ReportStrategyChange(this.Strategy, BattleTargetingStrategyChangeEventArgs.State.Applied);
            }

            var priorityChangedInstruction = instruction as BattleReinforcementPriorityChangeInstruction;
            if (priorityChangedInstruction != null)
            {
                // The value is stored here because ReportReinforcementPriorityChange only raises
                // the event and keeps nothing.
                this.ReinforcementPriorityUnitBodyDefinitionReference = priorityChangedInstruction.PriorityUnitBodyDefinitionReference;
                this.ReportReinforcementPriorityChange(this.ReinforcementPriorityUnitBodyDefinitionReference, BattleReinforcementPriorityChangeEventArgs.State.Applied);
            }
        }
    }

    public void AnalyseUnitRoundReport(int roundIndex, RoundContenderReport roundContenderReport)
    {
        for (int unitReportIndex = 0; unitReportIndex < roundContenderReport.RoundUnitReports.Count; unitReportIndex++)
        {
            RoundUnitReport roundUnitReport = roundContenderReport.RoundUnitReports[unitReportIndex];

            // Find the EncounterUnit related to the unit GUID in the round report
            EncounterUnit encounterUnit = this.EncounterUnits.FirstOrDefault((EncounterUnit searchUnit) => searchUnit.Unit.GUID == roundUnitReport.UnitGUID);
            // Reports for units that do not belong to this contender are skipped.
            if (encounterUnit == null)
            {
                continue;
            }

            encounterUnit.AnalyseRoundReport(roundIndex, roundUnitReport);

            // After each unit's report is analysed, every active action of that unit is reported
            // again. Its state is stored and an event fires even when the state did not change.
            for (int index = 0; index < encounterUnit.ActiveBattleActions.Count; index++)
            {
                ActiveBattleAction activeBattleAction = encounterUnit.ActiveBattleActions[index];
                this.ReportBattleAction(activeBattleAction.BattleActionName, activeBattleAction.BattleActionState);
            }
        }
    }

    public void Dispose()
    {
        this.Dispose(true);
    }

    /// <summary>
    /// Relays a unit's spawn event with this contender as the sender and the original arguments.
    /// </summary>
    public void EncounterUnit_EncounterUnitSpawn(object sender, EncounterUnitSpawnEventArgs args)
    {
        if (this.EncounterUnitSpawn != null)
        {
            this.EncounterUnitSpawn(this, args);
        }
    }

    public void OnRoundEnd()
    {
        for (int index = 0; index < this.EncounterUnits.Count; index++)
        {
            this.EncounterUnits[index].OnRoundEnd();
        }
    }

    public void ReportBattleAction(StaticString battleActionUserName, BattleAction.State state)
    {
        if (StaticString.IsNullOrEmpty(battleActionUserName))
        {
            throw new ArgumentNullException("battleActionUserName");
        }

        // The placeholder Available entry is immediately overwritten, so in effect the last
        // reported state wins.
        if (this.battleActionStates.ContainsKey(battleActionUserName) == false)
        {
            this.battleActionStates.Add(battleActionUserName, BattleAction.State.Available);
        }

        this.battleActionStates[battleActionUserName] = state;

        if (this.BattleActionStateChange != null)
        {
            this.BattleActionStateChange(this, new BattleActionStateChangeEventArgs(this, battleActionUserName, state));
        }
    }

    /// <summary>
    /// The intention is stored even when no unit has that GUID; only the first matching unit is
    /// notified.
    /// </summary>
    public void SetTargetingInstructionForUnit(GameEntityGUID unitGUID, UnitTargetingIntention intention)
    {
        this.TargetingInstructions.SetTargetingIntentionForUnit(unitGUID, intention);

        EncounterUnit encounterUnit = null;
        for (int index = 0; index < this.EncounterUnits.Count; index++)
        {
            EncounterUnit item = this.EncounterUnits[index];
            if (item.Unit.GUID == unitGUID)
            {
                encounterUnit = item;
                break;
            }
        }

        if (encounterUnit != null)
        {
            encounterUnit.OnTargetingIntentionChanged(intention);
        }
    }

    public UnitTargetingIntention GetTargetingInstructionByUnit(GameEntityGUID unitGUID)
    {
        return this.TargetingInstructions.GetTargetingIntentionByUnit(unitGUID);
    }

    /// <summary>
    /// Deployment must be set first. Each unit takes the position of its non-null deployment entry
    /// with a matching GUID, and units without one are given WorldPosition.Invalid.
    /// </summary>
    public void SetReadyForBattle()
    {
        for (int index = 0; index < this.EncounterUnits.Count; index++)
        {
            var encounterUnit = this.EncounterUnits[index];
            var unitDeployment = System.Array.Find(this.Deployment.UnitDeployment, (deployment) => deployment != null && deployment.UnitGUID == encounterUnit.Unit.GUID);
            if (unitDeployment == null)
            {
                encounterUnit.WorldPosition = WorldPosition.Invalid;
                continue;
            }
            encounterUnit.WorldPosition = unitDeployment.WorldPosition;
        }
    }

    public void ReportReinforcementPriorityChange(StaticString reinforcementPriorityUnitBodyDefinitionReference, BattleReinforcementPriorityChangeEventArgs.State state)
    {
        // Only null is rejected here, unlike the strategy and action reports, which also reject
        // empty names.
        if (null == reinforcementPriorityUnitBodyDefinitionReference)
        {
            throw new ArgumentNullException("reinforcementPriorityUnitBodyDefinitionReference");
        }

        if (this.BattleReinforcementPriorityChange != null)
        {
            this.BattleReinforcementPriorityChange(this, new BattleReinforcementPriorityChangeEventArgs(this, reinforcementPriorityUnitBodyDefinitionReference, state));
        }
    }

    /// <summary>
    /// Strategy is overwritten whatever strategyState is passed, before any listener is told.
    /// </summary>
    public void ReportStrategyChange(StaticString strategy, BattleTargetingStrategyChangeEventArgs.State strategyState)
    {
        if (StaticString.IsNullOrEmpty(strategy))
        {
            throw new ArgumentNullException("strategy");
        }

        this.Strategy = strategy;
        if (this.BattleTargetingStrategyChange != null)
        {
            this.BattleTargetingStrategyChange(this, new BattleTargetingStrategyChangeEventArgs(this, strategy, strategyState));
        }
    }

    /// <summary>
    /// Phase and round are read from the encounter argument rather than the stored one. Each call
    /// appends a new entry, and nothing shown here removes entries.
    /// </summary>
    public void TakeSnapShot(Encounter encounter)
    {
        ContenderSnapShot contenderSnapShot = new ContenderSnapShot();
        contenderSnapShot.ContenderGUID = this.GUID;
        contenderSnapShot.Phase = encounter.BattlePhaseIndex;
        contenderSnapShot.Round = encounter.BattleRoundIndex;
        contenderSnapShot.UnitSnapShots = new List<UnitSnapShot>();

        for (int index = 0; index < this.EncounterUnits.Count; index++)
        {
            EncounterUnit encounterUnit = this.EncounterUnits[index];
            contenderSnapShot.UnitSnapShots.Add(encounterUnit.CreateUnitSnapShot());
        }

        this.contenderSnapShots.Add(contenderSnapShot);
    }

    /// <summary>
    /// Throws ArgumentException on a null or empty name, and returns false for actions that have
    /// never been reported.
    /// </summary>
    public bool TryGetBattleActionUserState(StaticString battleActionUserName, out BattleAction.State state)
    {
        if (StaticString.IsNullOrEmpty(battleActionUserName))
        {
            throw new ArgumentException("Invalid battle action user name.", "battleActionUserName");
        }

        return this.battleActionStates.TryGetValue(battleActionUserName, out state);
    }

    /// <summary>
    /// Cleanup only runs when the call did not come from the finalizer. A second call finds
    /// EncounterUnits and Garrison already null and skips them.
    /// </summary>
    protected virtual void Dispose(bool disposing)
    {
        if (disposing)
        {
            // Nothing to free here.
        }

        if (disposing == false)
        {
            return;
        }

        // Clearing the encounter makes VisibleWorldPositions yield nothing from now on.
        encounter = null;

        if (this.EncounterUnits != null)
        {
            foreach (EncounterUnit unit in this.EncounterUnits)
            {
                // Each unit is unhooked before it is disposed, so a late spawn event can no longer
                // reach this contender.
                unit.EncounterUnitSpawn -= this.encounterUnitSpawnEventHandler;
                unit.Dispose();
            }
        }

        if (this.EncounterUnits != null)
        {
            this.EncounterUnits.Clear();
            this.EncounterUnits = null;
        }
        if (this.Garrison != null)
        {
            // Release the IGarrison out battle state.
            this.Garrison.JoinEncounterAsContender(null);

            this.Garrison = null;
        }
        this.WorldPositionable = null;
    }
}
