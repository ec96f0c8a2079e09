/*
 * Keeps one bit per empire in two grids of shorts, the Visibility map for what it sees now and the
 * Exploration map for what it has ever seen. The repository's change events keep the list of
 * line-of-sight entities current. Each frame, Update finds the empires that own a dirty entity and
 * calls NotifyVisibilityHasChanged, which clears that empire's visibility bit on every tile and
 * sets it again around each of its active entities. Setting a tile visible also marks it explored.
 * The world is set by Load, after the services are bound, and every map query reads through it, so
 * those queries need Load to have run first.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Cyrotor.Unity.Framework;
using Cyrotor.Utilities.Maps;

/// <summary>
/// The game's visibility service: which tiles each empire sees now (the tiles within the vision range of its
/// line-of-sight entities: the world's Visibility map) and has explored (the world's Exploration map), one bit an
/// empire. The entities with a line of sight come from the game entity repository.
/// </summary>
public class VisibilityManager : GameAncillary, IVisibilityService
{
	/// <summary>
	/// Kept in step with lineOfSightEntitiesByGuid. The list gives the order in which entities are
	/// visited, and the dictionary rejects duplicate guids and finds the entity to remove.
	/// </summary>
	private readonly List<IGameEntityWithLineOfSight> lineOfSightEntities = new List<IGameEntityWithLineOfSight>();

	private readonly Dictionary<ulong, IGameEntityWithLineOfSight> lineOfSightEntitiesByGuid = new Dictionary<ulong, IGameEntityWithLineOfSight>();

	private IGameEntityRepositoryService gameEntityRepositoryService;

	private World world;

	public event VisibilityRefreshedEventHandler VisibilityRefreshed;

	public ReadOnlyCollection<IGameEntityWithLineOfSight> LineOfSightEntities
	{
		get
		{
			return this.lineOfSightEntities.AsReadOnly();
		}
	}

	public override IEnumerator BindServices(IServiceContainer serviceContainer)
	{
		yield return base.BindServices(serviceContainer);
		yield return base.BindService<IGameEntityRepositoryService>(serviceContainer, delegate(IGameEntityRepositoryService service)
		{
			this.gameEntityRepositoryService = service;
			// Releasing removes this handler, so the subscription lasts only between binding and
			// release.
			this.gameEntityRepositoryService.GameEntityRepositoryChange += this.GameEntityRepositoryService_GameEntityRepositoryChange;
		});
		serviceContainer.AddService<IVisibilityService>(this);
	}

	public override IEnumerator OnWorldLoaded(World world)
	{
		yield return base.OnWorldLoaded(world);
		this.Load(world);
	}

	public void Load(World world)
	{
		this.world = world;
		// A Visibility map already in the atlas is kept. Otherwise a new one is sized to the
		// world's columns and rows.
		if (world.Atlas.GetMap(WorldAtlas.Maps.Visibility) == null)
		{
			world.Atlas.AddMap(new GridMap<short>(WorldAtlas.Maps.Visibility, world.WorldParameters.Columns, world.WorldParameters.Rows));
		}
	}

	public bool IsWorldPositionExploredFor(WorldPosition worldPosition, Empire empire)
	{
		// A tile is explored when the empire's bit is set in its value. For example, with Bits 4
		// and a tile value of 6, 6 & 4 = 4, so the tile is explored.
		return (this.GetExplorationMap().GetValue(worldPosition.Row, worldPosition.Column) & empire.Bits) != 0;
	}

	/// <summary>
	/// A tile hides what lies beyond it when a ridge stands on it or it rises above the observer's eyes (the
	/// observer's relief and height).
	/// </summary>
	public bool IsWorldPositionObstructingVision(WorldPosition observerPosition, WorldPosition tilePosition, int observerHeight)
	{
		if (this.world.HasRidge(tilePosition))
		{
			return true;
		}

		// The ridge test comes first, so a ridge tile obstructs whatever its relief. Without a
		// Relief map, only ridges obstruct.
		GridMap<sbyte> relief = this.world.GetMap<GridMap<sbyte>>(WorldAtlas.Maps.Relief);
		if (relief == null)
		{
			return false;
		}

		// The comparison is strict. With observer relief 2 and height 1 the limit is 3, so a tile
		// with relief 4 obstructs and a tile with relief 3 does not.
		return relief.GetValue(tilePosition.Row, tilePosition.Column) > relief.GetValue(observerPosition.Row, observerPosition.Column) + observerHeight;
	}

	public bool IsWorldPositionVisible(WorldPosition worldPosition, int bits)
	{
		return (this.GetVisibilityMap().GetValue(worldPosition.Row, worldPosition.Column) & bits) != 0;
	}

	public bool IsWorldPositionVisibleFor(WorldPosition worldPosition, Empire empire)
	{
		return this.IsWorldPositionVisible(worldPosition, empire.Bits);
	}

	public void SetWorldPositionAsExplored(WorldPosition worldPosition, Empire empire)
	{
		GridMap<short> exploration = this.GetExplorationMap();
		// OR-ing in the bit leaves other empires' bits unchanged. The cast is needed because short
		// | int yields an int.
		exploration.SetValue(worldPosition.Row, worldPosition.Column, (short)(exploration.GetValue(worldPosition.Row, worldPosition.Column) | empire.Bits));
	}

	public void SetWorldPositionAsVisible(WorldPosition worldPosition, Empire empire)
	{
		GridMap<short> visibility = this.GetVisibilityMap();
		visibility.SetValue(worldPosition.Row, worldPosition.Column, (short)(visibility.GetValue(worldPosition.Row, worldPosition.Column) | empire.Bits));
		// Visibility always implies exploration, and nothing in this class ever clears exploration
		// bits.
		this.SetWorldPositionAsExplored(worldPosition, empire);
	}

	/// <summary>
	/// Computes again what the empire sees from its active line-of-sight entities, and raises VisibilityRefreshed.
	/// </summary>
	public void NotifyVisibilityHasChanged(Empire empire)
	{
		short[] visibleBits = this.GetVisibilityMap().Data;
		for (int index = 0; index < visibleBits.Length; index++)
		{
			// Clears only this empire's bit. With Bits 2 and a value of 3, 3 & ~2 = 1, so a bit-0
			// empire keeps its sight.
			visibleBits[index] &= (short)~empire.Bits;
		}

		foreach (IGameEntityWithLineOfSight entity in this.lineOfSightEntities)
		{
			if (entity.Empire != empire)
			{
				continue;
			}

			// The flag is cleared for each of the empire's entities, even one skipped just below,
			// so Update stops selecting the empire until an entity is dirty again.
			entity.LineOfSightDirty = false;
			if (!entity.LineOfSightActive || !entity.WorldPosition.IsValid)
			{
				continue;
			}

			// Where two entities' ranges overlap, a tile just gets the same bit set again.
			foreach (WorldPosition position in WorldPosition.GetTilesInRange(entity.WorldPosition, entity.LineOfSightVisionRange, this.world.WorldParameters))
			{
				this.SetWorldPositionAsVisible(position, empire);
			}
		}

		if (this.VisibilityRefreshed != null)
		{
			// Raised once per call, after all of the empire's entities have been applied.
			this.VisibilityRefreshed(this, new VisibilityRefreshedEventArgs(empire));
		}
	}

	/// <summary>
	/// Each frame, computes again what each empire sees when one of its line-of-sight entities has moved or changed
	/// its vision (dirty).
	/// </summary>
	protected virtual void Update()
	{
		// The world is null before Load and after Releasing, and the map getters would fail on it.
		if (this.world == null)
		{
			return;
		}

		// Empires are gathered first and deduplicated, so an empire with several dirty entities is
		// recomputed once. Dirty entities with no empire are skipped.
		List<Empire> empires = new List<Empire>();
		foreach (IGameEntityWithLineOfSight entity in this.lineOfSightEntities)
		{
			if (entity.LineOfSightDirty && entity.Empire != null && !empires.Contains(entity.Empire))
			{
				empires.Add(entity.Empire);
			}
		}

		foreach (Empire empire in empires)
		{
			this.NotifyVisibilityHasChanged(empire);
		}
	}

	protected override void Releasing()
	{
		base.Releasing();
		if (this.gameEntityRepositoryService != null)
		{
			this.gameEntityRepositoryService.GameEntityRepositoryChange -= this.GameEntityRepositoryService_GameEntityRepositoryChange;
			this.gameEntityRepositoryService = null;
		}

		this.lineOfSightEntities.Clear();
		this.lineOfSightEntitiesByGuid.Clear();
		this.world = null;
	}

	private GridMap<short> GetExplorationMap()
	{
		// World.GetMap returns null when the map is missing or has another type, and callers use
		// the result without checking.
		return this.world.GetMap<GridMap<short>>(WorldAtlas.Maps.Exploration);
	}

	private GridMap<short> GetVisibilityMap()
	{
		return this.world.GetMap<GridMap<short>>(WorldAtlas.Maps.Visibility);
	}

	private void GameEntityRepositoryService_GameEntityRepositoryChange(object sender, GameEntityRepositoryChangeEventArgs e)
	{
		IGameEntity gameEntity;
		IGameEntityWithLineOfSight entity;
		switch (e.Action)
		{
		case GameEntityRepositoryChangeAction.Add:
			// Added only when the repository resolves the guid to an entity with a line of sight.
			// A guid already held is ignored.
			if (this.gameEntityRepositoryService.TryGetValue(e.GameEntityGuid, out gameEntity) && (entity = gameEntity as IGameEntityWithLineOfSight) != null && !this.lineOfSightEntitiesByGuid.ContainsKey(e.GameEntityGuid))
			{
				this.lineOfSightEntitiesByGuid.Add(e.GameEntityGuid, entity);
				this.lineOfSightEntities.Add(entity);
			}

			break;
		case GameEntityRepositoryChangeAction.Remove:
			// Removing a guid that was never added does nothing.
			if (this.lineOfSightEntitiesByGuid.TryGetValue(e.GameEntityGuid, out entity))
			{
				this.lineOfSightEntitiesByGuid.Remove(e.GameEntityGuid);
				this.lineOfSightEntities.Remove(entity);
			}

			break;
		case GameEntityRepositoryChangeAction.Clear:
			this.lineOfSightEntitiesByGuid.Clear();
			this.lineOfSightEntities.Clear();
			break;
		}
	}
}
