/*
 * Wraps one unit for the length of a battle: its board position, line-of-sight flags, the kinds of
 * target it may pick, and a duplicate of its simulation object on which each round's report is
 * replayed. The constructor works out the target flags from the unit's abilities and body
 * definition, builds the duplicate, and takes a first snapshot from it. Each round,
 * AnalyseRoundReport moves the current actions into the last-round list and applies the report's
 * instructions to the duplicate; OnRoundEnd then takes a new snapshot. At battle end,
 * ApplyBattleSimulationModification copies sealed properties back to the real Unit and drops the
 * duplicate, so later snapshots read the Unit's own simulation object.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Simulation;
using Cyrotor.Unity.Simulation.Advanced;
using Cyrotor.Unity.Xml;
using UnityEngine;

public class EncounterUnit: IDisposable, ILineOfSightEntity, IWorldPositionable
{
    /// <summary>
    /// Each value is a distinct bit, so flags combine with OR; for example, Enemy | Position is 6.
    /// </summary>
    [Flags]
    public enum TargetType
    {
        Ally = 1,

        Enemy = 2,

        Position = 4,
    }

    /// <summary>
    /// Holds only the effects of the most recently analysed round, because AnalyseRoundReport
    /// clears it before refilling it.
    /// </summary>
    private readonly List<ActiveBattleEffect> activeBattleEffects = new List<ActiveBattleEffect>();

    private readonly List<ActiveBattleAction> activeBattleActions = new List<ActiveBattleAction>();

    /// <summary>
    /// Holds the actions of the round before the latest one, copied from activeBattleActions just
    /// before that list is cleared.
    /// </summary>
    private readonly List<ActiveBattleAction> lastActiveBattleActions = new List<ActiveBattleAction>();

    public EncounterUnit(
        Unit unit,
        Contender contender,
        int visionRange,
        int visionHeight)
    {
        // Unit must be set before InitAvailableTargets and the duplication below, which both read
        // it.
        this.Unit = unit;
        this.Contender = contender;
        this.LineOfSightVisionRange = visionRange;
        this.LineOfSightVisionHeight = visionHeight;
        // Starts dirty, the same flag that moves, teleports and spawns set later.
        this.LineOfSightDirty = true;
        this.LineOfSightActive = true;
        this.InitialPosition = WorldPosition.Invalid;
        this.SimulationDescriptorDatabase = Databases.GetDatabase<SimulationDescriptor>(false);

        this.InitAvailableTargets();
        this.Strategy = this.Contender.Strategy;
        this.InitUnitDuplicatedSimulationObject(unit);

        // Taken after the duplicate exists, so the first snapshot reads values from the copy and
        // not from the real unit.
        this.UnitCurrentSnapshot = this.CreateUnitSnapShot();
    }

    public event EventHandler<BattleTargetingStrategyChangeEventArgs> BattleTargetingStrategyChange;

    public event EventHandler<EncounterUnitSpawnEventArgs> EncounterUnitSpawn;

    public event EventHandler<EncounterUnitTargetingIntentionChangedEventArgs> TargetingIntentionChanged;

    ~EncounterUnit()
    {
        // Dispose(bool) does the same clearing whatever the flag, so the finalizer path resets the
        // same fields as Dispose().
        this.Dispose(false);
    }

    public ReadOnlyCollection<ActiveBattleEffect> ActiveBattleEffects
    {
        // AsReadOnly wraps the live list, so a view taken earlier shows the contents after the
        // next round is analysed.
        get { return this.activeBattleEffects.AsReadOnly(); }
    }

    public ReadOnlyCollection<ActiveBattleAction> ActiveBattleActions
    {
        get { return this.activeBattleActions.AsReadOnly(); }
    }

    public TargetType AvailableTargetFlags { get; private set; }

    public Contender Contender { get; private set; }

    public Empire Empire
    {
        get { return this.Contender.Empire; }
    }

    public bool IsOnBattlefield { get; set; }

    /// <summary>
    /// Where the unit already stands on the battlefield when its battle unit is built; Invalid when it has to walk
    /// to its deployment slot.
    /// </summary>
    public WorldPosition InitialPosition { get; set; }

    /// <summary>
    /// True for a unit that comes back to the battlefield after retreating.
    /// </summary>
    public bool WasRetreating { get; set; }

    public ReadOnlyCollection<ActiveBattleAction> LastActiveBattleActions
    {
        get { return this.lastActiveBattleActions.AsReadOnly(); }
    }

    public bool LineOfSightActive { get; set; }

    public LineOfSightData LineOfSightData { get; set; }

    public bool LineOfSightDirty { get; set; }

    public int LineOfSightVisionRange { get; private set; }

    public int LineOfSightVisionHeight { get; private set; }

    public StaticString Strategy { get; private set; }

    public WorldPosition TargetedPosition { get; private set; }

    public Unit Unit { get; private set; }

    public UnitSnapShot UnitCurrentSnapshot { get; private set; }

    public SimulationObject UnitDuplicatedSimulationObject { get; private set; }

    public WorldPosition WorldPosition { get; set; }

    [DatabaseAttribute]
    private IDatabase<SimulationDescriptor> SimulationDescriptorDatabase { get; set; }

    /// <summary>
    /// Replays one round on this unit: simulation instructions change properties and descriptors on
    /// the duplicate, and the others update position, spawn state, effects, actions and target.
    /// Instructions are applied in report order, so a later property change to the same name
    /// overwrites an earlier one.
    /// </summary>
    public void AnalyseRoundReport(int roundIndex, RoundUnitReport roundUnitReport)
    {
        if (roundUnitReport == null)
        {
            throw new ArgumentNullException("roundUnitReport");
        }

        // The copy must come before the clear below; in the other order LastActiveBattleActions
        // would always be empty.
        this.lastActiveBattleActions.Clear();
        this.lastActiveBattleActions.AddRange(this.activeBattleActions);

        this.activeBattleEffects.Clear();
        this.activeBattleActions.Clear();
        for (int i = 0; i < roundUnitReport.Instructions.Count; i++)
        {
            var instruction = roundUnitReport.Instructions[i];
            if (instruction is IReportSimulationInstruction)
            {
                var simulationPropertyChangeInstruction = instruction as SimulationPropertyChangeInstruction;
                if (simulationPropertyChangeInstruction != null)
                {
                    var simulationProperty = this.UnitDuplicatedSimulationObject.GetProperty(simulationPropertyChangeInstruction.PropertyName);
                    // Only the duplicate changes here; the real Unit sees these values only
                    // through ApplyBattleSimulationModification.
                    this.UnitDuplicatedSimulationObject.SetPropertyBaseValue(simulationPropertyChangeInstruction.PropertyName, simulationPropertyChangeInstruction.Value);
                }

                var simulationDescriptorChangeInstruction = instruction as SimulationDescriptorChangeInstruction;
                if (simulationDescriptorChangeInstruction != null)
                {
                    SimulationDescriptor simulationDescriptor;
                    // A descriptor reference missing from the database skips just this instruction
                    // and does not end the loop.
                    if (!this.SimulationDescriptorDatabase.TryGetValue( (StaticString) simulationDescriptorChangeInstruction.DescriptorReference, out simulationDescriptor))
                    {
                        continue;
                    }

                    // Actions other than Add and Remove leave the duplicate unchanged.
                    switch (simulationDescriptorChangeInstruction.InstructionAction)
                    {
                        case SimulationDescriptorChangeInstruction.Action.Add:
                            this.UnitDuplicatedSimulationObject.AddDescriptor(simulationDescriptor);
                            break;
                        case SimulationDescriptorChangeInstruction.Action.Remove:
                            this.UnitDuplicatedSimulationObject.RemoveDescriptor(simulationDescriptor);
                            break;
                        default:
                            break;
                    }
                }
            }
            else
            {
                var unitActionMoveInstruction = instruction as UnitActionMoveInstruction;
                if (unitActionMoveInstruction != null)
                {
                    // Only the last path element is used, so the unit jumps straight to the end; a
                    // path of three cells places it at Path[2]. The path must hold at least one
                    // position.
                    this.WorldPosition = unitActionMoveInstruction.Path[unitActionMoveInstruction.Path.Length - 1];
                    this.LineOfSightDirty = true;
                }
                else
                {
                    var unitActionTeleportInstruction = instruction as UnitActionTeleportInstruction;
                    if (unitActionTeleportInstruction != null)
                    {
                        this.WorldPosition = unitActionTeleportInstruction.Path[unitActionTeleportInstruction.Path.Length - 1];
                        this.LineOfSightDirty = true;
                    }
                    else
                    {
                        var unitSpawnInstruction = instruction as UnitSpawnInstruction;
                        if (unitSpawnInstruction != null)
                        {
                            // Besides placing the unit, this raises EncounterUnitSpawn while the
                            // report is still being read.
                            this.SpawnUnit(unitSpawnInstruction.SpawnPosition);
                        }
                        else
                        {
                            //handling of battle effects
                            var instr = instruction as BattleEffectUpdateInstruction;
                            if (instr != null)
                            {
                                // Effects build up in report order and last until the next call
                                // clears them.
                                this.activeBattleEffects.Add( new ActiveBattleEffect( instr ) );
                            }

                            else
                            {
                                //handling of battle action
                                var btlActionInstr = instruction as BattleActionUpdateInstruction;
                                if (btlActionInstr != null)
                                {
                                    this.activeBattleActions.Add( new ActiveBattleAction( btlActionInstr ));
                                }

                                else 
                                {
                                    var unitTargetChangeInstruction = instruction as UnitTargetChangeInstruction;
                                    if (unitTargetChangeInstruction != null)
                                    {
                                        // If the report has no target change, TargetedPosition
                                        // keeps the value set in an earlier round.
                                        this.TargetedPosition = unitTargetChangeInstruction.TargetPosition;
                                    }
                                }
                                
                            }
               
                        }
                    }
                }
            }
        }

        // One refresh after all changes lets derived values be recomputed once from the final base
        // values.
        this.UnitDuplicatedSimulationObject.Refresh();
    }

    /// <summary>
    /// Copies back only properties whose descriptor is sealed; the others stay battle-local and are
    /// lost when the duplicate is disposed.
    /// </summary>
    public void ApplyBattleSimulationModification()
    {
        // Apply back the simulation local properties modifications.
        if (this.UnitDuplicatedSimulationObject != null)
        {
            for (int i = 0; i < this.UnitDuplicatedSimulationObject.Properties.Count; i++)
            {
                // The loop is bounded by Count and skips null entries, so only the used, non-empty
                // slots of Data are read.
                SimulationProperty simulationProperty = this.UnitDuplicatedSimulationObject.Properties.Data[i];
                if (simulationProperty != null && simulationProperty.PropertyDescriptor.IsSealed)
                {
                    this.Unit.SetPropertyBaseValue(simulationProperty.Name, simulationProperty.Value);
                }
            }
        }
        // Refreshes the real unit after its base values change, so its derived values reflect the
        // battle's results.
        this.Unit.Refresh(false);
        this.UnitDuplicatedSimulationObject.Dispose();
        // From here on CreateUnitSnapShot falls back to Unit.SimulationObject.
        this.UnitDuplicatedSimulationObject = null;
    }

    public void Dispose()
    {
        this.Dispose(true);
    }

    public UnitTargetingIntention GetTargetingIntention()
    {
        // After Dispose the Contender is null, so this returns null and does not throw.
        return this.Contender != null ? this.Contender.GetTargetingInstructionByUnit(this.Unit.GUID) : null;
    }

    /// <summary>
    /// Ally means the same empire, even for a different contender. With flags Position | Enemy (6),
    /// an ally gives 6 &amp; 1 = 0 (false) and an enemy gives 6 &amp; 2 = 2 (true).
    /// </summary>
    public bool IsUnitValidAsTarget(EncounterUnit unit)
    {
        if (unit.Contender.Empire == this.Contender.Empire)
        {
            return (this.AvailableTargetFlags & TargetType.Ally) > 0;
        }
        return (this.AvailableTargetFlags & TargetType.Enemy) > 0;
    }

    /// <summary>
    /// Builds a new snapshot from the duplicate while it exists, or from the real unit's simulation
    /// object afterwards. Design, rank and abilities are always read from the real Unit.
    /// </summary>
    public UnitSnapShot CreateUnitSnapShot()
    {
        UnitSnapShot snapshot = new UnitSnapShot();
        SimulationObject simulationObject = this.UnitDuplicatedSimulationObject;
        if (simulationObject == null)
        {
            simulationObject = this.Unit.SimulationObject;
        }
        snapshot.UnitGUID = this.Unit.GUID;
        snapshot.UnitDesignDefinitionName = this.Unit.UnitDesign.Name;
        snapshot.UnitDesignModel = this.Unit.UnitDesign.Model;
        snapshot.UnitDesignModelRevision = this.Unit.UnitDesign.ModelRevision;
        // Stays -1 when the unit has no garrison.
        snapshot.EmpireIndex = -1;
        if (this.Unit.Garrison != null)
        {
            snapshot.EmpireIndex = this.Unit.Garrison.Empire.Index;
        }
        // A unit counts as a reinforcement if it has no valid position but is still alive.
        // Otherwise, if the contender has a deployment, it counts as one when its GUID is absent
        // from that list. For example, a placed unit missing from UnitDeployment is a
        // reinforcement.
        snapshot.IsReinforcement = (!this.WorldPosition.IsValid && simulationObject.GetPropertyValue(SimulationProperties.Health) > 0f);
        if (!snapshot.IsReinforcement && this.Contender.Deployment != null)
        {
            snapshot.IsReinforcement = !Array.Exists<UnitDeployment>(this.Contender.Deployment.UnitDeployment, (UnitDeployment deployment) => deployment != null && deployment.UnitGUID == this.Unit.GUID);
        }
        // Each snapshot gets its own dictionary, so replacing UnitCurrentSnapshot never changes an
        // older snapshot's values.
        snapshot.Properties = new Dictionary<StaticString, float>();
        for (int i = 0; i < simulationObject.Properties.Count; i++)
        {
            StaticString simulationPropertyName = simulationObject.Properties.Data[i].Name;
            float propertyValue = simulationObject.GetPropertyValue(simulationPropertyName);
            snapshot.Properties.Add(simulationPropertyName, propertyValue);
        }
        snapshot.RankName = this.Unit.CurrentUnitRank.Name;
        // The level comes from the real Unit, not the duplicate, and the cast truncates, so 2.7
        // becomes 2.
        snapshot.RankLevel = (int)this.Unit.GetPropertyValue(this.Unit.CurrentUnitRank.LevelPropertyName);

        snapshot.ValidUnitAbilitiesReferences = this.Unit.GetAbilities();

        return snapshot;
    }

    public void OnRoundEnd()
    {
        // Call after AnalyseRoundReport, so the snapshot reflects that round's refreshed
        // duplicate.
        this.UnitCurrentSnapshot = this.CreateUnitSnapShot();
    }

    public void OnTargetingIntentionChanged(UnitTargetingIntention intention)
    {
        if (this.TargetingIntentionChanged != null)
        {
            this.TargetingIntentionChanged(this, new EncounterUnitTargetingIntentionChangedEventArgs(this, intention));
        }
    }

    /// <summary>
    /// A null or empty strategy throws before any state changes. Otherwise the strategy is stored
    /// even if the database does not know it.
    /// </summary>
    public void ReportStrategyChange(StaticString strategy, BattleTargetingStrategyChangeEventArgs.State strategyState)
    {
        if (StaticString.IsNullOrEmpty(strategy))
        {
            throw new ArgumentNullException("strategy");
        }
        this.Strategy = strategy;
        IDatabase<BattleTargetingStrategy> database = Databases.GetDatabase<BattleTargetingStrategy>(false);
        BattleTargetingStrategy battleTargetingStrategy;
        // The unit's targeting instruction is cleared only when the strategy is found and its
        // definition asks for cancellation on selection.
        if (database.TryGetValue(strategy, out battleTargetingStrategy) && battleTargetingStrategy.CancelTargetingIntentionOnSelection)
        {
            this.Contender.SetTargetingInstructionForUnit(this.Unit.GUID, null);
        }
        // The event is raised in every non-throwing case, after the intention may have been
        // cleared.
        if (this.BattleTargetingStrategyChange != null)
        {
            this.BattleTargetingStrategyChange(this, new BattleTargetingStrategyChangeEventArgs(this.Contender, strategy, strategyState));
        }
    }

    public void SpawnUnit(WorldPosition position)
    {
        this.WorldPosition = position;
        this.LineOfSightDirty = true;
        // Moves and teleports leave this flag unchanged; only a spawn sets it here.
        this.IsOnBattlefield = true;
        if (this.EncounterUnitSpawn != null)
        {
            this.EncounterUnitSpawn(this, new EncounterUnitSpawnEventArgs(this));
        }
    }

    /// <summary>
    /// Drops references and empties the lists but leaves UnitDuplicatedSimulationObject alone; only
    /// ApplyBattleSimulationModification disposes that.
    /// </summary>
    protected virtual void Dispose(bool disposing)
    {
        if (disposing)
        {
            // dispose managed state (managed objects).
        }
        this.Contender = null;
        this.activeBattleActions.Clear();
        this.activeBattleEffects.Clear();
        this.lastActiveBattleActions.Clear();
        this.LineOfSightActive = false;
        this.LineOfSightData = null;
        this.LineOfSightDirty = false;
        this.SimulationDescriptorDatabase = null;
        this.Unit = null;
    }

    /// <summary>
    /// Always grants Position. It then gathers battle-action references from each ability, both its
    /// base list and the entry for its current level, adds the body's own list, and sets Enemy for
    /// Attack actions and Ally for Support actions. A unit with one attack and one support ends
    /// with flags 7.
    /// </summary>
    private void InitAvailableTargets()
    {
        // All unit have move to position capacity.
        this.AvailableTargetFlags |= TargetType.Position;

        IDatabase<UnitBodyDefinition> unitBodyDefinitionDatabase = Databases.GetDatabase<UnitBodyDefinition>(false);
        UnitBodyDefinition unitBodyDefinition;
        if (!unitBodyDefinitionDatabase.TryGetValue((StaticString)this.Unit.UnitDesign.UnitBodyDefinitionReference, out unitBodyDefinition))
        {
            // With no body definition, abilities are not examined and the flags stay Position
            // only.
            return;
        }

        List<XmlNamedReference> validBattleActions = new List<XmlNamedReference>();

        // Aggregate the valid list of reference from the unitAbility based on the unit current ability.
        UnitAbilityReference[] unitAbilities = this.Unit.GetAbilities();
        IDatabase<UnitAbility> unitAbilityDatabase = Databases.GetDatabase<UnitAbility>(false);
        for (int i = 0; i < unitAbilities.Length; i++)
        {
            UnitAbility ability = null;
            int level = unitAbilities[i].Level;

            if (unitAbilityDatabase.TryGetValue(unitAbilities[i].Name, out ability))
            {
                if (ability.BattleActionUnitReferences != null)
                {
                    validBattleActions.AddRange(ability.BattleActionUnitReferences);
                }

                // A level outside the AbilityLevels array is skipped; for example, level 2 on an
                // ability with two levels adds nothing.
                if (level >= 0 && level < ability.AbilityLevels.Length)
                {
                    if (ability.AbilityLevels[level].BattleActionUnitReferences != null)
                    {
                        validBattleActions.AddRange(ability.AbilityLevels[level].BattleActionUnitReferences);
                    }
                }
            }
        }

        // Without body battle parameters, the references already gathered from abilities are
        // discarded, and the flags stay Position only.
        if (unitBodyDefinition.UnitBodyBattleParameters == null)
        {
            return;
        }

        validBattleActions.AddRange(unitBodyDefinition.UnitBodyBattleParameters.BattleActionUnitReferences);
        if (validBattleActions.Count <= 0)
        {
            return;
        }

        IDatabase<BattleAction> battleActionDatabase = Databases.GetDatabase<BattleAction>(false);
        for (int j = 0; j < validBattleActions.Count; j++)
        {
            BattleAction battleAction;
            XmlNamedReference battleActionReference = validBattleActions[j];
            // Unknown references are skipped. Actions that are not BattleActionUnit, or whose type
            // is neither Attack nor Support, add no flag.
            if (!battleActionDatabase.TryGetValue((StaticString) battleActionReference, out battleAction))
            {
                continue;
            }

            BattleActionUnit battleActionUnit = battleAction as BattleActionUnit;
            if (battleActionUnit != null)
            {
                if (battleActionUnit.Type == BattleActionUnit.ActionType.Attack)
                {
                    this.AvailableTargetFlags |= TargetType.Enemy;
                }
                else if (battleActionUnit.Type == BattleActionUnit.ActionType.Support)
                {
                    this.AvailableTargetFlags |= TargetType.Ally;
                }
            }
        }
    }

    /// <summary>
    /// Duplicates the unit's simulation object under the unit's name, adds the unit's
    /// movement-capacity descriptors to the copy, and adds the ClassBattleUnit descriptor when the
    /// database has it.
    /// </summary>
    private void InitUnitDuplicatedSimulationObject(Unit unit)
    {
        this.UnitDuplicatedSimulationObject = unit.SimulationObject.DuplicateFlat(unit.Name);

        IEnumerable<SimulationDescriptor> simulationDescriptors = unit.GetDescriptorsFromType(PathfindingContext.MovementCapacityDescriptorType);
        if(simulationDescriptors != null)
        {
            foreach (SimulationDescriptor simulationDescriptor in simulationDescriptors)
            {
                UnitDuplicatedSimulationObject.AddDescriptor(simulationDescriptor);
            }
        }

        SimulationDescriptor classBattleUnitSimulationDescriptor;
        IDatabase<SimulationDescriptor> database = Databases.GetDatabase<SimulationDescriptor>(false);
        // If ClassBattleUnit is missing from the database, the copy is built without it and no
        // error is raised.
        if (database.TryGetValue((StaticString)"ClassBattleUnit", out classBattleUnitSimulationDescriptor))
        {
            // Force the unit duplicated simulation object to be identified as a unit.
            this.UnitDuplicatedSimulationObject.AddDescriptor(classBattleUnitSimulationDescriptor);
        }

        // Refreshes once, after all descriptors are added, so the copy's values reflect all of
        // them before the first snapshot reads it.
        this.UnitDuplicatedSimulationObject.Refresh();
    }
}
