#region Header
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Game.Orders;
using Cyrotor.Unity.Simulation;
using Cyrotor.Xml;
using UnityEngine;
#endregion

/// <summary>
/// The empire's armies and unit designs: armies made from a garrison, units moved between garrisons, disbanded,
/// retrofitted and healed, and the catalogue of unit designs (those of the database that the empire unlocked, and the
/// user-defined ones with their revisions).
/// </summary>
[OrderProcessor(typeof(OrderTransferGarrisonToNewArmy), "TransferGarrisonToNewArmy")]
[OrderProcessor(typeof(OrderTransferUnits), "TransferUnits")]
[OrderProcessor(typeof(OrderDisbandUnits), "DisbandUnits")]
[OrderProcessor(typeof(OrderDestroyArmy), "DestroyArmy")]
[OrderProcessor(typeof(OrderCreateUnitDesign), "CreateUnitDesign")]
[OrderProcessor(typeof(OrderEditUnitDesign), "EditUnitDesign")]
[OrderProcessor(typeof(OrderRemoveUnitDesign), "RemoveUnitDesign")]
[OrderProcessor(typeof(OrderRetrofitUnit), "RetrofitUnit")]
[OrderProcessor(typeof(OrderHealUnits), "HealUnits")]
[OrderProcessor(typeof(OrderSpawnArmy), "SpawnArmy")]
[OrderProcessor(typeof(OrderSpawnUnit), "SpawnUnit")]
[OrderProcessor(typeof(OrderAttack), "Attack")]
[OrderProcessor(typeof(OrderUpdateArmyObjective), "UpdateArmyObjective")]
public class DepartmentOfDefense : Agency, IUnitDesignDatabase
{
	public static readonly char[] ItemSeparators = new char[] { '#' };

	public DepartmentOfDefense(global::Empire empire) : base(empire)
	{
	}

	/// <summary>
	/// How a design is registered: Available is shown and buildable, Hidden is buildable but not listed (designs of
	/// bought units).
	/// </summary>
	public enum UnitDesignState
	{
		Available,
		Hidden
	}

	/// <summary>
	/// A unit to make: its GUID and the name of its design.
	/// </summary>
	public struct UnitDescriptor
	{
		public GameEntityGUID GameEntityGUID { get; set; }

		public StaticString UnitDesignName { get; set; }
	}

	public event CollectionChangeEventHandler ArmiesCollectionChange;

	public event EventHandler<ArmyObjectiveUpdatedEventArgs> ObjectiveUpdateChange;

	public ReadOnlyCollection<Army> Armies
	{
		get
		{
			return this.armies.AsReadOnly();
		}
	}

	public IUnitDesignDatabase UnitDesignDatabase
	{
		get
		{
			return this;
		}
	}

	public ReadOnlyCollection<UnitDesign> DatabaseCompatibleUnitDesigns
	{
		get
		{
			IDatabase<UnitDesign> database = Databases.GetDatabase<UnitDesign>(false);
			UnitDesign[] unitDesigns = (database != null) ? database.GetValues() : new UnitDesign[0];
			return unitDesigns.Where(design => !(design is UnitProfile) || !((UnitProfile)design).IsHero).ToList().AsReadOnly();
		}
	}

	public ReadOnlyCollection<UnitDesign> UserDefinedUnitDesigns
	{
		get
		{
			return this.availableUnitDesigns.Where(design => !string.IsNullOrEmpty(design.UserDefinedName)).ToList().AsReadOnly();
		}
	}

	public ReadOnlyCollection<UnitBodyDefinition> AvailableUnitBodyDefinitions
	{
		get
		{
			return this.GetAvailableUnitBodyDefinitionsAsEnumerable().ToList().AsReadOnly();
		}
	}

	#region Static rules

	/// <summary>
	/// A unit of the design, with the given GUID, its health full.
	/// </summary>
	public static Unit CreateUnitByDesign(GameEntityGUID guid, UnitDesign unitDesign)
	{
		Unit unit = new Unit(guid);
		unit.UnitDesign = unitDesign;
		DepartmentOfDefense.ApplyEquipmentSet(unit);
		unit.SetPropertyBaseValue(SimulationProperties.Health, unit.GetPropertyValue(SimulationProperties.MaximumHealth));
		unit.SetPropertyBaseValue(SimulationProperties.Movement, unit.GetPropertyValue(SimulationProperties.MaximumMovement));
		unit.Refresh(false);
		return unit;
	}

	/// <summary>
	/// Gives the unit the effects of the items of its design's equipment set (RemoveEquipmentSet takes them back).
	/// </summary>
	public static void ApplyEquipmentSet(Unit unit)
	{
		foreach (SimulationDescriptor descriptor in DepartmentOfDefense.GetEquipmentDescriptors(unit.UnitDesign))
		{
			unit.AddDescriptor(descriptor, true);
		}
		unit.Refresh(false);
	}

	/// <summary>
	/// Gives the design's equipment set as many accessory slots as its unit (the design's context) has room for;
	/// the slots already there stay.
	/// </summary>
	public static void ForceUnitEquipmentAccessoriesSlots(UnitDesign unitDesign)
	{
		if (unitDesign.Context == null)
		{
			return;
		}
		int count = (int)unitDesign.Context.GetPropertyValue(SimulationProperties.AccessoriesSlotCount);
		List<UnitEquipmentSet.Slot> slots = new List<UnitEquipmentSet.Slot>(unitDesign.UnitEquipmentSet.Slots ?? new UnitEquipmentSet.Slot[0]);
		for (int index = slots.Count(slot => slot.SlotType == UnitEquipmentSet.AccessoryType); index < count; index++)
		{
			UnitEquipmentSet.Slot slot = new UnitEquipmentSet.Slot();
			slot.Name = UnitEquipmentSet.AccessoryType + index;
			slot.SlotType = UnitEquipmentSet.AccessoryType;
			slot.ItemName = StaticString.Empty;
			slots.Add(slot);
		}
		unitDesign.UnitEquipmentSet.Slots = slots.ToArray();
	}

