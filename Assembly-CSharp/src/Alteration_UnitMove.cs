/*
 * Drives a unit's movement trail effect by stamping pooled copies of a "UnitMoveFx" prefab into
 * the world while the unit is moving. OnAlterationAdded must run first: it reads per-child
 * settings from a throwaway template and builds the emitter pool and its particle systems.
 * HandleEvent starts or stops movement and can set an arrival deadline, and Update then cycles
 * through the pool. Each step places the next copy at the pawn barycenter and plays one particle
 * system. GetPrefabIndex picks that system from how many pawns are still alive.
 */
using System;
using System.Collections.Generic;
using Cyrotor;
using UnityEngine;

public class Alteration_UnitMove : Alteration
{
    /// <summary>
    /// Carried as the first event parameter to HandleEvent; Start turns the trail on and Stop turns
    /// it off.
    /// </summary>
    public enum Action
    {
        Start,
        Stop
    }

    /// <summary>
    /// Per-child timing read from a UnitMoveFxSettings component; entries follow the name-sorted
    /// order of the template's children.
    /// </summary>
    protected struct FxSettings
    {
        public int EmiterCount;

        public float PlayFrequence;
    }

    readonly StaticString name = new StaticString("Alteration_UnitMove");

    /// <summary>
    /// Time.time of the last emission; Update compares it to PlayFrequence to space out emissions.
    /// </summary>
    protected float lastFxPlayTime;

    /// <summary>
    /// Pool of prefab copies used round-robin so an earlier copy keeps its place while the next one
    /// is moved.
    /// </summary>
    protected GameObject[] instantiatedFxPrefab;

    /// <summary>
    /// First index is the pool copy, second is that copy's child particle systems sorted by name,
    /// matching unitMoveFxSettings.
    /// </summary>
    protected ParticleSystem[][] particuleSystem;

    /// <summary>
    /// Second index into particuleSystem and index into unitMoveFxSettings; set from GetPrefabIndex
    /// when movement starts.
    /// </summary>
    protected int currentParticuleSystemIndex;

    /// <summary>
    /// Pool copy to use on the next emission; wraps modulo emiterCount.
    /// </summary>
    protected int currentPrefabIndex;

    protected FxSettings[] unitMoveFxSettings;

    /// <summary>
    /// Largest EmiterCount among the template children, which sets the pool size.
    /// </summary>
    protected int emiterCount;

    protected Vector3 unitMoveFxPosition;

    protected Vector3 unitMoveFxDirection;

    protected bool isUnitMoving;

    /// <summary>
    /// Game.Time after which Update ends the movement; double.MinValue means no deadline, so only a
    /// Stop action ends it.
    /// </summary>
    protected double estimatedArrivalTime;

    /// <summary>
    /// Barycenter position from the previous Update, used to detect whether the unit actually moved
    /// this frame.
    /// </summary>
    protected Vector3 lastPosition;

    public override StaticString Name
    {
        get
        {
            return name;
        }
    }

    public WorldUnit WorldUnit
    {
        get; set;
    }

    public WorldBattleUnit WorldBattleUnit
    {
        get; set;
    }

    /// <summary>
    /// Reacts only to its own event name and only after OnAlterationAdded has built the pool. One
    /// parameter means a plain Start or Stop. Two parameters mean a Start with a travel TimeSpan,
    /// and a Stop in that form is ignored. Starting is refused when GetPrefabIndex returns -1 (at
    /// most one pawn alive) or an index outside the checked range. The method always returns
    /// Response.Pass, so the event continues to other handlers.
    /// </summary>
    public override Response HandleEvent(StaticString eventName, params object[] parameters)
    {
        if (eventName == Name && instantiatedFxPrefab != null && particuleSystem != null)
        {
            if (parameters.Length == 1)
            {
                Action action = (Action)(int)parameters[0];
                if (particuleSystem != null)
                {
                    if (action == Action.Start)
                    {
                        int prefabIndex = GetPrefabIndex();
                        if (prefabIndex >= 0 && prefabIndex < particuleSystem.Length)
                        {
                            UpdatePosition();
                            isUnitMoving = true;
                            // An untimed start clears any deadline left from an earlier timed
                            // start.
                            estimatedArrivalTime = double.MinValue;
                            currentParticuleSystemIndex = prefabIndex;
                        }
                    }
                    else
                    {
                        isUnitMoving = false;
                    }
                }
            }
            else if (parameters.Length == 2)
            {
                Action action = (Action)(int)parameters[0];
                if (particuleSystem != null && action == Action.Start)
                {
                    int prefabIndex = GetPrefabIndex();
                    if (prefabIndex >= 0 && prefabIndex < particuleSystem.Length)
                    {
                        // One second of slack beyond the travel time; for example, at Game.Time 10
                        // with a 3 s TimeSpan the trail stops after 14.
                        estimatedArrivalTime = Game.Time + ((TimeSpan)parameters[1]).TotalSeconds + 1.0;
                        UpdatePosition();
                        isUnitMoving = true;
                        currentParticuleSystemIndex = prefabIndex;
                    }
                }
            }
        }
        return Response.Pass;
    }

