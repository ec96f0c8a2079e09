/*
 * Drives a unit's visual pawn on the world map. Ignite stores the unit and services, then
 * ApplyBodyStance attaches equipment models, picks an animator controller, and collects and tints
 * the materials. A move starts with Track, which launches the Tracking coroutine by name; that
 * coroutine waits the given delay, flattens the waypoints into a Bezier spline, and calls
 * PerformAlternativeMove every frame until MotionSequenceActivated is cleared. Each move turns in
 * place toward the first arc, then travels the spline at a speed timed to the estimated arrival,
 * then turns to FinalWorldOrientation if one is set. The tracking handle, MotionSpline and
 * IsMoving link these steps, and Release, OnDisable and OnDestroy stop the coroutine by the same
 * name.
 */
using Cyrotor;
using Cyrotor.Extensions;
using Cyrotor.Math;
using Cyrotor.Unity;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Simulation;
using Cyrotor.Unity.Simulation.Advanced;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class WorldPawn : AlterableBehavior
{
    /// <summary>
    /// When the pawn must turn more than 160 degrees at the start or end of a move, true makes it
    /// snap to the new facing (rotation speed -1) instead of turning faster.
    /// </summary>
    public bool TeleportOnHalfTurn;

    private static readonly string HighLightColorProperty = "_HighLightColor";
    /// <summary>
    /// Cached shader property ID for the faction color; -1 means not yet looked up, and
    /// SetupFactionColor fills it on first use.
    /// </summary>
    private static int FactionColorShaderPropertyId = -1;
    private static readonly string EnhanceVisibilityMaterialName = "Materials/Characters/CH_EnhanceVisibility";
    private static readonly string FactionColorShaderPropertyName = "_FactionColor";
    /// <summary>
    /// Overwritten with MaxSpeed and then scaled by facing in MoveTowardCarrot each frame.
    /// </summary>
    public float Speed = 2f;
    public float MaxSpeed = 2f;
    public float MinimumSpeed = 0.8f;
    /// <summary>
    /// Degrees per second, used by TurnAlternative with Vector3.Angle and Quaternion.AngleAxis,
    /// which both work in degrees; it is also the base for the animator's turn repetition count.
    /// </summary>
    public float DefaultRotationSpeed = 240f;
    /// <summary>
    /// Multiplies the rotation speed for half turns over 160 degrees; with 240 and 3 the pawn turns
    /// at 720 degrees per second and the animator Turn value becomes ±3.
    /// </summary>
    public float HalfTurnRotationSpeedFactor = 3f;

    /// <summary>
    /// Holds the unit design's model revision as of the last ApplyBodyStance run.
    /// </summary>
    private uint currentStanceModelRevision = int.MaxValue;
    private Vector3 velocity = Vector3.zero;
    /// <summary>
    /// Attachment objects created by ApplyBodyStance; they are destroyed and the list cleared
    /// before a new stance is applied.
    /// </summary>
    private List<GameObject> items = new List<GameObject>();
    /// <summary>
    /// Flat list of renderer materials under the pawn, built by ExtractMaterials; it stays null
    /// until that method finds at least one renderer, so the tint methods check it.
    /// </summary>
    private Material[] materials;
    private bool isInEquipmentPanel = false;

    /// <summary>
    /// Both lean values feed the animator's Lean parameter; currentLean eases toward targetLean at
    /// 0.5 units per second.
    /// </summary>
    private float targetLean;
    private float currentLean = 0f;
    /// <summary>
    /// Handle of the running Tracking coroutine; set by Track and cleared when the coroutine ends
    /// or is stopped.
    /// </summary>
    private UnityEngine.Coroutine tracking;
    /// <summary>
    /// Cached in Ignite; the per-frame movement code uses it, so it must be set before Tracking
    /// runs.
    /// </summary>
    private Transform myTransform;

    /// <summary>
    /// Facing to reach after the path; Undefined skips the final turn.
    /// </summary>
    public WorldOrientation FinalWorldOrientation { get; set; }

    public int FormationIndex { get; set; }

    public int Index { get; private set; }

    public virtual bool IsAlive
    {
        get
        {
            return true;
        }
    }

    public bool IsTracking
    {
        get
        {
            return tracking != null;
        }
    }

    public Vector3 PositionCurrent
    {
        get
        {
            return this.myTransform.position;
        }
    }

    public Vector3 TargetDirection { get; set; }

    public Vector3 TargetPosition { get; set; }

    public Unit Unit { get; set; }

    public Vector3[] Waypoints { get; set; }

    public Animator Animator { get; protected set; }

    protected Material[] Materials
    {
        get
        {
            return this.materials;
        }
    }

    protected WorldPawnAnimatorConstraint AnimatorConstraint { get; set; }

    [Ancillary]
    private IGlobalPositionningService GlobalPositionningService { get; set; }

    private Vector3 TargetPositionAtStart { get; set; }

    [Ancillary]
    private IWorldEntityMappingService WorldEntityMappingService { get; set; }
    /// <summary>
    /// Spline built from the flattened waypoints; null when no move is pending or the path is
    /// shorter than 0.0001, which sends PerformAlternativeMove to its final-turn branch.
    /// </summary>
    private BezierPathDetailedInterpolation MotionSpline { get; set; }
    /// <summary>
    /// Distance travelled along MotionSpline, advanced by speed times frame time.
    /// </summary>
    private float DistanceOnMotionSpline { get; set; }
    private BezierPathDetailed.ArcData CurrentMotionSplineArc { get; set; }
    /// <summary>
    /// Units per second chosen by StartMove so the whole curve is covered by the estimated arrival
    /// time.
    /// </summary>
    private float SpeedMaxOnMotionSpline { get; set; }
    private Vector3 TheoricalPositionCurrent { get; set; }
    private Quaternion TheoricalRotationCurrent { get; set; }
    private bool IsMoving { get; set; }
    /// <summary>
    /// Keeps the Tracking loop alive; PerformAlternativeMove clears it once movement and the final
    /// turn are done.
    /// </summary>
    private bool MotionSequenceActivated { get; set; }
    private double EstimatedTimeOfArrival { get; set; }
    /// <summary>
    /// Rotation speeds in degrees per second for the initial and final turns; -1 means snap
    /// instantly.
    /// </summary>
    private float StartingRotationSpeed { get; set; }
    private float FinalRotationSpeed { get; set; }

    /// <summary>
    /// Stores the unit and services and caches the transform before ApplyBodyStance runs, since
    /// that coroutine reads the unit design, the mapping service and myTransform.
    /// </summary>
    public virtual System.Collections.IEnumerator Ignite(Unit unit, int index, bool isInEquipmentPanel, Cyrotor.Unity.Framework.IServiceProvider serviceProvider)
    {
        yield return base.Ignite();
        this.Unit = unit;
        Index = index;
        this.isInEquipmentPanel = isInEquipmentPanel;
        this.GlobalPositionningService = serviceProvider.GetService<IGlobalPositionningService>();
        this.WorldEntityMappingService = serviceProvider.GetService<IWorldEntityMappingService>();
        this.myTransform = this.transform;
        this.MotionSpline = null;
        yield return this.ApplyBodyStance();
        yield break;
    }

    /// <summary>
    /// Uses the army's empire color, falls back to the active player's empire when the unit is not
    /// in an army, and to red when neither is found. Only materials whose shader exposes the
    /// faction color property are changed.
    /// </summary>
    public void SetupFactionColor()
    {

        Color color = Color.red;
        Army army = this.Unit.Garrison as Army;
        if (army != null)
        {
            color = army.Empire.Color;
        }
        else
        {
            IGameService gameService = Cyrotor.Unity.Framework.Services.GetService<IGameService>();
            if (gameService != null && gameService.Game != null)
            {
                IPlayerControllerRepositoryService playerControllerRepositoryService = gameService.Game.Services.GetService<IPlayerControllerRepositoryService>();
                if (playerControllerRepositoryService != null && playerControllerRepositoryService.ActivePlayerController != null)
                {
                    Empire empire = playerControllerRepositoryService.ActivePlayerController.Empire as Empire;
                    if (empire != null)
                    {
                        color = empire.Color;
                    }
                }
            }
        }

        // The property ID is looked up once and shared by all pawns through the static field.
        if (WorldPawn.FactionColorShaderPropertyId == -1)
        {
            WorldPawn.FactionColorShaderPropertyId = Shader.PropertyToID(WorldPawn.FactionColorShaderPropertyName);
        }

        if (materials != null)
        {
            for (int i = 0; i < materials.Length; i++)
            {
                if (materials[i].HasProperty(WorldPawn.FactionColorShaderPropertyId))
                {
                    materials[i].SetColor(WorldPawn.FactionColorShaderPropertyId, color);
                }
            }
        }
    }

    /// <summary>
    /// Sets the highlight color on every collected material: the owning empire's color when
    /// selected, a whitened version when only highlighted, and white otherwise. Units outside an
    /// army use red.
    /// </summary>
    public void RefreshEntityMaterial(CursorTarget cusorTarget)
    {
        if (this.materials == null)
        {
            return;
        }
        Color color = Color.red;
        Army army = this.Unit.Garrison as Army;
        if (army != null)
        {
            color = army.Empire.Color;
        }

        if (cusorTarget.Selected)
        {
            for (int i = 0; i < this.materials.Length; i++)
            {
                this.materials[i].SetColor(WorldPawn.HighLightColorProperty, color);
            }
        }
        else if (cusorTarget.Highlighted)
        {
            // Moves 80% of the way from white to the empire color; red (1,0,0) becomes
            // (1,0.2,0.2).
            color = Color.Lerp(Color.white, color, 0.8f);

            for (int i = 0; i < materials.Length; i++)
            {
                materials[i].SetColor(WorldPawn.HighLightColorProperty, color);
            }
        }
        else
        {
            for (int i = 0; i < materials.Length; i++)
            {
                materials[i].SetColor(WorldPawn.HighLightColorProperty, Color.white);
            }
        }
    }

    /// <summary>
    /// Drops the unit and service references and stops any running move before the base release.
    /// </summary>
    public override void Release()
    {
        this.Unit = null;
        this.WorldEntityMappingService = null;
        this.GlobalPositionningService = null;
        if (tracking != null)
        {
            // The coroutine was started by its method name, so it can only be stopped by that same
            // name.
            StopCoroutine("Tracking");
            tracking = null;
        }
        base.Release();
    }
    /// <summary>
    /// Rebuilds attachments, animator controller and materials by running ApplyBodyStance again as
    /// a coroutine.
    /// </summary>
    public void ResetBodyStance()
    {
        UnityCoroutine.StartCoroutine(this, this.ApplyBodyStance());
    }

    /// <summary>
    /// Starts a new move along waypoints, replacing any running one. Empty waypoints stop the
    /// current move and leave the pawn where it is; null throws.
    /// </summary>
    [ToutePourrite]
    public void Track(Vector3[] waypoints, double estimatedTimeOfArrival, float delay, WorldOrientation finalOrientation = WorldOrientation.Undefined)
    {
        if (waypoints == null)
        {
            throw new ArgumentNullException("waypoints");
        }
        if (tracking != null)
        {
            StopCoroutine("Tracking");
            tracking = null;
        }
        if (waypoints.Length == 0)
        {
            return;
        }
        this.FinalWorldOrientation = finalOrientation;

        // Lets the positioning service adjust the waypoints before use; the array is passed by
        // reference, so it may be replaced.
        this.GlobalPositionningService.FixCyclicInconsistencies(ref waypoints);

        // The arguments are packed into one object array because starting a coroutine by name
        // accepts a single argument; Tracking unpacks them in the same order.
        tracking = StartCoroutine("Tracking", new object[] { waypoints, estimatedTimeOfArrival, delay });
        // TargetPosition and TargetDirection come from the first waypoint and the flattened
        // direction to the second; a single-waypoint path keeps the previous direction.
        TargetPosition = waypoints[0];
        if (waypoints.Length > 1)
        {
            Vector3 diff = waypoints[1] - waypoints[0];
            TargetDirection = new Vector3(diff.x, 0f, diff.z).normalized;
        }
        if (GlobalPositionningService != null)
        {
            // Snaps the pawn's current height to the ground height at its position.
            var yPosition = GlobalPositionningService.GetYPosition(base.transform.position);
            base.transform.position = new Vector3(base.transform.position.x, yPosition, base.transform.position.z);
        }
    }

    /// <summary>
    /// Shifts the pawn and all stored targets by difference. For waypoints and spline arcs, the x
    /// shift is first wrapped into half the world width: with width 100, a shift of 70 becomes -30.
    /// </summary>
    public void Translate(Vector3 difference)
    {
        // The position and the two target positions use the raw difference, before the wrap below.
        base.transform.position -= difference;
        TargetPosition -= difference;
        TargetPositionAtStart -= difference;

        if (difference.x > this.GlobalPositionningService.WorldRectangle.width * 0.5f)
        {
            difference.x -= this.GlobalPositionningService.WorldRectangle.width;
        }
        else if (difference.x < this.GlobalPositionningService.WorldRectangle.width * -0.5f)
        {
            difference.x += this.GlobalPositionningService.WorldRectangle.width;
        }

        if (this.Waypoints != null)
        {
            for (int i = 0; i < this.Waypoints.Length; i++)
            {
                this.Waypoints[i] -= difference;
            }
        }

        // Spline arcs are shifted too, so an active move continues along the moved path.
        if (this.MotionSpline != null)
        {
            var count = this.MotionSpline.GetArcsCount();
            for (int k = 0; k < count; k++)
            {
                var arc = this.MotionSpline.GetArcByIndex(k);
                arc.Position -= difference;
            }
        }

    }

    /// <summary>
    /// Caches the Animator and the optional animator constraint component; ApplyBodyStance works
    /// without the constraint.
    /// </summary>
    protected override void Awake()
    {
        base.Awake();
        this.Animator = base.GetComponent<Animator>();
        this.AnimatorConstraint = base.GetComponent<WorldPawnAnimatorConstraint>();
    }

    protected override void OnDestroy()
    {
        if (this.tracking != null)
        {
            StopCoroutine("Tracking");
            this.tracking = null;
        }
        base.OnDestroy();
    }

    /// <summary>
    /// Stops any running move when the component is disabled and clears the handle so IsTracking
    /// reads false.
    /// </summary>
    protected virtual void OnDisable()
    {
        if (IsTracking)
        {
            StopCoroutine("Tracking");
            this.tracking = null;
        }
    }

    protected virtual void Update()
    {
        if (this.Unit == null)
        {
            return;
        }
    }

    /// <summary>
    /// Rebuilds the pawn's look from its unit design: it destroys earlier attachments, finds the
    /// body definition, picks a stance, builds one model per attachment slot the unit fills,
    /// selects an animator controller, then collects and tints materials. A missing database,
    /// definition, stance list or attachment list ends the coroutine early and skips the animator,
    /// material and color steps.
    /// </summary>
    private IEnumerator ApplyBodyStance()
    {
        this.currentStanceModelRevision = this.Unit.UnitDesign.ModelRevision;
        if (items.Count > 0)
        {
            for (int i = 0; i < items.Count; i++)
            {
                UnityEngine.Object.DestroyImmediate(items[i]);
            }

            items.Clear();
        }
        IDatabase<UnitBodyDefinition> database = Databases.GetDatabase<UnitBodyDefinition>(false);
        if (database == null)
        {
            yield break;
        }
        UnitBodyDefinition unitBodyDefinition = null;
        if (database.TryGetValue(this.Unit.UnitDesign.UnitBodyDefinitionReference, out unitBodyDefinition))
        {
            if (unitBodyDefinition.UnitBodyStances == null || unitBodyDefinition.UnitBodyStances.Length == 0)
            {
                yield break;
            }
            // Scans stances from last to first. A stance with no prerequisites is taken at once;
            // otherwise it is taken only if every prerequisite path is valid for the unit, so
            // later stances win over earlier ones.
            int i;
            for (i = unitBodyDefinition.UnitBodyStances.Length - 1; i >= 0; i--)
            {
                if (unitBodyDefinition.UnitBodyStances[i].SimulationPathPrerequisites == null || unitBodyDefinition.UnitBodyStances[i].SimulationPathPrerequisites.Length == 0)
                {
                    break;
                }
                bool prerequisites = true;
                for (int j = 0; j < unitBodyDefinition.UnitBodyStances[i].SimulationPathPrerequisites.Length; j++)
                {
                    SimulationPath simulationPath = new SimulationPath(unitBodyDefinition.UnitBodyStances[i].SimulationPathPrerequisites[j].Path);
                    if (!simulationPath.IsSimulationObjectValid(this.Unit))
                    {
                        prerequisites = false;
                        break;
                    }
                }
                if (prerequisites)
                {
                    break;
                }
            }
            // If no stance qualified, the loop leaves i at -1 and the first stance is used.
            if (i < 0 || i >= unitBodyDefinition.UnitBodyStances.Length)
            {
                i = 0;
            }
            if (unitBodyDefinition.UnitBodyStances[i].Attachments == null || unitBodyDefinition.UnitBodyStances[i].Attachments.Length == 0)
            {
                yield break;
            }
            for (int j = 0; j < unitBodyDefinition.UnitBodyStances[i].Attachments.Length; j++)
            {
                SimulationObject simulationObject = null;
                // An attachment is only built when the unit has a child simulation object tagged
                // with the attachment's slot; empty slots are skipped.
                simulationObject = this.Unit.SimulationObject.Children.FirstOrDefault((SimulationObject iterator) => iterator.Tags.Contains(unitBodyDefinition.UnitBodyStances[i].Attachments[j].Slot));
                if (simulationObject == null)
                {
                    continue;
                }
                if (this.WorldEntityMappingService != null)
                {
                    GameObject itemGameObject = this.WorldEntityMappingService.Instantiate(unitBodyDefinition.UnitBodyStances[i].Attachments[j].Mapping, simulationObject, null);
                    if (itemGameObject != null)
                    {
                        this.items.Add(itemGameObject);
                        Vector3 scale = itemGameObject.transform.localScale;
                        float attachmentScale = unitBodyDefinition.UnitBodyStances[i].Attachments[j].Scale;
                        // A scale of zero or below keeps the instantiated object's own scale; 1.5
                        // on a unit scale gives 1.5.
                        if (attachmentScale > 0f)
                        {
                            scale *= attachmentScale;
                        }
                        // Parented at the pawn's origin with no rotation, and moved to the pawn's
                        // layer so it renders with it.
                        itemGameObject.transform.parent = this.myTransform;
                        itemGameObject.transform.localPosition = Vector3.zero;
                        itemGameObject.transform.localRotation = Quaternion.identity;
                        itemGameObject.transform.localScale = scale;
                        itemGameObject.SetLayerRecursively(base.gameObject.layer);
                    }
                }
            }

            // Picks the first constraint whose slot holds an item whose ItemClass is in its list;
            // entries without a controller or item classes are skipped. If none matches, the
            // default controller is used when set; otherwise the current one stays.
            if (this.AnimatorConstraint != null)
            {
                bool constrained = false;
                if (this.AnimatorConstraint.ConstrainedAnimatorControllers != null)
                {
                    for (int j = 0; j < this.AnimatorConstraint.ConstrainedAnimatorControllers.Length; j++)
                    {
                        WorldPawnAnimatorConstraint.ConstrainedAnimatorController constraint = this.AnimatorConstraint.ConstrainedAnimatorControllers[j];
                        if (constraint == null)
                        {
                            continue;
                        }
                        if (constraint.Controller == null)
                        {
                            continue;
                        }
                        if (constraint.ItemClasses == null || constraint.ItemClasses.Length == 0)
                        {
                            continue;
                        }
                        SimulationObject simulationObject = null;
                        string slotName = constraint.SlotName;
                        if (string.IsNullOrEmpty(slotName))
                        {
                            // An empty slot name means the main hand.
                            slotName = "MainHand";
                        }
                        StaticString tag = new StaticString(slotName);
                        simulationObject = this.Unit.SimulationObject.Children.FirstOrDefault((SimulationObject iterator) => iterator.Tags.Contains(tag));
                        if (simulationObject == null)
                        {
                            continue;
                        }
                        string itemClass = (string)simulationObject.GetDescriptorNameFromType("ItemClass");
                        if (string.IsNullOrEmpty(itemClass))
                        {
                            continue;
                        }
                        if (constraint.ItemClasses.Contains(itemClass))
                        {
                            this.Animator.runtimeAnimatorController = constraint.Controller;
                            constrained = true;
                            break;
                        }
                    }
                }
                if (!constrained && this.AnimatorConstraint.DefaultAnimatorController != null)
                {
                    this.Animator.runtimeAnimatorController = this.AnimatorConstraint.DefaultAnimatorController;
                }
            }
            // Materials must be collected before tinting, since SetupFactionColor only touches the
            // collected array.
            this.ExtractMaterials();
            this.SetupFactionColor();
            yield break;
        }
        yield break;
    }

    /// <summary>
    /// Collects every material under the pawn into one flat array used for tinting. With enhanced
    /// visibility on, each MeshRenderer gets an extra material appended. The count pass reserves
    /// one slot for it; the slots left empty when it fails to load are trimmed.
    /// </summary>
    private void ExtractMaterials()
    {
        Renderer[] renderers = base.gameObject.GetComponentsInChildren<Renderer>();
        if (renderers != null && renderers.Length > 0)
        {
            int materialCount = 0;
            for (int i = 0; i < renderers.Length; i++)
            {
                Renderer renderer = renderers[i];
                materialCount += renderer.materials.Length;
                if (GameManager.Preferences.GameplayGraphicOptions.EnableEnhanceVisibility)
                {
                    if (renderer as MeshRenderer != null)
                        materialCount += 1;
                }
            }
            // Sized from the count pass, including one reserved slot per MeshRenderer when
            // enhanced visibility is on.
            this.materials = new Material[materialCount];

            int materialIndex = 0;
            for (int j = 0; j < renderers.Length; j++)
            {
                Renderer childRenderer = renderers[j];

                if (GameManager.Preferences.GameplayGraphicOptions.EnableEnhanceVisibility)
                {
                    if (childRenderer as MeshRenderer != null)
                    {
                        // Appends the enhanced visibility material as the last material of this
                        // renderer; if it fails to load, the reserved slot stays empty.
                        Material material = Resources.Load(WorldPawn.EnhanceVisibilityMaterialName, typeof(Material)) as Material;
                        if (material != null)
                        {
                            Material[] currentMaterials = childRenderer.materials;
                            Material[] newMaterials = new Material[currentMaterials.Length + 1];
                            for (int k = 0; k < currentMaterials.Length; k++)
                            {
                                newMaterials[k] = currentMaterials[k];
                            }
                            newMaterials[currentMaterials.Length] = material;
                            childRenderer.materials = newMaterials;
                        }
                        else
                        {
                        }
                    }
                }

                Material[] rendererMaterials = childRenderer.materials;
                for (int i = 0; i < rendererMaterials.Length; i++)
                {
                    materials[materialIndex] = rendererMaterials[i];
                    materialIndex++;
                }
            }
            // Trims trailing slots left empty when the extra material did not load.
            if (materialIndex < this.materials.Length)
            {
                Array.Resize(ref this.materials, materialIndex);
            }
        }
        // In the equipment panel the shaders are swapped for their NoFOW counterparts.
        if (isInEquipmentPanel)
        {
            this.TranslateShaderForEquipmentPanel();
        }
    }

    /// <summary>
    /// For each collected material, looks up a shader named "NoFOW/" plus the current shader name
    /// and switches to it; a missing shader only logs a warning and leaves the material unchanged.
    /// </summary>
    private void TranslateShaderForEquipmentPanel()
    {
        for (int i = 0; i < materials.Length; i++)
        {
            Material material = materials[i];
            string name = material.shader.name;
            string noFowShaderName = "NoFOW/" + name;
            Shader shader = Shader.Find(noFowShaderName);
            if (shader == null)
            {
                string message = string.Format("Unable to find no Fow shader [{0}] in material [{1}]", noFowShaderName, material.name);
                Debug.LogWarning(message);
            }
            else
            {
                material.shader = shader;
            }
        }
    }

    /// <summary>
    /// Move coroutine started by Track. It waits the delay, builds the spline, sets the starting
    /// rotation speed, then steps PerformAlternativeMove once per frame until the sequence ends,
    /// and finally clears tracking.
    /// </summary>
    [ToutePourrite]
    private IEnumerator Tracking(object parameter)
    {
        object[] parameters = parameter as object[];
        Vector3[] waypoints = (Vector3[])parameters[0];
        double estimatedTimeOfArrival = (double)parameters[1];
        float delay = (float)parameters[2];

        if (waypoints == null || waypoints.Length == 0)
        {
            tracking = null;
            yield break;
        }

        this.Waypoints = waypoints;
        // A move already underway is interrupted, and the animator shows idle (-1) during the
        // delay.
        if (IsMoving)
        {
            IsMoving = false;
            Animator.SetFloat("Speed", -1f);
        }

        yield return new WaitForSeconds(delay);
        // Waypoints are flattened to y = 0 before the spline is built; the ground height is
        // applied after each placement.
        for (int i = 0; i < this.Waypoints.Length; i++)
        {
            this.Waypoints[i].y = 0f;
        }
        this.MotionSpline = new BezierPathDetailedInterpolation(this.Waypoints, 0.1f, 0f, 0f, 0f, 0f, 0.3f);
        this.MotionSpline.BuildCurve();
        // A path shorter than 0.0001 counts as no move, so only the final turn, if any, will run.
        if (this.MotionSpline.CurveLength <= 0.0001f)
        {
            this.MotionSpline = null;
            this.CurrentMotionSplineArc = null;
        }

        if (this.MotionSpline != null)
        {
            this.CurrentMotionSplineArc = this.MotionSpline.GetArcByIndex(0);
        }

        EstimatedTimeOfArrival = estimatedTimeOfArrival;
        MotionSequenceActivated = true;

        // Both turns start at DefaultRotationSpeed. A start turn over 160 degrees either snaps
        // (TeleportOnHalfTurn) or runs HalfTurnRotationSpeedFactor times faster; the end turn is
        // adjusted later in PerformAlternativeMove.
        float rotationSpeed = DefaultRotationSpeed;
        StartingRotationSpeed = rotationSpeed;
        FinalRotationSpeed = rotationSpeed;
        if (this.MotionSpline != null)
        {
            Vector3 targetStartingDirection = CurrentMotionSplineArc.Direction;
            float startingAngle = Vector3.Angle(this.myTransform.forward, targetStartingDirection);
            if (startingAngle > 160f)
            {
                if (TeleportOnHalfTurn)
                {
                    StartingRotationSpeed = -1f;
                }
                else
                {
                    StartingRotationSpeed *= HalfTurnRotationSpeedFactor;
                }
            }
        }

        while (MotionSequenceActivated)
        {
            this.PerformAlternativeMove();
            yield return null;
        }

        tracking = null;
        yield break;
    }

    /// <summary>
    /// Steers straight at TargetPosition each frame. If the target is more than 65 degrees off the
    /// facing, the pawn turns in place without moving; otherwise it turns at up to 240 degrees per
    /// second and moves at MaxSpeed scaled by how well it faces the target.
    /// </summary>
    [ToutePourrite]
    private void MoveTowardCarrot()
    {
        if (this.Waypoints == null)
        {
            Animator.SetFloat("Speed", -1f);
            return;
        }

        int direction = 0;
        Vector3 toTarget = TargetPosition - this.myTransform.localPosition;
        toTarget.y = 0f;
        float magnitude = toTarget.magnitude;
        float dot = Vector3.Dot(this.myTransform.forward.normalized, toTarget.normalized);

        targetLean = 0;

        // Cos(65°) is about 0.42; below it the pawn must turn first.
        if (dot < Mathf.Cos(65f * Mathf.Deg2Rad))
        {
            if (magnitude > 0.1f)
            {
                Turn(toTarget.normalized, ref direction);
                // Setting dot to -1 makes the speed factor below zero, so the pawn does not
                // advance while turning in place.
                dot = -1f;
            }
        }
        else
        {
            Vector3 cross = Vector3.Cross(this.myTransform.forward, toTarget.normalized);
            if (cross.y > 0f)
            {
                // Lean is twice the sideways component of the turn; a target 30 degrees to the
                // right gives cross.y 0.5 and a lean of 1.
                targetLean = cross.y * 2f;
            }
            else
            {
                targetLean = cross.y * 2f;
            }
            float turnSpeed = 4f * Mathf.PI / 3f;
            if (magnitude > 0.1f)
            {
                this.myTransform.forward = Vector3.RotateTowards(this.myTransform.forward, toTarget.normalized, turnSpeed * Time.deltaTime, 0f).normalized;
            }
        }
        // Speed is reset from MaxSpeed every frame because the line below scales it by dot;
        // without the reset it would shrink frame after frame.
        if (this.MaxSpeed < float.MaxValue)
        {
            Speed = MaxSpeed;
        }

        this.Speed *= Math.Max(0f, dot);
        this.velocity = this.Speed * toTarget.normalized;
        Vector3 displacement = this.velocity * Time.deltaTime;
        // Clamps the step so the pawn stops on the target instead of overshooting: speed 2 over
        // 0.1 s gives a step of 0.2, but with 0.05 left the step becomes 0.05 and velocity 0.5.
        if (displacement.magnitude > magnitude)
        {
            displacement = displacement.normalized * magnitude;
            this.velocity = displacement / Time.deltaTime;
        }
        this.myTransform.localPosition += displacement;

        if (displacement.sqrMagnitude > 0f)
        {
            if (GlobalPositionningService != null)
            {
                var yPosition = GlobalPositionningService.GetYPosition(myTransform.position);
                myTransform.position = new Vector3(myTransform.position.x, yPosition, myTransform.position.z);
            }
        }
        else if (tracking == null && magnitude <= 0.1f
            && this.FinalWorldOrientation != WorldOrientation.Undefined)
        {
            // Once the pawn stands within 0.1 of the target and no move is running, it turns
            // toward FinalWorldOrientation.
            TargetDirection = WorldOrientationExtension.ToQuaternion(this.FinalWorldOrientation) * Vector3.forward;
            Turn(TargetDirection.normalized, ref direction);
        }

        // The animator's Speed parameter uses -1 as its idle value.
        if (velocity.sqrMagnitude - float.Epsilon > 0f)
        {
            Animator.SetFloat("Speed", velocity.magnitude);
        }
        else
        {
            Animator.SetFloat("Speed", -1f);
        }

        Animator.SetInteger("Turn", direction);
        float inclinationSpeed = 0.5f;
        this.currentLean = Mathf.MoveTowards(currentLean, this.targetLean, inclinationSpeed * Time.deltaTime);
        Animator.SetFloat("Lean", this.currentLean);
    }

    /// <summary>
    /// Turns toward direction at 240 degrees per second and reports +1 for a right turn or -1 for a
    /// left turn; within 0.1 of the target direction it leaves the facing and turnDirection
    /// unchanged.
    /// </summary>
    private void Turn(Vector3 direction, ref int turnDirection)
    {
        if ((this.myTransform.forward - direction).magnitude > 0.1f)
        {
            Vector3 cross = Vector3.Cross(this.myTransform.forward, direction);
            if (cross.y > 0f)
            {
                turnDirection = 1;
            }
            else
            {
                turnDirection = -1;
            }
            float turnSpeed = 4f * Mathf.PI / 3f;
            this.myTransform.forward = Vector3.RotateTowards(this.myTransform.forward, direction, turnSpeed * Time.deltaTime, 0f).normalized;
        }
    }

    /// <summary>
    /// Runs one frame of the move. Before moving, the pawn turns toward the first arc; only when
    /// that turn reports done (direction 0) does it settle the end-turn speed and call StartMove.
    /// While moving, it advances along the spline, places the pawn, updates lean and animator
    /// speed, and drops the spline at the end. Without a spline, it turns toward
    /// FinalWorldOrientation and ends the sequence once aligned, or ends at once when no
    /// orientation is set.
    /// </summary>
    private void PerformAlternativeMove()
    {
        if (this.MotionSpline != null)
        {
            if (!this.IsMoving)
            {
                int direction = 0;
                // Zero-length first arcs have no usable direction, so the start turn is skipped
                // and movement begins.
                if (CurrentMotionSplineArc.Length > float.Epsilon)
                {
                    TurnAlternative(CurrentMotionSplineArc.Direction, StartingRotationSpeed, ref direction);
                }
                if (direction == 0)
                {
                    double estimatedTimeOfArrival = this.EstimatedTimeOfArrival - Game.Time;
                    if (this.FinalWorldOrientation != WorldOrientation.Undefined)
                    {
                        Vector3 targetFinaltDirection = WorldOrientationExtension.ToQuaternion(this.FinalWorldOrientation) * Vector3.forward;
                        var arc = this.MotionSpline.GetArcByIndex(this.MotionSpline.GetArcsCount() - 1);
                        float endAngle = Vector3.Angle(arc.Direction, targetFinaltDirection);
                        // A final half turn over 160 degrees either snaps or turns faster; with
                        // 240 and a factor of 3 that is 720 degrees per second, so a 170 degree
                        // turn takes about 0.24 s.
                        if (TeleportOnHalfTurn && endAngle > 160f)
                        {
                            FinalRotationSpeed = -1f;
                        }
                        else
                        {
                            if (endAngle > 160f)
                            {
                                FinalRotationSpeed *= HalfTurnRotationSpeedFactor;
                            }

                            float estimatedFinalTurnTime = endAngle / FinalRotationSpeed;
                            double finalTurnTime = estimatedFinalTurnTime;
                            estimatedTimeOfArrival -= finalTurnTime;
                        }

                    }
                    StartMove();
                }
                Animator.SetInteger("Turn", direction);
            }
            if (!IsMoving)
            {
                return;
            }
            // Each arc carries its own speed factor on top of the timed speed.
            float speedCoefficient = 1f;
            if (this.CurrentMotionSplineArc != null)
            {
                speedCoefficient = this.CurrentMotionSplineArc.SpeedCoef;
            }

            float speed = this.SpeedMaxOnMotionSpline * speedCoefficient;
            this.DistanceOnMotionSpline += speed * Time.deltaTime;
            Vector3 position = Vector3.zero;
            Quaternion rotation = Quaternion.identity;
             BezierPathDetailed.ArcData arcData = this.CurrentMotionSplineArc;
            bool reachedEnd = false;
            // True from this call means the curve end has not been reached yet. reachedEnd is its
            // negation, meaning the end has been reached.
            reachedEnd = !this.MotionSpline.GetCurvePositionAndRotation(this.DistanceOnMotionSpline, out arcData, out position, out rotation);
            // Entering a new arc sets the lean target from its relative angle: 30 degrees gives
            // 0.5, positive for a right turn and negative when cr.y is below zero.
            if (arcData != this.CurrentMotionSplineArc)
            {
                float dir = 1f;
                Vector3 cr = Vector3.Cross(this.CurrentMotionSplineArc.Direction, arcData.Direction);
                if (cr.y < 0f)
                {
                    dir = -1f;
                }
                this.targetLean = dir * (arcData.RelativeAngle / 60f);
            }

            float inclinationSpeed = 0.5f;
            this.currentLean = Mathf.MoveTowards(currentLean, this.targetLean, inclinationSpeed * Time.deltaTime);
            Animator.SetFloat("Lean", this.currentLean);



            // The sampled spline position and rotation are applied directly; only the height is
            // then replaced by the ground height.
            this.CurrentMotionSplineArc = arcData;
            this.TheoricalPositionCurrent = position;
            this.TheoricalRotationCurrent = rotation;
            this.myTransform.localPosition = position;
            this.myTransform.localRotation = rotation;
            if (this.GlobalPositionningService != null)
            {
                var yPosition = this.GlobalPositionningService.GetYPosition(this.myTransform.position);
                this.myTransform.position = new Vector3(this.myTransform.position.x, yPosition, this.myTransform.position.z);
            }
            // Still on the curve, so the animator gets the current speed, or -1 when it is
            // effectively zero.
            if (!reachedEnd)
            {
                if (speed > float.Epsilon)
                {
                    Animator.SetFloat("Speed", speed);
                }
                else
                {
                    Animator.SetFloat("Speed", -1f);
                }
                return;
            }
            // End reached: the spline is dropped, so the next frames take the final-turn branch or
            // end the sequence.
            this.IsMoving = false;
            Animator.SetFloat("Speed", -1f);
            this.MotionSpline = null;
            return;
        }
        else if (this.FinalWorldOrientation != WorldOrientation.Undefined)
        {
            int direction = 0;
            Vector3 targetFinaltDirection = WorldOrientationExtension.ToQuaternion(this.FinalWorldOrientation) * Vector3.forward;
            TurnAlternative(targetFinaltDirection, FinalRotationSpeed, ref direction);
            if (direction == 0)
            {
                this.MotionSequenceActivated = false;
            }
            Animator.SetInteger("Turn", direction);
            return;
        }
        this.MotionSequenceActivated = false;
    }

    /// <summary>
    /// Sets the constant speed that covers the curve by EstimatedTimeOfArrival: length 6 with 3 s
    /// left and a time coefficient of 1 gives 2 units per second. If the arrival time has already
    /// passed, the speed is infinite and the distance starts at the full curve length.
    /// </summary>
    private void StartMove()
    {
        double remainingTime = this.EstimatedTimeOfArrival - Game.Time;
        float duration = (float)remainingTime;
        if (duration <= 0f)
        {
            this.SpeedMaxOnMotionSpline = float.PositiveInfinity;
            this.DistanceOnMotionSpline = this.MotionSpline.CurveLength;
        }
        else
        {
            this.SpeedMaxOnMotionSpline = this.MotionSpline.CurveLength / duration * this.MotionSpline.RequestedTimeCoef;
            this.DistanceOnMotionSpline = 0f;
        }
        this.IsMoving = true;
    }

    /// <summary>
    /// Rotates the flattened facing toward targetDirection by rotationSpeed times frame time around
    /// the up axis. turnDirection comes back as 0 when the target is reached this frame, otherwise
    /// as ±1 (right positive) times the rounded ratio of rotationSpeed to DefaultRotationSpeed. A
    /// negative speed snaps at once.
    /// </summary>
    private void TurnAlternative(Vector3 targetDirection, float rotationSpeed, ref int turnDirection)
    {
        targetDirection.y = 0f;
        targetDirection = Vector3.Normalize(targetDirection);
        if (rotationSpeed < 0f)
        {
            this.myTransform.forward = targetDirection;
            turnDirection = 0;
            return;
        }
        // 720 / 240 rounds to 3, so a fast half turn reports ±3 to the animator, while the default
        // speed reports ±1.
        int repetitionCountPerTurn = Mathf.RoundToInt(rotationSpeed / DefaultRotationSpeed);

        float angle = Vector3.Angle(this.myTransform.forward, targetDirection);
        float dir = 1f;
        Vector3 cr = Vector3.Cross(this.myTransform.forward, targetDirection);
        if (cr.y < 0f)
        {
            dir = -1f;
        }
        turnDirection = (int)dir;

        float rotationAngle = rotationSpeed * Time.deltaTime;
        // At 240 degrees per second and 0.016 s per frame the step is about 3.8 degrees; when less
        // than that remains, the facing snaps to the target and the turn counts as finished.
        if (rotationAngle > angle)
        {
            this.myTransform.forward = targetDirection;
            turnDirection = 0;
        }
        else
        {
            Quaternion q = Quaternion.AngleAxis((dir * rotationAngle), Vector3.up);
            this.myTransform.forward = q * this.myTransform.forward;
        }
        turnDirection = turnDirection * repetitionCountPerTurn;

    }
}