	/// <summary>
	/// The descriptors of the equipped items (each item once, however many slots it takes): the item's own and those
	/// of its slot of the slot type where it stands.
	/// </summary>
	private static List<SimulationDescriptor> GetEquipmentDescriptors(UnitDesign unitDesign)
	{
		List<SimulationDescriptor> descriptors = new List<SimulationDescriptor>();
		IDatabase<ItemDefinition> database = Databases.GetDatabase<ItemDefinition>(false);
		if (unitDesign == null || database == null || unitDesign.UnitEquipmentSet == null || unitDesign.UnitEquipmentSet.Slots == null)
		{
			return descriptors;
		}
		List<StaticString> equipped = new List<StaticString>();
		foreach (UnitEquipmentSet.Slot slot in unitDesign.UnitEquipmentSet.Slots)
		{
			ItemDefinition itemDefinition;
			if (StaticString.IsNullOrEmpty(slot.ItemName) || equipped.Contains(slot.ItemName) || !database.TryGetValue(slot.ItemName.ToString().Split(DepartmentOfDefense.ItemSeparators)[0], out itemDefinition))
			{
				continue;
			}
			equipped.Add(slot.ItemName);
			descriptors.AddRange(itemDefinition.Descriptors ?? new SimulationDescriptor[0]);
			foreach (ItemDefinition.Slot itemSlot in itemDefinition.Slots ?? new ItemDefinition.Slot[0])
			{
				if (itemSlot.SlotType == slot.SlotType && itemSlot.SimulationDescriptorReferences != null)
				{
					SimulationDescriptor[] slotDescriptors = null;
					descriptors.AddRange(SimulationDescriptorReference.GetSimulationDescriptorsFromXmlReferences(itemSlot.SimulationDescriptorReferences, ref slotDescriptors));
				}
			}
		}
		descriptors.RemoveAll(descriptor => descriptor == null);
		return descriptors;
	}

	/// <summary>
	/// A unit in a city regains each turn the share of its maximum health that the city's regeneration modifier gives,
	/// once more for each rebuilt pacified village.
	/// </summary>
	public static void RegenUnit(Unit unit, float regenModifier, int pacifiedVillageCount)
	{
		float maximumHealth = unit.GetPropertyValue(SimulationProperties.MaximumHealth);
		float health = unit.GetPropertyValue(SimulationProperties.Health);
		float regen = maximumHealth * regenModifier * (1f + pacifiedVillageCount);
		unit.SetPropertyBaseValue(SimulationProperties.Health, Mathf.Min(maximumHealth, health + regen));
		unit.Refresh(false);
	}

	/// <summary>
	/// A tile where a new army may stand: on the map, passable for the capacity, and with no army on it.
	/// </summary>
	public static bool CheckWhetherTargetPositionIsValidForUseAsArmySpawnLocation(WorldPosition worldPosition, PathfindingMovementCapacity movementCapacity)
	{
		if (!worldPosition.IsValid)
		{
			return false;
		}
		global::Game game = Services.GetService<IGameService>().Game as global::Game;
		IPathfindingService pathfindingService = game.Services.GetService<IPathfindingService>();
		if (pathfindingService != null && !pathfindingService.IsTilePassable(worldPosition, movementCapacity, PathfindingFlags.IgnoreArmies))
		{
			return false;
		}
		Cyrotor.Utilities.Maps.GridMap<Army> armiesMap = game.World.Atlas.GetMap(WorldAtlas.Maps.Armies) as Cyrotor.Utilities.Maps.GridMap<Army>;
		return armiesMap == null || armiesMap.GetValue(worldPosition) == null;
	}

	#endregion

	#region Armies

	/// <summary>
	/// A unit of the design that belongs to no garrison and is not registered (a preview).
	/// </summary>
	public Unit CreateTemporaryUnit(GameEntityGUID guid, UnitDesign unitDesign)
	{
		return DepartmentOfDefense.CreateUnitByDesign(guid, unitDesign);
	}


	/// <summary>
	/// A preview copy of the unit: a copy of its design (editing it leaves the unit's alone), its properties' base
	/// values and its skill levels, in no garrison.
	/// </summary>
	public Unit GenerateClone(Unit unit, GameEntityGUID guid)
	{
		Unit clone = DepartmentOfDefense.CreateUnitByDesign(guid, (UnitDesign)unit.UnitDesign.Clone());
		for (int index = 0; index < unit.SimulationObject.Properties.Count; index++)
		{
			StaticString propertyName = unit.SimulationObject.Properties.Data[index].Name;
			clone.SetPropertyBaseValue(propertyName, unit.GetPropertyBaseValue(propertyName));
		}
		IDatabase<UnitSkill> database = Databases.GetDatabase<UnitSkill>(false);
		foreach (UnitSkill unitSkill in (database != null) ? database.GetValues() : new UnitSkill[0])
		{
			if (unit.IsSkillUnlocked(unitSkill.Name))
			{
				clone.UnlockSkill(unitSkill, unit.GetSkillLevel(unitSkill.Name));
			}
		}
		clone.Refresh(true);
		return clone;
	}

	/// <summary>
	/// Takes back from the unit the effects of its design's equipment set.
	/// </summary>
	public void RemoveEquipmentSet(Unit unit)
	{
		foreach (SimulationDescriptor descriptor in DepartmentOfDefense.GetEquipmentDescriptors(unit.UnitDesign))
		{
			unit.RemoveDescriptor(descriptor, true);
		}
		unit.Refresh(false);
	}

	/// <summary>
	/// Puts back in each empty slot of the set the item that the default set has there.
	/// </summary>
	public void GenerateUnitEquipmentDefault(UnitEquipmentSet defaultUnitEquipmentSet, UnitEquipmentSet unitEquipmentSet)
	{
		if (defaultUnitEquipmentSet == null || defaultUnitEquipmentSet.Slots == null || unitEquipmentSet.Slots == null)
		{
			return;
		}
		for (int index = 0; index < unitEquipmentSet.Slots.Length; index++)
		{
			if (!StaticString.IsNullOrEmpty(unitEquipmentSet.Slots[index].ItemName))
			{
				continue;
			}
			foreach (UnitEquipmentSet.Slot defaultSlot in defaultUnitEquipmentSet.Slots)
			{
				if (defaultSlot.Name == unitEquipmentSet.Slots[index].Name && !StaticString.IsNullOrEmpty(defaultSlot.ItemName))
				{
					unitEquipmentSet.Slots[index].ItemName = defaultSlot.ItemName;
					break;
				}
			}
		}
	}

