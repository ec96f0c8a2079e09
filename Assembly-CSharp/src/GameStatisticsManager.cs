/*
 * Keeps one statistics recording per game. It binds to the game service and reacts to game
 * changes. Setting a game starts a new recording, loads the saved one from the current save
 * archive when present, and subscribes to saving so that the active recording is written into each
 * save. Releasing a game unsubscribes and keeps the finished recording as the previous one.
 * Snapshot reads from the active recording, or from the previous one between games.
 */
using System;
using System.Collections;
using System.IO;
using Cyrotor.Diagnostics;
using Cyrotor.IO;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Session;
using Cyrotor.Unity.Simulation;
using Cyrotor.Xml;
using Cyrotor.Xml.Serialization;

[Tag("Game")]
public class GameStatisticsManager : Manager, IGameStatisticsManagementService
{
	public GameStatisticsManager()
	{
	}

	#region IGameStatisticsManagementService Members

	public bool IsRecording
	{
		get { return this.ActiveGameStatisticsRecording != null; }
	}

	/// <summary>
	/// Between games this returns the last stopped recording; it is null only before any recording
	/// has existed.
	/// </summary>
	public Snapshot Snapshot
	{
		get
		{
			if (this.ActiveGameStatisticsRecording != null)
			{
				return this.ActiveGameStatisticsRecording;
			}

			return this.PreviousGameStatisticsRecording;
		}
	}

	/// <summary>
	/// Returns null unless a recording is active.
	/// </summary>
	public Snapshot TakeSnapshot(string name)
	{
		if (!this.IsRecording)
		{
			return null;
		}

		return this.ActiveGameStatisticsRecording.TakeSnapshot(name);
	}

	#endregion

	public GameStatisticsRecording ActiveGameStatisticsRecording { get; private set; }

	protected IGameService GameService { get; private set; }

	private GameStatisticsRecording PreviousGameStatisticsRecording { get; set; }

	/// <summary>
	/// Waits for the IGameService binding, subscribes to its GameChange event and registers this
	/// manager as IGameStatisticsManagementService; registration happens even when the binding
	/// failed or was skipped.
	/// </summary>
	public override IEnumerator BindServices()
	{
		yield return base.BindServices();
		if (base.LastError == ManagerError.None)
		{
			base.SetLastError(ManagerError.None, "Waiting for service dependencies...");
			yield return base.BindService<IGameService>(delegate(IGameService service)
				{
					this.GameService = service;
				});
		}
		if (this.GameService != null)
		{
			this.GameService.GameChange += GameService_GameChange;
		}

		Services.AddService<IGameStatisticsManagementService>(this);
	}

	/// <summary>
	/// Unsubscribes before base.Releasing so no game change reaches the released manager.
	/// </summary>
	protected override void Releasing()
	{
		if (this.GameService != null)
		{
			this.GameService.GameChange -= GameService_GameChange;
			this.GameService = null;
		}

		base.Releasing();
	}

	void GameService_GameChange(object sender, GameChangeEventArgs e)
	{
		// Set starts recording, Releasing stops it.
		switch (e.Action)
		{
			case GameChangeAction.Set:
				this.Record(e.Game, GameStatisticsRecordingAction.Start);
				break;

			case GameChangeAction.Releasing:
				this.Record(e.Game, GameStatisticsRecordingAction.Stop);
				break;
		}
	}

	void Record(IGame game, GameStatisticsRecordingAction action)
	{
		switch (action)
		{
			case GameStatisticsRecordingAction.Start:
				if (this.ActiveGameStatisticsRecording != null)
				{
					// Rescue snapshot and remove active statistic recording (might be open) 
					this.PreviousGameStatisticsRecording = this.ActiveGameStatisticsRecording;
					this.ActiveGameStatisticsRecording = null;
				}

				// The name embeds the current local time.
				string name = string.Format("GameStatisticsRecording #{0}", DateTime.Now.ToString("yyyy\\'MM\\'dd @HHmm\\'ss\\'\\'"));
				this.ActiveGameStatisticsRecording = new GameStatisticsRecording(name);

				// Recover previous statistic recording (if available) from the last saving, if it's the case
				IGameSerializationService serializationService = Services.GetService<IGameSerializationService>();
				// Loading needs an existing save file; the loaded recording, if any, replaces the
				// freshly named one.
				if (serializationService != null)
				{
					if (serializationService.GameSaveDescriptor != null &&
						!string.IsNullOrEmpty(serializationService.GameSaveDescriptor.SourceFileName) &&
						File.Exists(serializationService.GameSaveDescriptor.SourceFileName))
					{
						using (Archive archive = Archive.Open(serializationService.GameSaveDescriptor.SourceFileName, ArchiveMode.Open))
						{
							MemoryStream stream;
							// Entry path inside the archive, under a folder named after the
							// application, with forward slashes.
							string path = Path.Combine(Application.Name, "GameStatistics.xml").Replace('\\', '/');

							if (archive.TryGet(path, out stream))
							{
								using (var reader = XmlReader.Create(stream))
								{
									// Moves to the element named after this type's full name,
									// which is the root the saving handler writes.
									reader.Reader.ReadToDescendant(this.GetType().ToString());
									reader.ReadStartElement(this.GetType().ToString());

									reader.ReadStartElement("Recordings");

									// Reads the single recording inside Recordings, matching the
									// Count of 1 written on save.
									var snapshot = reader.ReadElementSerializable<GameStatisticsRecording>();
									if (snapshot != null)
									{
										this.ActiveGameStatisticsRecording = snapshot;
									}
								}
							}

							archive.Close();
						}
					}

					// Subscribed on every Start; Stop removes the subscription.
					serializationService.GameSaving += GameSerializationService_GameSaving; 
				}

				break;

			case GameStatisticsRecordingAction.Stop:
				// Stop unsubscribes from saving and moves the active recording to
				// PreviousGameStatisticsRecording, so Snapshot still answers after the game ends.
				IGameSerializationService removeSerializationService = Services.GetService<IGameSerializationService>();
				if (removeSerializationService != null)
				{
					removeSerializationService.GameSaving -= GameSerializationService_GameSaving;
				}

				if (this.ActiveGameStatisticsRecording != null)
				{
					this.PreviousGameStatisticsRecording = this.ActiveGameStatisticsRecording;
					this.ActiveGameStatisticsRecording = null;
				}

				break;
		}
	}

	/// <summary>
	/// Does nothing between games. Otherwise it builds in memory a root element named after this
	/// type with a DateTime attribute, a Recordings element with Count 1 and the serialized active
	/// recording. It then adds the result to the save archive as GameStatistics.xml under the
	/// application's folder.
	/// </summary>
	void GameSerializationService_GameSaving(object sender, GameSavingEventArgs e)
	{
		if (this.ActiveGameStatisticsRecording == null)
		{
			return;
		}

		var memoryStream = new MemoryStream();
		using (var writer = XmlWriter.Create(memoryStream))
		{
			writer.Writer.WriteStartDocument();

			writer.WriteStartElement(this.GetType().ToString());
			writer.WriteAttributeString("DateTime", DateTime.Now.ToString("U"));

			writer.WriteStartElement("Recordings");
			writer.WriteAttributeString("Count", 1);

			IXmlSerializable snapshot = this.ActiveGameStatisticsRecording;
			writer.WriteElementSerializable(ref snapshot);
			writer.WriteEndElement(); // Recordings

			writer.WriteEndElement(); // GameStatisticsManager
		}
		
		string path = Path.Combine(Application.Name, "GameStatistics.xml");
		e.Archive.Add(path, memoryStream);
	}
}
