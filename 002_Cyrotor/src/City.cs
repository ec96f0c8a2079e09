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

	private int besiegingEmpireIndex = -1;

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
		if (this.CityOwnerChange != null)
		{
			this.CityOwnerChange(this, EventArgs.Empty);
		}
	}

	public override void ReadXml(XmlReader reader)
	{
		this.AdministrationSpeciality = reader.GetAttribute("AdministrationSpeciality");
		this.BesiegingEmpireIndex = reader.GetAttribute<int>("BesiegingEmpireIndex");
		this.ExtensionCount = reader.GetAttribute<int>("ExtensionCount");
		this.TurnWhenToProceedWithRazing = reader.GetAttribute<int>("TurnWhenToProceedWithRazing");
		base.ReadXml(reader);
		this.WorldPosition = reader.ReadElementSerializable<WorldPosition>();
		int districtCount = reader.GetAttribute<int>("Count");
		reader.ReadStartElement("Districts");
		for (int index = 0; index < districtCount; index++)
		{
			District district = new District((GameEntityGUID)reader.GetAttribute<ulong>("GUID"));
			reader.ReadElementSerializable<District>(ref district);
			this.AddDistrict(district);
		}

		reader.ReadEndElement("Districts");
		int improvementCount = reader.GetAttribute<int>("Count");
		reader.ReadStartElement("CityImprovements");
		for (int index = 0; index < improvementCount; index++)
		{
			CityImprovement cityImprovement = reader.ReadElementSerializable<CityImprovement>();
			this.AddCityImprovement(cityImprovement);
		}

		reader.ReadEndElement("CityImprovements");
	}

	public override void WriteXml(XmlWriter writer)
	{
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