	/// <summary>
	/// What putting the unit (a hero) on the new design costs: the costs of the items of the new design that the
	/// unit's design does not hold, summed by resource (valued for the empire).
	/// </summary>
	public ConstructionCost[] GetRetrofitCosts(Unit unit, UnitDesign newUnitDesign)
	{
		List<ConstructionCost> costs = new List<ConstructionCost>();
		IDatabase<ItemDefinition> database = Databases.GetDatabase<ItemDefinition>(false);
		if (database == null || newUnitDesign == null || newUnitDesign.UnitEquipmentSet == null || newUnitDesign.UnitEquipmentSet.Slots == null)
		{
			return costs.ToArray();
		}
		List<StaticString> held = new List<StaticString>();
		if (unit.UnitDesign != null && unit.UnitDesign.UnitEquipmentSet != null && unit.UnitDesign.UnitEquipmentSet.Slots != null)
		{
			held.AddRange(unit.UnitDesign.UnitEquipmentSet.Slots.Select(slot => slot.ItemName));
		}
		List<StaticString> counted = new List<StaticString>();
		foreach (UnitEquipmentSet.Slot slot in newUnitDesign.UnitEquipmentSet.Slots)
		{
			ItemDefinition itemDefinition;
			if (StaticString.IsNullOrEmpty(slot.ItemName) || held.Contains(slot.ItemName) || counted.Contains(slot.ItemName) || !database.TryGetValue(slot.ItemName.ToString().Split(DepartmentOfDefense.ItemSeparators)[0], out itemDefinition) || itemDefinition.Costs == null)
			{
				continue;
			}
			counted.Add(slot.ItemName);
			foreach (IConstructionCost itemCost in itemDefinition.Costs)
			{
				ConstructionCost cost = costs.Find(match => match.ResourceName == itemCost.ResourceName);
				if (cost == null)
				{
					cost = new ConstructionCost(itemCost.ResourceName, 0f, true);
					costs.Add(cost);
				}
				cost.Value += itemCost.GetValue(base.Empire.SimulationObject);
			}
		}
		return costs.ToArray();
	}

	public Army GetArmy(GameEntityGUID guid)
	{
		for (int index = 0; index < this.armies.Count; index++)
		{
			if (this.armies[index].GUID == guid)
			{
				return this.armies[index];
			}
		}
		return null;
	}

	/// <summary>
	/// An army of this empire or another garrison (a city) found in the game entity repository.
	/// </summary>
	public Garrison GetGarrison(GameEntityGUID guid)
	{
		Army army = this.GetArmy(guid);
		if (army != null)
		{
			return army;
		}
		IGameEntity gameEntity;
		if (this.GameEntityRepositoryService.TryGetValue(guid, out gameEntity))
		{
			return gameEntity as Garrison;
		}
		return null;
	}

	/// <summary>
	/// Makes an army of the empire (ClassArmy) at the position: a simulation child of the empire, registered in the repository
	/// and placed on the Armies map.
	/// </summary>
	public Army CreateArmy(GameEntityGUID guid, WorldPosition worldPosition)
	{
		Army army = new Army(guid);
		SimulationDescriptor classArmy;
		if (Databases.GetDatabase<SimulationDescriptor>(false).TryGetValue("ClassArmy", out classArmy))
		{
			army.AddDescriptor(classArmy, false);
		}
		army.Empire = this.OwnerEmpire;
		this.OwnerEmpire.AddChild(army.SimulationObject);
		this.armies.Add(army);
		this.GameEntityRepositoryService.Register(army);
		army.SetWorldPositionAndTeleport(worldPosition);
		army.Refresh(false);
		this.OnArmiesCollectionChange(CollectionChangeAction.Add, army);
		return army;
	}

	public void RemoveArmy(Army army)
	{
		if (army == null || !this.armies.Remove(army))
		{
			return;
		}
		foreach (Unit unit in army.Units.ToList())
		{
			army.RemoveUnit(unit);
			this.GameEntityRepositoryService.Unregister(unit.GUID);
			unit.Dispose();
		}
		this.OwnerEmpire.RemoveChild(army.SimulationObject);
		this.GameEntityRepositoryService.Unregister(army.GUID);
		this.OnArmiesCollectionChange(CollectionChangeAction.Remove, army);
		army.Dispose();
	}

	/// <summary>
	/// The garrison's units with no health left die and leave the game entity repository.
	/// </summary>
	public void UpdateLifeAfterEncounter(Garrison garrison)
	{
		List<Unit> units = garrison.Units.ToList();
		garrison.UpdateLifeAfterEncounter(garrison.Encounter);
		foreach (Unit unit in units)
		{
			if (unit.Garrison != garrison)
			{
				this.GameEntityRepositoryService.Unregister(unit.GUID);
			}
		}
	}

	public void CleanGarrisonAfterEncounter(Garrison garrison)
	{
		Army army = garrison as Army;
		if (army != null && army.IsEmpty)
		{
			this.RemoveArmy(army);
		}
	}

	/// <summary>
	/// The army may lay siege to the city: a city of another empire, an army with units and out of any encounter; with
	/// ignoreOtherSiege false, no other empire besieges the city; with checkPosition, the army stands on one of the
	/// city's districts.
	/// </summary>
	public bool CanBesiegeCity(Army army, City city, bool ignoreOtherSiege, bool checkPosition)
	{
		if (army == null || city == null || city.Empire == army.Empire || army.IsInEncounter || army.StandardUnits.Count == 0)
		{
			return false;
		}
		if (!ignoreOtherSiege && city.BesiegingEmpire != null && city.BesiegingEmpire != army.Empire)
		{
			return false;
		}
		return !checkPosition || city.Districts.Any(district => district.WorldPosition == army.WorldPosition);
	}

	public bool CanBeHealedAtWorldPosition(WorldPosition worldPosition)
	{
		global::Game game = Services.GetService<IGameService>().Game as global::Game;
		IWorldPositionningService worldPositionningService = game.Services.GetService<IWorldPositionningService>();
		Region region = worldPositionningService.GetRegion(worldPosition);
		return region != null && region.City != null && region.City.Empire == this.OwnerEmpire;
	}

	#endregion

	#region Unit designs

