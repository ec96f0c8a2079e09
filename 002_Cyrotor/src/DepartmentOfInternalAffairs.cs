/*
 * Keeps an empire's quest journal. Initialization creates an empty journal, XML reading replaces
 * it with the saved one, and XML writing stores it after the base agency data. When a game loads,
 * quests still in progress are registered again with the quest repository service.
 */
using System.Collections;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Localization;
using Cyrotor.Unity.Session;
using Cyrotor.Xml;
using Cyrotor.Xml.Serialization;
using Diagnostics = Cyrotor.Diagnostics;

[Diagnostics.Tag("Agency")]
public class DepartmentOfInternalAffairs : Cyrotor.Unity.Game.Agency, IXmlSerializable
{
	public DepartmentOfInternalAffairs(Empire empire) : base(empire)
	{
	}

	public override void ReadXml(XmlReader reader)
	{
		base.ReadXml(reader);
		// Read after the base agency content, the same order WriteXml uses.
		this.QuestJournal = reader.ReadElementSerializable<QuestJournal>();
	}

	public override void WriteXml(XmlWriter writer)
	{
		base.WriteXml(writer);
		// Copied to a local because WriteElementSerializable takes its argument by reference.
		IXmlSerializable instance = this.QuestJournal;
		writer.WriteElementSerializable<IXmlSerializable>(ref instance);
	}

	public QuestJournal QuestJournal { get; private set; }

	private IGameService GameService { get; set; }

	protected override IEnumerator OnInitialize()
	{
		yield return base.OnInitialize();
		this.GameService = Services.GetService<IGameService>();

		this.QuestJournal = new QuestJournal();
	}

	protected override IEnumerator OnLoad()
	{
		yield return base.OnLoad();
	}

	protected override IEnumerator OnLoadGame(Cyrotor.Unity.Game.Game game)
	{
		yield return base.OnLoadGame(game);


		var questRepositoryService = game.Services.GetService<IQuestRepositoryService>();
		if (questRepositoryService != null)
		{
			// Re-construct the quests in the quest repository from the journal.
			foreach (var quest in this.QuestJournal[QuestState.InProgress])
			{
				// Quests the repository already holds by GUID are skipped, so none is registered
				// twice. Nothing happens if the service is missing.
				if (!questRepositoryService.Contains(quest.GUID))
				{
					questRepositoryService.Register(quest);
				}
			}
		}
	}

	protected override void OnRelease()
	{
		base.OnRelease();
		this.GameService = null;
	}
}
