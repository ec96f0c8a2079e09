/*
 * Answers questions about tiles of the loaded world, and registers itself as the
 * IWorldPositionningService. OnWorldLoaded passes the world to Load, which stores it and indexes
 * its point of interest definitions by position. Releasing clears both, so every query needs a
 * loaded world first. Per-tile map reads go through GetValue, and the mapping-name methods look
 * values up in the world's tables, returning StaticString.Empty on no match. Geometry calls hand
 * WorldPosition the world's cyclic flag and column count, and IsConstructible builds on
 * IsExploitable with region, pathfinding and point of interest checks.
 */
using System.Collections;
using System.Collections.Generic;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Utilities.Maps;
using UnityEngine;

/// <summary>
/// The game's answers about world tiles (IWorldPositionningService): what the world's maps and tables hold at a
/// position (terrain, biome, anomaly, region, river, ridge, exploration, army, district), hex geometry on the
/// world's wrap, and whether a city or district may stand there.
/// </summary>
public class WorldPositionning : GameAncillary, IWorldPositionningService
{
	/// <summary>
	/// Point of interest template properties: "true" where a city centre or a district extension may not stand.
	/// </summary>
	public static readonly StaticString PreventsDistrictTypeCenterConstruction = "PreventsDistrictTypeCenterConstruction";

	public static readonly StaticString PreventsDistrictTypeExtensionConstruction = "PreventsDistrictTypeExtensionConstruction";

	/// <summary>
	/// Keyed by tile; if two definitions share a position, Load keeps the last one seen.
	/// </summary>
	private Dictionary<WorldPosition, PointOfInterestDefinition> pointsOfInterest = new Dictionary<WorldPosition, PointOfInterestDefinition>();

	public World World { get; private set; }

	public override IEnumerator BindServices(IServiceContainer serviceContainer)
	{
		yield return base.BindServices(serviceContainer);
		// Published after the base binding has run, so the service is registered only once the
		// ancillary's own binding is done.
		serviceContainer.AddService<IWorldPositionningService>(this);
	}

	public override IEnumerator OnWorldLoaded(World world)
	{
		yield return base.OnWorldLoaded(world);
		// Load runs after the base handler, so the world is stored only once the base has
		// processed it.
		this.Load(world);
	}

	public void Load(World world)
	{
		this.World = world;
		// Emptied before refilling so a reload keeps no positions from an earlier world.
		this.pointsOfInterest.Clear();
		foreach (PointOfInterestDefinition definition in world.PointOfInterestDefinitions)
		{
			this.pointsOfInterest[definition.WorldPosition] = definition;
		}
	}

	public byte GetAnomalyType(WorldPosition position)
	{
		return this.GetValue<byte>(WorldAtlas.Maps.Anomalies, position);
	}

	public StaticString GetAnomalyTypeMappingName(byte terrainType)
	{
		Map<AnomalyTypeDefinition> table = this.World.GetMap<Map<AnomalyTypeDefinition>>(WorldAtlas.Tables.Anomalies);
		// A null table makes the loop condition false at once, so the result is Empty; when
		// several entries share the value, the first match wins.
		for (int index = 0; table != null && index < table.Data.Length; index++)
		{
			if (table.Data[index].TypeValue == terrainType)
			{
				return table.Data[index].Value;
			}
		}

		return StaticString.Empty;
	}

	public Army GetArmyAtPosition(WorldPosition worldPosition)
	{
		return this.GetValue<Army>(WorldAtlas.Maps.Armies, worldPosition);
	}

	public byte GetBiomeType(WorldPosition position)
	{
		return this.GetValue<byte>(WorldAtlas.Maps.Biomes, position);
	}

	public StaticString GetBiomeTypeMappingName(byte biomeType)
	{
		Map<BiomeTypeName> table = this.World.GetMap<Map<BiomeTypeName>>(WorldAtlas.Tables.Biomes);
		for (int index = 0; table != null && index < table.Data.Length; index++)
		{
			if (table.Data[index].TypeValue == biomeType)
			{
				return table.Data[index].Value;
			}
		}

		return StaticString.Empty;
	}

