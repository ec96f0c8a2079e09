using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Cyrotor;
using Cyrotor.Diagnostics;
using Cyrotor.Interop.Steamworks;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Game.Orders;
using Cyrotor.Unity.Messaging;
using Cyrotor.Unity.Session;

/// <summary>
/// The game client: runs the client states, connects and authenticates to the game server, processes the orders the
/// server sends in their serial order (acknowledging each serial), and raises the tickets of its own orders when the
/// server's response comes in behind them.
/// </summary>
[OrderProcessor(typeof(OrderChangeSeason), "ChangeSeason")]
[OrderProcessor(typeof(OrderInteractWith), "InteractWith")]
[OrderProcessor(typeof(OrderCreateEncounter), "CreateEncounter")]
[OrderProcessor(typeof(OrderCreateCityAssaultEncounter), "CreateEncounter")]
[OrderProcessor(typeof(OrderJoinEncounter), "JoinEncounter")]
[OrderProcessor(typeof(OrderChangeContenderState), "ChangeContenderState")]
[OrderProcessor(typeof(OrderSetEncounterDeployementEndTime), "SetEncounterDeployementEndTime")]
[OrderProcessor(typeof(OrderChangeDeployment), "ChangeDeployment")]
[OrderProcessor(typeof(OrderChangeUnitDeployment), "ChangeUnitDeployment")]
[OrderProcessor(typeof(OrderReadyForBattle), "ReadyForBattle")]
[OrderProcessor(typeof(OrderPrepareForBattle), "PrepareForBattle")]
[OrderProcessor(typeof(OrderEncounterTargetingPhaseStart), "EncounterTargetingPhaseStart")]
[OrderProcessor(typeof(OrderReadyForNextPhase), "ReadyForNextPhase")]
[OrderProcessor(typeof(OrderChangeUnitStrategy), "ChangeUnitStrategy")]
[OrderProcessor(typeof(OrderEncounterRoundUpdate), "EncounterRoundUpdate")]
[OrderProcessor(typeof(OrderReadyForNextRound), "ReadyForNextRound")]
[OrderProcessor(typeof(OrderEncounterRoundEnd), "EncounterRoundEnd")]
[OrderProcessor(typeof(OrderReportEncounter), "ReportEncounter")]
[OrderProcessor(typeof(OrderEndEncounter), "EndEncounter")]
[OrderProcessor(typeof(OrderCityEncounterEnd), "CityEncounterEnd")]
[OrderProcessor(typeof(OrderRefreshMarketplace), "RefreshMarketplace")]
[OrderProcessor(typeof(OrderReplicateMarketplaceUnitDesign), "ReplicateMarketplaceUnitDesign")]
[OrderProcessor(typeof(OrderReplicateMarketplaceUnitProfile), "ReplicateMarketplaceUnitProfile")]
[OrderProcessor(typeof(OrderReplicateMarketplaceUnits), "ReplicateMarketplaceUnits")]
[OrderProcessor(typeof(OrderEliminateEmpire), "EliminateEmpire")]
[OrderProcessor(typeof(OrderLockInteraction), "LockInteraction")]
[OrderProcessor(typeof(OrderChangeAdministrationSpeciality), "ChangeAdministrationSpeciality")]
[OrderProcessor(typeof(OrderSelectAffinityStrategicResource), "SelectAffinityStrategicResource")]
[OrderProcessor(typeof(OrderRemoveAffinityStrategicResource), "RemoveAffinityStrategicResource")]
[OrderProcessor(typeof(OrderNotifyEmpireDiscovery), "NotifyEmpireDiscovery")]
public class GameClient : GameInterface, IGameClient
{
	private readonly Queue<IMessage> orderMessages = new Queue<IMessage>();

	private readonly AgencyOrderProcessors agencyOrderProcessors = new AgencyOrderProcessors();

	private Cyrotor.Coroutine orderCoroutine;

	private ulong orderSerial;

	private ulong processingOrderSerial;

