#region Header
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Game.Orders;
using Cyrotor.Unity.Simulation;
using Cyrotor.Xml;
#endregion

/// <summary>
/// The empire's heroes: generated from the hero profiles of the database, assigned to a city or an army (one hero a
/// garrison), taken out, and their skill levels unlocked with their skill points. A hero assigned to a garrison is
/// locked to it for the turns of its MaximumHeroAssignmentCooldown. The vault holds the empire's items kept for
/// later (boosters), which diplomacy hands to other empires.
/// </summary>
[OrderProcessor(typeof(OrderGenerateHero), "GenerateHero")]
[OrderProcessor(typeof(OrderChangeHeroAssignment), "ChangeHeroAssignment")]
[OrderProcessor(typeof(OrderUnlockUnitSkillLevel), "UnlockUnitSkillLevel")]
[OrderProcessor(typeof(OrderRemoveHero), "RemoveHero")]
public class DepartmentOfEducation : Agency
{
	public DepartmentOfEducation(global::Empire empire) : base(empire)
	{
	}

	public event System.ComponentModel.CollectionChangeEventHandler VaultItemsCollectionChange;

	/// <summary>
	/// Every hero of the empire, assigned or not.
	/// </summary>
	public List<Unit> Heroes
	{
		get
		{
			return this.heroes;
		}
	}

	/// <summary>
	/// A hero goes to a garrison of its own empire that has no hero yet.
	/// </summary>
	public static bool CanAssignHeroTo(Unit hero, Garrison garrison)
	{
		if (hero == null || garrison == null || garrison.Hero != null || garrison.IsInEncounter)
		{
			return false;
		}
		return hero.Garrison == null || hero.Garrison.Empire == garrison.Empire;
	}

	/// <summary>
	/// The turns the hero stays locked to its assignment (0 when it is free).
	/// </summary>
	public static int LockedRemainingTurns(Unit hero)
	{
		return Math.Max(0, UnityEngine.Mathf.CeilToInt(hero.GetPropertyValue(SimulationProperties.HeroAssignmentCooldown)));
	}

	public static bool IsLocked(Unit hero)
	{
		return DepartmentOfEducation.LockedRemainingTurns(hero) > 0;
	}

	/// <summary>
	/// The skills whose prerequisites the hero meets: each group of alternatives has one unlocked skill.
	/// </summary>
	public static IEnumerable<UnitSkill> GetAvailableUnitSkills(Unit hero)
	{
		IDatabase<UnitSkill> database = Databases.GetDatabase<UnitSkill>(false);
		foreach (UnitSkill unitSkill in (database != null) ? database.GetValues() : new UnitSkill[0])
		{
			if (unitSkill.UnitSkillPrerequisites.All(group => group.Length == 0 || group.Any(name => hero.IsSkillUnlocked(name))))
			{
				yield return unitSkill;
			}
		}
	}

	/// <summary>
	/// The next level of the skill exists, its prerequisites are met and the hero has the skill points for it.
	/// </summary>
	public static bool IsUnitSkillUnlockable(Unit hero, StaticString unitSkillName)
	{
		UnitSkill unitSkill;
		IDatabase<UnitSkill> database = Databases.GetDatabase<UnitSkill>(false);
		if (database == null || !database.TryGetValue(unitSkillName, out unitSkill) || !DepartmentOfEducation.GetAvailableUnitSkills(hero).Contains(unitSkill))
		{
			return false;
		}
		int nextLevel = hero.GetSkillLevel(unitSkillName) + 1;
		if (unitSkill.UnitSkillLevels == null || nextLevel >= unitSkill.UnitSkillLevels.Length)
		{
			return false;
		}
		float pointsLeft = hero.GetPropertyValue(SimulationProperties.MaximumSkillPoints) - hero.GetPropertyValue(SimulationProperties.SkillPointsSpent);
		return pointsLeft >= unitSkill.UnitSkillLevels[nextLevel].UnitSkillPointCost;
	}

	/// <summary>
	/// Adds a hero to the empire's heroes (unassigned); its caller registers it as a game entity (a traded hero is
	/// registered by TradableHero).
	/// </summary>
	public void CreateHero(Unit hero)
	{
		if (!this.heroes.Contains(hero))
		{
			this.heroes.Add(hero);
		}
	}

