/*
 * Army is a garrison placed on the world map, with a position, an orientation, a path and an
 * estimated time of arrival. It keeps the shared armies grid map in step by clearing its old cell
 * and writing itself into the new one whenever its position actually changes. Position changes
 * come through the private WorldPosition setter, through
 * SetWorldPositionWithEstimatedTimeOfArrival or through SetWorldPositionAndTeleport, and each
 * raises WorldPositionChange. Line-of-sight consumers read LineOfSightDirty, which is set on moves
 * and whenever a property refresh changes the rounded vision range or height. Locks from other
 * entities stop movement until every locker has released.
 */
#region Header
using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using Cyrotor;
using Cyrotor.Unity;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Localization;
using Cyrotor.Unity.Simulation;
using Cyrotor.Utilities.Maps;
using Cyrotor.Xml;
using Cyrotor.Xml.Serialization;
using UnityEngine;
#endregion
#region Code

#region Statement
[Serializable]
public class Army : Garrison, Cyrotor.Xml.Serialization.IXmlSerializable, IPathfindingContextProvider, ILineOfSightEntity, IGameEntity, IGameEntityWithLineOfSight, IGameEntityWithWorldPosition, ILockableTarget, IWorldPositionable, IAttributeFeatureProvider, ICategoryProvider, IPropertyEffectFeatureProvider
{
	#region Constructors
	/// <summary>
	/// The current rounded vision values are cached here, so a later refresh marks line of sight
	/// dirty only on a real change. LineOfSightDirty starts true so the first sight computation
	/// runs.
	/// </summary>
	public Army(GameEntityGUID guid)
		: base((StaticString)("Army#" + guid))
	{
		this.guid = guid;
		this.WorldOrientation = WorldOrientation.East;
		lastLineOfSightRange = LineOfSightVisionRange;
		lastLineOfSightHeight = LineOfSightVisionHeight;
		LineOfSightDirty = true;
		LineOfSightActive = true;
		Refreshed += new PropertiesRefreshedEventHandler(this.Army_Refreshed);
	}
	/// <summary>
	/// This constructor leaves the guid at Zero and does not subscribe to Refreshed, so refreshes
	/// do not update line of sight for instances built this way.
	/// </summary>
	protected Army()
	{
		this.guid = GameEntityGUID.Zero;
	}
	#endregion
	#region Functions
	/// <summary>
	/// Only the path and arrival time are stored here; the position is unchanged. Listeners get the
	/// same path and time that were just stored.
	/// </summary>
	public void SetWorldPathWithEstimatedTimeOfArrival(WorldPath worldPath, double estimatedTimeOfArrival)
	{
		this.WorldPath = worldPath;
		this.EstimatedTimeOfArrival = estimatedTimeOfArrival;
		if (WorldPathChange != null)
		{
			WorldPathChange(this, new ArmyWorldPathChangeEventArgs(this, WorldPath, estimatedTimeOfArrival));
		}
	}
	/// <summary>
	/// The arrival time is updated only when the position differs, so passing the current position
	/// leaves the old arrival time in place.
	/// </summary>
	public void SetWorldPositionWithEstimatedTimeOfArrival(WorldPosition worldPosition, double estimatedTimeOfArrival)
	{
		if (this.WorldPosition != worldPosition)
		{
			this.WorldPosition = worldPosition;
			this.EstimatedTimeOfArrival = estimatedTimeOfArrival;
		}
	}
	/// <summary>
	/// The field is written directly instead of through the setter, so the event can be raised with
	/// the teleport flag set to true. The arrival time becomes the current game time.
	/// </summary>
	public void SetWorldPositionAndTeleport(WorldPosition worldPosition)
	{
		if (this.worldPosition != worldPosition)
		{
			WorldPosition lastPosition = this.WorldPosition;
			this.worldPosition = worldPosition;
			this.EstimatedTimeOfArrival = Game.Time;
			this.OnWorldPositionChange(lastPosition, this.worldPosition);
			if (WorldPositionChange != null)
			{
				WorldPositionChange(this, new ArmyWorldPositionChangeEventArgs(this, this.WorldPosition, true));
			}
		}
	}
	protected override void Dispose(bool disposing)
	{
		base.Dispose(disposing);
		// The grid cell is cleared only if the map was already cached, which happens once a
		// position change has placed the army. The army's guid is then reset, so GUID reads Zero
		// afterwards.
		bool placed = this.armiesMap != null;
		if (this.armiesMap == null)
		{
			global::Game game = Services.GetService<IGameService>().Game as global::Game;
			this.armiesMap = (game.World.Atlas.GetMap(WorldAtlas.Maps.Armies) as global::Cyrotor.Utilities.Maps.GridMap<Army>);
		}
		if (placed)
		{
			this.armiesMap.SetValue(this.worldPosition, null);
		}
		this.armiesMap = null;
		this.guid = GameEntityGUID.Zero;
	}
	/// <summary>
	/// Rounding makes small property drifts harmless. For example, a range of 2.4 and a range of
	/// 2.3 both give 2 and set no flag, while 2.6 gives 3 and marks line of sight dirty.
	/// </summary>
	private void Army_Refreshed(object sender)
	{
		int visionRange = LineOfSightVisionRange;
		if (visionRange != lastLineOfSightRange)
		{
			LineOfSightDirty = true;
			lastLineOfSightRange = visionRange;
		}
		int visionHeight = LineOfSightVisionHeight;
		if (visionHeight != lastLineOfSightHeight)
		{
			LineOfSightDirty = true;
			lastLineOfSightHeight = visionHeight;
		}
	}
	/// <summary>
	/// The armies map is taken from the game's world atlas on the first move and then cached. The
	/// old cell is cleared before the army is written into the new cell.
	/// </summary>
	private void OnWorldPositionChange(WorldPosition lastPosition, WorldPosition newPosition)
	{
		if (this.armiesMap == null)
		{
			global::Game game = Services.GetService<IGameService>().Game as global::Game;
			this.armiesMap = (game.World.Atlas.GetMap(WorldAtlas.Maps.Armies) as global::Cyrotor.Utilities.Maps.GridMap<Army>);
		}
		this.armiesMap.SetValue(lastPosition, null);
		this.armiesMap.SetValue(newPosition, this);
		LineOfSightDirty = true;
	}
	#endregion
	#region IXmlSerialization
	/// <summary>
	/// Values are read in the same order WriteXml writes them. Assigning WorldPosition goes through
	/// the setter, which updates the grid map and raises WorldPositionChange. Setting the arrival
	/// time to MaxValue makes IsMoving false after loading.
	/// </summary>
	public override void ReadXml(XmlReader reader)
	{
		this.userDefinedName = reader.GetAttribute("UserDefinedName");
		base.ReadXml(reader);
		this.WorldPosition = reader.ReadElementSerializable<WorldPosition>();
		int worldOrientation = reader.ReadElementString<int>("WorldOrientation");
		this.WorldOrientation = (WorldOrientation)worldOrientation;
		this.WorldPath = reader.ReadElementSerializable<WorldPath>("WorldPath");
		this.EstimatedTimeOfArrival = double.MaxValue;
	}
	public override void WriteXml(XmlWriter writer)
	{
		writer.WriteAttributeString<GameEntityGUID>("GUID", GUID);
		// The name attribute is left out when the name is null or empty, and ReadXml then gets no
		// name back.
		if (!string.IsNullOrEmpty(this.userDefinedName))
		{
			writer.WriteAttributeString("UserDefinedName", this.userDefinedName);
		}
		base.WriteXml(writer);
		Cyrotor.Xml.Serialization.IXmlSerializable worldPosition = this.WorldPosition;
		writer.WriteElementSerializable<Cyrotor.Xml.Serialization.IXmlSerializable>(ref worldPosition);
		writer.WriteElementString<int>("WorldOrientation", (int)this.WorldOrientation);
		WorldPath worldPath = this.WorldPath;
		writer.WriteElementSerializable<WorldPath>("WorldPath", ref worldPath);
	}
	#endregion
	#region IGameEntity
	public double EstimatedTimeOfArrival { get; private set; }
	public override GameEntityGUID GUID
	{
		get
		{
			return this.guid;
		}
	}
	public bool IsAbleToMove
	{
		get
		{
			return !this.IsLocked;
		}
	}
	public bool IsLocked
	{
		get
		{
			return this.lockedByEntities.Count != 0;
		}
	}
	public bool IsMoving
	{
		get
		{
			// This is true only when an arrival time has been set and has not yet passed. For
			// example, a time of 12.0 at Game.Time 10.0 gives true, at 13.0 gives false, and
			// MaxValue always gives false.
			return Math.Abs(this.EstimatedTimeOfArrival - double.MaxValue) >= double.Epsilon && this.EstimatedTimeOfArrival >= Game.Time;
		}
	}
	/// <summary>
	/// Locking twice with the same guid is ignored, and one unlock removes that locker. The army
	/// stays locked while any other locker remains.
	/// </summary>
	void ILockableTarget.Lock(GameEntityGUID lockedByGuid, bool locked)
	{
		if (locked)
		{
			if (!this.lockedByEntities.Contains(lockedByGuid))
			{
				this.lockedByEntities.Add(lockedByGuid);
			}
		}
		else
		{
			this.lockedByEntities.Remove(lockedByGuid);
		}
	}
	#endregion
	#region ILineOfSightEntity
	public LineOfSightData LineOfSightData { get; set; }
	public bool LineOfSightActive { get; set; }
	public bool LineOfSightDirty { get; set; }
	public int LineOfSightVisionRange
	{
		get
		{
			return Mathf.RoundToInt(this.GetPropertyValue(SimulationProperties.VisionRange));
		}
	}
	public int LineOfSightVisionHeight
	{
		get
		{
			return Mathf.RoundToInt(this.GetPropertyValue(SimulationProperties.VisionHeight));
		}
	}
	#endregion
	#region IPathfindingContextProvider
	StaticString ICategoryProvider.Category
	{
		get
		{
			return (StaticString)Army.ReadOnlyCategory;
		}
	}
	StaticString ICategoryProvider.SubCategory
	{
		get
		{
			return StaticString.Empty;
		}
	}
	public PathfindingContext Context
	{
		get
		{
			// One context is created per army and reused on later calls. Movement points are
			// refreshed on every call and Goal is reset to Invalid, so callers must set the goal
			// again after each get.
			if (this.pathfindingContext == null)
			{
				this.pathfindingContext = new PathfindingContext(this.guid, this.Empire, this.Units, this.GetPropertyValue(SimulationProperties.Movement), this.GetPropertyValue(SimulationProperties.MaximumMovement));
			}
			else
			{
				this.pathfindingContext.RefreshMovementCapacity(this.Units);
			}
			this.pathfindingContext.RefreshMovementPoint(this.GetPropertyValue(SimulationProperties.Movement), this.GetPropertyValue(SimulationProperties.MaximumMovement));
			this.pathfindingContext.Goal = WorldPosition.Invalid;
			return this.pathfindingContext;
		}
	}
	#endregion
	#region IWorldPositionable
	[XmlElement(ElementName = "UserDefinedName")]
	public string UserDefinedName
	{
		get
		{
			return this.userDefinedName;
		}
		set
		{
			this.userDefinedName = value;
		}
	}
	[XmlIgnore]
	public string LocalizedName
	{
		// A user-given name takes priority over everything else. Otherwise the base name, prefixed
		// with "%", is passed as the localization key with the base name itself as the fallback.
		// Without a localization service, the base name is returned as it is.
		get
		{
			if (!string.IsNullOrEmpty(this.userDefinedName))
			{
				return this.userDefinedName;
			}
			ILocalizationService localizationService = Services.GetService<ILocalizationService>();
			if (localizationService != null)
			{
				string value = "%" + base.Name;
				return localizationService.Localize(value, base.Name);
			}
			return base.Name;
		}
	}
	public WorldOrientation WorldOrientation { get; set; }
	public WorldPath WorldPath { get; private set; }
	public WorldPosition WorldPosition
	{
		get
		{
			return this.worldPosition;
		}
		private set
		{
			// Assigning the current value does nothing, so the grid map and listeners are touched
			// only on a real move.
			if (this.worldPosition != value)
			{
				WorldPosition lastPosition = this.worldPosition;
				this.worldPosition = value;
				this.OnWorldPositionChange(lastPosition, this.worldPosition);
				if (WorldPositionChange != null)
				{
					WorldPositionChange(this, new ArmyWorldPositionChangeEventArgs(this, this.WorldPosition));
				}
			}
		}
	}
	#endregion
	#region IAttributeFeatureProvider
	float IAttributeFeatureProvider.GetAttributeValue(StaticString attributeName)
	{
		return this.GetPropertyValue(attributeName);
	}
	#endregion
	#region IPropertyEffectFeatureProvider
	SimulationObject IPropertyEffectFeatureProvider.GetSimulationObject()
	{
		return base.SimulationObject;
	}
	#endregion
	#region Events
	public event EventHandler<ArmyWorldPathChangeEventArgs> WorldPathChange;
	public event EventHandler<ArmyWorldPositionChangeEventArgs> WorldPositionChange;
	#endregion
	#region Attributes
	private GridMap<Army> armiesMap;
	private int lastLineOfSightRange;
	private int lastLineOfSightHeight;
	private GameEntityGUID guid;
	private string userDefinedName;
	private PathfindingContext pathfindingContext;
	/// <summary>
	/// This list holds the guids of the entities that currently lock this army. A non-empty list
	/// makes IsLocked true and IsAbleToMove false.
	/// </summary>
	private readonly List<ulong> lockedByEntities = new List<ulong>();
	public static readonly string ReadOnlyCategory = "Army";
	private WorldPosition worldPosition = default(WorldPosition);
	#endregion
}
#endregion
#endregion