	private float timeWhenConnectionWasRequested;

	public GameClient(Session session) : base(session)
	{
		this.GameClientConnectionState = GameClientConnectionState.DisconnectedFromServer;
		this.SteamIDServer = SteamID.Zero;
		foreach (FiniteState state in GameInterfaceStates.Create(this, typeof(GameClientState)))
		{
			this.FiniteStateMachine.RegisterState(state.GetType(), state);
		}
		this.FiniteStateMachine.PostStateChange(typeof(GameClientState_WaitingForServer), new object[0]);
	}

	public event EventHandler<GameClientConnectionStateChangeEventArgs> GameClientConnectionStateChange;

	public GameClientConnectionState GameClientConnectionState { get; private set; }

	public SteamID SteamIDServer { get; private set; }

	/// <summary>
	/// The serial of the last order this client has processed.
	/// </summary>
	public ulong LastProcessedOrderSerial
	{
		get
		{
			return (this.orderCoroutine == null) ? this.orderSerial : (this.processingOrderSerial - 1UL);
		}
	}

	/// <summary>
	/// Sends the user's auth ticket to the server; the state is AuthenticatingToServer until the server answers.
	/// </summary>
	public void Authentify()
	{
		this.ChangeGameClientConnectionState(GameClientConnectionState.AuthenticatingToServer);
		byte[] ticket = new byte[1024];
		uint length = 0u;
		if (SteamAPI.SteamUser != null)
		{
			SteamAPI.SteamUser.GetAuthSessionTicket(ticket, ticket.Length, out length);
		}
		Diagnostics.Log("[Net] Authentication ticket {0}.", GameClientState_Authentication.TicketToString(ticket, length));
		Message message = new GameClientAuthTicketMessage(ticket, length);
		this.SendMessageToServer(ref message);
	}

	public void Connect()
	{
		this.timeWhenConnectionWasRequested = UnityEngine.Time.time;
		this.ChangeGameClientConnectionState(GameClientConnectionState.ConnectingToServer);
		Message message = new GameClientInitiateConnectionMessage();
		this.SendMessageToServer(ref message);
	}

	public void Disconnect(GameDisconnectionReason reason = GameDisconnectionReason.Default, int errorCode = 0)
	{
		GameClientConnectionState gameClientConnectionState = this.GameClientConnectionState;
		if (gameClientConnectionState == GameClientConnectionState.DisconnectedFromServer)
		{
			return;
		}
		if (reason == GameDisconnectionReason.ClientLeft || reason == GameDisconnectionReason.Default)
		{
			Message message = new GameClientLeaveMessage();
			this.SendMessageToServer(ref message);
		}
		this.ChangeGameClientConnectionState(GameClientConnectionState.DisconnectedFromServer);
		this.PostStateChange(typeof(GameClientState_DisconnectedFromServer), new object[]
		{
			(int)gameClientConnectionState,
			(int)reason,
			errorCode
		});
	}

	/// <summary>
	/// Opens the client's message box towards the game server the session names (in single-player, this process).
	/// </summary>
	public void OnSteamGameServerReady()
	{
		this.SteamIDServer = (this.Session.SessionMode == SessionMode.SinglePlayer || !this.Session.SteamIDServer.IsValid) ? this.SteamIDUser : this.Session.SteamIDServer;
		if (this.MessageBox == null)
		{
			this.MessageBox = new MessageBox(SteamAPI.SteamNetworking);
		}
	}

	/// <summary>
	/// While connecting, asks the server again every second (the server may open its message box after the client).
	/// </summary>
	public override void Update()
	{
		if (this.GameClientConnectionState == GameClientConnectionState.ConnectingToServer && UnityEngine.Time.time - this.timeWhenConnectionWasRequested >= 1f)
		{
			this.Connect();
		}
		base.Update();
	}

	public override void SendMessageToServer(ref Message message)
	{
		this.SendMessage(ref message, this.SteamIDServer);
	}