    /// <summary>
    /// Each frame while moving, emits at most once per PlayFrequence seconds and only if the
    /// barycenter moved more than 0.001 since the last frame, so a unit that stands still leaves no
    /// trail.
    /// </summary>
    public void Update()
    {
        if (instantiatedFxPrefab != null && isUnitMoving)
        {
            UpdatePosition();
            float movedDistance = Vector3.Distance(lastPosition, unitMoveFxPosition);
            if (movedDistance > 0.001f && Time.time - lastFxPlayTime > unitMoveFxSettings[currentParticuleSystemIndex].PlayFrequence)
            {
                // The copy is reparented to the world patch under its position rather than to the
                // unit, so the played effect stays where it was emitted as the unit moves on.
                WorldPatch worldPatch = positionService.GetWorldPatch(positionService.GetWorldPosition(unitMoveFxPosition));
                instantiatedFxPrefab[currentPrefabIndex].transform.parent = worldPatch.RootedTransform;
                instantiatedFxPrefab[currentPrefabIndex].transform.position = unitMoveFxPosition;
                instantiatedFxPrefab[currentPrefabIndex].transform.forward = unitMoveFxDirection;
                particuleSystem[currentPrefabIndex][currentParticuleSystemIndex].Play();
                // Round-robin over the pool: with emiterCount 3 the copies go 0, 1, 2, 0.
                currentPrefabIndex = (currentPrefabIndex + 1) % emiterCount;
                lastFxPlayTime = Time.time;
            }

            // The deadline applies only after a timed start; when it passes, movement stops even
            // without a Stop event.
            if (estimatedArrivalTime > double.MinValue && Game.Time > estimatedArrivalTime)
            {
                isUnitMoving = false;
                estimatedArrivalTime = double.MinValue;
            }

            // Taken after the emission check so that the next frame measures movement since this
            // frame.
            lastPosition = unitMoveFxPosition;
        }
    }

    /// <summary>
    /// Works with a WorldBattleUnit if one is present, otherwise with the WorldUnit. The template
    /// instance is used only to read settings and is destroyed at the end. Every pool copy is a
    /// fresh instance of the same prefab.
    /// </summary>
    public override void OnAlterationAdded()
    {
        base.OnAlterationAdded();
        WorldBattleUnit = GetComponent<WorldBattleUnit>();
        WorldUnit = GetComponent<WorldUnit>();
        if (WorldEntityMappingService != null)
        {
            instantiatedFxPrefab = null;
            GameObject fxTemplate = null;
            if (WorldBattleUnit != null)
            {
                fxTemplate = WorldEntityMappingService.Instantiate(WorldBattleUnit.Unit, "UnitMoveFx", null);
            }
            else
            {
                fxTemplate = WorldEntityMappingService.Instantiate(WorldUnit.Unit, "UnitMoveFx", null);
            }
            if (fxTemplate != null)
            {
                emiterCount = 0;
                if (fxTemplate.transform.childCount > 0)
                {
                    List<Transform> templateChildren = new List<Transform>();
                    for (int i = 0; i < fxTemplate.transform.childCount; i++)
                    {
                        templateChildren.Add(fxTemplate.transform.GetChild(i));
                    }
                    // Children are sorted by name so that settings indices and particle system
                    // indices line up across the template and every pool copy.
                    templateChildren.Sort((Transform e1, Transform e2) => e1.name.CompareTo(e2.name));
                    unitMoveFxSettings = new FxSettings[templateChildren.Count];
                    for (int j = 0; j < templateChildren.Count; j++)
                    {
                        UnitMoveFxSettings settings = templateChildren[j].GetComponent<UnitMoveFxSettings>();
                        if (settings != null)
                        {
                            unitMoveFxSettings[j].EmiterCount = settings.EmiterCount;
                            unitMoveFxSettings[j].PlayFrequence = settings.PlayFrequence;
                            // Children without a UnitMoveFxSettings component keep zeroed settings
                            // and do not affect the pool size.
                            emiterCount = Math.Max(emiterCount, settings.EmiterCount);
                        }
                    }
                }
                // With a template that has no children, emiterCount stays 0 and both arrays are
                // empty.
                instantiatedFxPrefab = new GameObject[emiterCount];
                particuleSystem = new ParticleSystem[emiterCount][];
                for (int k = 0; k < instantiatedFxPrefab.Length; k++)
                {
                    if (WorldBattleUnit != null)
                    {
                        instantiatedFxPrefab[k] = WorldEntityMappingService.Instantiate(WorldBattleUnit.Unit, "UnitMoveFx", null);
                    }
                    else
                    {
                        instantiatedFxPrefab[k] = WorldEntityMappingService.Instantiate(WorldUnit.Unit, "UnitMoveFx", null);
                    }
                    // Copies start under this unit's object with zero local rotation; Update later
                    // moves each one to a world patch when it emits.
                    instantiatedFxPrefab[k].transform.parent = base.gameObject.transform;
                    instantiatedFxPrefab[k].transform.localEulerAngles = Vector3.zero;
                    List<Transform> fxChildren = new List<Transform>();
                    for (int l = 0; l < instantiatedFxPrefab[k].transform.childCount; l++)
                    {
                        fxChildren.Add(instantiatedFxPrefab[k].transform.GetChild(l));
                    }
                    fxChildren.Sort((Transform e1, Transform e2) => e1.name.CompareTo(e2.name));
                    particuleSystem[k] = new ParticleSystem[fxChildren.Count];
                    for (int m = 0; m < instantiatedFxPrefab[k].transform.childCount; m++)
                    {
                        particuleSystem[k][m] = fxChildren[m].GetComponent<ParticleSystem>();
                    }
                }
                isUnitMoving = false;
                currentParticuleSystemIndex = 0;
                currentPrefabIndex = 0;
                lastFxPlayTime = 0f;
                estimatedArrivalTime = double.MinValue;
                unitMoveFxPosition = base.transform.position;
                unitMoveFxDirection = base.transform.forward;
                // Seeds lastPosition with the current barycenter so that the first Update does not
                // count the spawn point as movement.
                UpdatePosition();
                lastPosition = unitMoveFxPosition;
            }
            // Runs whether or not instantiation returned an object.
            DestroyObject(fxTemplate);
        }
    }

