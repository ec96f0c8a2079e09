/*
 * Answers pathfinding queries after the world loads. Load maps each tile to the PathfindingRule of
 * its terrain and builds the A* search; queries then read tile costs, passability and stopability,
 * or forward path and location searches. Every tile query indexes tileRules row-major, so Load
 * must have run first; Releasing nulls the table again. Overloads that take a context provider add
 * the check for another army on the tile, then fall through to the capacity-based overloads. The
 * IgnoreMovementCapacities flag widens the capacities to All through GetMovementCapacities.
 */
using System;
using System.Collections;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Utilities.Maps;

/// <summary>
/// The game's pathfinding service: tile costs and stopability from the PathfindingRule database (one rule a terrain
/// type, by the terrain's name; a terrain without a rule costs 1), armies of other owners in the way, and the
/// PathfindingAStar search over the world once it is loaded.
/// </summary>
public class PathfindingManager : GameAncillary, IPathfindingService
{
	/// <summary>
	/// Created and loaded in Load, and null before that and after Releasing.
	/// </summary>
	private PathfindingAStar pathfindingAStar;

	/// <summary>
	/// One slot per tile, row-major. A slot stays null when its terrain has no name or no rule.
	/// GetTileCost reads that as cost 1, and IsTileStopable reads it as stopable once the tile is
	/// passable.
	/// </summary>
	private PathfindingRule[] tileRules;

	private World world;

	public event EventHandler<EventArgs> PathfindingServiceReady;

	public enum RequestMode
	{
		Default
	}

	public bool IsReady { get; private set; }

	public override IEnumerator BindServices(IServiceContainer serviceContainer)
	{
		yield return base.BindServices(serviceContainer);
		// The service is added only after the base class has bound its own services.
		serviceContainer.AddService<IPathfindingService>(this);
	}

	public override IEnumerator OnWorldLoaded(World world)
	{
		yield return base.OnWorldLoaded(world);
		// Load runs after the base class has handled the loaded world.
		this.Load(world);
	}

	/// <summary>
	/// Reads each tile's rule from its terrain and prepares the search (it needs this service in the game's services).
	/// </summary>
	public void Load(World world)
	{
		this.world = world;
		GridMap<byte> terrainMap = world.GetMap<GridMap<byte>>(WorldAtlas.Maps.Terrain);
		Map<TerrainTypeName> terrainNames = world.GetMap<Map<TerrainTypeName>>(WorldAtlas.Tables.Terrains);
		IDatabase<PathfindingRule> rules = Databases.GetDatabase<PathfindingRule>(false);
		// Rows * Columns slots, so a 20 x 30 world gets 600.
		this.tileRules = new PathfindingRule[world.WorldParameters.Rows * world.WorldParameters.Columns];
		// If the terrain map, the name table or the rule database is missing, the loop never runs
		// and every tile costs 1.
		for (int index = 0; terrainMap != null && terrainNames != null && rules != null && index < this.tileRules.Length; index++)
		{
			StaticString terrainName = null;
			PathfindingRule rule;
			// The terrain map holds a byte per tile; the table turns it into a terrain name, which
			// is the rule database's key.
			if (terrainNames.Data.TryGetValue(terrainMap.Data[index], ref terrainName) && rules.TryGetValue(terrainName, out rule))
			{
				this.tileRules[index] = rule;
			}
		}

		// IsReady and the ready event come only after the search has loaded, so listeners can
		// query at once.
		this.pathfindingAStar = new PathfindingAStar(world);
		this.pathfindingAStar.Load();
		this.IsReady = true;
		if (this.PathfindingServiceReady != null)
		{
			this.PathfindingServiceReady(this, EventArgs.Empty);
		}
	}

	public PathfindingResult FindLocation(IPathfindingContextProvider pathfindingContextProvider, WorldPosition start, PathfindingAStar.StopPredicate stopPredicate, IPathfindingArea searchArea = null, PathfindingFlags flags = default(PathfindingFlags))
	{
		// The search runs on a new PathfindingContext made from the provider's context.
		PathfindingContext context = new PathfindingContext(pathfindingContextProvider.Context);
		return this.pathfindingAStar.FindLocation(start, context, stopPredicate, searchArea, flags);
	}

	public PathfindingResult FindPath(IPathfindingContextProvider pathfindingContextProvider, WorldPosition start, WorldPosition goal, PathfindingManager.RequestMode requestMode = default(PathfindingManager.RequestMode), PathfindingWorldContext worldContext = null, PathfindingFlags flags = default(PathfindingFlags), PathfindingAStar.StopPredicate stopPredicate = null)
	{
		// An invalid start or goal gives null, not a failed result, so callers must test for null.
		if (!start.IsValid || !goal.IsValid)
		{
			return null;
		}

		PathfindingContext context = new PathfindingContext(pathfindingContextProvider.Context);
		context.RequestMode = requestMode;
		context.Goal = goal;
		return this.pathfindingAStar.FindPath(start, goal, context, stopPredicate, worldContext, flags);
	}

	public float GetTileCost(WorldPosition position, PathfindingMovementCapacity movementCapacity)
	{
		// Row-major index: on a 30-column map, row 2, column 5 reads slot 2 * 30 + 5 = 65.
		PathfindingRule rule = this.tileRules[position.Row * this.world.WorldParameters.Columns + position.Column];
		return (rule != null) ? rule.GetCost(movementCapacity) : 1f;
	}