	protected override void GameService_GameChange(object sender, GameChangeEventArgs e)
	{
		base.GameService_GameChange(sender, e);
		if (e.Action == GameChangeAction.Set && this.Game != null)
		{
			PlayerControllerRepository playerControllerRepository = PlayerControllerRepository.GetOrCreate(this.Game);
			int localEmpireIndex = PlayerRepository.GetLocalEmpireIndex(this.Game, this.Session, this.SteamIDUser);
			for (int i = 0; i < this.Game.Empires.Length; i++)
			{
				PlayerController playerController = new PlayerController(this);
				playerController.PlayerID = string.Format("player#{0}", i);
				playerController.Empire = this.Game.Empires[i];
				this.Game.Empires[i].PlayerControllers.Client = playerController;
				playerControllerRepository.Register(playerController);
				if (i == localEmpireIndex)
				{
					playerControllerRepository.SetActivePlayerController(playerController);
				}
			}

			// An encounter that joined the game entities in its deployment leaves them when the turn's end disposes it.
			IGameEntityRepositoryService gameEntityRepositoryService = this.Game.GetService<IGameEntityRepositoryService>();
			this.Game.GetService<IEncounterRepositoryService>().EncounterDisposed += (disposer, disposed) => gameEntityRepositoryService.Unregister(disposed.EncounterGUID);
		}
	}

	protected override void ProcessMessage(ref IMessage message, ref SteamID steamIDRemote)
	{
		switch ((GameServerMessageID)message.ID)
		{
		case GameServerMessageID.InitiateConnectionResponse:
			if (this.GameClientConnectionState == GameClientConnectionState.ConnectingToServer)
			{
				this.ChangeGameClientConnectionState(GameClientConnectionState.ConnectedToServer);
			}
			break;
		case GameServerMessageID.LeaveGame:
			this.Disconnect(GameDisconnectionReason.HostLeft, 0);
			break;
		case GameServerMessageID.AuthTicketResponse:
			this.ChangeGameClientConnectionState(((message as GameServerAuthTicketResponseMessage).Response == EAuthSessionResponse.k_EAuthSessionResponseOK) ? GameClientConnectionState.AuthenticatedToServer : GameClientConnectionState.AuthenticationHasFailed);
			break;
		case GameServerMessageID.PostOrder:
		case GameServerMessageID.PostOrderResponse:
			this.orderMessages.Enqueue(message);
			break;
		case GameServerMessageID.PostStateChange:
		{
			Type type = Type.GetType((message as GameServerPostStateChangeMessage).AssemblyQualifiedName);
			if (type != null)
			{
				this.PostStateChange(type, new object[0]);
			}
			break;
		}
		case GameServerMessageID.PlayerUpdate:
		{
			GameServerPlayerUpdateMessage update = message as GameServerPlayerUpdateMessage;
			PlayerRepository playerRepository = (this.Game == null) ? null : (this.Game.GetService<IPlayerRepositoryService>() as PlayerRepository);
			if (playerRepository != null && update.Action == GameServerPlayerUpdateMessage.PlayerAction.StateUpdate)
			{
				playerRepository.UpdateGameClientState(update.SteamIDUser, update.AssemblyQualifiedName);
			}
			break;
		}
		case GameServerMessageID.DownloadDumpRequest:
		{
			GameServerDownloadDumpRequestMessage request = message as GameServerDownloadDumpRequestMessage;
			IGameDiagnosticsService gameDiagnosticsService = Services.GetService<IGameDiagnosticsService>();
			if (gameDiagnosticsService != null)
			{
				byte[] buffer = System.Text.Encoding.UTF8.GetBytes(gameDiagnosticsService.Dump(request.Tag));
				Message response = new GameClientDownloadDumpResponseMessage(string.Format("Dump-Turn{0}-{1}.json", request.Turn, request.Tag), buffer.LongLength, buffer);
				this.SendMessageToServer(ref response);
			}
			break;
		}
		}
	}