	public Vector2 GetDirection(WorldPosition worldPosition, WorldPosition lookAtWorldPosition)
	{
		return WorldPosition.GetDirection(worldPosition, lookAtWorldPosition, this.World.WorldParameters.IsCyclicWorld, this.World.WorldParameters.Columns);
	}

	public int GetDistance(WorldPosition left, WorldPosition right)
	{
		return WorldPosition.GetDistance(left, right, this.World.WorldParameters.IsCyclicWorld, this.World.WorldParameters.Columns);
	}

	public District GetDistrict(WorldPosition worldPosition)
	{
		return this.GetValue<District>(WorldAtlas.Maps.Districts, worldPosition);
	}

	public int GetExplorationBits(WorldPosition position)
	{
		// The short read from the exploration map is widened to int; a missing map or an off-world
		// tile gives 0.
		return this.GetValue<short>(WorldAtlas.Maps.Exploration, position);
	}

	/// <summary>
	/// The tile the given number of steps along the direction, wrapped on a cyclic world; Invalid off the world.
	/// </summary>
	public WorldPosition GetNeighbourTile(WorldPosition worldPosition, WorldOrientation direction, int distance = 1)
	{
		// The raw step is computed first, then checked against the world parameters; an invalid
		// result becomes WorldPosition.Invalid, which IsOnWorld rejects in later map reads.
		WorldPosition neighbour = WorldPosition.GetValidPosition(WorldPosition.GetNeighbourTile(worldPosition, direction, distance), this.World.WorldParameters);
		return neighbour.IsValid ? neighbour : WorldPosition.Invalid;
	}

	public WorldOrientation GetOrientation(WorldPosition worldPosition, WorldPosition lookAtWorldPosition)
	{
		return WorldPosition.GetOrientation(worldPosition, lookAtWorldPosition, this.World.WorldParameters.IsCyclicWorld, this.World.WorldParameters.Columns);
	}

	public Region GetRegion(WorldPosition position)
	{
		// An off-world tile gives index -1, which the short overload rejects, so the result is
		// null.
		return this.GetRegion(this.GetRegionIndex(position));
	}

	public Region GetRegion(short regionIndex)
	{
		return (regionIndex >= 0 && regionIndex < this.World.Regions.Length) ? this.World.Regions[regionIndex] : null;
	}

	public short GetRegionIndex(WorldPosition position)
	{
		// Returns -1 rather than the default 0 off the world, because 0 is a real region index.
		return this.IsOnWorld(position) ? this.World.GetMap<GridMap<short>>(WorldAtlas.Maps.Regions).GetValue(position.Row, position.Column) : (short)-1;
	}

	public short GetRiverId(WorldPosition position)
	{
		return this.World.GetRiverId(position);
	}

	public StaticString GetRiverTypeMappingName(short riverId)
	{
		Map<WorldRiver> table = this.World.GetMap<Map<WorldRiver>>(WorldAtlas.Tables.Rivers);
		for (int index = 0; table != null && index < table.Data.Length; index++)
		{
			if (table.Data[index].Id == riverId)
			{
				return table.Data[index].RiverTypeName;
			}
		}

		return StaticString.Empty;
	}

	public byte GetTerrainType(WorldPosition position)
	{
		return this.GetValue<byte>(WorldAtlas.Maps.Terrain, position);
	}

	public StaticString GetTerrainTypeMappingName(byte terrainType)
	{
		StaticString name = StaticString.Empty;
		Map<TerrainTypeName> table = this.World.GetMap<Map<TerrainTypeName>>(WorldAtlas.Tables.Terrains);
		if (table != null)
		{
			// Terrain names are found by key rather than by a scan like the other tables; name
			// starts as Empty.
			table.Data.TryGetValue(terrainType, ref name);
		}

		return name;
	}

	public bool HasRidge(WorldPosition position)
	{
		return this.World.HasRidge(position);
	}

