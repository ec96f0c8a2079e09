/*
 * Saves the running game into a zip archive and reads save headers back. SaveGameAsync writes the
 * descriptor entry and the game XML, then copies the world archive's "World/" files. The stored
 * exploration entry is left out and replaced by the atlas's current exploration map. It then lets
 * GameSaving listeners add their own entries before closing. TryExtractGameSaveDescriptorFromFile
 * parses the descriptor entry with the attribute names that WriteDescriptor uses. Both methods can
 * set the GameSaveDescriptor property, which GetListOfGameSaveDescritors leaves untouched by
 * passing makeCurrent false.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Cyrotor.IO;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Localization;
using Cyrotor.Unity.Session;
using Cyrotor.Xml;

/// <summary>
/// Gives IGameSerializationService: saves the current game as a zip archive (its descriptor, the game with its empires
/// and their agencies, the world's entries with the explored tiles, and what the GameSaving listeners add) and reads
/// a save's descriptor back; the current descriptor names the save that the next game is loaded from and that joining
/// clients download.
/// </summary>
public class GameSaveManager : Manager, IGameSerializationService
{
	public const string GameSaveDescriptorEntryName = Application.Name + "/GameSaveDescriptor.xml";

	public const string GameEntryName = Application.Name + "/Game.xml";

	/// <summary>
	/// Raised with the still-open archive after the built-in entries are written and before it is
	/// closed, so listeners can add entries.
	/// </summary>
	public event EventHandler<GameSavingEventArgs> GameSaving;

	public GameSaveDescriptor GameSaveDescriptor { get; set; }

	public override IEnumerator BindServices()
	{
		yield return base.BindServices();
		Services.AddService<IGameSerializationService>(this);
	}

	/// <summary>
	/// The descriptors of the saves in the game save folder, the most recent first.
	/// </summary>
	public IEnumerable<GameSaveDescriptor> GetListOfGameSaveDescritors()
	{
		List<GameSaveDescriptor> gameSaveDescriptors = new List<GameSaveDescriptor>();
		// Zip files whose descriptor cannot be read are left out of the list. Reading them does
		// not change the current descriptor.
		foreach (string fileName in Directory.GetFiles(Application.GameSaveDirectory, "*.zip"))
		{
			GameSaveDescriptor gameSaveDescriptor;
			if (this.TryExtractGameSaveDescriptorFromFile(fileName, out gameSaveDescriptor, false))
			{
				gameSaveDescriptors.Add(gameSaveDescriptor);
			}
		}

		// The result is sorted by the saved DateTime, newest first.
		return gameSaveDescriptors.OrderByDescending(gameSaveDescriptor => gameSaveDescriptor.DateTime);
	}

	public GameSaveDescriptor GetMostRecentGameSaveDescritor()
	{
		// Null when the folder holds no readable save.
		return this.GetListOfGameSaveDescritors().FirstOrDefault();
	}

	/// <summary>
	/// Writes the current game to outputFilePath (replacing the file), then makes its descriptor the current one.
	/// </summary>
	public IEnumerator SaveGameAsync(string title, string outputFilePath, GameSaveOptions gameSaveOptions = GameSaveOptions.None)
	{
		// Because this is an iterator, the missing-game check and its exception happen on the
		// first step, not at the call.
		IGameService gameService = Services.GetService<IGameService>();
		global::Game game = (gameService == null) ? null : gameService.Game as global::Game;
		if (game == null)
		{
			throw new InvalidOperationException("There is no game to save.");
		}

		yield return null;
		ILocalizationService localizationService = Services.GetService<ILocalizationService>();
		ISessionService sessionService = Services.GetService<ISessionService>();
		GameSaveDescriptor gameSaveDescriptor = new GameSaveDescriptor();
		// The title is passed as both the key and the fallback, so text that is not a localization
		// key is kept as it is.
		gameSaveDescriptor.Title = (localizationService != null) ? localizationService.Localize(title, title) : title;
		gameSaveDescriptor.Turn = game.Turn;
		gameSaveDescriptor.DateTime = DateTime.Now;
		gameSaveDescriptor.Version = Application.Version;
		// A game with no session is recorded as single-player.
		gameSaveDescriptor.GameSaveSessionDescriptor.SessionMode = (sessionService != null && sessionService.Session != null) ? sessionService.Session.SessionMode : SessionMode.SinglePlayer;
		gameSaveDescriptor.SourceFileName = outputFilePath;
		if (File.Exists(outputFilePath))
		{
			File.Delete(outputFilePath);
		}

		using (Archive archive = Archive.Create(outputFilePath))
		{
			archive.Add(GameSaveManager.GameSaveDescriptorEntryName, GameSaveManager.WriteXml(writer => GameSaveManager.WriteDescriptor(writer, gameSaveDescriptor)));
			archive.Add(GameSaveManager.GameEntryName, GameSaveManager.WriteXml(writer =>
			{
				writer.WriteStartElement("Game");
				game.WriteXml(writer);
				writer.WriteEndElement();
			}));
			using (Archive world = Archive.Open(game.World.ArchivePath, ArchiveMode.Open))
			{
				// Every file under "World/" is copied except the exploration entry, which is
				// written fresh below.
				foreach (ICSharpCode.SharpZipLib.Zip.ZipEntry entry in world.Entries.Where(entry => entry.IsFile && entry.Name.StartsWith("World/") && entry.Name != World.ExplorationEntryName))
				{
					MemoryStream stream;
					world.TryGet(entry.Name, out stream);
					archive.Add(entry.Name, stream);
				}
			}

			MemoryStream exploration = new MemoryStream();
			// The atlas's current exploration map is written in place of the world archive's copy.
			game.World.Atlas.GetMap(WorldAtlas.Maps.Exploration).Serialize(new BinaryWriter(exploration));
			archive.Add(World.ExplorationEntryName, exploration);

			if (this.GameSaving != null)
			{
				this.GameSaving(this, new GameSavingEventArgs(archive));
			}

			archive.Close();
		}

		// The current descriptor changes only after the archive is written and closed. An
		// exception before this point leaves the previous descriptor in place.
		this.GameSaveDescriptor = gameSaveDescriptor;
		Cyrotor.Diagnostics.Diagnostics.Log("[GameSaveManager] Turn {0} saved to {1}.", gameSaveDescriptor.Turn, outputFilePath);
	}

	/// <summary>
	/// Reads the descriptor of the save at outputFilePath (its source file being that path); false when the file is no
	/// save.
	/// </summary>
	public bool TryExtractGameSaveDescriptorFromFile(string outputFilePath, out GameSaveDescriptor gameSaveDescriptor, bool makeCurrent = true)
	{
		// The descriptor stays null whenever false is returned.
		gameSaveDescriptor = null;
		using (Archive archive = Archive.Open(outputFilePath, ArchiveMode.Open))
		{
			MemoryStream stream;
			if (archive == null || !archive.TryGet(GameSaveManager.GameSaveDescriptorEntryName, out stream))
			{
				return false;
			}

			using (XmlReader reader = XmlReader.Create(stream))
			{
				reader.Reader.MoveToContent();
				gameSaveDescriptor = new GameSaveDescriptor();
				gameSaveDescriptor.Title = reader.GetAttribute("Title");
				gameSaveDescriptor.Turn = reader.GetAttribute<int>("Turn");
				// RoundtripKind matches the "o" format written by WriteDescriptor, so the
				// DateTime's kind survives the round trip.
				gameSaveDescriptor.DateTime = DateTime.Parse(reader.GetAttribute("DateTime"), System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.RoundtripKind);
				// The version is rebuilt from two attributes, the number and the accessibility.
				gameSaveDescriptor.Version = new Cyrotor.Unity.Framework.Version(System.Version.Parse(reader.GetAttribute("Version")), reader.GetAttribute<Cyrotor.Unity.Runtime.Accessibility>("Accessibility"));
				gameSaveDescriptor.GameSaveSessionDescriptor.SessionMode = reader.GetAttribute<SessionMode>("SessionMode");
				gameSaveDescriptor.SourceFileName = outputFilePath;
			}

			archive.Close();
		}

		// Passing false reads the descriptor without making it current.
		if (makeCurrent)
		{
			this.GameSaveDescriptor = gameSaveDescriptor;
		}

		return true;
	}

	/// <summary>
	/// Writes one element whose attributes are the ones TryExtractGameSaveDescriptorFromFile reads
	/// back.
	/// </summary>
	private static void WriteDescriptor(XmlWriter writer, GameSaveDescriptor gameSaveDescriptor)
	{
		writer.WriteStartElement("GameSaveDescriptor");
		writer.WriteAttributeString("Title", gameSaveDescriptor.Title);
		writer.WriteAttributeString("Turn", gameSaveDescriptor.Turn);
		writer.WriteAttributeString("DateTime", gameSaveDescriptor.DateTime.ToString("o", System.Globalization.CultureInfo.InvariantCulture));
		writer.WriteAttributeString("Version", gameSaveDescriptor.Version.Number.ToString());
		writer.WriteAttributeString("Accessibility", gameSaveDescriptor.Version.Accessibility);
		writer.WriteAttributeString("SessionMode", gameSaveDescriptor.GameSaveSessionDescriptor.SessionMode);
		writer.WriteEndElement();
	}

	/// <summary>
	/// The writer is disposed before the stream is returned, so its output is flushed. The stream
	/// itself is left open for the caller.
	/// </summary>
	private static MemoryStream WriteXml(Action<XmlWriter> write)
	{
		MemoryStream stream = new MemoryStream();
		using (XmlWriter writer = XmlWriter.Create(stream))
		{
			write(writer);
		}

		return stream;
	}
}
