/*
 * Keeps an empire's quest journal. Initialization creates an empty journal, XML reading replaces
 * it with the saved one, and XML writing stores it after the base agency data. When a game loads,
 * quests still in progress are registered again with the quest repository service.
 */
using System.Collections;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Game.Orders;
using Cyrotor.Unity.Localization;
using Cyrotor.Unity.Session;
using Cyrotor.Xml;
using Cyrotor.Xml.Serialization;
using Diagnostics = Cyrotor.Diagnostics;

[Diagnostics.Tag("Agency")]
[OrderProcessor(typeof(OrderBeginQuest), "BeginQuest")]
[OrderProcessor(typeof(OrderUpdateQuest), "UpdateQuest")]
[OrderProcessor(typeof(OrderCompleteQuest), "CompleteQuest")]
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

	/// <summary>
	/// Files the quest that the quest manager began for this empire (made from the order where the game does not hold
	/// it yet) in the journal and the quest repository.
	/// </summary>
	private IEnumerator BeginQuestProcessor(OrderBeginQuest order)
	{
		IQuestRepositoryService questRepositoryService = this.GameService.Game.Services.GetService<IQuestRepositoryService>();
		Quest quest;
		if (!questRepositoryService.TryGetValue(order.QuestGUID, out quest))
		{
			quest = new Quest(order.QuestGUID, Databases.GetDatabase<QuestDefinition>(false).GetValue(order.QuestDefinition), order.QuestRewards);
			quest.EmpireBits = 1 << this.Empire.Index;
			quest.QuestState = QuestState.InProgress;
			quest.TurnWhenStarted = (this.GameService.Game as Game).Turn;
			questRepositoryService.Register(quest);
		}

		this.QuestJournal.Register(quest);
		Services.GetService<IEventService>().Notify(new EventQuestBegun(this.Empire as Empire, quest));
		yield break;
	}

	private bool UpdateQuestPreprocessor(OrderUpdateQuest order)
	{
		return this.GameService.Game.Services.GetService<IQuestRepositoryService>().Contains(order.QuestGUID);
	}

	/// <summary>
	/// Runs on the quest the instructions that its behaviour pushed (steps, variables, markers, rewards); a step in
	/// progress after a completed one, other than the one before, is the quest's next step (EventQuestStepChanged).
	/// </summary>
	private IEnumerator UpdateQuestProcessor(OrderUpdateQuest order)
	{
		Quest quest;
		if (this.GameService.Game.Services.GetService<IQuestRepositoryService>().TryGetValue(order.QuestGUID, out quest))
		{
			int step = System.Array.IndexOf(quest.StepStates, QuestState.InProgress);
			foreach (QuestInstruction questInstruction in order.QuestInstructions)
			{
				questInstruction.Execute(quest);
			}

			int newStep = System.Array.IndexOf(quest.StepStates, QuestState.InProgress);
			int lastCompletedStep = System.Array.LastIndexOf(quest.StepStates, QuestState.Completed);
			if (newStep != step && newStep >= 0 && lastCompletedStep >= 0)
			{
				Services.GetService<IEventService>().Notify(new EventQuestStepChanged(this.Empire as Empire, quest, lastCompletedStep, newStep));
			}

			Services.GetService<IEventService>().Notify(new EventQuestUpdated(this.Empire as Empire, quest));
		}

		yield break;
	}

	/// <summary>
	/// Ends the quest: the journal files it as completed or failed, the repository lets it go.
	/// </summary>
	private IEnumerator CompleteQuestProcessor(OrderCompleteQuest order)
	{
		IQuestRepositoryService questRepositoryService = this.GameService.Game.Services.GetService<IQuestRepositoryService>();
		Quest quest;
		if (questRepositoryService.TryGetValue(order.QuestGUID, out quest))
		{
			quest.QuestState = order.QuestState;
			quest.TurnWhenCompleted = (this.GameService.Game as Game).Turn;
			this.QuestJournal.Complete(quest);
			questRepositoryService.Unregister(quest);
			Event questEvent = (quest.QuestState == QuestState.Completed) ? (Event)new EventQuestComplete(this.Empire as Empire, quest) : new EventQuestFailed(this.Empire as Empire, quest, System.Array.IndexOf(quest.StepStates, QuestState.InProgress));
			Services.GetService<IEventService>().Notify(questEvent);
		}

		yield break;
	}

	protected override void OnRelease()
	{
		base.OnRelease();
		this.GameService = null;
	}
}