	/// <summary>
	/// Processes the server's orders one after another: each processor coroutine runs to its end (over frames if it
	/// must) before the next order; each serial is acknowledged, that of an order whose processor threw (logged) too, or
	/// the server would wait for it forever; a response raises the ticket of the order it names.
	/// </summary>
	protected override void ProcessOrders()
	{
		if (this.orderCoroutine != null)
		{
			this.orderCoroutine.Run();
			if (!this.orderCoroutine.IsFinished)
			{
				return;
			}
			this.orderCoroutine = null;
			this.AcknowledgeOrder();
		}
		while (this.orderMessages.Count > 0)
		{
			IMessage message = this.orderMessages.Dequeue();
			GameServerPostOrderResponseMessage response = message as GameServerPostOrderResponseMessage;
			if (response != null)
			{
				if (response.Order != null)
				{
					this.OnTicketRaised(response.Order.TicketNumber, response.Response, response.Order);
				}
				continue;
			}
			Order order = (message as GameServerPostOrderMessage).Order;
			this.processingOrderSerial = this.orderSerial + 1UL;
			OrderProcessorInfo orderProcessorInfo;
			if (order != null && (this.orderProcessorInfoByType.TryGetValue(order.GetType(), out orderProcessorInfo) || this.agencyOrderProcessors.TryGetValue(this.Game, order, out orderProcessorInfo)))
			{
				this.orderCoroutine = Cyrotor.Coroutine.StartCoroutine(orderProcessorInfo.Process(order), (sender, e) => Diagnostics.LogError("[Net] Processing order {0} failed: {1}", order.GetType().Name, e.Exception));
				this.orderCoroutine.Run();
				if (!this.orderCoroutine.IsFinished)
				{
					return;
				}
				this.orderCoroutine = null;
			}
			this.AcknowledgeOrder();
		}
	}

	private void AcknowledgeOrder()
	{
		this.orderSerial = this.processingOrderSerial;
		Message message = new GameClientPostOrderResponseMessage(this.orderSerial);
		this.SendMessageToServer(ref message);
	}

	/// <summary>
	/// Applies the server's season schedule and current season to this peer's season manager.
	/// </summary>
	private IEnumerator ChangeSeasonProcessor(OrderChangeSeason order)
	{
		SeasonManager seasonManager = (this.Game == null) ? null : this.Game.GetService<ISeasonService>() as SeasonManager;
		if (seasonManager != null)
		{
			seasonManager.OverrideSeasonSettings(order.Seasons, order.NewSeasonName, order.OldSeasonName);
		}
		yield break;
	}

	/// <summary>
	/// An army's interaction with a point of interest: the point of interest is marked as met by the empire, and the
	/// interaction is told (EventInteractWith with the quest marker bound to the target, then
	/// EventInteractionSucceeded to the instigator).
	/// </summary>
	private IEnumerator InteractWithProcessor(OrderInteractWith order)
	{
		IGameEntityRepositoryService repository = this.Game.GetService<IGameEntityRepositoryService>();
		IGameEntity instigator;
		IGameEntity target;
		if (!repository.TryGetValue(order.InstigatorGUID, out instigator) || !repository.TryGetValue(order.TargetGUID, out target))
		{
			yield break;
		}

		global::Empire empire = this.Game.Empires[order.EmpireIndex];
		PointOfInterest pointOfInterest = target as PointOfInterest;
		if (pointOfInterest != null)
		{
			pointOfInterest.Interaction.Bits |= empire.Bits;
		}

		QuestMarker questMarker;
		IQuestManagementService questManagementService = this.Game.GetService<IQuestManagementService>();
		if (questManagementService == null || !questManagementService.TryGetMarkerByBoundTargetGUID(order.TargetGUID, out questMarker))
		{
			questMarker = null;
		}

		Cyrotor.Unity.Event.IEventService eventService = Services.GetService<Cyrotor.Unity.Event.IEventService>();
		eventService.Notify(new EventInteractWith(empire, instigator, target, questMarker));
		eventService.Notify(new EventInteractionSucceeded(order.InstigatorGUID, new IDroppable[0]));
	}

