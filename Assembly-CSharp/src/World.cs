using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Xml;
using Cyrotor;
using Cyrotor.IO;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Session;
using Cyrotor.Utilities.Maps;

/// <summary>
/// The world of a game: its maps and tables (WorldAtlas), its size (WorldParameters) and its regions, loaded from the
/// WorldGeneratorOutput.zip that the world generator, a separate program, writes from a WorldGeneratorConfiguration.
/// </summary>
public class World
{
	/// <summary>
	/// The archive entries of the generator's output: the atlas (Atlas.Serialize layout) and the world's size.
	/// </summary>
	public const string AtlasEntryName = "World/Atlas.bin";

	public const string ParametersEntryName = "World/WorldParameters.xml";

	/// <summary>
	/// The entry of a save that holds the Exploration map (GridMap's binary layout), loaded in place of the atlas's.
	/// </summary>
	public const string ExplorationEntryName = "World/Exploration.bin";

	/// <summary>
	/// The generator program, beside the game's program (the build puts it there).
	/// </summary>
	public static string GeneratorPath = System.IO.Path.Combine(AppContext.BaseDirectory, "WorldGenerator.dll");

	/// <summary>
	/// How long the generator may run before it is deemed to have failed.
	/// </summary>
	public static int GeneratorTimeoutMilliseconds = 120000;

	private Dictionary<WorldPosition, short> riverIds = new Dictionary<WorldPosition, short>();

	private HashSet<WorldPosition> ridges = new HashSet<WorldPosition>();

	public World()
	{
		this.Atlas = new WorldAtlas();
		this.Regions = new Region[0];
		this.SpawnLocations = new WorldPosition[0];
		this.PointOfInterestDefinitions = new PointOfInterestDefinition[0];
	}

	public WorldAtlas Atlas { get; private set; }

	/// <summary>
	/// The generator's output that the world was loaded from (it also holds the world's geometry).
	/// </summary>
	public string ArchivePath { get; private set; }

	public WorldParameters WorldParameters { get; private set; }

	public Region[] Regions { get; private set; }

	/// <summary>
	/// One a major empire, in the order of the configuration's empires.
	/// </summary>
	public WorldPosition[] SpawnLocations { get; private set; }

	/// <summary>
	/// Every point of interest of the world (villages, resource deposits...), its template resolved from the
	/// PointOfInterestTemplate database when it holds it.
	/// </summary>
	public PointOfInterestDefinition[] PointOfInterestDefinitions { get; private set; }

	/// <summary>
	/// Completes the generator's properties from the WorldGeneratorOptionDefinitions: for each option that the
	/// configuration does not set, the item that the session's lobby data names (by the option's name), else the
	/// registry (Settings/WorldGenerator/name), else its default; the item's name goes into the properties under the
	/// option's name, and its key/value pairs as they are. A "Seed" that nothing gives comes from the lobby data, else
	/// it is drawn.
	/// </summary>
	public static void CompleteConfiguration(WorldGeneratorConfiguration configuration)
	{
		ISessionService sessionService = Services.GetService<ISessionService>();
		Cyrotor.Unity.Session.Session session = (sessionService != null) ? sessionService.Session : null;
		IDatabase<WorldGeneratorOptionDefinition> options = Databases.GetDatabase<WorldGeneratorOptionDefinition>(false);
		foreach (WorldGeneratorOptionDefinition option in (IEnumerable<WorldGeneratorOptionDefinition>)options ?? new WorldGeneratorOptionDefinition[0])
		{
			if (configuration.Properties.ContainsKey(option.Name))
			{
				continue;
			}

			string itemName = (session != null) ? session.GetLobbyData<string>(option.Name) : null;
			if (string.IsNullOrEmpty(itemName))
			{
				itemName = Cyrotor.Unity.Framework.Application.Registry.GetValue<string>(option.RegistryPath, null);
			}

			OptionDefinition.ItemDefinition item = null;
			foreach (OptionDefinition.ItemDefinition candidate in option.ItemDefinitions ?? new OptionDefinition.ItemDefinition[0])
			{
				if (candidate.Name == itemName)
				{
					item = candidate;
				}
			}

			item = item ?? option.Default;
			if (item == null)
			{
				continue;
			}

			configuration.Properties[option.Name] = item.Name;
			foreach (OptionDefinition.ItemDefinition.KeyValuePair pair in item.KeyValuePairs ?? new OptionDefinition.ItemDefinition.KeyValuePair[0])
			{
				if (!configuration.Properties.ContainsKey(pair.Key))
				{
					configuration.Properties[pair.Key] = pair.Value;
				}
			}
		}

		if (!configuration.Properties.ContainsKey("Seed"))
		{
			string seed = (session != null) ? session.GetLobbyData<string>("Seed") : null;
			configuration.Properties["Seed"] = string.IsNullOrEmpty(seed) ? new System.Random().Next().ToString() : seed;
		}
	}

