/*
 * Defines city-side data types for a turn-based simulation: city improvements and their
 * definitions, AI army and unit patterns, per-position AI scores, AI beliefs about armies and
 * cities, and the City itself. Most types round-trip through the Cyrotor XML reader and writer,
 * and each ReadXml must consume attributes and child elements in the order its WriteXml emits
 * them. City owns private lists of districts and improvements. Adding one sets its back-reference
 * to the city, attaches its simulation object as a child and raises a collection-change event;
 * removal undoes these steps. ArmyPattern holds UnitPattern lists, whose unit data is resolved
 * through the AI data repository service on load.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Localization;
using Cyrotor.Unity.Simulation;
using Cyrotor.Xml;
using Cyrotor.Xml.Serialization;

/// <summary>
/// A constructible whose constructor fixes its category and default class and marks it unique; its
/// parent descriptor references are loaded from repeated XML elements.
/// </summary>
[Serializable]
public class CityImprovementDefinition : DepartmentOfIndustry.ConstructibleElement, IParentDescriptorProvider
{
	public static readonly string ReadOnlyCategory = "CityImprovement";

	public static readonly string ReadOnlyDefaultClass = "ClassImprovement";

	public static readonly string SubCategoryCityHall = "SubCategoryCityHall";

	/// <summary>
	/// May be null; GetParentDescriptors treats null as an empty set.
	/// </summary>
	[System.Xml.Serialization.XmlElement(Type = typeof(ParentSimulationDescriptorReference), ElementName = "ParentSimulationDescriptorReference")]
	public ParentSimulationDescriptorReference[] DeportedSimulationDescriptors
	{
		get;
		set;
	}

	public CityImprovementDefinition()
	{
		base.Category = (StaticString)ReadOnlyCategory;
		base.DefaultClass = (StaticString)ReadOnlyDefaultClass;
		base.IsUnique = true;
	}

	/// <summary>
	/// Lazily yields the references in array order, and yields nothing when the array is null.
	/// </summary>
	public IEnumerable<ParentSimulationDescriptorReference> GetParentDescriptors()
	{
		if (DeportedSimulationDescriptors == null)
		{
			yield break;
		}
		int num = 0;
		while (num < DeportedSimulationDescriptors.Length)
		{
			yield return DeportedSimulationDescriptors[num];
			num++;
		}
	}
}
/// <summary>
/// A built instance of a CityImprovementDefinition, wrapping a simulation object named
/// "CityImprovement#" followed by its GUID.
/// </summary>
public class CityImprovement : SimulationObjectWrapper, IXmlSerializable, IGameEntity, IDescriptorEffectProvider
{
	public CityImprovementDefinition CityImprovementDefinition { get; internal set; }

	public GameEntityGUID GUID { get; private set; }

	public City City { get; set; }

	/// <summary>
	/// This and GetDescriptors read through CityImprovementDefinition, so they require it to be
	/// set.
	/// </summary>
	StaticString IDescriptorEffectProvider.DefaultClass => CityImprovementDefinition.DefaultClass;

	public CityImprovement(GameEntityGUID guid) : base((StaticString)("CityImprovement#" + guid))
	{
		GUID = guid;
	}

	IEnumerable<SimulationDescriptor> IDescriptorEffectProvider.GetDescriptors()
	{
		return CityImprovementDefinition.Descriptors;
	}

	public override void ReadXml(XmlReader reader)
	{
		// The Guid attribute is read before the base content, matching the order in which WriteXml
		// writes it.
		GUID = new GameEntityGUID(reader.GetAttribute<ulong>("Guid"));
		base.ReadXml(reader);
		string definitionName = reader.ReadElementString("Definition");
		// The definition is looked up by name in the constructible database. If the name is
		// missing, the property keeps its current value; if the entry isn't a
		// CityImprovementDefinition, the `as` cast stores null.
		if (Databases.GetDatabase<DepartmentOfIndustry.ConstructibleElement>(true).TryGetValue((StaticString)definitionName, out var value))
		{
			CityImprovementDefinition = value as CityImprovementDefinition;
		}
	}

	public override void WriteXml(XmlWriter writer)
	{
		writer.WriteAttributeString("Guid", (ulong)GUID);
		base.WriteXml(writer);
		writer.WriteElementString("Definition", CityImprovementDefinition.Name);
	}
}
public class ArmyPattern : IXmlSerializable
{
	public bool IsSpecificUnitPattern { get; set; }

	public float Power { get; set; }

	public int AvailabilityTime { get; set; }

	public int MaximumUnitSlot { get; set; }

	public List<UnitPattern> PreferedUnitPatternList { get; set; }

	public List<UnitPattern> UnitPatternList { get; set; }

	public float FullfillementLimit { get; set; }

	/// <summary>
	/// Defaults: availability time 5, one unit slot, fulfillment limit 1, not specific, and two
	/// empty lists.
	/// </summary>
	public ArmyPattern()
	{
		FullfillementLimit = 1f;
		AvailabilityTime = 5;
		Power = 0f;
		IsSpecificUnitPattern = false;
		FullfillementLimit = 1f;
		PreferedUnitPatternList = new List<UnitPattern>();
		UnitPatternList = new List<UnitPattern>();
		MaximumUnitSlot = 1;
	}

	public void ReadXml(XmlReader reader)
	{
		// FullfillementLimit is never serialized, so a loaded pattern keeps the constructor
		// default of 1. Loaded patterns are appended, so reading into non-empty lists keeps the
		// earlier entries.
		int version = reader.ReadVersionAttribute();
		Power = reader.GetAttribute<float>("Power");
		AvailabilityTime = reader.GetAttribute<int>("AvailabilityTime");
		IsSpecificUnitPattern = reader.GetAttribute<bool>("IsSpecificUnitPattern");
		MaximumUnitSlot = reader.GetAttribute<int>("MaximumUnitSlot");
		// Steps past the pattern's own start tag so the reader sits on UnitPatterns, whose Count
		// attribute is read next.
		reader.ReadStartElement();
		int unitPatternCount = reader.GetAttribute<int>("Count");
		// An element with Count 0 is skipped whole instead of entered, so an empty element needs
		// no matching end tag.
		if (unitPatternCount > 0)
		{
			reader.ReadStartElement("UnitPatterns");
			for (int i = 0; i < unitPatternCount; i++)
			{
				// The pattern is added to the list first and then filled in place through the ref
				// argument.
				UnitPattern unitPattern = new UnitPattern();
				UnitPatternList.Add(unitPattern);
				reader.ReadElementSerializable(ref unitPattern);
			}
			reader.ReadEndElement();
		}
		else
		{
			reader.Skip();
		}
		// Version 1 data has no PreferedUnitPatterns element, so reading stops here and that list
		// stays as it was.
		if (version < 2)
		{
			return;
		}
		int preferedUnitPatternCount = reader.GetAttribute<int>("Count");
		if (preferedUnitPatternCount > 0)
		{
			reader.ReadStartElement("PreferedUnitPatterns");
			for (int j = 0; j < preferedUnitPatternCount; j++)
			{
				UnitPattern unitPattern = new UnitPattern();
				PreferedUnitPatternList.Add(unitPattern);
				reader.ReadElementSerializable(ref unitPattern);
			}
			reader.ReadEndElement();
		}
		else
		{
			reader.Skip();
		}
	}

	public void WriteXml(XmlWriter writer)
	{
		// The returned version gates the PreferedUnitPatterns element, matching the version check
		// in ReadXml.
		int version = writer.WriteVersionAttribute(2);
		writer.WriteAttributeString("Power", Power);
		writer.WriteAttributeString("AvailabilityTime", AvailabilityTime);
		writer.WriteAttributeString("MaximumUnitSlot", MaximumUnitSlot);
		writer.WriteAttributeString("IsSpecificUnitPattern", IsSpecificUnitPattern);
		writer.WriteStartElement("UnitPatterns");
		writer.WriteAttributeString("Count", UnitPatternList.Count);
		for (int i = 0; i < UnitPatternList.Count; i++)
		{
			IXmlSerializable value = UnitPatternList[i];
			writer.WriteElementSerializable(ref value);
		}
		writer.WriteEndElement();
		if (version >= 2)
		{
			writer.WriteStartElement("PreferedUnitPatterns");
			writer.WriteAttributeString("Count", PreferedUnitPatternList.Count);
			for (int j = 0; j < PreferedUnitPatternList.Count; j++)
			{
				IXmlSerializable value = PreferedUnitPatternList[j];
				writer.WriteElementSerializable(ref value);
			}
			writer.WriteEndElement();
		}
	}

	/// <summary>
	/// For specific patterns, this keeps only the entries that have an Ability, clears their design
	/// and unit data, and trims the list to MaximumUnitSlot. For example, with four such entries
	/// and MaximumUnitSlot 2, indices 0 and 1 are kept. At i = 2 the entry is removed and i steps
	/// back, so the former index 3 is then checked at i = 2 and removed too, leaving two. Otherwise
	/// the whole list is cleared. PreferedUnitPatternList is never touched.
	/// </summary>
	public void Reset()
	{
		if (IsSpecificUnitPattern)
		{
			UnitPatternList.RemoveAll((UnitPattern match) => match.Ability == StaticString.Empty);
			for (int i = 0; i < UnitPatternList.Count; i++)
			{
				UnitPatternList[i].UnitDesignModel = 0u;
				UnitPatternList[i].UnitData = null;
				if (i >= MaximumUnitSlot)
				{
					UnitPatternList.RemoveAt(i);
					i--;
				}
			}
		}
		else
		{
			UnitPatternList?.Clear();
		}
	}

	/// <summary>
	/// Both lists end up null. After this, ReadXml and the specific branch of Reset would
	/// dereference null, so a released pattern must not be reused.
	/// </summary>
	public void Release()
	{
		if (UnitPatternList != null)
		{
			UnitPatternList.Clear();
		}
		UnitPatternList = null;
		if (PreferedUnitPatternList != null)
		{
			PreferedUnitPatternList.Clear();
		}
		PreferedUnitPatternList = null;
	}
}
public class UnitPattern : IXmlSerializable
{
	public float CurrentCompliance { get; set; }

	public AIData_Unit UnitData { get; set; }

	public uint UnitDesignModel { get; set; }

	public StaticString Ability { get; set; }

	public StaticString Class { get; set; }

	public UnitPattern()
	{
		Ability = StaticString.Empty;
		Class = StaticString.Empty;
	}

	public void ReadXml(XmlReader reader)
	{
		int version = reader.ReadVersionAttribute();
		// Ability is read in every version and Class only from version 2 on, so older data keeps
		// Class empty.
		Ability = (StaticString)reader.GetAttribute("Ability");
		if (version >= 2)
		{
			Class = (StaticString)reader.GetAttribute("Class");
		}
		GameEntityGUID gameEntityGUID = (GameEntityGUID)reader.GetAttribute<ulong>("UnitGuid");
		// UnitData is set only when the stored GUID is valid and the repository holds AI data for
		// it; otherwise it keeps its current value.
		if (gameEntityGUID.IsValid && AIScheduler.Services.GetService<IAIDataRepositoryAIHelper>().TryGetAIData<AIData_Unit>(gameEntityGUID, out var aIData))
		{
			UnitData = aIData;
		}
		UnitDesignModel = reader.GetAttribute<uint>("UnitDesignModel");
		// Called after all attributes have been read, because it moves the reader past the
		// element's start tag.
		reader.ReadStartElement();
	}

	public void WriteXml(XmlWriter writer)
	{
		writer.WriteVersionAttribute(2);
		writer.WriteAttributeString("Ability", Ability);
		writer.WriteAttributeString("Class", Class);
		// Writes 0 as the unit GUID when there is no unit data or it has no unit, and the unit's
		// GUID otherwise.
		if (UnitData == null || UnitData.Unit == null)
		{
			writer.WriteAttributeString("UnitGuid", 0uL);
		}
		else
		{
			writer.WriteAttributeString("UnitGuid", (ulong)UnitData.Unit.GUID);
		}
		writer.WriteAttributeString("UnitDesignModel", UnitDesignModel);
	}
}
/// <summary>
/// A map position paired with one named score value per criterion, plus a district neighbour count.
/// </summary>
public class WorldPositionScore
{
	public WorldPosition WorldPosition;

	public AIParameterDefinition[] Scores;

	public int DistrictNeighbourgNumber;

	public WorldPositionScore()
	{
		WorldPosition = global::WorldPosition.Invalid;
		Scores = null;
		DistrictNeighbourgNumber = 0;
	}

	/// <summary>
	/// Creates one score per name in fims, in the same order, each starting at 0.
	/// </summary>
	public WorldPositionScore(WorldPosition center, StaticString[] fims)
	{
		WorldPosition = center;
		Scores = new AIParameterDefinition[fims.Length];
		for (int i = 0; i < Scores.Length; i++)
		{
			Scores[i] = new AIParameterDefinition();
			Scores[i].Name = fims[i];
			Scores[i].Value = 0f;
		}
		DistrictNeighbourgNumber = 0;
	}

	/// <summary>
	/// Deep copy: new AIParameterDefinition objects are created, so changing the copy's values
	/// leaves the source intact. The source must have a non-null Scores array.
	/// </summary>
	public WorldPositionScore(WorldPositionScore clone)
	{
		WorldPosition = clone.WorldPosition;
		Scores = new AIParameterDefinition[clone.Scores.Length];
		for (int i = 0; i < Scores.Length; i++)
		{
			Scores[i] = new AIParameterDefinition();
			Scores[i].Name = clone.Scores[i].Name;
			Scores[i].Value = clone.Scores[i].Value;
		}
		DistrictNeighbourgNumber = clone.DistrictNeighbourgNumber;
	}

	/// <summary>
	/// Sums values index by index without comparing names, so both arrays must list the same
	/// criteria in the same order and this one must be no longer. For example, [2, 1] plus [0.5, 3]
	/// gives [2.5, 4]. A null slot is created with the other side's name. Position and neighbour
	/// count are left unchanged.
	/// </summary>
	public void Add(WorldPositionScore otherScore)
	{
		for (int i = 0; i < Scores.Length; i++)
		{
			if (Scores[i] == null)
			{
				Scores[i] = new AIParameterDefinition();
				Scores[i].Name = otherScore.Scores[i].Name;
			}
			Scores[i].Value += otherScore.Scores[i].Value;
		}
	}

	public override string ToString()
	{
		return WorldPosition.ToString();
	}
}
/// <summary>
/// A belief about an army's position and military power, held for a persistence of 30.
/// </summary>
public class AIBelief_Army : AIBelief
{
	private const int PersitanceOfBeliefAboutArmy = 30;

	public WorldPosition WorldPosition { get; private set; }

	public float MilitaryPower { get; private set; }

	public AIBelief_Army()
	{
		// The parameterless constructor used for loading sets the same persistence that the full
		// constructor passes to the base.
		base.persistance = 30;
		MilitaryPower = 0f;
	}

	public AIBelief_Army(int empireOwner, GameEntityGUID guid, int regionIndex, int empireIndex, WorldPosition position, float militaryPower)
		: base(guid, 30, empireOwner, regionIndex, empireIndex)
	{
		WorldPosition = position;
		MilitaryPower = militaryPower;
	}

	public override void ReadXml(XmlReader reader)
	{
		// The attribute comes before the base content and the position element after it, mirroring
		// WriteXml.
		MilitaryPower = reader.GetAttribute<float>("MilitaryPower");
		base.ReadXml(reader);
		WorldPosition = reader.ReadElementSerializable<WorldPosition>();
	}

	public override void WriteXml(XmlWriter writer)
	{
		writer.WriteAttributeString("MilitaryPower", MilitaryPower);
		base.WriteXml(writer);
		IXmlSerializable value = WorldPosition;
		writer.WriteElementSerializable(ref value);
	}
}
/// <summary>
/// A belief about a city's position and borough count, held for a persistence of 100.
/// </summary>
public class AIBelief_City : AIBelief
{
	private const int PersitanceOfBeliefAboutCity = 100;

	public int NumberOfBorough { get; private set; }

	public WorldPosition WorldPosition { get; private set; }

	public AIBelief_City()
	{
		base.persistance = 100;
		NumberOfBorough = 0;
	}

	public AIBelief_City(int empireOwner, GameEntityGUID guid, int regionIndex, int empireIndex, WorldPosition position, int numberOfBorough)
		: base(guid, 100, empireOwner, regionIndex, empireIndex)
	{
		WorldPosition = position;
		NumberOfBorough = numberOfBorough;
	}

	public override void ReadXml(XmlReader reader)
	{
		NumberOfBorough = reader.GetAttribute<int>("NumberOfBorough");
		base.ReadXml(reader);
		WorldPosition = reader.ReadElementSerializable<WorldPosition>();
	}

	public override void WriteXml(XmlWriter writer)
	{
		writer.WriteAttributeString("NumberOfBorough", NumberOfBorough);
		base.WriteXml(writer);
		IXmlSerializable value = WorldPosition;
		writer.WriteElementSerializable(ref value);
	}
}
/// <summary>
/// A city of an empire: a garrison with districts, city improvements and a population, the empire's simulation child
/// and the parent of its districts.
/// </summary>
public class City : Garrison, IXmlSerializable, IGameEntity, IWorldPositionable, IPropertyEffectFeatureProvider
{
	public static readonly StaticString TagCityStatusRazed = "CityStatusRazed";

	private readonly GameEntityGUID guid;

	private readonly List<District> districts = new List<District>();

	private readonly List<CityImprovement> cityImprovements = new List<CityImprovement>();

	private StaticString administrationSpeciality = StaticString.Empty;

	/// <summary>
	/// -1 means the city is not besieged.
	/// </summary>
	private int besiegingEmpireIndex = -1;

	/// <summary>
	/// Razing turn -1 means no razing is scheduled. The read-only wrappers reflect later changes to
	/// the private lists, so callers see updates but must go through the Add/Remove methods.
	/// </summary>
	public City(GameEntityGUID guid)
		: base("City#" + guid)
	{
		this.guid = guid;
		this.TurnWhenToProceedWithRazing = -1;
		this.Districts = this.districts.AsReadOnly();
		this.CityImprovements = this.cityImprovements.AsReadOnly();
	}

	public event EventHandler AdministrationSpecialityChange;

	public event CollectionChangeEventHandler CityDistrictCollectionChange;

	public event CollectionChangeEventHandler CityImprovementCollectionChange;

	public event EventHandler CityOwnerChange;

	public event EventHandler CitySiegeChange;

	public override GameEntityGUID GUID
	{
		get
		{
			return this.guid;
		}
	}

	/// <summary>
	/// The setter raises no event. ChangeAdministrationSpeciality is the path that notifies, and
	/// ReadXml uses the setter, so loading stays silent.
	/// </summary>
	public StaticString AdministrationSpeciality
	{
		get
		{
			return this.administrationSpeciality;
		}
		set
		{
			this.administrationSpeciality = value;
		}
	}

	/// <summary>
	/// The empire besieging the city, or null; set through BesiegingEmpireIndex.
	/// </summary>
	public Empire BesiegingEmpire
	{
		get
		{
			// Returns null when the city isn't besieged, no game is available, the index is past
			// the empire array, or the entry isn't an Empire.
			if (this.BesiegingEmpireIndex < 0)
			{
				return null;
			}

			IGameService gameService = Services.GetService<IGameService>();
			global::Game game = (gameService == null) ? null : gameService.Game as global::Game;
			if (game == null || this.BesiegingEmpireIndex >= game.Empires.Length)
			{
				return null;
			}

			return game.Empires[this.BesiegingEmpireIndex] as Empire;
		}
	}

	/// <summary>
	/// The index of the besieging empire, -1 when the city is not besieged; a change raises CitySiegeChange.
	/// </summary>
	public int BesiegingEmpireIndex
	{
		get
		{
			return this.besiegingEmpireIndex;
		}
		set
		{
			// Assigning the current value raises nothing. ReadXml assigns through this property,
			// so loading a besieged city raises CitySiegeChange.
			if (this.besiegingEmpireIndex == value)
			{
				return;
			}

			this.besiegingEmpireIndex = value;
			if (this.CitySiegeChange != null)
			{
				this.CitySiegeChange(this, EventArgs.Empty);
			}
		}
	}

	public ReadOnlyCollection<CityImprovement> CityImprovements { get; private set; }

	public ReadOnlyCollection<District> Districts { get; private set; }

	public int ExtensionCount { get; set; }

	public string LocalizedName
	{
		get
		{
			// Localizes the key "%" plus the name, with the plain name as fallback; without the
			// service it returns the plain name.
			ILocalizationService localizationService = Services.GetService<ILocalizationService>();
			string name = "%" + base.Name;
			return (localizationService == null) ? base.Name.ToString() : localizationService.Localize(name, base.Name);
		}
	}

	public Region Region { get; set; }

	public int TurnWhenToProceedWithRazing { get; set; }

	public WorldPosition WorldPosition { get; set; }

	public void AddCityImprovement(CityImprovement cityImprovement)
	{
		// Null and duplicate improvements are ignored, so an improvement is attached and announced
		// at most once.
		if (cityImprovement == null || this.cityImprovements.Contains(cityImprovement))
		{
			return;
		}

		cityImprovement.City = this;
		this.cityImprovements.Add(cityImprovement);
		base.AddChild(cityImprovement.SimulationObject);
		if (this.CityImprovementCollectionChange != null)
		{
			this.CityImprovementCollectionChange(this, new CollectionChangeEventArgs(CollectionChangeAction.Add, cityImprovement));
		}
	}

	public void RemoveCityImprovement(CityImprovement cityImprovement)
	{
		// Proceeds only when the list actually held the improvement. The simulation child is
		// detached before the back-reference is cleared.
		if (cityImprovement == null || !this.cityImprovements.Remove(cityImprovement))
		{
			return;
		}

		base.RemoveChild(cityImprovement.SimulationObject);
		cityImprovement.City = null;
		if (this.CityImprovementCollectionChange != null)
		{
			this.CityImprovementCollectionChange(this, new CollectionChangeEventArgs(CollectionChangeAction.Remove, cityImprovement));
		}
	}

	public void AddDistrict(District district)
	{
		// Null and already-held districts are ignored; otherwise the district gets its
		// back-reference, simulation link and Add event in that order.
		if (district == null || this.districts.Contains(district))
		{
			return;
		}

		district.City = this;
		this.districts.Add(district);
		base.AddChild(district.SimulationObject);
		if (this.CityDistrictCollectionChange != null)
		{
			this.CityDistrictCollectionChange(this, new CollectionChangeEventArgs(CollectionChangeAction.Add, district));
		}
	}

	public void RemoveDistrict(District district)
	{
		// Mirrors RemoveCityImprovement: nothing happens unless the district was in the list.
		if (district == null || !this.districts.Remove(district))
		{
			return;
		}

		base.RemoveChild(district.SimulationObject);
		district.City = null;
		if (this.CityDistrictCollectionChange != null)
		{
			this.CityDistrictCollectionChange(this, new CollectionChangeEventArgs(CollectionChangeAction.Remove, district));
		}
	}

	public void ChangeAdministrationSpeciality(string speciality)
	{
		// The event is raised only when the speciality actually changes.
		if (this.administrationSpeciality == speciality)
		{
			return;
		}

		this.administrationSpeciality = speciality;
		if (this.AdministrationSpecialityChange != null)
		{
			this.AdministrationSpecialityChange(this, EventArgs.Empty);
		}
	}

	/// <summary>
	/// Tells the city that it changed hands: its districts, improvements and units follow the new Empire.
	/// </summary>
	public void NotifyCityOwnerChange()
	{
		// Only raises CityOwnerChange; any update of districts, improvements or units happens in
		// its subscribers.
		if (this.CityOwnerChange != null)
		{
			this.CityOwnerChange(this, EventArgs.Empty);
		}
	}

	/// <summary>
	/// The GUID attribute written by WriteXml isn't read here, because the readonly guid is fixed
	/// by the constructor; the caller must construct the city with the matching GUID.
	/// </summary>
	public override void ReadXml(XmlReader reader)
	{
		this.AdministrationSpeciality = reader.GetAttribute("AdministrationSpeciality");
		this.BesiegingEmpireIndex = reader.GetAttribute<int>("BesiegingEmpireIndex");
		this.ExtensionCount = reader.GetAttribute<int>("ExtensionCount");
		this.TurnWhenToProceedWithRazing = reader.GetAttribute<int>("TurnWhenToProceedWithRazing");
		base.ReadXml(reader);
		this.WorldPosition = reader.ReadElementSerializable<WorldPosition>();
		// Count is read from the Districts start tag before entering it, and the loop relies on it
		// matching the number of children.
		int districtCount = reader.GetAttribute<int>("Count");
		reader.ReadStartElement("Districts");
		for (int index = 0; index < districtCount; index++)
		{
			// Each district is built with the GUID from its own element before being filled.
			// AddDistrict then attaches it and raises the Add event once per district.
			District district = new District((GameEntityGUID)reader.GetAttribute<ulong>("GUID"));
			reader.ReadElementSerializable<District>(ref district);
			this.AddDistrict(district);
		}

		reader.ReadEndElement("Districts");
		int improvementCount = reader.GetAttribute<int>("Count");
		reader.ReadStartElement("CityImprovements");
		for (int index = 0; index < improvementCount; index++)
		{
			// Adding after reading means each loaded improvement gets its City reference and
			// becomes a simulation child, just as at runtime.
			CityImprovement cityImprovement = reader.ReadElementSerializable<CityImprovement>();
			this.AddCityImprovement(cityImprovement);
		}

		reader.ReadEndElement("CityImprovements");
	}

	public override void WriteXml(XmlWriter writer)
	{
		// Writes the GUID first, then the same attributes and elements in the order ReadXml
		// consumes them.
		writer.WriteAttributeString<ulong>("GUID", this.guid);
		writer.WriteAttributeString("AdministrationSpeciality", (string)this.AdministrationSpeciality);
		writer.WriteAttributeString<int>("BesiegingEmpireIndex", this.BesiegingEmpireIndex);
		writer.WriteAttributeString<int>("ExtensionCount", this.ExtensionCount);
		writer.WriteAttributeString<int>("TurnWhenToProceedWithRazing", this.TurnWhenToProceedWithRazing);
		base.WriteXml(writer);
		IXmlSerializable worldPosition = this.WorldPosition;
		writer.WriteElementSerializable<IXmlSerializable>(ref worldPosition);
		writer.WriteStartElement("Districts");
		writer.WriteAttributeString<int>("Count", this.districts.Count);
		for (int index = 0; index < this.districts.Count; index++)
		{
			IXmlSerializable district = this.districts[index];
			writer.WriteElementSerializable<IXmlSerializable>(ref district);
		}

		writer.WriteEndElement();
		writer.WriteStartElement("CityImprovements");
		writer.WriteAttributeString<int>("Count", this.cityImprovements.Count);
		for (int index = 0; index < this.cityImprovements.Count; index++)
		{
			IXmlSerializable cityImprovement = this.cityImprovements[index];
			writer.WriteElementSerializable<IXmlSerializable>(ref cityImprovement);
		}

		writer.WriteEndElement();
	}

	SimulationObject IPropertyEffectFeatureProvider.GetSimulationObject()
	{
		return base.SimulationObject;
	}

	/// <summary>
	/// Children are disposed in reverse order, which keeps indices valid if a list shrinks during
	/// the loop. This bypasses the Remove methods, so no RemoveChild calls or collection events
	/// happen before the lists are cleared and the base is disposed.
	/// </summary>
	protected override void Dispose(bool disposing)
	{
		if (disposing)
		{
			for (int index = this.districts.Count - 1; index >= 0; index--)
			{
				this.districts[index].Dispose();
			}

			for (int index = this.cityImprovements.Count - 1; index >= 0; index--)
			{
				this.cityImprovements[index].Dispose();
			}

			this.districts.Clear();
			this.cityImprovements.Clear();
		}

		base.Dispose(disposing);
	}
}