	/// <summary>
	/// Takes the hero out of the empire: out of its garrison, of the heroes and of the repository.
	/// </summary>
	public void InternalRemoveHero(Unit hero)
	{
		this.UnassignHero(hero);
		this.heroes.Remove(hero);
		this.GameEntityRepositoryService.Unregister(hero.GUID);
	}

	/// <summary>
	/// Takes the hero out of its garrison; it stays one of the empire's heroes.
	/// </summary>
	public void UnassignHero(Unit hero)
	{
		if (hero != null && hero.Garrison != null)
		{
			hero.Garrison.SetHero(null);
		}
	}

	/// <summary>
	/// The vault items whose constructible is a T (e.g. the boosters).
	/// </summary>
	public List<VaultItem> GetVaultItems<T>() where T : ConstructibleElement
	{
		return this.vaultItems.FindAll(item => item.Constructible is T);
	}

	/// <summary>
	/// Moves the vault item to the vault of the receiving empire.
	/// </summary>
	public void SwapVaultItemOwner(GameEntityGUID vaultItemGUID, global::Empire empireWhichReceives)
	{
		VaultItem vaultItem = this.vaultItems.Find(item => item.GUID == vaultItemGUID);
		DepartmentOfEducation receiver = empireWhichReceives.GetAgency<DepartmentOfEducation>();
		if (vaultItem == null || receiver == null || receiver == this)
		{
			return;
		}
		this.vaultItems.Remove(vaultItem);
		this.OnVaultItemsCollectionChange(System.ComponentModel.CollectionChangeAction.Remove, vaultItem);
		receiver.vaultItems.Add(vaultItem);
		receiver.OnVaultItemsCollectionChange(System.ComponentModel.CollectionChangeAction.Add, vaultItem);
	}

	/// <summary>
	/// Takes an item out of the vault (a booster sold on the market).
	/// </summary>
	public void RemoveVaultItem(VaultItem vaultItem)
	{
		if (this.vaultItems.Remove(vaultItem))
		{
			this.OnVaultItemsCollectionChange(System.ComponentModel.CollectionChangeAction.Remove, vaultItem);
		}
	}

	/// <summary>
	/// The garrisons of the empire: its cities and its armies.
	/// </summary>
	public IEnumerable<Garrison> GetGarrisons()
	{
		DepartmentOfTheInterior departmentOfTheInterior = base.Empire.GetAgency<DepartmentOfTheInterior>();
		if (departmentOfTheInterior != null)
		{
			foreach (City city in departmentOfTheInterior.Cities)
			{
				yield return city;
			}
		}
		foreach (Army army in base.Empire.GetAgency<DepartmentOfDefense>().Armies)
		{
			yield return army;
		}
	}

	protected override IEnumerator OnInitialize()
	{
		yield return base.OnInitialize();
		this.GameEntityRepositoryService = Services.GetService<IGameService>().Game.Services.GetService<IGameEntityRepositoryService>();
		base.Empire.RegisterPass("GameClientState_Turn_End", "HeroAssignmentCooldown", new Agency.Action(this.GameClientState_Turn_End_HeroAssignmentCooldown), new string[0]);
	}

	/// <summary>
	/// Reads the heroes that WriteXml wrote, each on a hero design of its profile registered again (as a generated
	/// hero's is), with the GUID of its garrison; OnLoad puts it back there once the cities are read.
	/// </summary>
	public override void ReadXml(XmlReader reader)
	{
		base.ReadXml(reader);
		int count = reader.GetAttribute<int>("Count");
		reader.ReadStartElement("Heroes");
		for (int index = 0; index < count; index++)
		{
			this.heroAssignments.Add(reader.GetAttribute<ulong>("Assignment"));
			reader.ReadStartElement("Hero");
			Unit hero = new Unit(reader.GetAttribute<ulong>("GUID"));
			hero.UnitDesign = base.Empire.GetAgency<DepartmentOfDefense>().RegisterHeroUnitDesign(Databases.GetDatabase<UnitDesign>(false).GetValue(reader.GetAttribute("UnitDesign")));
			reader.ReadElementSerializable(ref hero);
			this.heroes.Add(hero);
			reader.ReadEndElement("Hero");
		}

		reader.ReadEndElement("Heroes");
	}

