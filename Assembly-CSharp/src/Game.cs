using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Cyrotor;
using Cyrotor.IO;
using Cyrotor.Unity.Framework;
using Cyrotor.Xml;
using Cyrotor.Xml.Serialization;
using UnityEngine;

/// <summary>
/// The running game: its empires (the majors of the lobby slots first, then the minors of the world's villages, then
/// the lesser empire of the quests), the turn, the world, and the service container of the game ancillaries.
/// </summary>
public class Game : Cyrotor.Unity.Game.Game
{
	/// <summary>
	/// The faction of the lesser empire; not standard, so the lobby does not offer it.
	/// </summary>
	private static readonly StaticString QuestFactionName = "FactionQuest";

	private readonly List<GameAncillary> ancillaries = new List<GameAncillary>();

	private GameObject gameObject;

	public Game()
	{
		this.Empires = new Empire[0];
	}

	public Empire[] Empires { get; private set; }

	public int Turn { get; set; }

	public World World { get; private set; }

	/// <summary>
	/// Makes a new game from the session's lobby data: ignites the game ancillaries with this game as their
	/// service container, loads the world, then makes the empires with their agencies. Given a save file, the world,
	/// the turn and the empires' state (their simulation objects and agencies) come from the save.
	/// </summary>
	public IEnumerator Create(Cyrotor.Unity.Session.Session session, Action<float, string> progress, string gameSaveFileName = null)
	{
		progress(0.1f, "Igniting the game ancillaries.");
		yield return this.IgniteAncillaries();
		progress(0.3f, (gameSaveFileName != null) ? "Loading the world." : "Generating the world.");
		yield return null;
		if (gameSaveFileName != null)
		{
			this.World = new World();
			this.World.Load(gameSaveFileName);
		}
		else
		{
			this.World = World.Generate(new WorldGeneratorConfiguration());
			IGameEntityRepositoryService repository = this.Services.GetService<IGameEntityRepositoryService>();
			Cyrotor.Unity.Simulation.SimulationDescriptor classPointOfInterest = Databases.GetDatabase<Cyrotor.Unity.Simulation.SimulationDescriptor>(false).GetValue(PointOfInterest.ClassPointOfInterest);
			foreach (Region region in this.World.Regions)
			{
				// A new game makes the regions' points of interest (the villages) from the world's definitions.
				region.PointOfInterests = (this.World.PointOfInterestDefinitions ?? new PointOfInterestDefinition[0]).Where(definition => Array.IndexOf(region.WorldPositions, definition.WorldPosition) >= 0).Select(definition => new PointOfInterest(definition, repository.GenerateGUID()) { Region = region }).ToArray();
				// Each is of its class (the world view maps it by its class).
				Array.ForEach(region.PointOfInterests, pointOfInterest => pointOfInterest.AddDescriptor(classPointOfInterest));
				Array.ForEach(region.PointOfInterests, pointOfInterest => repository.Register(pointOfInterest));
				// A village stands on its point as the improvement of the point's template (razed, the village is destroyed).
				Array.ForEach(region.PointOfInterests.Where(pointOfInterest => pointOfInterest.Type == "Village").ToArray(), village => village.SwapPointOfInterestImprovement(Databases.GetDatabase<ConstructibleElement>(false).GetValues().OfType<PointOfInterestImprovementDefinition>().FirstOrDefault(improvement => improvement.PointOfInterestTemplateName == village.PointOfInterestDefinition.PointOfInterestTemplateName)));
			}
		}

		for (int index = 0; index < this.ancillaries.Count; index++)
		{
			yield return this.ancillaries[index].OnWorldLoaded(this.World);
		}

		progress(0.6f, "Making the empires.");
		this.Empires = this.CreateEmpires(session).ToArray();
		for (int index = 0; index < this.Empires.Length; index++)
		{
			this.Empires[index].Index = index;
			yield return this.Empires[index].Initialize();
		}

		int turn = (gameSaveFileName != null) ? this.ReadGameSave(gameSaveFileName) : 0;

		progress(0.8f, "Loading the game.");
		for (int index = 0; index < this.ancillaries.Count; index++)
		{
			yield return this.ancillaries[index].LoadGame(this);
		}

		for (int index = 0; index < this.Empires.Length; index++)
		{
			yield return this.Empires[index].LoadGame(this);
			this.Empires[index].Refresh(true);
		}

		this.Turn = turn;
	}