	/// <summary>
	/// The empire leaves play: it carries the eliminated tag (which the quest's action gave it in the server's game), that
	/// its AI player and its enemies' commanders read, and the peer hears of it (EventEmpireEliminated).
	/// </summary>
	private IEnumerator EliminateEmpireProcessor(OrderEliminateEmpire order)
	{
		global::Empire empire = this.Game.Empires[order.EmpireIndex];
		empire.SimulationObject.Tags.AddTag(global::Empire.TagEmpireEliminated);
		Services.GetService<Cyrotor.Unity.Event.IEventService>().Notify(new EventEmpireEliminated(empire));
		yield break;
	}

	/// <summary>
	/// Each point of interest counts one lock more, or one less, of the interaction for the empire.
	/// </summary>
	private IEnumerator LockInteractionProcessor(OrderLockInteraction order)
	{
		IGameEntityRepositoryService repository = this.Game.GetService<IGameEntityRepositoryService>();
		IGameEntity target;
		foreach (ulong guid in order.TargetsGUID)
		{
			PointOfInterestInteraction interaction = repository.TryGetValue((GameEntityGUID)guid, out target) ? ((PointOfInterest)target).Interaction : null;
			if (interaction != null && order.ShouldLock)
			{
				interaction.AddInteractionLock(order.EmpireIndex, order.InteractionName);
			}
			else if (interaction != null)
			{
				interaction.RemoveInteractionLock(order.EmpireIndex, order.InteractionName);
			}
		}
		yield break;
	}

	/// <summary>
	/// The city takes the speciality (its AI entity follows the change).
	/// </summary>
	private IEnumerator ChangeAdministrationSpecialityProcessor(OrderChangeAdministrationSpeciality order)
	{
		IGameEntity city;
		if (this.Game.GetService<IGameEntityRepositoryService>().TryGetValue(order.CityGuid, out city))
		{
			((City)city).ChangeAdministrationSpeciality(order.AdministrationSpeciality.ToString());
		}
		yield break;
	}

	/// <summary>
	/// The empire carries the resource's affinity tag, which DepartmentOfTheTreasury.GetAffinityStrategicResource reads,
	/// and the tag of a chosen affinity resource.
	/// </summary>
	private IEnumerator SelectAffinityStrategicResourceProcessor(OrderSelectAffinityStrategicResource order)
	{
		Tags tags = this.Game.Empires[order.EmpireIndex].SimulationObject.Tags;
		tags.AddTag("Affinity" + order.ResourceName);
		tags.AddTag(OrderSelectAffinityStrategicResource.AffinityResourceChosenDescriptor);
		yield break;
	}

	private IEnumerator RemoveAffinityStrategicResourceProcessor(OrderRemoveAffinityStrategicResource order)
	{
		Tags tags = this.Game.Empires[order.EmpireIndex].SimulationObject.Tags;
		tags.RemoveTag("Affinity" + order.ResourceName);
		tags.RemoveTag(OrderRemoveAffinityStrategicResource.AffinityResourceChosenDescriptor);
		yield break;
	}

	/// <summary>
	/// Two empires meet: their relation leaves Unknown for ColdWar on both sides, and each hears of the other
	/// (EventMajorFactionDiscovery, at the place of the meeting). A pair met already keeps its relation.
	/// </summary>
	private IEnumerator NotifyEmpireDiscoveryProcessor(OrderNotifyEmpireDiscovery order)
	{
		global::Empire initiator = this.Game.Empires[order.InitiatorEmpireIndex];
		global::Empire discovered = this.Game.Empires[order.DiscoveredEmpireIndex];
		if (initiator.GetAgency<DepartmentOfForeignAffairs>().GetDiplomaticRelation(discovered).State.Name == DiplomaticRelationState.Names.Unknown)
		{
			((IDiplomacyControl)this.Game.Services.GetService<IDiplomacyService>()).SetDiplomaticRelationStateBetweenEmpires(initiator, discovered, DiplomaticRelationState.Names.ColdWar);
			Cyrotor.Unity.Event.IEventService eventService = Services.GetService<Cyrotor.Unity.Event.IEventService>();
			eventService.Notify(new EventMajorFactionDiscovery(initiator, discovered, order.DiscoveryPosition));
			eventService.Notify(new EventMajorFactionDiscovery(discovered, initiator, order.DiscoveryPosition));
		}
		yield break;
	}