    /// <summary>
    /// Destroys the pool and nulls the array, which makes HandleEvent and Update do nothing
    /// afterwards.
    /// </summary>
    public override void OnDisable()
    {
        if (instantiatedFxPrefab != null)
        {
            for (int i = 0; i < emiterCount; i++)
            {
                Destroy(instantiatedFxPrefab[i]);
            }
        }
        instantiatedFxPrefab = null;
    }

    /// <summary>
    /// Reads position and facing from the unit's PawnBarycenterDummy. If both unit components
    /// exist, WorldUnit is read last and wins. Nothing is read until the pool exists.
    /// </summary>
    protected void UpdatePosition()
    {
        if (instantiatedFxPrefab != null && instantiatedFxPrefab.Length > currentPrefabIndex)
        {
            if (WorldBattleUnit != null)
            {
                unitMoveFxPosition = WorldBattleUnit.PawnBarycenterDummy.transform.position;
                unitMoveFxDirection = WorldBattleUnit.PawnBarycenterDummy.transform.forward;
            }
            if (WorldUnit != null)
            {
                unitMoveFxPosition = WorldUnit.PawnBarycenterDummy.transform.position;
                unitMoveFxDirection = WorldUnit.PawnBarycenterDummy.transform.forward;
            }
        }
    }

    /// <summary>
    /// Counts living pawns on both components if both are present.
    /// </summary>
    protected int GetNbPawnAlive()
    {
        int aliveCount = 0;
        if (WorldBattleUnit != null)
        {
            for (int i = 0; i < WorldBattleUnit.WorldPawns.Length; i++)
            {
                if (WorldBattleUnit.WorldPawns[i].IsAlive)
                {
                    aliveCount++;
                }
            }
        }
        if (WorldUnit != null)
        {
            for (int j = 0; j < WorldUnit.WorldPawns.Length; j++)
            {
                if (WorldUnit.WorldPawns[j].IsAlive)
                {
                    aliveCount++;
                }
            }
        }
        return aliveCount;
    }

    /// <summary>
    /// Returns the pawn count of the battle unit first, else the world unit, and -1 when neither
    /// component exists.
    /// </summary>
    protected int GetNbPawns()
    {
        if (WorldBattleUnit != null)
        {
            return WorldBattleUnit.WorldPawns.Length;
        }
        if (WorldUnit != null)
        {
            return WorldUnit.WorldPawns.Length;
        }
        return -1;
    }

    /// <summary>
    /// Returns 0 when more than half the pawns are alive, 1 when two or more but no more than half
    /// are alive, and -1 for one or none.
    /// </summary>
    protected int GetPrefabIndex()
    {
        float aliveCount = GetNbPawnAlive();
        if (aliveCount > 1f)
        {
            // Math.Round uses banker's rounding: with 5 pawns the half is 2.5, which rounds to 2,
            // so 3 alive gives 0 and 2 alive gives 1.
            bool moreThanHalfAlive = aliveCount > Math.Round(GetNbPawns() * 0.5f);
            if (moreThanHalfAlive)
            {
                return 0;
            }
            return 1;
        }
        return -1;
    }

}