	public float GetTransitionCost(WorldPosition start, WorldPosition goal, IPathfindingContextProvider pathfindingContextProvider, PathfindingFlags flags = default(PathfindingFlags), PathfindingWorldContext worldContext = null)
	{
		PathfindingContext context = pathfindingContextProvider.Context;
		// Positive infinity is the blocked cost. A goal outside the search area is blocked first,
		// then a goal held by another army.
		if (worldContext != null && worldContext.SearchArea != null && !worldContext.SearchArea.Contains(goal, this.world.WorldParameters))
		{
			return float.PositiveInfinity;
		}

		if ((flags & PathfindingFlags.IgnoreArmies) == 0 && this.IsHeldByAnother(goal, context))
		{
			return float.PositiveInfinity;
		}

		PathfindingRule rule;
		// An additional rule for the goal replaces the terrain's rule. It also skips the adjacency
		// test the other overload makes.
		if (worldContext != null && worldContext.AdditionalRules != null && worldContext.AdditionalRules.TryGetValue(goal, out rule) && rule != null)
		{
			return rule.GetCost(this.GetMovementCapacities(context.MovementCapacities, flags));
		}

		return this.GetTransitionCost(start, goal, context.MovementCapacities, flags);
	}

	public float GetTransitionCost(WorldPosition start, WorldPosition goal, PathfindingMovementCapacity movementCapacity, PathfindingFlags flags = default(PathfindingFlags))
	{
		// Only the start tile itself or a neighbour has a cost, with columns wrapping on a cyclic
		// world; any farther goal is blocked.
		if (!goal.IsValid || WorldPosition.GetDistance(start, goal, this.world.WorldParameters.IsCyclicWorld, this.world.WorldParameters.Columns) > 1)
		{
			return float.PositiveInfinity;
		}

		return this.GetTileCost(goal, this.GetMovementCapacities(movementCapacity, flags));
	}

	public bool IsTransitionPassable(WorldPosition start, WorldPosition goal, PathfindingMovementCapacity movementCapacity, PathfindingFlags flags = default(PathfindingFlags))
	{
		// A move is impassable exactly when its cost is positive infinity; any finite cost passes,
		// however large.
		return !float.IsPositiveInfinity(this.GetTransitionCost(start, goal, movementCapacity, flags));
	}

	public bool IsTransitionPassable(WorldPosition start, WorldPosition goal, IPathfindingContextProvider pathfindingContextProvider, PathfindingFlags flags = default(PathfindingFlags), PathfindingWorldContext worldContext = null)
	{
		return !float.IsPositiveInfinity(this.GetTransitionCost(start, goal, pathfindingContextProvider, flags, worldContext));
	}

	public bool IsTilePassable(WorldPosition tilePosition, IPathfindingContextProvider pathfindingContextProvider, PathfindingFlags flags = default(PathfindingFlags))
	{
		PathfindingContext context = pathfindingContextProvider.Context;
		if ((flags & PathfindingFlags.IgnoreArmies) == 0 && this.IsHeldByAnother(tilePosition, context))
		{
			return false;
		}

		return this.IsTilePassable(tilePosition, context.MovementCapacities, flags);
	}

	public bool IsTilePassable(WorldPosition tilePosition, PathfindingMovementCapacity movementCapacity, PathfindingFlags flags = default(PathfindingFlags))
	{
		// An invalid position is impassable and never indexes tileRules.
		return tilePosition.IsValid && !float.IsPositiveInfinity(this.GetTileCost(tilePosition, this.GetMovementCapacities(movementCapacity, flags)));
	}

	public bool IsTileStopable(WorldPosition tilePosition, IPathfindingContextProvider pathfindingContextProvider, PathfindingFlags flags = default(PathfindingFlags), PathfindingRule additionalRule = null)
	{
		PathfindingContext context = pathfindingContextProvider.Context;
		if ((flags & PathfindingFlags.IgnoreArmies) == 0 && this.IsHeldByAnother(tilePosition, context))
		{
			return false;
		}

		if (additionalRule != null)
		{
			// An additional rule decides alone; the terrain's passability is not checked here.
			return additionalRule.IsStopable(this.GetMovementCapacities(context.MovementCapacities, flags));
		}

		return this.IsTileStopable(tilePosition, context.MovementCapacities, flags);
	}

	public bool IsTileStopable(WorldPosition tilePosition, PathfindingMovementCapacity movementCapacity, PathfindingFlags flags = default(PathfindingFlags))
	{
		// A tile must be passable to be stopable; after that, a tile with no rule counts as
		// stopable.
		if (!this.IsTilePassable(tilePosition, movementCapacity, flags))
		{
			return false;
		}

		PathfindingRule rule = this.tileRules[tilePosition.Row * this.world.WorldParameters.Columns + tilePosition.Column];
		return rule == null || rule.IsStopable(this.GetMovementCapacities(movementCapacity, flags));
	}

	protected override void Releasing()
	{
		base.Releasing();
		// After this, any tile query throws on the null table until Load runs again.
		this.pathfindingAStar = null;
		this.tileRules = null;
		this.world = null;
		this.IsReady = false;
	}

	private PathfindingMovementCapacity GetMovementCapacities(PathfindingMovementCapacity movementCapacity, PathfindingFlags flags)
	{
		return ((flags & PathfindingFlags.IgnoreMovementCapacities) != 0) ? PathfindingMovementCapacity.All : movementCapacity;
	}

	// An army that is not the searching entity's own stands on the tile.
	private bool IsHeldByAnother(WorldPosition position, PathfindingContext context)
	{
		// With no armies map, or for an invalid position, no tile counts as held.
		GridMap<Army> armies = this.world.GetMap<GridMap<Army>>(WorldAtlas.Maps.Armies);
		if (armies == null || !position.IsValid)
		{
			return false;
		}

		Army army = armies.GetValue(position.Row, position.Column);
		// Only GUIDs are compared, so the searching army never blocks itself, and any other army
		// blocks, whatever its empire.
		return army != null && army.GUID != context.OwnerGUID;
	}
}