	/// <summary>
	/// The client's encounter joins the repository; it enters its setup once its contenders have joined.
	/// </summary>
	private IEnumerator CreateEncounterProcessor(OrderCreateEncounter order)
	{
		Encounter encounter = new Encounter(order.EncounterGUID, order);
		this.Game.GetService<IEncounterRepositoryService>().Register(encounter);
		yield break;
	}

	/// <summary>
	/// Each contender joins with its deployment, and this client acknowledges it to the server; the encounter then enters
	/// its setup, of which the contenders' empires are told (the setup notification).
	/// </summary>
	private IEnumerator JoinEncounterProcessor(OrderJoinEncounter order)
	{
		return this.UpdateEncounter(order.EncounterGUID, encounter =>
		{
			foreach (OrderJoinEncounter.ContenderInfo contenderInfo in order.ContenderInfos)
			{
				Contender contender = new Contender(contenderInfo.ContenderGUID, contenderInfo.Group, encounter);
				contender.Deployment = contenderInfo.Deployment;
				encounter.Join(contender);
				this.Game.GetService<IPlayerControllerRepositoryService>().ActivePlayerController.PostOrder(new OrderJoinEncounterAcknowledge(order.EncounterGUID, contenderInfo.ContenderGUID));
			}
			encounter.SetEncounterState(EncounterState.Setup);
		});
	}

	private IEnumerator ChangeContenderStateProcessor(OrderChangeContenderState order)
	{
		return this.UpdateEncounter(order.EncounterGUID, encounter => encounter.SetContenderState(order.ContenderGUID, order.ContenderState));
	}

	/// <summary>
	/// The encounter, its contenders joined, enters its deployment, and only then joins the game entities: the world view
	/// makes its world encounter, which takes the contenders in the deployment (the local player's cursor, its readiness).
	/// </summary>
	private IEnumerator SetEncounterDeployementEndTimeProcessor(OrderSetEncounterDeployementEndTime order)
	{
		return this.UpdateEncounter(order.EncounterGUID, encounter =>
		{
			encounter.SetDeployementPhaseTime(order.EndTime, order.Duration);
			encounter.SetEncounterState(EncounterState.Deployment);
			this.Game.GetService<IGameEntityRepositoryService>().Register(encounter);
		});
	}

	/// <summary>
	/// The contender takes the server's deployment (the world encounter moves its units).
	/// </summary>
	private IEnumerator ChangeDeploymentProcessor(OrderChangeDeployment order)
	{
		return this.UpdateEncounter(order.EncounterGUID, encounter => encounter.SetContenderDeployment(order.ContenderGUID, order.Deployment));
	}

	private IEnumerator ChangeUnitDeploymentProcessor(OrderChangeUnitDeployment order)
	{
		return this.UpdateEncounter(order.EncounterGUID, encounter => encounter.Contenders.Where(contender => contender.GUID == order.ContenderGUID).ToList().ForEach(contender =>
		{
			Array.Find(contender.Deployment.UnitDeployment, match => match.UnitGUID == order.UnitGUID).WorldPosition = order.WorldPosition;
			encounter.SetContenderDeployment(contender.GUID, contender.Deployment);
		}));
	}

	private IEnumerator ReadyForBattleProcessor(OrderReadyForBattle order)
	{
		return this.UpdateEncounter(order.EncounterGUID, encounter => encounter.SetContenderState(order.ContenderGUID, ContenderState.ReadyForBattle));
	}

