/*
 * Describes the mover behind a path request: its owner, empire, movement points, request mode and
 * a set of movement capacity flags (ground, air, water). The capacities are either passed in
 * directly or derived from "MovementCapacity" descriptors on one or more simulation wrappers. The
 * descriptors of a single wrapper are OR-ed together, and the results for several wrappers are
 * AND-ed, so a group can only use terrain that every member can cross. Context returns the object
 * itself, which is how it serves as its own provider.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Xml.Serialization;
using Cyrotor;
using Cyrotor.Diagnostics;
using Cyrotor.Unity.Simulation;

[Tag("Pathfinding")]
public class PathfindingContext : IPathfindingContextProvider
{
    // Methods
    public PathfindingContext(GameEntityGUID ownerGUID, Empire empire, SimulationObjectWrapper simulationObjectWrapper, float currentMovementPoints = 0f, float maximumMovementPoints = 0f)
    {
        // A null wrapper is rejected before any property is set. Movement points default to 0 for
        // both current and maximum.
        if (simulationObjectWrapper == null)
        {
            throw new ArgumentNullException("simulationObjectWrapper");
        }
        this.Empire = empire;
        this.OwnerGUID = ownerGUID;
        this.RequestMode = PathfindingManager.RequestMode.Default;
        this.RefreshMovementCapacity(simulationObjectWrapper);
        this.RefreshMovementPoint(currentMovementPoints, maximumMovementPoints);
    }
    public PathfindingContext(GameEntityGUID ownerGUID, Empire empire, IEnumerable simulationWrappers, float currentMovementPoints = 0f, float maximumMovementPoints = 0f)
    {
        // Every element is cast to SimulationObjectWrapper by the foreach in
        // RefreshMovementCapacity, so an element of any other type throws InvalidCastException.
        if (simulationWrappers == null)
        {
            throw new ArgumentNullException("simulationWrappers");
        }
        this.Empire = empire;
        this.OwnerGUID = ownerGUID;
        this.RequestMode = PathfindingManager.RequestMode.Default;
        this.RefreshMovementCapacity(simulationWrappers);
        this.RefreshMovementPoint(currentMovementPoints, maximumMovementPoints);
    }
    public PathfindingContext(GameEntityGUID ownerGUID, Empire empire, PathfindingMovementCapacity movementCapacities, float currentMovementPoints = 0f, float maximumMovementPoints = 0f)
    {
        // Capacities are taken as given, with no descriptor lookup.
        this.Empire = empire;
        this.OwnerGUID = ownerGUID;
        this.MovementCapacities = movementCapacities;
        this.RequestMode = PathfindingManager.RequestMode.Default;
        this.RefreshMovementPoint(currentMovementPoints, maximumMovementPoints);
    }
    public PathfindingContext(PathfindingContext pathfindingContext)
    {
        // Copies every property except Goal, which starts at its default value.
        this.Empire = pathfindingContext.Empire;
        this.OwnerGUID = pathfindingContext.OwnerGUID;
        this.MovementCapacities = pathfindingContext.MovementCapacities;
        this.CurrentMovementPoints = pathfindingContext.CurrentMovementPoints;
        this.MaximumMovementPoints = pathfindingContext.MaximumMovementPoints;
        this.RequestMode = pathfindingContext.RequestMode;
    }
    protected PathfindingContext()
    {
        // Unlike the public constructors' defaults, MaximumMovementPoints starts at 1 here.
        this.Empire = null;
        this.OwnerGUID = GameEntityGUID.Zero;
        this.MovementCapacities = PathfindingMovementCapacity.None;
        this.CurrentMovementPoints = 0f;
        this.MaximumMovementPoints = 1f;
        this.RequestMode = PathfindingManager.RequestMode.Default;
    }

    public void RefreshMovementPoint(float currentMovementPoints, float maximumMovementPoints)
    {
        // No range check is made, so the current value may exceed the maximum.
        this.CurrentMovementPoints = currentMovementPoints;
        this.MaximumMovementPoints = maximumMovementPoints;
    }

    public void RefreshMovementCapacity(SimulationObjectWrapper simulationObjectWrapper)
    {
        if (simulationObjectWrapper == null)
        {
            throw new ArgumentNullException("simulationObjectWrapper");
        }
        // Starts from All and intersects it with the union of the descriptors. A wrapper with Walk
        // and Sail gives Ground|Water. With no descriptors, or a null enumerable, the union stays
        // None, so the result is None.
        this.MovementCapacities = PathfindingMovementCapacity.All;
        PathfindingMovementCapacity capacity = PathfindingMovementCapacity.None;
        IEnumerable<SimulationDescriptor> descriptorsFromType = simulationObjectWrapper.GetDescriptorsFromType(MovementCapacityDescriptorType);
        if (descriptorsFromType != null)
        {
            foreach (SimulationDescriptor descriptor in descriptorsFromType)
            {
                capacity |= GetPathfindingMovementCapacityFromDescriptor(descriptor);
            }
        }
        this.MovementCapacities &= capacity;
    }

    public void RefreshMovementCapacity(IEnumerable simulationWrappers)
    {
        if (simulationWrappers == null)
        {
            throw new ArgumentNullException("simulationWrappers");
        }
        // Null wrappers are skipped and do not restrict the result; an empty collection leaves the
        // value at All. For example, wrapper A {Walk, Fly} gives Ground|Air and wrapper B {Walk}
        // gives Ground, so the result is Ground.
        this.MovementCapacities = PathfindingMovementCapacity.All;
        foreach (SimulationObjectWrapper wrapper in simulationWrappers)
        {
            if (wrapper == null)
            {
                continue;
            }
            PathfindingMovementCapacity capacity = PathfindingMovementCapacity.None;
            IEnumerable<SimulationDescriptor> descriptorsFromType = wrapper.GetDescriptorsFromType(MovementCapacityDescriptorType);
            if (descriptorsFromType != null)
            {
                foreach (SimulationDescriptor descriptor in descriptorsFromType)
                {
                    capacity |= GetPathfindingMovementCapacityFromDescriptor(descriptor);
                }
            }
            this.MovementCapacities &= capacity;
        }
    }

    private static PathfindingMovementCapacity GetPathfindingMovementCapacityFromDescriptor(SimulationDescriptor movementCapacityDescriptor)
    {
        // Descriptor names not listed return None and add nothing to the union. The cases compare
        // literal strings equal to the static fields below.
        if (movementCapacityDescriptor == null)
        {
            throw new ArgumentNullException("movementCapacityDescriptor");
        }
        string name = movementCapacityDescriptor.Name;
        switch (name)
        {
            case "MovementCapacityWalk":
                return PathfindingMovementCapacity.Ground;
            case "MovementCapacityFly":
                return PathfindingMovementCapacity.Air;
            case "MovementCapacitySail":
                return PathfindingMovementCapacity.Water;
        }
        return PathfindingMovementCapacity.None;
    }

    // Properties
    [XmlIgnore]
    public PathfindingContext Context
    {
        get { return this; }
    }

    public float CurrentMovementPoints { get; set; }

    [XmlIgnore]
    public Empire Empire { get; private set; }

    public PathfindingManager.RequestMode RequestMode { get; set; }

    /// <summary>
    /// No constructor sets Goal; the copy constructor does not carry it over either.
    /// </summary>
    public WorldPosition Goal { get; set; }

    public GameEntityGUID OwnerGUID { get; private set; }

    public float MaximumMovementPoints { get; private set; }

    public PathfindingMovementCapacity MovementCapacities { get; private set; }

    // Fields
    public static readonly StaticString MovementCapacityDescriptorType = "MovementCapacity";
    /// <summary>
    /// These values match the literals used in GetPathfindingMovementCapacityFromDescriptor's
    /// switch; renaming one without the other breaks the mapping.
    /// </summary>
    public static readonly StaticString MovementCapacityFlyDescriptor = "MovementCapacityFly";
    public static readonly StaticString MovementCapacitySailDescriptor = "MovementCapacitySail";
    public static readonly StaticString MovementCapacityWalkDescriptor = "MovementCapacityWalk";
}
