using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Cyrotor;
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Session;
using Cyrotor.Unity.Simulation;
using Cyrotor.Unity.Simulation.Advanced;
using Cyrotor.Xml;
using Cyrotor.Xml.Serialization;

/// <summary>
/// The quest manager (IQuestManagementService, IQuestRepositoryService): at the beginning of each turn (and when a
/// quest it is triggered by ends) it begins, for each major empire, the quests whose prerequisites the empire meets;
/// it executes each running quest's behaviour with every event raised, posts the instructions the behaviour pushed
/// (OrderUpdateQuest) and, when the behaviour succeeds or fails, OrderCompleteQuest. The orders are processed by
/// the initiator's DepartmentOfInternalAffairs. It holds the quests, their markers and the targets they lock. The
/// behaviours of the running quests are saved with the game.
/// </summary>
public class QuestManager : GameAncillary, IService, IQuestManagementService, IQuestRepositoryService, IXmlSerializable
{
	private readonly Dictionary<ulong, Quest> quests = new Dictionary<ulong, Quest>();

	private readonly Dictionary<ulong, QuestBehaviour> questBehaviours = new Dictionary<ulong, QuestBehaviour>();

	/// <summary>
	/// The saved behaviours (their XML) by quest GUID, read with the game and made again when their quests are registered.
	/// </summary>
	private readonly Dictionary<ulong, string> savedQuestBehaviours = new Dictionary<ulong, string>();

	private readonly List<QuestMarker> questMarkers = new List<QuestMarker>();

	private readonly List<KeyValuePair<QuestTarget, Empire>> lockedQuestTargets = new List<KeyValuePair<QuestTarget, Empire>>();

	private Game game;

	private IEventService eventService;

	public event EventHandler<QuestRepositoryChangeEventArgs> QuestRepositoryChange;

	public int Count
	{
		get { return this.quests.Count; }
	}

	public IGameEntity this[GameEntityGUID guid]
	{
		get
		{
			Quest quest;
			this.quests.TryGetValue(guid, out quest);
			return quest;
		}
	}

	public override IEnumerator BindServices(IServiceContainer serviceContainer)
	{
		yield return base.BindServices(serviceContainer);
		serviceContainer.AddService<IQuestManagementService>(this);
		serviceContainer.AddService<IQuestRepositoryService>(this);
		IGameService gameService = Services.GetService<IGameService>();
		if (gameService != null)
		{
			this.game = gameService.Game as Game;
		}

		this.eventService = Services.GetService<IEventService>();
		if (this.eventService != null)
		{
			this.eventService.EventRaise += this.EventService_EventRaise;
		}
	}

	/// <summary>
	/// Begins, for each major empire, the definitions without triggers that it meets (on the server).
	/// </summary>
	public void OnBeginTurn()
	{
		this.TriggerQuests(definition => definition.Triggers == null);
	}

	#region IQuestRepositoryService

	public IEnumerable<Quest> AsEnumerable(int empireIndex)
	{
		return this.quests.Values.Where(quest => (quest.EmpireBits & (1 << empireIndex)) != 0);
	}

	public bool Contains(GameEntityGUID guid)
	{
		return this.quests.ContainsKey(guid);
	}

	public bool TryGetValue(GameEntityGUID guid, out Quest gameEntity)
	{
		return this.quests.TryGetValue(guid, out gameEntity);
	}

	public void Register(Quest quest)
	{
		if (quest == null)
		{
			throw new ArgumentNullException("quest");
		}

		this.quests[quest.GUID] = quest;
		string savedQuestBehaviour;
		if (this.savedQuestBehaviours.Remove(quest.GUID, out savedQuestBehaviour))
		{
			this.LoadQuestBehaviour(quest, savedQuestBehaviour);
		}

		this.OnQuestRepositoryChange(QuestRepositoryChangeAction.Add, quest.GUID);
	}

	public void Unregister(Quest quest)
	{
		if (quest != null)
		{
			this.Unregister(quest.GUID);
		}
	}

	public void Unregister(IGameEntity gameEntity)
	{
		if (gameEntity != null)
		{
			this.Unregister(gameEntity.GUID);
		}
	}

	public void Unregister(GameEntityGUID guid)
	{
		if (this.quests.Remove(guid))
		{
			this.questBehaviours.Remove(guid);
			this.OnQuestRepositoryChange(QuestRepositoryChangeAction.Remove, guid);
		}
	}

	public IEnumerator<Quest> GetEnumerator()
	{
		return this.quests.Values.GetEnumerator();
	}