	public bool CheckWhetherUnitBodyDefinitionIsValid(UnitBodyDefinition unitBodyDefinition)
	{
		return unitBodyDefinition != null && this.GetAvailableUnitBodyDefinitionsAsEnumerable().Contains(unitBodyDefinition);
	}

	public bool CheckWhetherUnitDesignIsValid(UnitDesign unitDesign)
	{
		return unitDesign != null && this.CheckWhetherUnitBodyDefinitionIsValid(unitDesign.UnitBodyDefinition);
	}

	/// <summary>
	/// The bodies of the registered designs.
	/// </summary>
	public IEnumerable<UnitBodyDefinition> GetAvailableUnitBodyDefinitionsAsEnumerable()
	{
		return this.availableUnitDesigns.Concat(this.hiddenUnitDesigns).Select(design => design.UnitBodyDefinition).Where(body => body != null).Distinct();
	}

	public IEnumerable<UnitDesign> GetAvailableUnitDesignsAsEnumerable()
	{
		return this.availableUnitDesigns;
	}

	public IEnumerable<UnitDesign> GetDatabaseCompatibleUnitDesignsAsEnumerable()
	{
		return this.DatabaseCompatibleUnitDesigns;
	}

	public IEnumerable<UnitDesign> GetUserDefinedUnitDesignsAsEnumerable()
	{
		return this.UserDefinedUnitDesigns;
	}

	public IEnumerable<UnitDesign> GetOutdatedUnitDesignsAsEnumerable()
	{
		return this.outdatedUnitDesigns;
	}

	public IEnumerable<UnitDesign> GetRegisteredUnitDesignsAsEnumerable()
	{
		return this.availableUnitDesigns.Concat(this.hiddenUnitDesigns);
	}

	public bool TryGetValue(uint model, out UnitDesign unitDesign, bool searchAlsoInOutdated = false)
	{
		unitDesign = this.Designs(searchAlsoInOutdated).FirstOrDefault(design => design.Model == model);
		return unitDesign != null;
	}

	public bool TryGetValue(uint model, uint modelRevision, out UnitDesign unitDesign, bool searchAlsoInOutdated = false)
	{
		unitDesign = this.Designs(searchAlsoInOutdated).FirstOrDefault(design => design.Model == model && design.ModelRevision == modelRevision);
		return unitDesign != null;
	}

	public bool TryGetValue(StaticString unitDesignName, out UnitDesign unitDesign, bool searchAlsoInOutdated = false)
	{
		unitDesign = this.Designs(searchAlsoInOutdated).FirstOrDefault(design => design.Name == unitDesignName);
		return unitDesign != null;
	}

	/// <summary>
	/// Registers a copy of the design under a new model number (revision 0).
	/// </summary>
	public UnitDesign RegisterUnitDesign(UnitDesign unitDesign, UnitDesignState state = UnitDesignState.Available)
	{
		UnitDesign registered = (UnitDesign)unitDesign.Clone();
		registered.Model = ++this.lastModel;
		registered.ModelRevision = 0u;
		if (state == UnitDesignState.Hidden)
		{
			this.hiddenUnitDesigns.Add(registered);
		}
		else
		{
			this.availableUnitDesigns.Add(registered);
		}
		return registered;
	}

	public UnitDesign RegisterHeroUnitDesign(UnitDesign unitDesign)
	{
		return this.RegisterUnitDesign(unitDesign, UnitDesignState.Hidden);
	}

	/// <summary>
	/// Registers each design of the database (heroes' profiles aside) whose prerequisites the empire meets and that is
	/// not registered yet.
	/// </summary>
	public void UnlockUnitDesign()
	{
		foreach (UnitDesign unitDesign in this.DatabaseCompatibleUnitDesigns)
		{
			if (this.GetRegisteredUnitDesignsAsEnumerable().Any(design => design.Name == unitDesign.Name))
			{
				continue;
			}
			bool prerequisitesMet = true;
			if (unitDesign.Prerequisites != null)
			{
				for (int index = 0; index < unitDesign.Prerequisites.Length; index++)
				{
					if (!unitDesign.Prerequisites[index].Check(this.OwnerEmpire))
					{
						prerequisitesMet = false;
						break;
					}
				}
			}
			if (prerequisitesMet && !unitDesign.Hidden)
			{
				this.RegisterUnitDesign(unitDesign, UnitDesignState.Available);
			}
		}
	}

	private IEnumerable<UnitDesign> Designs(bool searchAlsoInOutdated)
	{
		IEnumerable<UnitDesign> designs = this.GetRegisteredUnitDesignsAsEnumerable();
		return searchAlsoInOutdated ? designs.Concat(this.outdatedUnitDesigns) : designs;
	}

	#endregion

	#region Agency

	protected override IEnumerator OnInitialize()
	{
		yield return base.OnInitialize();
		this.GameEntityRepositoryService = Services.GetService<IGameService>().Game.Services.GetService<IGameEntityRepositoryService>();
		this.UnlockUnitDesign();
		base.Empire.RegisterPass("GameServerState_Turn_Begin", "SpawnStartingArmies", this.GameServerState_Turn_Begin_SpawnStartingArmies, new string[0]);
	}

