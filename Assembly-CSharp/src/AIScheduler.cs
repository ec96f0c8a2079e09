using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using Cyrotor.IO;
using Cyrotor.Unity.Framework;
using Cyrotor.Xml;
using Cyrotor.Xml.Serialization;

/// <summary>
/// The scheduler of the AI players that the game server holds in its AIScheduler slot. LoadGame makes the AI's
/// helper services (every concrete AIHelper of the game, the tickable repository first, each registering itself in
/// Services), one AIPlayer_MajorEmpire a major empire, one AIPlayer_MinorEmpire for all the minor empires and one
/// AIPlayer_LesserEmpire a lesser empire, initializes and loads them; the minor and lesser players are Active at
/// once, a major player as the server's AI turn state says. Start runs every player's turn (its entities' passes).
/// The AI (the helpers' data, then the players) is saved in the save archive's AI entry and read back before the
/// players load when the game was loaded from a save that holds it.
/// </summary>
public class AIScheduler
{
	public const string AIEntryName = Cyrotor.Unity.Framework.Application.Name + "/AI.xml";

	private readonly Dictionary<MajorEmpire, AIPlayer_MajorEmpire> majorEmpirePlayers = new Dictionary<MajorEmpire, AIPlayer_MajorEmpire>();

	private readonly List<AIPlayer> aiPlayers = new List<AIPlayer>();

	private readonly List<AIHelper> aiHelpers = new List<AIHelper>();

	private AIPlayer_MinorEmpire minorEmpirePlayer;

	/// <summary>
	/// The AI's helper services; null while no AI scheduler is loaded.
	/// </summary>
	public static IServiceContainer Services { get; protected set; }

	public bool Initialized { get; private set; }

	public bool IsProcessing { get; private set; }

	public void ChangeMajorEmpireAIState(MajorEmpire majorEmpire, AIPlayer.PlayerState playerState)
	{
		AIPlayer_MajorEmpire aiPlayer;
		if (this.majorEmpirePlayers.TryGetValue(majorEmpire, out aiPlayer))
		{
			aiPlayer.ChangeAIState(playerState);
		}
	}

	/// <summary>
	/// An AI empire is ready (its turn may end) once its turn ran and it has nothing left to tick.
	/// </summary>
	public bool IsMajorEmpireReady(Empire empire)
	{
		MajorEmpire majorEmpire = empire as MajorEmpire;
		AIPlayer_MajorEmpire aiPlayer;
		return majorEmpire != null && this.majorEmpirePlayers.TryGetValue(majorEmpire, out aiPlayer) && !this.IsProcessing && aiPlayer.State != TickableState.NeedTick;
	}