	IEnumerator<KeyValuePair<ulong, Quest>> IEnumerable<KeyValuePair<ulong, Quest>>.GetEnumerator()
	{
		return this.quests.GetEnumerator();
	}

	IEnumerator IEnumerable.GetEnumerator()
	{
		return this.GetEnumerator();
	}

	#endregion

	#region IQuestManagementService

	public bool IsQuestRunningForEmpire(string questDefinitionName, Empire empire)
	{
		return this.quests.Values.Any(quest => quest.QuestState == QuestState.InProgress && quest.QuestDefinition.Name == questDefinitionName && (quest.EmpireBits & (1 << empire.Index)) != 0);
	}

	public void LockQuestTarget(QuestTarget questTarget, Empire empire)
	{
		if (!this.lockedQuestTargets.Any(pair => pair.Key.Equals(questTarget) && pair.Value == empire))
		{
			this.lockedQuestTargets.Add(new KeyValuePair<QuestTarget, Empire>(questTarget, empire));
		}
	}

	public void UnlockQuestTarget(QuestTarget questTarget, Empire empire)
	{
		this.lockedQuestTargets.RemoveAll(pair => pair.Key.Equals(questTarget) && pair.Value == empire);
	}

	public void Register(QuestMarker questMarker)
	{
		if (!this.questMarkers.Contains(questMarker))
		{
			this.questMarkers.Add(questMarker);
		}
	}

	public void Unregister(QuestMarker questMarker)
	{
		this.questMarkers.Remove(questMarker);
	}

	public bool TryGetMarkerByBoundTargetGUID(GameEntityGUID boundTargetGUID, out QuestMarker questMarker)
	{
		questMarker = this.questMarkers.FirstOrDefault(marker => marker.BoundTargetGUID == boundTargetGUID);
		return questMarker != null;
	}

	public IEnumerable<QuestMarker> GetMarkersByQuestGUID(GameEntityGUID questGUID)
	{
		return this.questMarkers.Where(marker => marker.QuestGUID == questGUID);
	}

	#endregion

	/// <summary>
	/// Tries to begin a quest of the definition for the empire: the quest's variables are what the definition's
	/// queries select (from the initiator "Empire", the game's "Empires" and the variables before), and each group of
	/// prerequisites must hold on its target ("$Empire" or none: the initiator; else the first simulation object of
	/// the variable it names). An empire begins each definition once, when the nodes of its tree initialize (QuestBehaviour
	/// executes its root with no initialization of its own).
	/// </summary>
	public bool TryBeginQuest(QuestDefinition questDefinition, Empire empire)
	{
		DepartmentOfInternalAffairs internalAffairs = empire.GetAgency<DepartmentOfInternalAffairs>();
		if (internalAffairs == null || empire.PlayerControllers.Server == null || this.quests.Values.Any(quest => quest.QuestDefinition == questDefinition && (quest.EmpireBits & (1 << empire.Index)) != 0))
		{
			return false;
		}

		if (internalAffairs.QuestJournal != null && new[] { QuestState.Completed, QuestState.Failed }.Any(state => internalAffairs.QuestJournal.Read(state).Any(quest => quest.QuestDefinition.Name == questDefinition.Name)))
		{
			return false;
		}

		Dictionary<string, object> variables = new Dictionary<string, object>();
		List<QuestVariable> questVariables = this.CreateQuestVariables(questDefinition, empire, variables);
		foreach (QuestPrerequisites prerequisites in questDefinition.Prerequisites ?? new QuestPrerequisites[0])
		{
			SimulationObjectWrapper target = empire;
			if (!string.IsNullOrEmpty(prerequisites.XmlSerializableTarget) && prerequisites.XmlSerializableTarget != "$Empire")
			{
				object value;
				variables.TryGetValue(prerequisites.XmlSerializableTarget, out value);
				target = (value is IEnumerable<object>) ? (value as IEnumerable<object>).OfType<SimulationObjectWrapper>().FirstOrDefault() : value as SimulationObjectWrapper;
			}

			if (target == null || (prerequisites.Prerequisites ?? new Prerequisite[0]).Any(prerequisite => !prerequisite.Check(target.SimulationObject)))
			{
				return false;
			}
		}

		IGameEntityRepositoryService gameEntityRepositoryService = this.game.Services.GetService<IGameEntityRepositoryService>();
		Quest newQuest = new Quest(gameEntityRepositoryService.GenerateGUID(), questDefinition, QuestManager.PickRewards(questDefinition, empire));
		newQuest.EmpireBits = 1 << empire.Index;
		newQuest.QuestState = QuestState.InProgress;
		newQuest.TurnWhenStarted = this.game.Turn;
		QuestBehaviour questBehaviour = new QuestBehaviour(newQuest, empire, questVariables.ToArray(), new QuestInstruction[0]);
		if (!questBehaviour.Root.Initialize(questBehaviour))
		{
			return false;
		}

		this.Register(newQuest);
		this.questBehaviours.Add(newQuest.GUID, questBehaviour);
		OrderBeginQuest order = new OrderBeginQuest(empire.Index, newQuest);
		((Cyrotor.Unity.Game.Orders.Order)order).EmpireIndex = empire.Index;
		empire.PlayerControllers.Server.PostOrder(order);
		return true;
	}