	/// <summary>
	/// Reads the designs that WriteXml wrote (an edited design of the database's is its copy; a revision takes the
	/// place of the design of its name), then the armies, each a simulation child of the empire on its saved tile
	/// (OnLoadGame registers them), their units on their designs.
	/// </summary>
	public override void ReadXml(XmlReader reader)
	{
		base.ReadXml(reader);
		this.lastModel = Math.Max(this.lastModel, reader.GetAttribute<uint>("LastModel"));
		int count = reader.GetAttribute<int>("Count");
		reader.ReadStartElement("UnitDesigns");
		for (int index = 0; index < count; index++)
		{
			UnitDesign unitDesign;
			StaticString name = reader.GetAttribute("Name");
			unitDesign = Databases.GetDatabase<UnitDesign>(false).TryGetValue(name, out unitDesign) ? (UnitDesign)unitDesign.Clone() : new UnitDesign(name);
			unitDesign.UnitBodyDefinitionReference = new Cyrotor.Unity.Xml.XmlNamedReference(reader.GetAttribute("UnitBodyDefinition"));
			unitDesign.UserDefinedName = reader.GetAttribute("UserDefinedName");
			unitDesign.Model = reader.GetAttribute<uint>("Model");
			unitDesign.ModelRevision = reader.GetAttribute<uint>("ModelRevision");
			bool outdated = reader.GetAttribute<bool>("Outdated");
			unitDesign.UnitEquipmentSet = new UnitEquipmentSet { Slots = new UnitEquipmentSet.Slot[reader.GetAttribute<int>("Count")] };
			reader.ReadStartElement("UnitDesign");
			for (int slot = 0; slot < unitDesign.UnitEquipmentSet.Slots.Length; slot++)
			{
				unitDesign.UnitEquipmentSet.Slots[slot] = new UnitEquipmentSet.Slot { Name = reader.GetAttribute("Name"), ItemName = reader.GetAttribute("ItemName"), SlotType = reader.GetAttribute("SlotType") };
				reader.ReadStartElement("Slot");
			}
			reader.ReadEndElement("UnitDesign");
			this.availableUnitDesigns.RemoveAll(design => !outdated && design.Name == name);
			(outdated ? this.outdatedUnitDesigns : this.availableUnitDesigns).Add(unitDesign);
		}
		reader.ReadEndElement("UnitDesigns");
		count = reader.GetAttribute<int>("Count");
		reader.ReadStartElement("Armies");
		for (int index = 0; index < count; index++)
		{
			Army army = new Army(reader.GetAttribute<ulong>("GUID")) { Empire = this.OwnerEmpire };
			reader.ReadElementSerializable(ref army);
			this.OwnerEmpire.AddChild(army.SimulationObject);
			this.armies.Add(army);
		}

		reader.ReadEndElement("Armies");
	}

	/// <summary>
	/// Writes the last model number and the designs that the empire's orders made or changed (the created ones, which
	/// the database has not, the revisions, and the outdated ones that units may still use), then the armies.
	/// </summary>
	public override void WriteXml(XmlWriter writer)
	{
		base.WriteXml(writer);
		List<UnitDesign> unitDesigns = this.availableUnitDesigns.Where(design => design.ModelRevision > 0u || !Databases.GetDatabase<UnitDesign>(false).ContainsKey(design.Name)).Concat(this.outdatedUnitDesigns).ToList();
		writer.WriteStartElement("UnitDesigns");
		writer.WriteAttributeString("LastModel", this.lastModel);
		writer.WriteAttributeString("Count", unitDesigns.Count);
		foreach (UnitDesign unitDesign in unitDesigns)
		{
			writer.WriteStartElement("UnitDesign");
			writer.WriteAttributeString<string>("Name", unitDesign.Name);
			writer.WriteAttributeString<string>("UnitBodyDefinition", unitDesign.UnitBodyDefinitionReference);
			writer.WriteAttributeString("UserDefinedName", unitDesign.UserDefinedName);
			writer.WriteAttributeString("Model", unitDesign.Model);
			writer.WriteAttributeString("ModelRevision", unitDesign.ModelRevision);
			writer.WriteAttributeString("Outdated", this.outdatedUnitDesigns.Contains(unitDesign));
			writer.WriteAttributeString("Count", unitDesign.UnitEquipmentSet.Slots.Length);
			foreach (UnitEquipmentSet.Slot slot in unitDesign.UnitEquipmentSet.Slots)
			{
				writer.WriteStartElement("Slot");
				writer.WriteAttributeString<string>("Name", slot.Name);
				writer.WriteAttributeString<string>("ItemName", slot.ItemName);
				writer.WriteAttributeString<string>("SlotType", slot.SlotType);
				writer.WriteEndElement();
			}
			writer.WriteEndElement();
		}

		writer.WriteEndElement();
		writer.WriteStartElement("Armies");
		writer.WriteAttributeString("Count", this.armies.Count);
		for (int index = 0; index < this.armies.Count; index++)
		{
			Army army = this.armies[index];
			writer.WriteElementSerializable(ref army);
		}

		writer.WriteEndElement();
	}

	protected override IEnumerator OnLoadGame(Cyrotor.Unity.Game.Game game)
	{
		yield return base.OnLoadGame(game);
		foreach (Army army in this.armies)
		{
			this.GameEntityRepositoryService.Register(army);
			foreach (Unit unit in army.Units)
			{
				this.GameEntityRepositoryService.Register(unit);
			}

			army.Refresh(false);
		}
	}

	protected override void OnRelease()
	{
		foreach (Army army in this.armies.ToList())
		{
			this.RemoveArmy(army);
		}
		base.OnRelease();
	}

	#endregion

	#region Orders

	private bool TransferGarrisonToNewArmyPreprocessor(OrderTransferGarrisonToNewArmy order)
	{
		Garrison garrison = this.GetGarrison(order.GarrisonGuid);
		if (garrison == null || garrison.Empire != this.OwnerEmpire || order.TransferedUnitGUIDs == null || order.TransferedUnitGUIDs.Length == 0)
		{
			return false;
		}
		for (int index = 0; index < order.TransferedUnitGUIDs.Length; index++)
		{
			if (!garrison.Units.Any(unit => unit.GUID == order.TransferedUnitGUIDs[index]))
			{
				return false;
			}
		}
		if (!DepartmentOfDefense.CheckWhetherTargetPositionIsValidForUseAsArmySpawnLocation(order.ArmyWorldPosition, PathfindingMovementCapacity.Ground))
		{
			return false;
		}
		order.ArmyGuid = this.GameEntityRepositoryService.GenerateGUID();
		return true;
	}

	private IEnumerator TransferGarrisonToNewArmyProcessor(OrderTransferGarrisonToNewArmy order)
	{
		Garrison garrison = this.GetGarrison(order.GarrisonGuid);
		Army army = this.CreateArmy(order.ArmyGuid, order.ArmyWorldPosition);
		if (!StaticString.IsNullOrEmpty(order.Tag))
		{
			army.SimulationObject.Tags.AddTag(order.Tag);
		}
		this.MoveUnits(garrison, army, order.TransferedUnitGUIDs);
		army.SetPropertyBaseValue(SimulationProperties.Movement, army.GetPropertyValue(SimulationProperties.MaximumMovement));
		army.Refresh(false);
		yield break;
	}