	/// <summary>
	/// The armies of other empires (of major empires only, when asked) next to the army.
	/// </summary>
	public bool TryGetListOfTargetInRange(Army army, int empireIndex, bool targetMajorOnly, out List<IWorldPositionable> targetList)
	{
		targetList = new List<IWorldPositionable>();
		// The six facings are the enum values 0 to 5. Off-world neighbours come back Invalid, and
		// GetArmyAtPosition returns null for them.
		for (int facing = 0; facing < 6; facing++)
		{
			WorldPosition neighbour = this.GetNeighbourTile(army.WorldPosition, (WorldOrientation)facing, 1);
			Army target = this.GetArmyAtPosition(neighbour);
			// For example, with empireIndex 2, a neighbouring army of empire 2 is skipped, while
			// one of empire 3 is kept unless targetMajorOnly is set and empire 3 is not a
			// MajorEmpire.
			if (target != null && target != army && target.Empire != null && target.Empire.Index != empireIndex && (!targetMajorOnly || target.Empire is MajorEmpire))
			{
				targetList.Add(target);
			}
		}

		return targetList.Count > 0;
	}

	public bool IsConstructible(WorldPosition position, int bits = 0)
	{
		// A null property means any point of interest on the tile blocks construction.
		return this.IsConstructible(position, null, bits);
	}

	/// <summary>
	/// A land tile of the world, walkable, with no district, no army of an empire outside the bits, and no point of
	/// interest (or, given a template property, none whose property is "true").
	/// </summary>
	public bool IsConstructible(WorldPosition position, StaticString pointOfInterestTemplateProperty, int bits = 0)
	{
		if (!this.IsExploitable(position, bits))
		{
			return false;
		}

		Region region = this.GetRegion(position);
		if (region == null || region.IsOcean)
		{
			return false;
		}

		// Without a game, without the service, or before it is ready, passability is not checked,
		// and the tile can still pass.
		IPathfindingService pathfindingService = (this.Game != null) ? this.Game.Services.GetService<IPathfindingService>() : null;
		if (pathfindingService != null && pathfindingService.IsReady && !pathfindingService.IsTilePassable(position, PathfindingMovementCapacity.Ground, PathfindingFlags.None))
		{
			return false;
		}

		PointOfInterestDefinition pointOfInterest;
		if (this.pointsOfInterest.TryGetValue(position, out pointOfInterest))
		{
			// With no property named, any point of interest blocks the tile. With a property
			// named, only a value of exactly "true" blocks it, so a missing property or "True"
			// lets the tile pass.
			if (StaticString.IsNullOrEmpty(pointOfInterestTemplateProperty))
			{
				return false;
			}

			string value;
			if (pointOfInterest.TryGetValue(pointOfInterestTemplateProperty, out value) && value == "true")
			{
				return false;
			}
		}

		return true;
	}

	/// <summary>
	/// A tile of the world with no district and no army of an empire outside the bits.
	/// </summary>
	public bool IsExploitable(WorldPosition position, int bits = 0)
	{
		// Off-world tiles and tiles already holding a district fail before the army check.
		if (!this.IsOnWorld(position) || this.GetDistrict(position) != null)
		{
			return false;
		}

		Army army = this.GetArmyAtPosition(position);
		// bits is a mask of empire indices whose armies may stand here. For example, with bits 5
		// (binary 101), an army of empire 0 or 2 allows the tile, while one of empire 1 blocks it.
		// An army with no empire never blocks.
		return army == null || army.Empire == null || (bits & (1 << army.Empire.Index)) != 0;
	}

	protected override void Releasing()
	{
		base.Releasing();
		this.World = null;
		// Cleared so that no query answers from a released world.
		this.pointsOfInterest.Clear();
	}

	private bool IsOnWorld(WorldPosition position)
	{
		// Only the upper bounds are compared here; everything else rests on position.IsValid.
		return position.IsValid && position.Row < this.World.WorldParameters.Rows && position.Column < this.World.WorldParameters.Columns;
	}

	private T GetValue<T>(StaticString mapId, WorldPosition position)
	{
		GridMap<T> map = this.World.GetMap<GridMap<T>>(mapId);
		// A missing map or an off-world tile gives default(T): 0 for the byte and short maps, and
		// null for the army and district maps.
		return (map != null && this.IsOnWorld(position)) ? map.GetValue(position.Row, position.Column) : default(T);
	}
}
