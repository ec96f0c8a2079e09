using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Simulation;
using Cyrotor.Xml;
using Cyrotor.Xml.Serialization;

/// <summary>
/// The agency of a minor empire that holds its villages: one a point of interest of type "Village" in the minor
/// empire's region, made when the game loads, pacified by the empires that bribe or parley with it.
/// </summary>
public class BarbarianCouncil : Agency, IXmlSerializable
{
	private readonly List<Village> villages = new List<Village>();

	public BarbarianCouncil(global::Empire empire)
		: base(empire)
	{
		this.Villages = this.villages.AsReadOnly();
	}

	public ReadOnlyCollection<Village> Villages { get; private set; }

	public bool HasAllVillagesBeenPacified
	{
		get
		{
			return this.villages.Count > 0 && this.villages.TrueForAll(village => village.HasBeenPacified);
		}
	}

	public bool HasAtLeastOneVillagePacified
	{
		get
		{
			return this.villages.Exists(village => village.HasBeenPacified);
		}
	}

	public Village GetVillageAt(WorldPosition worldPosition)
	{
		return this.villages.Find(village => village.WorldPosition == worldPosition);
	}

	/// <summary>
	/// A village whose point of interest lost its improvement (razed) is destroyed.
	/// </summary>
	public bool IsVillageDestroyed(Village village)
	{
		return village.PointOfInterest == null || village.PointOfInterest.PointOfInterestImprovement == null;
	}

	public int NumberOfDestroyedVillages()
	{
		return this.villages.FindAll(village => this.IsVillageDestroyed(village)).Count;
	}

	/// <summary>
	/// The village lays down its arms: its units go, its point of interest is tagged pacified and marked as
	/// interacted with by the given empires.
	/// </summary>
	public void PacifyVillage(Village village, global::Empire[] empires)
	{
		if (village == null || village.HasBeenPacified)
		{
			return;
		}

		village.HasBeenPacified = true;
		village.ClearUnits();
		if (village.PointOfInterest != null)
		{
			SimulationDescriptor descriptor;
			IDatabase<SimulationDescriptor> descriptors = Databases.GetDatabase<SimulationDescriptor>(false);
			if (descriptors != null && descriptors.TryGetValue(Village.PacifiedVillageTag, out descriptor))
			{
				village.PointOfInterest.AddDescriptor(descriptor, false);
			}
			else
			{
				village.PointOfInterest.SimulationObject.Tags.AddTag(Village.PacifiedVillageTag);
			}

			for (int index = 0; empires != null && index < empires.Length; index++)
			{
				village.PointOfInterest.Interaction.Bits |= empires[index].Bits;
			}

			village.PointOfInterest.Refresh(false);
		}
	}

	public override void ReadXml(XmlReader reader)
	{
		base.ReadXml(reader);
		int count = reader.GetAttribute<int>("Count");
		reader.ReadStartElement("Villages");
		this.villages.Clear();
		PointOfInterest[] pointOfInterests = ((global::Game)Services.GetService<IGameService>().Game).World.Regions.SelectMany(region => region.PointOfInterests ?? new PointOfInterest[0]).ToArray();
		for (int index = 0; index < count; index++)
		{
			Village village = new Village((GameEntityGUID)reader.GetAttribute<ulong>("GUID"));
			village.Empire = base.Empire as global::Empire;
			reader.ReadElementSerializable<Village>(ref village);
			// The regions are read before the empires: the village is on its point at once, as a major empire's city
			// binds its pacified villages before this agency's OnLoadGame.
			village.PointOfInterest = pointOfInterests.FirstOrDefault(pointOfInterest => pointOfInterest.Type == "Village" && pointOfInterest.WorldPosition == village.WorldPosition);
			this.villages.Add(village);
		}

		reader.ReadEndElement("Villages");
	}

	public override void WriteXml(XmlWriter writer)
	{
		base.WriteXml(writer);
		writer.WriteStartElement("Villages");
		writer.WriteAttributeString<int>("Count", this.villages.Count);
		for (int index = 0; index < this.villages.Count; index++)
		{
			IXmlSerializable village = this.villages[index];
			writer.WriteElementSerializable<IXmlSerializable>(ref village);
		}

		writer.WriteEndElement();
	}

	protected override IEnumerator OnLoadGame(Cyrotor.Unity.Game.Game game)
	{
		yield return base.OnLoadGame(game);
		global::Game theGame = game as global::Game;
		IGameEntityRepositoryService gameEntityRepositoryService = game.Services.GetService<IGameEntityRepositoryService>();
		if (theGame == null || theGame.World == null)
		{
			yield break;
		}

		for (int regionIndex = 0; regionIndex < theGame.World.Regions.Length; regionIndex++)
		{
			Region region = theGame.World.Regions[regionIndex];
			if (region.MinorEmpire != base.Empire || region.PointOfInterests == null)
			{
				continue;
			}

			for (int index = 0; index < region.PointOfInterests.Length; index++)
			{
				PointOfInterest pointOfInterest = region.PointOfInterests[index];
				if (pointOfInterest.Type != "Village")
				{
					continue;
				}

				Village village = this.GetVillageAt(pointOfInterest.WorldPosition);
				if (village == null)
				{
					village = new Village(gameEntityRepositoryService.GenerateGUID());
					village.Empire = base.Empire as global::Empire;
					this.villages.Add(village);
				}

				village.PointOfInterest = pointOfInterest;
				gameEntityRepositoryService.Register(village);
			}
		}
	}
}