	/// <summary>
	/// Writes each hero with the GUID of its garrison (none: 0); a garrison writes its standard units only.
	/// </summary>
	public override void WriteXml(XmlWriter writer)
	{
		base.WriteXml(writer);
		writer.WriteStartElement("Heroes");
		writer.WriteAttributeString("Count", this.heroes.Count);
		for (int index = 0; index < this.heroes.Count; index++)
		{
			Unit hero = this.heroes[index];
			writer.WriteStartElement("Hero");
			writer.WriteAttributeString<ulong>("Assignment", (hero.Garrison != null) ? hero.Garrison.GUID : GameEntityGUID.Zero);
			writer.WriteElementSerializable(ref hero);
			writer.WriteEndElement();
		}

		writer.WriteEndElement();
	}

	/// <summary>
	/// Puts each loaded hero in its garrison, before the agencies' OnLoadGame register the garrisons' units.
	/// </summary>
	protected override IEnumerator OnLoad()
	{
		yield return base.OnLoad();
		for (int index = 0; index < this.heroAssignments.Count; index++)
		{
			Garrison garrison = this.GetGarrisons().FirstOrDefault(candidate => candidate.GUID == this.heroAssignments[index]);
			if (garrison != null)
			{
				garrison.SetHero(this.heroes[index]);
			}
		}

		this.heroAssignments.Clear();
	}

	/// <summary>
	/// Registers and refreshes the loaded heroes that no garrison holds (DepartmentOfDefense and DepartmentOfTheInterior
	/// register the others with their garrisons' units).
	/// </summary>
	protected override IEnumerator OnLoadGame(Cyrotor.Unity.Game.Game game)
	{
		yield return base.OnLoadGame(game);
		foreach (Unit hero in this.heroes.Where(hero => hero.Garrison == null))
		{
			this.GameEntityRepositoryService.Register(hero);
			hero.Refresh(false);
		}
	}

	/// <summary>
	/// Each turn, the heroes' assignment locks count down.
	/// </summary>
	private IEnumerator GameClientState_Turn_End_HeroAssignmentCooldown(string context, string name)
	{
		foreach (Unit hero in this.heroes)
		{
			float cooldown = hero.GetPropertyValue(SimulationProperties.HeroAssignmentCooldown);
			if (cooldown > 0f)
			{
				hero.SetPropertyBaseValue(SimulationProperties.HeroAssignmentCooldown, cooldown - 1f);
				hero.Refresh(false);
			}
		}
		yield break;
	}

	private void OnVaultItemsCollectionChange(System.ComponentModel.CollectionChangeAction action, VaultItem vaultItem)
	{
		if (this.VaultItemsCollectionChange != null)
		{
			this.VaultItemsCollectionChange(this, new System.ComponentModel.CollectionChangeEventArgs(action, vaultItem));
		}
	}

	private IGameEntityRepositoryService GameEntityRepositoryService { get; set; }

	private Unit GetHero(GameEntityGUID guid)
	{
		return this.heroes.FirstOrDefault(hero => hero.GUID == guid);
	}

	/// <summary>
	/// The server picks the profile (the order's, else one of the database's hero profiles) and the hero's GUID.
	/// </summary>
	private bool GenerateHeroPreprocessor(OrderGenerateHero order)
	{
		IDatabase<UnitDesign> database = Databases.GetDatabase<UnitDesign>(false);
		UnitDesign unitDesign;
		if (database == null)
		{
			return false;
		}
		if (StaticString.IsNullOrEmpty(order.UnitProfileName))
		{
			List<UnitProfile> profiles = database.GetValues().OfType<UnitProfile>().Where(profile => profile.IsHero).ToList();
			if (profiles.Count == 0)
			{
				return false;
			}
			order.UnitProfileName = profiles[UnityEngine.Random.Range(0, profiles.Count)].Name;
		}
		else if (!database.TryGetValue(order.UnitProfileName, out unitDesign) || !(unitDesign is UnitProfile))
		{
			return false;
		}
		order.HeroGUID = this.GameEntityRepositoryService.GenerateGUID();
		return true;
	}