	/// <summary>
	/// Executes a running quest's behaviour once with the parameters (the event heard); posts what it pushed, and
	/// its end when it no longer runs.
	/// </summary>
	public Cyrotor.Unity.AI.BehaviourTree.State ExecuteQuest(QuestBehaviour questBehaviour, params object[] parameters)
	{
		Quest quest = questBehaviour.Quest;
		Empire initiator = questBehaviour.Initiator;
		Cyrotor.Unity.AI.BehaviourTree.State state = questBehaviour.Execute(parameters);
		if (questBehaviour.PendingInstructions.Count > 0)
		{
			OrderUpdateQuest update = new OrderUpdateQuest(quest, questBehaviour.PendingInstructions);
			update.EmpireIndex = initiator.Index;
			initiator.PlayerControllers.Server.PostOrder(update);
		}

		if (state != Cyrotor.Unity.AI.BehaviourTree.State.Running)
		{
			this.questBehaviours.Remove(quest.GUID);
			quest.QuestState = (state == Cyrotor.Unity.AI.BehaviourTree.State.Success) ? QuestState.Completed : QuestState.Failed;
			OrderCompleteQuest complete = new OrderCompleteQuest(quest);
			complete.EmpireIndex = initiator.Index;
			initiator.PlayerControllers.Server.PostOrder(complete);
			QuestDefinition questDefinition = quest.QuestDefinition;
			bool completed = quest.QuestState == QuestState.Completed;
			this.TriggerQuests(definition => definition.Triggers != null && QuestManager.IsTriggeredBy(completed ? definition.Triggers.OnQuestCompleted : definition.Triggers.OnQuestFailed, questDefinition));
		}

		return state;
	}

	/// <summary>
	/// Reads the behaviours of the running quests; each is made again when its quest is registered again (by its
	/// initiator's DepartmentOfInternalAffairs, as the empires load). A game that is not hosted runs no quest.
	/// </summary>
	public virtual void ReadXml(XmlReader reader)
	{
		reader.ReadStartElement();
		int count = reader.GetAttribute<int>("Count");
		reader.ReadStartElement("QuestBehaviours");
		ISessionService sessionService = Services.GetService<ISessionService>();
		for (int index = 0; index < count; index++)
		{
			ulong questGUID = reader.GetAttribute<ulong>("QuestGUID");
			string savedQuestBehaviour = reader.Reader.ReadOuterXml();
			if (sessionService != null && sessionService.Session != null && sessionService.Session.IsHosting)
			{
				this.savedQuestBehaviours[questGUID] = savedQuestBehaviour;
			}
		}

		reader.ReadEndElement("QuestBehaviours");
	}

	/// <summary>
	/// Writes the behaviour of each running quest (QuestBehaviour.WriteXml).
	/// </summary>
	public virtual void WriteXml(XmlWriter writer)
	{
		writer.WriteAttributeString("AssemblyQualifiedName", this.GetType().AssemblyQualifiedName);
		TradeManager.WriteElements(writer, "QuestBehaviours", this.questBehaviours.Values);
	}

	protected override void Releasing()
	{
		if (this.eventService != null)
		{
			this.eventService.EventRaise -= this.EventService_EventRaise;
			this.eventService = null;
		}

		foreach (QuestBehaviour questBehaviour in this.questBehaviours.Values)
		{
			questBehaviour.Release();
		}

		this.questBehaviours.Clear();
		this.savedQuestBehaviours.Clear();
		this.quests.Clear();
		this.questMarkers.Clear();
		this.lockedQuestTargets.Clear();
		this.game = null;
		base.Releasing();
	}