	/// <summary>
	/// Makes the world of a new game: completes the configuration (CompleteConfiguration), writes it beside its
	/// output, runs the generator on it and loads the world it wrote. A generator that cannot start, fails, times out
	/// or writes no world that loads raises a WorldGeneratorException.
	/// </summary>
	public static World Generate(WorldGeneratorConfiguration configuration)
	{
		if (configuration == null)
		{
			throw new ArgumentNullException("configuration");
		}

		World.CompleteConfiguration(configuration);
		string configurationPath = System.IO.Path.Combine(configuration.OutputDirectory, "WorldGeneratorConfiguration.xml");
		try
		{
			Directory.CreateDirectory(configuration.OutputDirectory);
			if (File.Exists(configuration.OutputPath))
			{
				File.Delete(configuration.OutputPath);
			}

			XmlWriterSettings settings = new XmlWriterSettings { Indent = true };
			using (XmlWriter writer = XmlWriter.Create(configurationPath, settings))
			{
				configuration.WriteOuterXml(writer);
			}
		}
		catch (Exception exception)
		{
			throw new WorldGeneratorException("The world generator's configuration could not be written to " + configurationPath + ".", exception);
		}

		World.RunGenerator(configurationPath);
		if (!File.Exists(configuration.OutputPath))
		{
			throw new WorldGeneratorException("The world generator wrote no world at " + configuration.OutputPath + ".");
		}

		try
		{
			World world = new World();
			world.Load(configuration.OutputPath);
			return world;
		}
		catch (Exception exception)
		{
			throw new WorldGeneratorException("The world generator's output " + configuration.OutputPath + " could not be loaded.", exception);
		}
	}

	/// <summary>
	/// Runs the generator program on a configuration file and waits for it; a non-zero exit raises a
	/// WorldGeneratorException with what the generator wrote on its error output.
	/// </summary>
	public static void RunGenerator(string configurationPath)
	{
		ProcessStartInfo startInfo = new ProcessStartInfo();
		if (World.GeneratorPath.EndsWith(".dll", StringComparison.OrdinalIgnoreCase))
		{
			startInfo.FileName = "dotnet";
			startInfo.ArgumentList.Add(World.GeneratorPath);
		}
		else
		{
			startInfo.FileName = World.GeneratorPath;
		}

		startInfo.ArgumentList.Add(configurationPath);
		startInfo.UseShellExecute = false;
		startInfo.RedirectStandardError = true;
		startInfo.RedirectStandardOutput = true;
		if (!File.Exists(World.GeneratorPath))
		{
			throw new WorldGeneratorException("The world generator is missing: " + World.GeneratorPath + ".");
		}

		Process process;
		try
		{
			process = Process.Start(startInfo);
		}
		catch (Exception exception)
		{
			throw new WorldGeneratorException("The world generator could not be started: " + World.GeneratorPath + ".", exception);
		}

		using (process)
		{
			System.Threading.Tasks.Task<string> error = process.StandardError.ReadToEndAsync();
			System.Threading.Tasks.Task<string> output = process.StandardOutput.ReadToEndAsync();
			if (!process.WaitForExit(World.GeneratorTimeoutMilliseconds))
			{
				process.Kill();
				throw new WorldGeneratorException("The world generator did not finish in time.");
			}

			process.WaitForExit();
			if (!string.IsNullOrEmpty(output.Result))
			{
				UnityEngine.Debug.Log(output.Result.TrimEnd());
			}

			if (process.ExitCode != 0)
			{
				throw new WorldGeneratorException(string.Format("The world generator failed (exit code {0}): {1}", process.ExitCode, error.Result.Trim()));
			}
		}
	}

	/// <summary>
	/// Loads a world from the generator's output archive, or from a save (its explored tiles included).
	/// </summary>
	public void Load(string outputPath)
	{
		using (Archive archive = Archive.Open(outputPath, ArchiveMode.Open))
		{
			if (archive == null)
			{
				throw new FileNotFoundException("The world archive is missing.", outputPath);
			}

			MemoryStream parametersStream;
			MemoryStream atlasStream;
			if (!archive.TryGet(World.ParametersEntryName, out parametersStream) || !archive.TryGet(World.AtlasEntryName, out atlasStream))
			{
				throw new InvalidDataException("The world archive " + outputPath + " lacks its parameters or its atlas.");
			}

			WorldParameters worldParameters;
			using (XmlReader reader = XmlReader.Create(parametersStream))
			{
				reader.MoveToContent();
				worldParameters = new WorldParameters(short.Parse(reader.GetAttribute("Columns")), short.Parse(reader.GetAttribute("Rows")), bool.Parse(reader.GetAttribute("IsCyclicWorld")));
			}

			WorldAtlas atlas = new WorldAtlas();
			using (BinaryReader reader = new BinaryReader(atlasStream))
			{
				atlas.Deserialize(reader);
			}

			MemoryStream explorationStream;
			if (archive.TryGet(World.ExplorationEntryName, out explorationStream))
			{
				GridMap<short> exploration = new GridMap<short>(WorldAtlas.Maps.Exploration);
				exploration.Deserialize(new BinaryReader(explorationStream));
				atlas.AddMap(exploration);
			}

			this.Atlas = atlas;
			this.ArchivePath = outputPath;
			this.WorldParameters = worldParameters;
			this.Index();
		}
	}