	/// <summary>
	/// Writes the turn, the ancillaries that save what they hold, the world's regions (their points of interest), then
	/// each empire, each as an element named after its type.
	/// </summary>
	public void WriteXml(XmlWriter writer)
	{
		writer.WriteAttributeString("Turn", this.Turn);
		writer.WriteStartElement("Ancillaries");
		foreach (IXmlSerializable ancillary in this.ancillaries.OfType<IXmlSerializable>())
		{
			IXmlSerializable serializable = ancillary;
			writer.WriteElementSerializable(ref serializable);
		}

		writer.WriteEndElement();
		writer.WriteStartElement("Regions");
		for (int index = 0; index < this.World.Regions.Length; index++)
		{
			Region region = this.World.Regions[index];
			writer.WriteElementSerializable(ref region);
		}

		writer.WriteEndElement();
		writer.WriteStartElement("Empires");
		writer.WriteAttributeString("Count", this.Empires.Length);
		for (int index = 0; index < this.Empires.Length; index++)
		{
			Empire empire = this.Empires[index];
			writer.WriteElementSerializable(ref empire);
		}

		writer.WriteEndElement();
	}

	/// <summary>
	/// Reads the game entry of a save into the ignited ancillaries, the world's regions and the empires made for it (the
	/// same slots and world), and returns the turn.
	/// </summary>
	private int ReadGameSave(string gameSaveFileName)
	{
		using (Archive archive = Archive.Open(gameSaveFileName, ArchiveMode.Open))
		{
			MemoryStream stream;
			if (archive == null || !archive.TryGet(GameSaveManager.GameEntryName, out stream))
			{
				throw new InvalidDataException("The save " + gameSaveFileName + " holds no game.");
			}

			using (XmlReader reader = XmlReader.Create(stream))
			{
				reader.Reader.MoveToContent();
				int turn = reader.GetAttribute<int>("Turn");
				reader.ReadStartElement("Game");
				reader.ReadStartElement("Ancillaries");
				foreach (IXmlSerializable ancillary in this.ancillaries.OfType<IXmlSerializable>())
				{
					IXmlSerializable serializable = ancillary;
					reader.ReadElementSerializable(ancillary.GetType().Name, ref serializable);
				}

				reader.ReadEndElement("Ancillaries");
				reader.ReadStartElement("Regions");
				for (int index = 0; index < this.World.Regions.Length; index++)
				{
					Region region = this.World.Regions[index];
					reader.ReadElementSerializable(ref region);
				}

				reader.ReadEndElement("Regions");
				if (reader.GetAttribute<int>("Count") != this.Empires.Length)
				{
					throw new InvalidDataException(string.Format("The save holds {0} empires; the game has {1}.", reader.GetAttribute("Count"), this.Empires.Length));
				}

				reader.ReadStartElement("Empires");
				for (int index = 0; index < this.Empires.Length; index++)
				{
					Empire empire = this.Empires[index];
					reader.ReadElementSerializable(empire.GetType().Name, ref empire);
				}

				reader.ReadEndElement("Empires");
				return turn;
			}
		}
	}

	/// <summary>
	/// Releases the empires and the ancillaries.
	/// </summary>
	public void Release()
	{
		for (int index = this.Empires.Length - 1; index >= 0; index--)
		{
			this.Empires[index].Release();
		}

		this.Empires = new Empire[0];
		for (int index = this.ancillaries.Count - 1; index >= 0; index--)
		{
			this.ancillaries[index].Release();
		}

		this.ancillaries.Clear();
		if (this.gameObject != null)
		{
			UnityEngine.Object.Destroy(this.gameObject);
			this.gameObject = null;
		}

		base.ClearServices();
	}