	/// <summary>
	/// Each step's rewards: the droppables picked for the empire from the droplist that each reward names (the
	/// reward's picks, else the droplist's).
	/// </summary>
	private static QuestReward[] PickRewards(QuestDefinition questDefinition, Empire empire)
	{
		List<QuestReward> rewards = new List<QuestReward>();
		IDatabase<Droplist> droplists = Databases.GetDatabase<Droplist>(false);
		for (int step = 0; step < questDefinition.Steps.Length; step++)
		{
			foreach (QuestRewardDefinition rewardDefinition in questDefinition.Steps[step].QuestRewardDefinitions ?? new QuestRewardDefinition[0])
			{
				Droplist droplist;
				if (droplists != null && droplists.TryGetValue(rewardDefinition.Droplist, out droplist))
				{
					int picks = (rewardDefinition.Picks > 0) ? rewardDefinition.Picks : droplist.Picks;
					rewards.Add(new QuestReward { LocalizationKey = rewardDefinition.LocalizationKey ?? string.Empty, StepNumber = step, Droppables = Enumerable.Range(0, picks).Select(pick => droplist.Pick(empire)).Where(droppable => droppable != null).ToArray() });
				}
			}
		}

		return rewards.ToArray();
	}

	/// <summary>
	/// A trigger collection fires on the end of any quest when it names no tags, else of a quest tagged with one.
	/// </summary>
	private static bool IsTriggeredBy(QuestDefinitionTriggers.Collection collection, QuestDefinition endedQuestDefinition)
	{
		return collection != null && (collection.Tags == null || collection.Tags.IsNullOrEmpty || endedQuestDefinition.Tags.ToString().Split(',').Any(tag => collection.Tags.Contains(tag.Trim())));
	}

	/// <summary>
	/// The quest's variables: what the definition's queries select (from the initiator "Empire", the game's "Empires"
	/// and the variables before), else a register of the definition's value; variables holds them by name.
	/// </summary>
	private List<QuestVariable> CreateQuestVariables(QuestDefinition questDefinition, Empire empire, Dictionary<string, object> variables)
	{
		variables["Empire"] = empire;
		variables["Empires"] = this.game.Empires;
		List<QuestVariable> questVariables = new List<QuestVariable>();
		foreach (QuestVariableDefinition variableDefinition in questDefinition.Variables ?? new QuestVariableDefinition[0])
		{
			object value = (variableDefinition.Query != null) ? variableDefinition.Query.Execute(variables).ToList() : new QuestRegisterVariable(variableDefinition.Value);
			variables[variableDefinition.VarName] = value;
			questVariables.Add(new QuestVariable(variableDefinition.VarName, value));
		}

		return questVariables;
	}

	/// <summary>
	/// Makes the saved behaviour of a registered quest again as TryBeginQuest makes it (its variables, its tree
	/// initialized), then gives it its saved state, initiator and registers (QuestBehaviour.ReadXml, which keeps the
	/// registers only: the other variables are put back before them).
	/// </summary>
	private void LoadQuestBehaviour(Quest quest, string savedQuestBehaviour)
	{
		using (XmlReader reader = XmlReader.Create(new MemoryStream(Encoding.UTF8.GetBytes(savedQuestBehaviour))))
		{
			Empire initiator = this.game.Empires[reader.GetAttribute<int>("InitiatorIndex")];
			QuestBehaviour questBehaviour = new QuestBehaviour(quest, initiator, this.CreateQuestVariables(quest.QuestDefinition, initiator, new Dictionary<string, object>()).ToArray(), new QuestInstruction[0]);
			if (questBehaviour.Root.Initialize(questBehaviour))
			{
				List<QuestVariable> questVariables = questBehaviour.QuestVariables.Where(variable => !(variable.Object is QuestRegisterVariable)).ToList();
				questBehaviour.ReadXml(reader);
				questBehaviour.QuestVariables.InsertRange(0, questVariables);
				this.questBehaviours.Add(quest.GUID, questBehaviour);
			}
		}
	}

	private void TriggerQuests(Func<QuestDefinition, bool> match)
	{
		IDatabase<QuestDefinition> database = Databases.GetDatabase<QuestDefinition>(false);
		if (database == null || this.game == null)
		{
			return;
		}

		foreach (QuestDefinition questDefinition in database.Where(match).ToList())
		{
			foreach (Empire empire in this.game.Empires.OfType<MajorEmpire>())
			{
				this.TryBeginQuest(questDefinition, empire);
			}
		}
	}

	private void EventService_EventRaise(object sender, EventRaiseEventArgs e)
	{
		foreach (QuestBehaviour questBehaviour in this.questBehaviours.Values.ToList())
		{
			this.ExecuteQuest(questBehaviour, e.RaisedEvent);
		}
	}

	private void OnQuestRepositoryChange(QuestRepositoryChangeAction action, ulong questGUID)
	{
		if (this.QuestRepositoryChange != null)
		{
			this.QuestRepositoryChange(this, new QuestRepositoryChangeEventArgs(action, questGUID));
		}
	}
}