	public T GetMap<T>(StaticString id) where T : class, IMap
	{
		return this.Atlas.GetMap(id) as T;
	}

	public short GetRiverId(WorldPosition position)
	{
		short id;
		return this.riverIds.TryGetValue(position, out id) ? id : (short)-1;
	}

	public bool HasRidge(WorldPosition position)
	{
		return this.ridges.Contains(position);
	}

	/// <summary>
	/// Builds what the tables give: the regions with their tiles, the spawn locations, the points of interest, the
	/// river and ridge tiles, and the maps of the game's entities (armies, districts, encounters) at the world's size.
	/// </summary>
	private void Index()
	{
		int rows = this.WorldParameters.Rows;
		int columns = this.WorldParameters.Columns;
		if (this.Atlas.GetMap(WorldAtlas.Maps.Armies) == null)
		{
			this.Atlas.AddMap(new GridMap<Army>(WorldAtlas.Maps.Armies, columns, rows));
			this.Atlas.AddMap(new GridMap<District>(WorldAtlas.Maps.Districts, columns, rows));
			this.Atlas.AddMap(new GridMap<Encounter>(WorldAtlas.Maps.Encounters, columns, rows));
		}

		if (this.Atlas.GetMap(WorldAtlas.Maps.Exploration) == null)
		{
			this.Atlas.AddMap(new GridMap<short>(WorldAtlas.Maps.Exploration, columns, rows));
		}

		Map<Region> regionTable = this.GetMap<Map<Region>>(WorldAtlas.Tables.Regions);
		if (regionTable != null)
		{
			this.Regions = regionTable.Data;
		}

		GridMap<short> regionMap = this.GetMap<GridMap<short>>(WorldAtlas.Maps.Regions);
		List<WorldPosition>[] regionPositions = new List<WorldPosition>[this.Regions.Length];
		for (int index = 0; index < regionPositions.Length; index++)
		{
			regionPositions[index] = new List<WorldPosition>();
		}

		if (regionMap != null)
		{
			for (int row = 0; row < regionMap.Height; row++)
			{
				for (int column = 0; column < regionMap.Width; column++)
				{
					short regionIndex = regionMap.GetValue(row, column);
					if (regionIndex >= 0 && regionIndex < regionPositions.Length)
					{
						regionPositions[regionIndex].Add(new WorldPosition(row, column));
					}
				}
			}
		}

		for (int index = 0; index < this.Regions.Length; index++)
		{
			this.Regions[index].WorldPositions = regionPositions[index].ToArray();
			if (this.Regions[index].PointOfInterests == null)
			{
				this.Regions[index].PointOfInterests = new PointOfInterest[0];
			}
		}

		Map<WorldPosition> spawnTable = this.GetMap<Map<WorldPosition>>(WorldAtlas.Tables.SpawnLocations);
		if (spawnTable != null)
		{
			this.SpawnLocations = spawnTable.Data;
		}

		Map<PointOfInterestDefinition> pointOfInterestTable = this.GetMap<Map<PointOfInterestDefinition>>(WorldAtlas.Tables.PointOfInterestDefinitions);
		if (pointOfInterestTable != null)
		{
			this.PointOfInterestDefinitions = pointOfInterestTable.Data;
			IDatabase<PointOfInterestTemplate> templates = Databases.GetDatabase<PointOfInterestTemplate>(false);
			foreach (PointOfInterestDefinition definition in this.PointOfInterestDefinitions)
			{
				PointOfInterestTemplate template;
				if (definition.PointOfInterestTemplate == null && templates != null && templates.TryGetValue(definition.PointOfInterestTemplateName, out template))
				{
					definition.PointOfInterestTemplate = template;
				}
			}
		}

		Map<WorldRiver> riverTable = this.GetMap<Map<WorldRiver>>(WorldAtlas.Tables.Rivers);
		if (riverTable != null)
		{
			GridMap<short> riverMap = new GridMap<short>(WorldAtlas.Maps.River, columns, rows);
			for (int index = 0; index < riverMap.Data.Length; index++)
			{
				riverMap.Data[index] = -1;
			}

			foreach (WorldRiver river in riverTable.Data)
			{
				foreach (WorldPosition position in river.RiverPositions)
				{
					this.riverIds[position] = river.Id;
					riverMap.SetValue(position.Row, position.Column, river.Id);
				}
			}

			this.Atlas.RegisterMapInstance(riverMap);
		}

		Map<WorldRidge> ridgeTable = this.GetMap<Map<WorldRidge>>(WorldAtlas.Tables.Ridges);
		if (ridgeTable != null)
		{
			foreach (WorldRidge ridge in ridgeTable.Data)
			{
				this.ridges.UnionWith(ridge.RidgePositions);
			}
		}
	}
}