	private IEnumerator GenerateHeroProcessor(OrderGenerateHero order)
	{
		UnitDesign unitProfile = Databases.GetDatabase<UnitDesign>(false).GetValue(order.UnitProfileName);
		UnitDesign unitDesign = base.Empire.GetAgency<DepartmentOfDefense>().RegisterHeroUnitDesign(unitProfile);
		Unit hero = DepartmentOfDefense.CreateUnitByDesign(order.HeroGUID, unitDesign);
		this.CreateHero(hero);
		this.GameEntityRepositoryService.Register(hero);
		yield break;
	}

	private bool ChangeHeroAssignmentPreprocessor(OrderChangeHeroAssignment order)
	{
		Unit hero = this.GetHero(order.HeroGuid);
		if (hero == null || DepartmentOfEducation.IsLocked(hero))
		{
			return false;
		}
		if (order.AssignmentGUID == GameEntityGUID.Zero)
		{
			return hero.Garrison != null;
		}
		return DepartmentOfEducation.CanAssignHeroTo(hero, base.Empire.GetAgency<DepartmentOfDefense>().GetGarrison(order.AssignmentGUID));
	}

	private IEnumerator ChangeHeroAssignmentProcessor(OrderChangeHeroAssignment order)
	{
		Unit hero = this.GetHero(order.HeroGuid);
		this.UnassignHero(hero);
		if (order.AssignmentGUID != GameEntityGUID.Zero)
		{
			base.Empire.GetAgency<DepartmentOfDefense>().GetGarrison(order.AssignmentGUID).SetHero(hero);
			hero.SetPropertyBaseValue(SimulationProperties.HeroAssignmentCooldown, hero.GetPropertyValue(SimulationProperties.MaximumHeroAssignmentCooldown));
			hero.Refresh(false);
		}
		yield break;
	}

	private bool UnlockUnitSkillLevelPreprocessor(OrderUnlockUnitSkillLevel order)
	{
		Unit hero = this.GetHero(order.UnitGuid);
		return hero != null && order.UnitSkillLevel == hero.GetSkillLevel(order.UnitSkillName) + 1 && DepartmentOfEducation.IsUnitSkillUnlockable(hero, order.UnitSkillName);
	}

	/// <summary>
	/// Spends the level's skill points and unlocks it (its descriptors apply to the hero).
	/// </summary>
	private IEnumerator UnlockUnitSkillLevelProcessor(OrderUnlockUnitSkillLevel order)
	{
		Unit hero = this.GetHero(order.UnitGuid);
		UnitSkill unitSkill = Databases.GetDatabase<UnitSkill>(false).GetValue(order.UnitSkillName);
		float spent = hero.GetPropertyBaseValue(SimulationProperties.SkillPointsSpent) + unitSkill.UnitSkillLevels[order.UnitSkillLevel].UnitSkillPointCost;
		hero.SetPropertyBaseValue(SimulationProperties.SkillPointsSpent, spent);
		hero.UnlockSkill(unitSkill, order.UnitSkillLevel);
		Services.GetService<Cyrotor.Unity.Event.IEventService>().Notify(new EventUnitSkillUnlocked(base.Empire, hero.GUID, order.UnitSkillLevel - 1, order.UnitSkillLevel, unitSkill.Name));
		yield break;
	}

	private bool RemoveHeroPreprocessor(OrderRemoveHero order)
	{
		return this.GetHero(order.HeroGUID) != null;
	}

	/// <summary>
	/// A quest's action takes the hero out of the empire.
	/// </summary>
	private IEnumerator RemoveHeroProcessor(OrderRemoveHero order)
	{
		this.InternalRemoveHero(this.GetHero(order.HeroGUID));
		yield break;
	}

	private readonly List<Unit> heroes = new List<Unit>();

	private readonly List<GameEntityGUID> heroAssignments = new List<GameEntityGUID>();

	private readonly List<VaultItem> vaultItems = new List<VaultItem>();
}