	/// <summary>
	/// The server checks the tile and the designs (the empire's, else the database's) and picks the GUIDs of the army
	/// and of each unit.
	/// </summary>
	private bool SpawnArmyPreprocessor(OrderSpawnArmy order)
	{
		if (order.UnitDescriptors.Length == 0 || !DepartmentOfDefense.CheckWhetherTargetPositionIsValidForUseAsArmySpawnLocation(order.WorldPosition, PathfindingMovementCapacity.Ground))
		{
			return false;
		}
		for (int index = 0; index < order.UnitDescriptors.Length; index++)
		{
			if (this.FindUnitDesign(order.UnitDescriptors[index].UnitDesignName) == null)
			{
				return false;
			}
			order.UnitDescriptors[index].GameEntityGUID = this.GameEntityRepositoryService.GenerateGUID();
		}
		order.GameEntityGUID = this.GameEntityRepositoryService.GenerateGUID();
		return true;
	}

	/// <summary>
	/// Makes the army on the tile with a unit of each design, at the order's level, its movement points full.
	/// </summary>
	private IEnumerator SpawnArmyProcessor(OrderSpawnArmy order)
	{
		Army army = this.CreateArmy(order.GameEntityGUID, order.WorldPosition);
		for (int index = 0; index < order.UnitDescriptors.Length; index++)
		{
			Unit unit = DepartmentOfDefense.CreateUnitByDesign(order.UnitDescriptors[index].GameEntityGUID, this.FindUnitDesign(order.UnitDescriptors[index].UnitDesignName));
			unit.SetPropertyBaseValue(SimulationProperties.Level, (float)order.Level);
			army.AddUnit(unit);
			this.GameEntityRepositoryService.Register(unit);
		}
		army.SetPropertyBaseValue(SimulationProperties.Movement, army.GetPropertyValue(SimulationProperties.MaximumMovement));
		army.Refresh(false);
		yield break;
	}

	/// <summary>
	/// The server checks the design and the garrison (the empire's, with a free slot) and picks the unit's GUID.
	/// </summary>
	private bool SpawnUnitPreprocessor(OrderSpawnUnit order)
	{
		IGameEntity gameEntity;
		Garrison garrison = this.GameEntityRepositoryService.TryGetValue(order.DestinationGarrisonGUID, out gameEntity) ? gameEntity as Garrison : null;
		if (garrison == null || garrison.Empire != this.OwnerEmpire || garrison.CurrentUnitSlot >= garrison.MaximumUnitSlot || this.FindUnitDesign(order.UnitDesignName) == null)
		{
			return false;
		}
		order.UnitGUID = this.GameEntityRepositoryService.GenerateGUID();
		return true;
	}

	/// <summary>
	/// Adds a unit of the design, at the order's level, to the garrison.
	/// </summary>
	private IEnumerator SpawnUnitProcessor(OrderSpawnUnit order)
	{
		IGameEntity garrison;
		this.GameEntityRepositoryService.TryGetValue(order.DestinationGarrisonGUID, out garrison);
		Unit unit = DepartmentOfDefense.CreateUnitByDesign(order.UnitGUID, this.FindUnitDesign(order.UnitDesignName));
		unit.SetPropertyBaseValue(SimulationProperties.Level, (float)order.Level);
		unit.Refresh(false);
		((Garrison)garrison).AddUnit(unit);
		this.GameEntityRepositoryService.Register(unit);
		yield break;
	}

	/// <summary>
	/// An army of the empire, out of any encounter, attacks a garrison of another empire on a neighbouring tile (a
	/// city through one of its districts): the server names the encounter and creates it through its own player
	/// controller (OrderCreateEncounter, or OrderCreateCityAssaultEncounter for a city).
	/// </summary>
	private bool AttackPreprocessor(OrderAttack order)
	{
		IGameEntity attacker;
		IGameEntity defender;
		this.GameEntityRepositoryService.TryGetValue(order.AttackerGUID, out attacker);
		this.GameEntityRepositoryService.TryGetValue(order.DefenderGUID, out defender);
		Army army = attacker as Army;
		District district = defender as District;
		IGarrison garrison = (district != null) ? district.City : defender as IGarrison;
		if (army == null || army.Empire != this.OwnerEmpire || army.IsInEncounter || garrison == null || garrison.Empire == this.OwnerEmpire || garrison.IsInEncounter || !(defender is IWorldPositionable) || (defender is ILockableTarget && ((ILockableTarget)defender).IsLocked))
		{
			return false;
		}
		IWorldPositionningService worldPositionningService = Services.GetService<IGameService>().Game.Services.GetService<IWorldPositionningService>();
		if (worldPositionningService.GetDistance(army.WorldPosition, ((IWorldPositionable)defender).WorldPosition) != 1)
		{
			return false;
		}
		order.EncounterGUID = this.GameEntityRepositoryService.GenerateGUID();
		new IGameEntity[] { army, defender }.OfType<ILockableTarget>().ToList().ForEach(target => target.Lock(order.EncounterGUID, true));
		this.OwnerEmpire.PlayerControllers.Server.PostOrder((district == null) ? new OrderCreateEncounter(order.EncounterGUID, order.AttackerGUID, order.DefenderGUID, order.Instant) : new OrderCreateCityAssaultEncounter(order.EncounterGUID, order.AttackerGUID, district.City.GUID, district.City.GUID, order.Instant));
		return true;
	}

	private IEnumerator AttackProcessor(OrderAttack order)
	{
		yield break;
	}

	/// <summary>
	/// A quest gives an army of this empire a valid objective.
	/// </summary>
	private bool UpdateArmyObjectivePreprocessor(OrderUpdateArmyObjective order)
	{
		return this.GetArmy(order.ArmyGUID) != null && order.Objective != null && order.Objective.IsValid;
	}

	/// <summary>
	/// Raises the objective's change, which the empire's AI quest manager turns into a commander of the army.
	/// </summary>
	private IEnumerator UpdateArmyObjectiveProcessor(OrderUpdateArmyObjective order)
	{
		if (this.ObjectiveUpdateChange != null)
		{
			this.ObjectiveUpdateChange(this, new ArmyObjectiveUpdatedEventArgs(order.ArmyGUID, order.Objective));
		}
		yield break;
	}