	private IEnumerator PrepareForBattleProcessor(OrderPrepareForBattle order)
	{
		return this.UpdateEncounter(order.EncounterGUID, encounter => encounter.SetEncounterState(EncounterState.BattleIsPending));
	}

	private IEnumerator EncounterTargetingPhaseStartProcessor(OrderEncounterTargetingPhaseStart order)
	{
		return this.UpdateEncounter(order.EncounterGUID, encounter =>
		{
			GameClient.BeginBattle(encounter);
			encounter.StartTargetingPhase(order.Report, order.EndPhaseDateTime, order.PhaseDuration);
		});
	}

	private IEnumerator ReadyForNextPhaseProcessor(OrderReadyForNextPhase order)
	{
		return this.UpdateEncounter(order.EncounterGUID, encounter => encounter.SetContenderState(order.ContenderGUID, ContenderState.ReadyForNextPhase));
	}

	/// <summary>
	/// The server's simulation took the unit's strategy; the encounter unit shows it (the round reports carry only the
	/// contenders' strategies).
	/// </summary>
	private IEnumerator ChangeUnitStrategyProcessor(OrderChangeUnitStrategy order)
	{
		return this.UpdateEncounter(order.EncounterGUID, encounter => encounter.Contenders.Where(contender => contender.GUID == order.ContenderGUID).SelectMany(contender => contender.EncounterUnits).Where(unit => unit.Unit.GUID == order.UnitGUID).ToList().ForEach(unit => unit.ReportStrategyChange(order.Strategy, BattleTargetingStrategyChangeEventArgs.State.Applied)));
	}

	private IEnumerator EncounterRoundUpdateProcessor(OrderEncounterRoundUpdate order)
	{
		return this.UpdateEncounter(order.EncounterGUID, encounter =>
		{
			GameClient.BeginBattle(encounter);
			encounter.UpdateRound(order.Report);
		});
	}

	private IEnumerator ReadyForNextRoundProcessor(OrderReadyForNextRound order)
	{
		return this.UpdateEncounter(order.EncounterGUID, encounter => encounter.SetContenderState(order.ContenderGUID, ContenderState.ReadyForNextRound));
	}

	private IEnumerator EncounterRoundEndProcessor(OrderEncounterRoundEnd order)
	{
		return this.UpdateEncounter(order.EncounterGUID, encounter => encounter.EndRound());
	}

	private IEnumerator ReportEncounterProcessor(OrderReportEncounter order)
	{
		return this.UpdateEncounter(order.EncounterGUID, encounter => encounter.SetEncounterState(EncounterState.BattleIsReporting));
	}

	/// <summary>
	/// The units take back what the battle left them; those with no health die, an emptied army goes, and the
	/// garrisons leave the encounter.
	/// </summary>
	private IEnumerator EndEncounterProcessor(OrderEndEncounter order)
	{
		return this.UpdateEncounter(order.EncounterGUID, encounter =>
		{
			encounter.SetEncounterState(EncounterState.BattleHasEnded);
			foreach (Contender contender in encounter.Contenders)
			{
				Garrison garrison = (Garrison)contender.Garrison;
				DepartmentOfDefense departmentOfDefense = contender.Empire.GetAgency<DepartmentOfDefense>();
				departmentOfDefense.UpdateLifeAfterEncounter(garrison);
				garrison.CleanAfterEncounter(encounter);
				departmentOfDefense.CleanGarrisonAfterEncounter(garrison);
			}
		});
	}

	/// <summary>
	/// A city whose defenders all fell in the assault goes to the attacking empire.
	/// </summary>
	private IEnumerator CityEncounterEndProcessor(OrderCityEncounterEnd order)
	{
		IGameEntity gameEntity;
		City city = this.Game.GetService<IGameEntityRepositoryService>().TryGetValue(order.CityGUID, out gameEntity) ? gameEntity as City : null;
		if (city != null && city.Empire.Index != order.AttackerEmpireIndex && !city.Units.Any())
		{
			city.Empire.GetAgency<DepartmentOfTheInterior>().SwapCityOwner(city, this.Game.Empires[order.AttackerEmpireIndex]);
		}
		yield break;
	}

