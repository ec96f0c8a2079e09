/*
 * Presents an Army simulation entity in the 3D world. Ignite binds the Army, subscribes to its
 * position, unit, hero and path events, ensures an ArmyWorldCursorTarget, then spawns a child
 * WorldUnit for a leader unit through the mapping service. Position changes reparent and move this
 * object and notify the WorldUnit, and path changes drive the WorldUnit's pawn tracking. A hero
 * change or the removal of the leader unit destroys the WorldUnit and restarts IgniteLeaderUnit;
 * leaderIgnitionVersion lets a superseded ignition stop. Most members dereference Army, so Ignite
 * must have run before them and Release undoes its bindings.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Cyrotor;
using Cyrotor.Unity;
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Simulation;
using Cyrotor.Unity.Simulation.Advanced;
using Cyrotor.Unity.Runtime;
using Cyrotor.Unity.View;
using UnityEngine;


	/// <summary>
	/// The world army mono behaviour.
	/// It is placed on the world army prefab.
	/// </summary>

public class WorldArmy : WorldEntity, IWorldEntityWithCulling, IWorldEntityWithInterfaceConstraintCulling


{
    /// <summary>
    /// Backing field of Army; IgniteLeaderUnit and the path handler read it directly.
    /// </summary>
    protected Army army;

    /// <summary>
    /// Leader ignition started from OnEnable or a leader-change handler; null means a new one may
    /// be started. Ignite's own leader ignition is yielded directly and never stored here.
    /// </summary>
    private UnityCoroutine coroutine;
    /// <summary>
    /// Unit whose WorldUnit is shown; compared against removed units, and null lets OnEnable start
    /// a new ignition.
    /// </summary>
    private Unit currentLeaderUnit;
    /// <summary>
    /// Incremented whenever the shown leader is torn down; an ignition started under an older
    /// value stops once it resumes.
    /// </summary>
    private int leaderIgnitionVersion;
    #region Services
    /// <summary>
    /// The world entity culling service, if exists.
    /// </summary>
    [Ancillary]
    private IWorldEntityCullingService worldEntityCulling;
    /// <summary>
    /// The world entity mapping service.
    /// </summary>
    [Ancillary]
    private IWorldEntityMappingService worldEntityMapping;
    #endregion Services
    /// <summary>
    /// Kept from Ignite so later leader ignitions can pass it to WorldUnit.Ignite.
    /// </summary>
    private Cyrotor.Unity.Framework.IServiceProvider serviceProvider;

    #region implicit operators
    /// <summary>
    /// Lets a WorldArmy stand where an Army is expected; the result is null until Ignite has set
    /// Army.
    /// </summary>
    public static implicit operator Army(WorldArmy worldArmy)
    {
        return worldArmy.Army;
    }
    #endregion

    #region IWorldEntityWithInterfaceConstraintCulling implementation
    /// <summary>
    /// One unit above the barycenter dummy when the constraint has one, otherwise one unit above
    /// this object; an army at (10, 0, 5) without a dummy anchors at (10, 1, 5).
    /// </summary>
    Vector3 IWorldEntityWithInterfaceConstraintCulling.AnchorPosition
    {
        get
        {
            if (this.WorldUnitInterfaceConstraint != null)
            {
                Vector3 anchorVector = UnityEngine.Vector3.up; // Add an anchor at the feet of the unit

                if (this.WorldUnitInterfaceConstraint.WorldPawnBarycenterDummy != null)
                {
                    anchorVector += this.WorldUnitInterfaceConstraint.WorldPawnBarycenterDummy.transform.position;
                }
                else
                {
                    anchorVector += this.transform.position;
                }

                return anchorVector;
            }

            return this.transform.position + Vector3.up;
        }
    }
    #endregion

    #region ICyrotorComponent implementation
    /// <summary>
    /// Gets or sets whether the instance object is visible or not.
    /// </summary>
    bool IWorldEntityWithCulling.Visible { get; set; }
    /// <summary>
	/// Initialize the instance with the game entity.
	/// </summary>
	/// <param name="gameEntity">The game entity.</param>
	/// <param name="serviceProvider">The service provider.</param>
	/// <returns>The coroutine of this method.</returns>
	public override System.Collections.IEnumerator Ignite(IGameEntity gameEntity, Cyrotor.Unity.Framework.IServiceProvider serviceProvider)
	{
        // The base ignition finishes before services and the army are read.
        yield return base.Ignite(gameEntity, serviceProvider);

        this.serviceProvider = serviceProvider;
        this.CursorService = Services.GetService<Cyrotor.Unity.View.ICursorService>();
        this.GlobalPositionningService = serviceProvider.GetService<IGlobalPositionningService>();

        // Any game entity other than an Army ends the ignition with an exception.
        this.Army = gameEntity as Army;
        if (this.Army == null)
        {
            throw new InvalidOperationException("The game entity is not an army.");
        }

        this.name = this.Army.Name;
        // Subscribed before the forced call below, so later moves reach OnWorldPositionChange
        // through the event.
        this.Army.WorldPositionChange += this.Army_WorldPositionChange;
        // Force an initialisation, sometimes, this method is never called...
        this.OnWorldPositionChange(Game.Time, false);

        this.Army.StandardUnitCollectionChange += this.Army_UnitCollectionChange;
        this.Army.HeroChange += this.Army_HeroChange;

        // Reuses a cursor target already on the GameObject, adding one only when none exists.
        this.CursorTarget = this.GetComponent<ArmyWorldCursorTarget>();
        if (this.CursorTarget == null)
        {
            this.CursorTarget = this.gameObject.AddComponent<ArmyWorldCursorTarget>();
        }
        this.CursorTarget.HighlightChanged += this.CursorTarget_HighlightChanged;
        this.CursorTarget.SelectionChanged += this.CursorTarget_SelectionChanged;

        // The mapping service must be set before IgniteLeaderUnit, which instantiates the unit
        // prefab through it.
        this.worldEntityCulling = serviceProvider.GetService<IWorldEntityCullingService>();
        this.worldEntityMapping = serviceProvider.GetService<IWorldEntityMappingService>();

        #region Culling Control
        // Yielded directly, so Ignite completes only after the leader's WorldUnit has finished its
        // own ignition.
        yield return this.IgniteLeaderUnit();
        #endregion

        this.Army.WorldPathChange += this.Army_WorldPathChange;
        
        // Replays a path assigned before ignition; this comes after the leader ignition because
        // the handler does nothing without a WorldUnit.
        if (this.Army.WorldPath != null)
        {
            this.Army_WorldPathChange(this, new ArmyWorldPathChangeEventArgs(this.Army, this.Army.WorldPath, this.Army.EstimatedTimeOfArrival));
        }
	}
 
    /// <summary>
	/// Releases this instance.
	/// </summary>
	public override void Release()
	{
        base.Release();

        if (this.CursorTarget != null)
        {
            this.CursorTarget.HighlightChanged -= this.CursorTarget_HighlightChanged;
            this.CursorTarget.SelectionChanged -= this.CursorTarget_SelectionChanged;
        }

        // Unsubscribing dereferences Army, so Release expects a successful Ignite beforehand.
        this.Army.StandardUnitCollectionChange -= this.Army_UnitCollectionChange;
        this.Army.HeroChange -= this.Army_HeroChange;
        this.Army.WorldPositionChange -= this.Army_WorldPositionChange;
        this.Army.WorldPathChange -= this.Army_WorldPathChange;

        // Remove the ancillary/service bindings to this instance
        this.worldEntityCulling = null;
        this.worldEntityMapping = null;
        this.WorldUnitInterfaceConstraint = null;

        // Unlike the leader-change handlers, only Release is called on the WorldUnit; its
        // GameObject stays a child of this object.
        if (this.WorldUnit != null)
        {
            this.WorldUnit.Release();
            this.WorldUnit = null;
        }

        this.GlobalPositionningService = null;

        this.CursorService = null;
    }
    #endregion ICyrotorComponent


    #region Monobehaviour
    /// <summary>
    /// Called when the behaviour becomes enabled.
    /// </summary>
    protected virtual void OnEnable()
    {
        // Leader-change handlers restart ignition only while enabled, so a change that happened
        // while disabled is caught up here.
        if (this.Army != null && this.currentLeaderUnit == null)
        {
            if (this.coroutine == null)
            {
                this.coroutine = UnityCoroutine.StartCoroutine(this, this.IgniteLeaderUnit());
                // The coroutine can finish synchronously; it then cleared the field before it was
                // assigned, so the finished handle is dropped here to keep later restarts
                // possible.
                if (this.coroutine.IsFinished)
                {
                    this.coroutine = null;
                }
            }

            // Snaps the transform to the army's ground position, as OnWorldPositionChange does,
            // without reparenting or notifying the WorldUnit.
            if (this.GlobalPositionningService != null)
            {
                Vector3 position3D = this.GlobalPositionningService.Get3DPosition(this.Army.WorldPosition);
                float y = this.GlobalPositionningService.GetYPosition(position3D);

                this.transform.position = new Vector3(position3D.x, y, position3D.z);
            }
        }
    }
    #endregion Monobehaviour


    #region UserInterface
    /// <summary>
    /// Highlight and selection both forward the target's state to the WorldUnit; nothing happens
    /// before a leader unit is shown.
    /// </summary>
    protected virtual void CursorTarget_HighlightChanged(object sender, CursorTargetEventArgs e)
    {
        if (this.WorldUnit != null)
        {
            this.WorldUnit.OnCusorTargetStateChange(this.CursorTarget);
        }
    }

    protected virtual void CursorTarget_SelectionChanged(object sender, CursorTargetEventArgs e)
    {
        if (this.WorldUnit != null)
        {
            this.WorldUnit.OnCusorTargetStateChange(this.CursorTarget);
        }
    }
    #endregion UserInterface


    #region Events
    private void Army_HeroChange(object sender, HeroChangeEventArgs e)
    {
        // The version bump makes an ignition still waiting on WorldUnit.Ignite stop when it
        // resumes, and clearing the field allows a fresh ignition below.
        this.currentLeaderUnit = null;
        this.leaderIgnitionVersion++;
        this.coroutine = null;

        if (this.WorldUnit != null)
        {
            this.WorldUnit.Release();

            // Immediate destruction removes the old unit's constraint at once; PrepareForCulling
            // takes the first constraint among the children, and a deferred Destroy would leave
            // the old one findable.
            UnityEngine.Object.DestroyImmediate(this.WorldUnit.gameObject);
            this.WorldUnit = null;
        }

        if (this.enabled && this.coroutine == null)
        {
            this.coroutine = UnityCoroutine.StartCoroutine(this, this.IgniteLeaderUnit());
            if (this.coroutine.IsFinished)
            {
                this.coroutine = null;
            }
        }
    }

    private void Army_UnitCollectionChange(object sender, System.ComponentModel.CollectionChangeEventArgs e)
    {
        // Only removing the current leader matters; additions and removals of other units keep the
        // shown WorldUnit.
        if (e.Action == System.ComponentModel.CollectionChangeAction.Remove)
        {
            if (e.Element == this.currentLeaderUnit)
            {
                this.currentLeaderUnit = null;
                this.leaderIgnitionVersion++;
                this.coroutine = null;

                if (this.WorldUnit != null)
                {
                    this.WorldUnit.Release();

                    UnityEngine.Object.DestroyImmediate(this.WorldUnit.gameObject);
                    this.WorldUnit = null;
                }

                if (this.enabled && this.coroutine == null)
                {
                    this.coroutine = UnityCoroutine.StartCoroutine(this, this.IgniteLeaderUnit());
                    if (this.coroutine.IsFinished)
                    {
                        this.coroutine = null;
                    }
                }
            }
        }
    }

    private void Army_WorldPathChange(object sender, ArmyWorldPathChangeEventArgs eventArgs)
    {
        // With no WorldUnit there is nothing to animate; Ignite replays the path once the leader
        // unit exists.
        if (this.WorldUnit == null)
        {
            return;
        }

        if (eventArgs.EstimatedTimeOfArrival == double.MaxValue)
        {
            // The move orders are not over.
            return;
        }

        if (eventArgs.WorldPath == null) // When ferrying or stationned somewhere else, that should be ok (if the World...Unit get the new ToA ()
        {
            // Stops the pawn at the army's current position and orientation.
            this.WorldUnit.StopPawnTracking(this.army.WorldPosition, Game.Time, this.army.WorldOrientation);
            return;
        }
        if (eventArgs.WorldPath.ShortestLength <= 1) //seems to throw error without this sometimes
        {
            return;
        }

        WorldPosition[] path;
        // Only the first ShortestLength positions are tracked; with Length 8 and ShortestLength 5,
        // positions 0 to 4 are copied.
        if (eventArgs.WorldPath.Length > eventArgs.WorldPath.ShortestLength)
        {
            path = new WorldPosition[eventArgs.WorldPath.ShortestLength];
            Array.Copy(eventArgs.WorldPath.WorldPositions, path, eventArgs.WorldPath.ShortestLength);
        }
        else
        {
            path = eventArgs.WorldPath.WorldPositions;
        }
        // The arrival time comes from the army on the event, not from the event's own
        // EstimatedTimeOfArrival.
        this.WorldUnit.StartPawnTracking(path, eventArgs.Army.EstimatedTimeOfArrival, true, WorldOrientation.Undefined, PathfindingFlags.None, true);
    }

    private void Army_WorldPositionChange(object sender, ArmyWorldPositionChangeEventArgs e)
    {
        this.OnWorldPositionChange(e.EstimatedTimeOfArrival, e.IsATeleport);
    }

    #endregion Events


    /// <summary>
    /// Reparents this object under the world patch of the army's position, moves it to the ground
    /// height there and tells the WorldUnit how far it moved.
    /// </summary>
    private void OnWorldPositionChange(double estimatedTimeOfArrival, bool shouldTeleport = false)
    {
        WorldPatch worldPatch = this.GlobalPositionningService.GetWorldPatch(this.WorldPosition);
        this.transform.parent = worldPatch.transform;

        // Captured before moving so the WorldUnit receives the offset from the old transform
        // position to the new 3D point.
        Vector3 oldVector3 = this.transform.position;

        Vector3 position3D = this.GlobalPositionningService.Get3DPosition(this.Army.WorldPosition);
        float y = this.GlobalPositionningService.GetYPosition(position3D);

        this.transform.position = new Vector3(position3D.x, y, position3D.z);

        if (this.WorldUnit != null)
        {
            // A teleport passes a zero offset, so the WorldUnit gets no movement to animate.
            if (shouldTeleport)
            {
                this.WorldUnit.OnWorldPositionChange(this.WorldPosition, Vector3.zero, estimatedTimeOfArrival);
            }
            else
            {
                this.WorldUnit.OnWorldPositionChange(this.WorldPosition, position3D - oldVector3, estimatedTimeOfArrival);
            }
        }

        #region Culling Control
        // Notifies the culling service that this entity moved, when such a service exists.
        if (this.worldEntityCulling != null)
        {
            this.worldEntityCulling.Touch(this);
        }
        #endregion
    }


    /// <summary>
    /// Picks the hero, else the first standard unit with positive health, else the last standard
    /// unit tested. With no hero and healths [0, 5, 3], index 0 fails and index 1 is taken; with
    /// all healths at 0, the last unit is taken.
    /// </summary>
    private System.Collections.IEnumerator IgniteLeaderUnit()
    {
        // Captured before any yield so a leader change during the WorldUnit ignition can be
        // detected afterwards.
        int version = this.leaderIgnitionVersion;

        // 1) Get the leader unit.
        Unit leaderUnit = this.army.Hero;
        if (leaderUnit == null && this.Army.StandardUnits.Count > 0) // An army can have only standard units
        {
            int index = 0;
            float health = 0;
            do
            {
                leaderUnit = this.Army.StandardUnits[index];
                health = leaderUnit.GetPropertyValue(SimulationProperties.Health);
                index++;
            } while (health <= 0 && index < this.Army.StandardUnits.Count);
            if (leaderUnit == null && health > 0)
            {
                leaderUnit = this.Army.StandardUnits[index];
            }
        }
        
        this.currentLeaderUnit = leaderUnit;

        // 2) Initialize world unit
        if (this.currentLeaderUnit != null)
        {
            // 2.a) Create presentation unit
            GameObject unitGameObject = this.worldEntityMapping.Instantiate(this.currentLeaderUnit, "WorldUnit");

            if (unitGameObject == null)
            {
                throw new InvalidOperationException("The unit prefab does not exist.");
            }

            // Parented at the local origin with no rotation, so the unit follows this army's
            // transform.
            unitGameObject.transform.parent = this.transform;
            unitGameObject.transform.localPosition = Vector3.zero;
            unitGameObject.transform.localRotation = Quaternion.identity;

            // 2.b) Set WorldUnit component properties
            this.WorldUnit = unitGameObject.GetComponent<WorldUnit>();

            if (this.WorldUnit == null)
            {
                throw new InvalidOperationException("The unit prefab has no world unit class on it.");
            }

            // The unit starts at the army's position and orientation before its own ignition.
            this.WorldUnit.WorldPosition = this.WorldPosition;
            this.WorldUnit.WorldOrientation = this.WorldOrientation;

            yield return this.WorldUnit.Ignite(this.currentLeaderUnit, this.serviceProvider);
            // A newer leader change bumped the version; stopping keeps this stale run from
            // preparing culling or clearing the newer coroutine field.
            if (version != this.leaderIgnitionVersion)
            {
                yield break;
            }
            // Should be initialized now ...
        }

        #region Culling Control
        (this as IWorldEntityWithCulling).PrepareForCulling();
        #endregion Culling

        // Marks the ignition as done so OnEnable and the handlers may start another.
        this.coroutine = null;
    }
    /// <summary>
    /// Takes the first WorldUnitInterfaceConstraint found in this object or its children and
    /// returns true; when none exists it returns false and keeps the previous value.
    /// </summary>
    bool IWorldEntityWithCulling.PrepareForCulling()
    {
        WorldUnitInterfaceConstraint[] constraints = base.GetComponentsInChildren<WorldUnitInterfaceConstraint>();
        if (constraints.Length > 0)
        {
            this.WorldUnitInterfaceConstraint = constraints[0];
        
            return true;
        }

        return false;
    }
    Transform IWorldEntityWithCulling.Transform
    {
        get
        {
            return this.Transform;
        }
    }
    #region Model
    public Army Army
    {
        get
        {
            return this.army;
        }
        private set
        {
            this.army = value;
        }
    }

    public ArmyWorldCursorTarget CursorTarget
    {
        get;
        private set;
    }

    /// <summary>
    /// Reads and writes go straight to the Army, so the WorldUnit receives the army's orientation.
    /// </summary>
    public override WorldOrientation WorldOrientation
    {
        get
        {
            return this.Army.WorldOrientation;
        }
        set
        {
            this.Army.WorldOrientation = value;
        }
    }

    /// <summary>
    /// Read-only view of the army's position; every positioning call here uses it.
    /// </summary>
    public override WorldPosition WorldPosition
    {
        get
        {
            return this.Army.WorldPosition;
        }
    }
    #endregion Model

    #region View
    protected ICursorService CursorService
    {
        get;
        private set;
    }

    protected IGlobalPositionningService GlobalPositionningService
    {
        get;
        private set;
    }

    /// <summary>
    /// The World Unit anchored as child of that World Army
    /// </summary>
    protected WorldUnit WorldUnit
    {
        get;
        private set;
    }

    /// <summary>
    /// Set by PrepareForCulling, read by AnchorPosition, and cleared in Release.
    /// </summary>
    private WorldUnitInterfaceConstraint WorldUnitInterfaceConstraint
    {
        get;
        set;
    }
    #endregion View
}