	/// <summary>
	/// At the begin of turn 0 (a game saved after a turn ended and loaded again is past it), each "SpawnArmy" command
	/// of the faction's traits spawns an army of the designs it names at the empire's spawn location.
	/// </summary>
	private IEnumerator GameServerState_Turn_Begin_SpawnStartingArmies(string context, string name)
	{
		global::Game game = Services.GetService<IGameService>().Game as global::Game;
		IEnumerable<FactionTrait.Command> commands = Faction.EnumerableTraits(this.OwnerEmpire.Faction).Where(trait => trait.Commands != null).SelectMany(trait => trait.Commands);
		foreach (FactionTrait.Command command in commands.Where(command => game.Turn == 0 && command.Name == "SpawnArmy"))
		{
			this.OwnerEmpire.PlayerControllers.Server.PostOrder(new OrderSpawnArmy(this.OwnerEmpire.Index, game.World.SpawnLocations[this.OwnerEmpire.Index], Array.ConvertAll(command.Arguments, argument => (StaticString)argument)));
		}

		yield break;
	}

	/// <summary>
	/// The design of the name that the empire registered, else the database's; null when there is none. A saved unit's
	/// design is the one of its revision, outdated or not.
	/// </summary>
	internal UnitDesign FindUnitDesign(StaticString unitDesignName, uint? modelRevision = null)
	{
		UnitDesign unitDesign = this.Designs(modelRevision != null).FirstOrDefault(design => design.Name == unitDesignName && design.ModelRevision == (modelRevision ?? design.ModelRevision));
		if (unitDesign != null)
		{
			return unitDesign;
		}
		IDatabase<UnitDesign> database = Databases.GetDatabase<UnitDesign>(false);
		return (database != null && database.TryGetValue(unitDesignName, out unitDesign)) ? unitDesign : null;
	}

	private bool TransferUnitsPreprocessor(OrderTransferUnits order)
	{
		Garrison source = this.GetGarrison(order.SourceGuid);
		Garrison destination = this.GetGarrison(order.DestinationGuid);
		if (source == null || destination == null || source == destination || source.Empire != this.OwnerEmpire || destination.Empire != this.OwnerEmpire)
		{
			return false;
		}
		if (order.TransferedUnitGuids == null || !order.TransferedUnitGuids.All(guid => source.StandardUnits.Any(unit => unit.GUID == guid)))
		{
			return false;
		}
		return destination.CurrentUnitSlot + order.TransferedUnitGuids.Length <= destination.MaximumUnitSlot;
	}

	private IEnumerator TransferUnitsProcessor(OrderTransferUnits order)
	{
		Garrison source = this.GetGarrison(order.SourceGuid);
		this.MoveUnits(source, this.GetGarrison(order.DestinationGuid), order.TransferedUnitGuids);
		this.CleanGarrisonAfterEncounter(source);
		yield break;
	}

	private bool DisbandUnitsPreprocessor(OrderDisbandUnits order)
	{
		return order.DisbandedUnitGuids != null && order.DisbandedUnitGuids.Length > 0 && order.DisbandedUnitGuids.All(guid => this.FindUnit(guid) != null);
	}

	private IEnumerator DisbandUnitsProcessor(OrderDisbandUnits order)
	{
		for (int index = 0; index < order.DisbandedUnitGuids.Length; index++)
		{
			Unit unit = this.FindUnit(order.DisbandedUnitGuids[index]);
			if (unit == null)
			{
				continue;
			}
			Garrison garrison = unit.Garrison;
			garrison.RemoveUnit(unit);
			this.GameEntityRepositoryService.Unregister(unit.GUID);
			unit.Dispose();
			this.CleanGarrisonAfterEncounter(garrison);
		}
		yield break;
	}

	/// <summary>
	/// A quest's action (QuestBehaviourTreeNode_Action_DestroyArmy) names an army, of any empire, for a lesser empire
	/// to destroy.
	/// </summary>
	private bool DestroyArmyPreprocessor(OrderDestroyArmy order)
	{
		IGameEntity gameEntity;
		return this.GameEntityRepositoryService.TryGetValue(order.ArmyGuid, out gameEntity) && gameEntity is Army;
	}

	/// <summary>
	/// The army and its units leave the game through their empire's department, as a defeated army does.
	/// </summary>
	private IEnumerator DestroyArmyProcessor(OrderDestroyArmy order)
	{
		IGameEntity gameEntity;
		Army army = this.GameEntityRepositoryService.TryGetValue(order.ArmyGuid, out gameEntity) ? gameEntity as Army : null;
		if (army != null)
		{
			army.Empire.GetAgency<DepartmentOfDefense>().RemoveArmy(army);
		}
		yield break;
	}

	private bool CreateUnitDesignPreprocessor(OrderCreateUnitDesign order)
	{
		UnitBodyDefinition unitBodyDefinition;
		if (!Databases.GetDatabase<UnitBodyDefinition>(false).TryGetValue(order.UnitBodyDefinitionReference, out unitBodyDefinition))
		{
			return false;
		}
		if (!this.CheckWhetherUnitBodyDefinitionIsValid(unitBodyDefinition))
		{
			return false;
		}
		order.UnitDesignModel = this.lastModel + 1u;
		return true;
	}

	private IEnumerator CreateUnitDesignProcessor(OrderCreateUnitDesign order)
	{
		UnitDesign unitDesign = new UnitDesign(order.UnitBodyDefinitionReference.ToString() + "#" + order.UnitDesignModel);
		unitDesign.UnitBodyDefinitionReference = new Cyrotor.Unity.Xml.XmlNamedReference(order.UnitBodyDefinitionReference);
		unitDesign.UnitEquipmentSet = order.UnitEquipmentSet;
		unitDesign.UserDefinedName = order.UserDefinedName;
		unitDesign.Model = order.UnitDesignModel;
		unitDesign.ModelRevision = 0u;
		this.lastModel = Math.Max(this.lastModel, order.UnitDesignModel);
		this.availableUnitDesigns.Add(unitDesign);
		yield break;
	}

	private bool EditUnitDesignPreprocessor(OrderEditUnitDesign order)
	{
		UnitDesign unitDesign;
		if (!this.TryGetValue(order.UnitDesignModel, out unitDesign, false) || !this.availableUnitDesigns.Contains(unitDesign))
		{
			return false;
		}
		order.UnitDesignModelRevision = unitDesign.ModelRevision + 1u;
		return true;
	}