	public IEnumerator LoadGame(Game game)
	{
		this.Release();
		AIScheduler.Services = new AIScheduler.ServiceContainer();
		List<Type> helperTypes = new List<Type>();
		foreach (Type type in typeof(AIHelper).Assembly.GetTypes())
		{
			if (!type.IsAbstract && typeof(AIHelper).IsAssignableFrom(type) && type.GetConstructor(Type.EmptyTypes) != null)
			{
				helperTypes.Add(type);
			}
		}
		helperTypes.Sort((Type left, Type right) => typeof(ITickableRepositoryAIHelper).IsAssignableFrom(right).CompareTo(typeof(ITickableRepositoryAIHelper).IsAssignableFrom(left)));
		for (int index = 0; index < helperTypes.Count; index++)
		{
			AIHelper aiHelper = (AIHelper)Activator.CreateInstance(helperTypes[index]);
			this.aiHelpers.Add(aiHelper);
			this.RunLogged(aiHelper.Initialize(AIScheduler.Services, game), aiHelper);
		}
		for (int index = 0; index < game.Empires.Length; index++)
		{
			if (game.Empires[index] is MajorEmpire)
			{
				AIPlayer_MajorEmpire aiPlayer = new AIPlayer_MajorEmpire((MajorEmpire)game.Empires[index]);
				this.majorEmpirePlayers.Add(aiPlayer.MajorEmpire, aiPlayer);
				this.aiPlayers.Add(aiPlayer);
			}
			else if (game.Empires[index] is MinorEmpire)
			{
				if (this.minorEmpirePlayer == null)
				{
					this.minorEmpirePlayer = new AIPlayer_MinorEmpire();
					this.aiPlayers.Add(this.minorEmpirePlayer);
				}
				this.minorEmpirePlayer.RegisterMinorEmpire((MinorEmpire)game.Empires[index]);
			}
			else if (game.Empires[index] is LesserEmpire)
			{
				this.aiPlayers.Add(new AIPlayer_LesserEmpire((LesserEmpire)game.Empires[index]));
			}
		}
		for (int index = 0; index < this.aiPlayers.Count; index++)
		{
			this.RunLogged(this.aiPlayers[index].Initialize(), this.aiPlayers[index]);
			yield return null;
		}
		IGameSerializationService gameSerializationService = Cyrotor.Unity.Framework.Services.GetService<IGameSerializationService>();
		if (gameSerializationService != null)
		{
			this.ReadGameSave(gameSerializationService.GameSaveDescriptor);
			gameSerializationService.GameSaving += this.GameSerializationService_GameSaving;
		}
		for (int index = 0; index < this.aiPlayers.Count; index++)
		{
			if (this.aiPlayers[index].AIState == AIPlayer.PlayerState.NotLoaded)
			{
				continue;
			}
			this.RunLogged(this.aiPlayers[index].Load(), this.aiPlayers[index]);
			if (!(this.aiPlayers[index] is AIPlayer_MajorEmpire))
			{
				this.aiPlayers[index].ChangeAIState(AIPlayer.PlayerState.Active);
			}
		}
		this.Initialized = true;
	}

	/// <summary>
	/// Releases the players and the helpers, and forgets the AI's services.
	/// </summary>
	public void Release()
	{
		IGameSerializationService gameSerializationService = Cyrotor.Unity.Framework.Services.GetService<IGameSerializationService>();
		if (gameSerializationService != null)
		{
			gameSerializationService.GameSaving -= this.GameSerializationService_GameSaving;
		}
		for (int index = 0; index < this.aiPlayers.Count; index++)
		{
			this.aiPlayers[index].Release();
		}
		for (int index = 0; index < this.aiHelpers.Count; index++)
		{
			this.aiHelpers[index].Release();
		}
		this.aiPlayers.Clear();
		this.aiHelpers.Clear();
		this.majorEmpirePlayers.Clear();
		this.minorEmpirePlayer = null;
		this.Initialized = false;
		AIScheduler.Services = null;
	}

	/// <summary>
	/// Runs the turn of every player in the order they were made; a player that is not Active does nothing.
	/// </summary>
	public void Start()
	{
		this.IsProcessing = true;
		for (int index = 0; index < this.aiPlayers.Count; index++)
		{
			this.RunLogged(this.RunPlayer(this.aiPlayers[index]), this.aiPlayers[index]);
		}
		this.IsProcessing = false;
	}

	public bool TryGetMajorEmpireAIState(MajorEmpire majorEmpire, out AIPlayer.PlayerState playerState)
	{
		AIPlayer_MajorEmpire aiPlayer;
		playerState = AIPlayer.PlayerState.NotLoaded;
		if (!this.majorEmpirePlayers.TryGetValue(majorEmpire, out aiPlayer))
		{
			return false;
		}
		playerState = aiPlayer.AIState;
		return true;
	}