	/// <summary>
	/// One major empire a lobby slot "Empire{i}" (its faction from "Faction{i}"), then one minor empire a region of
	/// the world that holds a minor faction, then the lesser empire of the quest faction (the issuer of the quests'
	/// armies).
	/// </summary>
	private IEnumerable<Empire> CreateEmpires(Cyrotor.Unity.Session.Session session)
	{
		IDatabase<Faction> factions = Databases.GetDatabase<Faction>(false);
		for (int slot = 0; ; slot++)
		{
			string player = session.GetLobbyData<string>(string.Format("Empire{0}", slot), null);
			if (string.IsNullOrEmpty(player))
			{
				break;
			}

			Faction faction = Faction.Decode(session.GetLobbyData<string>(string.Format("Faction{0}", slot), null));
			MajorEmpire majorEmpire = new MajorEmpire("Empire#" + slot, faction, Game.EmpireColor(slot));
			majorEmpire.IsControlledByAI = player.StartsWith("AI");
			yield return majorEmpire;
		}

		IDatabase<MinorFaction> minorFactions = Databases.GetDatabase<MinorFaction>(false);
		int minor = 0;
		foreach (Region region in this.World.Regions)
		{
			MinorFaction minorFaction;
			if (StaticString.IsNullOrEmpty(region.MinorEmpireFactionName) || minorFactions == null || !minorFactions.TryGetValue(region.MinorEmpireFactionName, out minorFaction))
			{
				continue;
			}

			MinorEmpire minorEmpire = new MinorEmpire("MinorEmpire#" + minor++, minorFaction, region);
			region.MinorEmpire = minorEmpire;
			yield return minorEmpire;
		}

		Faction questFaction;
		if (factions != null && factions.TryGetValue(Game.QuestFactionName, out questFaction))
		{
			yield return new LesserEmpire("LesserEmpire#0", questFaction, 0);
		}
	}

	/// <summary>
	/// A colour a slot, spread around the hue circle.
	/// </summary>
	private static int EmpireColor(int slot)
	{
		Color color = Game.HsvToColor((slot * 0.38197f) % 1f);
		return ((int)(color.r * 255f) << 16) | ((int)(color.g * 255f) << 8) | (int)(color.b * 255f);
	}

	private static Color HsvToColor(float hue)
	{
		float h = hue * 6f;
		float x = 1f - Mathf.Abs(h % 2f - 1f);
		switch ((int)h)
		{
		case 0: return new Color(1f, x, 0f);
		case 1: return new Color(x, 1f, 0f);
		case 2: return new Color(0f, 1f, x);
		case 3: return new Color(0f, x, 1f);
		case 4: return new Color(x, 0f, 1f);
		default: return new Color(1f, 0f, x);
		}
	}

	/// <summary>
	/// Makes every game ancillary of the game's assembly on one object and ignites them side by side, this game
	/// being their service container (an ancillary may wait for another's service).
	/// </summary>
	private IEnumerator IgniteAncillaries()
	{
		this.gameObject = new GameObject("Game");
		PlayerControllerRepository.GetOrCreate(this);
		foreach (Type type in typeof(GameAncillary).Assembly.GetTypes().Where(type => typeof(GameAncillary).IsAssignableFrom(type) && !type.IsAbstract && type != typeof(GameAncillary)).OrderBy(type => type.Name))
		{
			this.ancillaries.Add((GameAncillary)this.gameObject.AddComponent(type));
		}

		List<Cyrotor.Coroutine> ignitions = this.ancillaries.Select(ancillary => Cyrotor.Coroutine.StartCoroutine(ancillary.Ignite(this))).ToList();
		while (ignitions.Any(ignition => !ignition.IsFinished))
		{
			foreach (Cyrotor.Coroutine ignition in ignitions)
			{
				if (!ignition.IsFinished)
				{
					ignition.Run();
				}
			}

			if (ignitions.Any(ignition => !ignition.IsFinished))
			{
				yield return null;
			}
		}

		foreach (GameAncillary ancillary in this.ancillaries.Where(ancillary => !ancillary.HasBeenIgnited))
		{
			throw new InvalidOperationException(string.Format("The game ancillary {0} could not be ignited.", ancillary.GetType().Name));
		}
	}
}