	/// <summary>
	/// The first report of the battle puts the encounter in progress.
	/// </summary>
	private static void BeginBattle(Encounter encounter)
	{
		if (encounter.EncounterState != EncounterState.BattleIsInProgress)
		{
			encounter.SetEncounterState(EncounterState.BattleIsInProgress);
		}
	}

	/// <summary>
	/// Applies an encounter order to the client's encounter, when there is one.
	/// </summary>
	private IEnumerator UpdateEncounter(GameEntityGUID encounterGUID, Action<Encounter> update)
	{
		Encounter encounter;
		if (this.Game.GetService<IEncounterRepositoryService>().TryGetValue(encounterGUID, out encounter))
		{
			update(encounter);
		}
		yield break;
	}

	/// <summary>
	/// The market of a peer that does not host (the host's client shares the server's game): the server's market, and
	/// the designs and units of the units on sale.
	/// </summary>
	private TradeManager PeerTradeManager
	{
		get
		{
			return (this.Game == null || this.Session.IsHosting) ? null : this.Game.GetService<ITradeManagementService>() as TradeManager;
		}
	}

	private IEnumerator RefreshMarketplaceProcessor(OrderRefreshMarketplace order)
	{
		if (this.PeerTradeManager != null)
		{
			this.PeerTradeManager.LoadFromBytes(order.Bytes);
		}
		yield break;
	}

	private IEnumerator ReplicateMarketplaceUnitDesignProcessor(OrderReplicateMarketplaceUnitDesign order)
	{
		if (this.PeerTradeManager != null)
		{
			this.PeerTradeManager.ReplicateUnitDesign(new UnitDesign { Barcode = order.Barcode, UnitBodyDefinitionReference = new Cyrotor.Unity.Xml.XmlNamedReference(order.UnitBodyDefinitionReference), UnitEquipmentSet = order.UnitEquipmentSet });
		}
		yield break;
	}

	private IEnumerator ReplicateMarketplaceUnitProfileProcessor(OrderReplicateMarketplaceUnitProfile order)
	{
		if (this.PeerTradeManager != null)
		{
			this.PeerTradeManager.ReplicateUnitDesign(new UnitProfile(order.UnitProfileName) { Barcode = order.Barcode, UnitBodyDefinitionReference = new Cyrotor.Unity.Xml.XmlNamedReference(order.UnitBodyDefinitionReference), UnitEquipmentSet = order.UnitEquipmentSet, UserDefinedName = order.UserDefinedName, ProfileAbilityReferences = order.ProfileAbilityReferences });
		}
		yield break;
	}

	private IEnumerator ReplicateMarketplaceUnitsProcessor(OrderReplicateMarketplaceUnits order)
	{
		UnitDesign unitDesign;
		for (int index = 0; this.PeerTradeManager != null && index < order.Barcodes.Length; index++)
		{
			if (this.PeerTradeManager.TryRetrieveUnitDesign(order.Barcodes[index], out unitDesign))
			{
				this.PeerTradeManager.ReplicateUnit(DepartmentOfDefense.CreateUnitByDesign(order.GameEntityGUIDs[index], unitDesign));
			}
		}
		yield break;
	}

	private void ChangeGameClientConnectionState(GameClientConnectionState gameClientConnectionState)
	{
		if (this.GameClientConnectionState != gameClientConnectionState)
		{
			this.GameClientConnectionState = gameClientConnectionState;
			if (this.GameClientConnectionStateChange != null)
			{
				this.GameClientConnectionStateChange(this, new GameClientConnectionStateChangeEventArgs(gameClientConnectionState));
			}
		}
	}
}