	/// <summary>
	/// Gets the AI entity of the minor empire that lives in a region; false when the region holds none.
	/// </summary>
	public bool TryGetMinorEmpireAIEntity(Region region, out AIEntity_MinorEmpire aiEntity)
	{
		aiEntity = null;
		if (this.minorEmpirePlayer != null)
		{
			for (int index = 0; index < this.minorEmpirePlayer.AIEntities.Count; index++)
			{
				AIEntity_MinorEmpire candidate = this.minorEmpirePlayer.AIEntities[index] as AIEntity_MinorEmpire;
				if (candidate != null && candidate.Empire is MinorEmpire && ((MinorEmpire)candidate.Empire).Region == region)
				{
					aiEntity = candidate;
					return true;
				}
			}
		}
		return false;
	}

	/// <summary>
	/// Writes the helpers, each as an element named after its type, then the players, in the order they were made.
	/// </summary>
	private void GameSerializationService_GameSaving(object sender, GameSavingEventArgs e)
	{
		MemoryStream stream = new MemoryStream();
		using (XmlWriter writer = XmlWriter.Create(stream))
		{
			writer.WriteStartElement("AIScheduler");
			for (int index = 0; index < this.aiHelpers.Count; index++)
			{
				IXmlSerializable aiHelper = this.aiHelpers[index];
				writer.WriteElementSerializable(ref aiHelper);
			}
			for (int index = 0; index < this.aiPlayers.Count; index++)
			{
				IXmlSerializable aiPlayer = this.aiPlayers[index];
				writer.WriteElementSerializable("AIPlayer", ref aiPlayer);
			}
			writer.WriteEndElement();
		}
		e.Archive.Add(AIScheduler.AIEntryName, stream);
	}

	/// <summary>
	/// Reads the AI entry of the save the game was loaded from into the helpers and the initialized players; a new
	/// game (no save) or a save without the entry reads nothing.
	/// </summary>
	private void ReadGameSave(GameSaveDescriptor gameSaveDescriptor)
	{
		if (gameSaveDescriptor == null || !File.Exists(gameSaveDescriptor.SourceFileName))
		{
			return;
		}
		using (Archive archive = Archive.Open(gameSaveDescriptor.SourceFileName, ArchiveMode.Open))
		{
			MemoryStream stream;
			if (archive == null || !archive.TryGet(AIScheduler.AIEntryName, out stream))
			{
				return;
			}
			using (XmlReader reader = XmlReader.Create(stream))
			{
				reader.Reader.MoveToContent();
				reader.ReadStartElement("AIScheduler");
				for (int index = 0; index < this.aiHelpers.Count; index++)
				{
					AIHelper aiHelper = this.aiHelpers[index];
					reader.ReadElementSerializable(aiHelper.GetType().Name, ref aiHelper);
				}
				for (int index = 0; index < this.aiPlayers.Count; index++)
				{
					AIPlayer aiPlayer = this.aiPlayers[index];
					reader.ReadElementSerializable("AIPlayer", ref aiPlayer);
				}
			}
		}
	}

	private IEnumerator RunPlayer(AIPlayer aiPlayer)
	{
		aiPlayer.Run();
		yield break;
	}

	/// <summary>
	/// Runs a step of a helper or a player to its end; an exception is logged and ends that step only (a player
	/// whose initialization fails stays NotLoaded, and the server's AI turn state leaves it so), as the engine logs
	/// an exception of a coroutine and goes on.
	/// </summary>
	private void RunLogged(IEnumerator step, object owner)
	{
		new Cyrotor.Coroutine(step, (object sender, Cyrotor.CoroutineExceptionEventArgs e) => Cyrotor.Diagnostics.Diagnostics.LogError("[AI] {0}: {1}", owner, e.Exception)).RunUntilIsFinished();
	}

	/// <summary>
	/// The AI's service container: each helper under the type it registers itself for.
	/// </summary>
	private class ServiceContainer : IServiceContainer
	{
		private readonly Dictionary<Type, object> services = new Dictionary<Type, object>();

		public void AddService<T>(T service) where T : IService
		{
			this.services[typeof(T)] = service;
		}

		public T GetService<T>() where T : class, IService
		{
			object service;
			this.services.TryGetValue(typeof(T), out service);
			return service as T;
		}
	}
}