	/// <summary>
	/// The edited design becomes a new revision; the former revision is outdated (its units may be retrofitted).
	/// </summary>
	private IEnumerator EditUnitDesignProcessor(OrderEditUnitDesign order)
	{
		UnitDesign unitDesign;
		if (this.TryGetValue(order.UnitDesignModel, out unitDesign, false))
		{
			UnitDesign revision = (UnitDesign)unitDesign.Clone();
			revision.UnitEquipmentSet = order.UnitEquipmentSet;
			revision.ModelRevision = order.UnitDesignModelRevision;
			revision.ResetCaches();
			int index = this.availableUnitDesigns.IndexOf(unitDesign);
			this.availableUnitDesigns[index] = revision;
			this.outdatedUnitDesigns.Add(unitDesign);
		}
		yield break;
	}

	private bool RemoveUnitDesignPreprocessor(OrderRemoveUnitDesign order)
	{
		UnitDesign unitDesign;
		return this.TryGetValue(order.UnitDesignModel, out unitDesign, false) && this.availableUnitDesigns.Contains(unitDesign);
	}

	private IEnumerator RemoveUnitDesignProcessor(OrderRemoveUnitDesign order)
	{
		UnitDesign unitDesign;
		if (this.TryGetValue(order.UnitDesignModel, out unitDesign, false))
		{
			this.availableUnitDesigns.Remove(unitDesign);
			this.outdatedUnitDesigns.Add(unitDesign);
		}
		yield break;
	}

	/// <summary>
	/// Units whose design has a newer revision move to it.
	/// </summary>
	private bool RetrofitUnitPreprocessor(OrderRetrofitUnit order)
	{
		if (order.UnitGuids == null || order.UnitGuids.Length == 0)
		{
			return false;
		}
		for (int index = 0; index < order.UnitGuids.Length; index++)
		{
			Unit unit = this.FindUnit(order.UnitGuids[index]);
			if (unit == null || this.GetLatestRevision(unit.UnitDesign) == unit.UnitDesign)
			{
				return false;
			}
		}
		return true;
	}

	private IEnumerator RetrofitUnitProcessor(OrderRetrofitUnit order)
	{
		for (int index = 0; index < order.UnitGuids.Length; index++)
		{
			Unit unit = this.FindUnit(order.UnitGuids[index]);
			if (unit != null)
			{
				this.RemoveEquipmentSet(unit);
				unit.Retrofit(this.GetLatestRevision(unit.UnitDesign));
				DepartmentOfDefense.ApplyEquipmentSet(unit);
			}
		}
		yield break;
	}

	private bool HealUnitsPreprocessor(OrderHealUnits order)
	{
		Unit[] units = this.FindUnits(order.UnitGUIDs);
		if (units == null || !units.Any(unit => unit.IsWounded()))
		{
			return false;
		}
		DepartmentOfTheTreasury treasury = base.Empire.GetAgency<DepartmentOfTheTreasury>();
		return treasury.CanAfford(treasury.GetUnitHealCost(units));
	}

	/// <summary>
	/// Pays the heal cost and gives each unit its maximum health.
	/// </summary>
	private IEnumerator HealUnitsProcessor(OrderHealUnits order)
	{
		Unit[] units = this.FindUnits(order.UnitGUIDs);
		if (units == null)
		{
			yield break;
		}
		DepartmentOfTheTreasury treasury = base.Empire.GetAgency<DepartmentOfTheTreasury>();
		order.Costs = treasury.GetUnitHealCost(units);
		for (int index = 0; index < order.Costs.Length; index++)
		{
			treasury.TryTransferResources(this.OwnerEmpire, order.Costs[index].ResourceName, -order.Costs[index].GetValue());
		}
		for (int index = 0; index < units.Length; index++)
		{
			units[index].SetPropertyBaseValue(SimulationProperties.Health, units[index].GetPropertyValue(SimulationProperties.MaximumHealth));
			units[index].Refresh(false);
		}
	}

	#endregion

	private global::Empire OwnerEmpire
	{
		get
		{
			return base.Empire as global::Empire;
		}
	}

	private IGameEntityRepositoryService GameEntityRepositoryService { get; set; }

	private UnitDesign GetLatestRevision(UnitDesign unitDesign)
	{
		UnitDesign latest;
		if (unitDesign != null && this.TryGetValue(unitDesign.Model, out latest, false))
		{
			return latest;
		}
		return unitDesign;
	}

	private Unit FindUnit(GameEntityGUID guid)
	{
		IGameEntity gameEntity;
		if (this.GameEntityRepositoryService.TryGetValue(guid, out gameEntity))
		{
			Unit unit = gameEntity as Unit;
			if (unit != null && unit.Garrison != null && unit.Garrison.Empire == this.OwnerEmpire)
			{
				return unit;
			}
		}
		return null;
	}

	private Unit[] FindUnits(GameEntityGUID[] guids)
	{
		if (guids == null || guids.Length == 0)
		{
			return null;
		}
		Unit[] units = guids.Select(guid => this.FindUnit(guid)).ToArray();
		return units.Contains(null) ? null : units;
	}

	private void MoveUnits(Garrison source, Garrison destination, GameEntityGUID[] unitGuids)
	{
		for (int index = 0; index < unitGuids.Length; index++)
		{
			Unit unit = source.Units.FirstOrDefault(candidate => candidate.GUID == unitGuids[index]);
			if (unit == null)
			{
				continue;
			}
			bool isHero = unit == source.Hero;
			source.RemoveUnit(unit);
			if (isHero)
			{
				destination.SetHero(unit);
			}
			else
			{
				destination.AddUnit(unit);
			}
		}
	}

	private void OnArmiesCollectionChange(CollectionChangeAction action, Army army)
	{
		if (this.ArmiesCollectionChange != null)
		{
			this.ArmiesCollectionChange(this, new CollectionChangeEventArgs(action, army));
		}
	}

	private readonly List<Army> armies = new List<Army>();

	private readonly List<UnitDesign> availableUnitDesigns = new List<UnitDesign>();

	private readonly List<UnitDesign> hiddenUnitDesigns = new List<UnitDesign>();

	private readonly List<UnitDesign> outdatedUnitDesigns = new List<UnitDesign>();

	private uint lastModel;
}
