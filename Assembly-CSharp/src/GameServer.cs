using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Cyrotor;
using Cyrotor.Diagnostics;
using Cyrotor.Interop.Steamworks;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Game.Orders;
using Cyrotor.Unity.Messaging;
using Cyrotor.Unity.Session;
using Cyrotor.Unity.Simulation;

/// <summary>
/// The game server: runs the server states, keeps one connection per client, and queues the orders that the clients
/// (and its own "server" player controller) post. Each order is preprocessed here, then sent to every client in serial
/// order for processing, and its poster's ticket is answered. It also holds the game's battle encounters.
/// </summary>
[OrderProcessor(typeof(OrderDebugInfo), "DebugInfo")]
[OrderProcessor(typeof(OrderChangeSeason), "ChangeSeason")]
[OrderProcessor(typeof(OrderInteractWith), "InteractWith")]
[OrderProcessor(typeof(OrderCreateEncounter), "CreateEncounter")]
[OrderProcessor(typeof(OrderCreateCityAssaultEncounter), "CreateEncounter")]
[OrderProcessor(typeof(OrderJoinEncounter), "JoinEncounter")]
[OrderProcessor(typeof(OrderJoinEncounterAcknowledge), "JoinEncounterAcknowledge")]
[OrderProcessor(typeof(OrderChangeContenderState), "ChangeContenderState")]
[OrderProcessor(typeof(OrderSetEncounterDeployementEndTime), "SetEncounterDeployementEndTime")]
[OrderProcessor(typeof(OrderReadyForDeployment), "ReadyForDeployment")]
[OrderProcessor(typeof(OrderReadyForBattle), "ReadyForBattle")]
[OrderProcessor(typeof(OrderPrepareForBattle), "PrepareForBattle")]
[OrderProcessor(typeof(OrderSetDeploymentFinished), "SetDeploymentFinished")]
[OrderProcessor(typeof(OrderChangeDeployment), "ChangeDeployment")]
[OrderProcessor(typeof(OrderChangeUnitDeployment), "ChangeUnitDeployment")]
[OrderProcessor(typeof(OrderEncounterTargetingPhaseStart), "EncounterTargetingPhaseStart")]
[OrderProcessor(typeof(OrderReadyForNextPhase), "ReadyForNextPhase")]
[OrderProcessor(typeof(OrderChangeUnitTargeting), "ChangeUnitTargeting")]
[OrderProcessor(typeof(OrderChangeStrategy), "ChangeStrategy")]
[OrderProcessor(typeof(OrderChangeUnitStrategy), "ChangeUnitStrategy")]
[OrderProcessor(typeof(OrderPlayBattleAction), "PlayBattleAction")]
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
public class GameServer : GameInterface, IGameServer, IBattleEncounterRepositoryService
{
	private readonly Queue<GameServer.PendingOrder> pendingOrders = new Queue<GameServer.PendingOrder>();

	private readonly AgencyOrderProcessors agencyOrderProcessors = new AgencyOrderProcessors();

	private readonly List<GameServer.PendingOrder> tracedOrders = new List<GameServer.PendingOrder>();

	private readonly List<BattleEncounter> battleEncounters = new List<BattleEncounter>();

	private Cyrotor.Coroutine orderCoroutine;

	private ulong orderSerial;

	public GameServer(Session session) : base(session)
	{
		this.GameClientConnections = new Dictionary<ulong, GameClientConnection>();
		foreach (FiniteState state in GameInterfaceStates.Create(this, typeof(GameServerState)))
		{
			this.FiniteStateMachine.RegisterState(state.GetType(), state);
		}
		this.FiniteStateMachine.PostStateChange(typeof(GameServerState_InitializeServer), new object[0]);
	}

	/// <summary>
	/// The AI scheduler of the server's AI players, made with the game's server player controllers; the AI turn
	/// state loads it.
	/// </summary>
	public AIScheduler AIScheduler { get; set; }

	public Dictionary<ulong, GameClientConnection> GameClientConnections { get; private set; }

	/// <summary>
	/// True while an order waits to be preprocessed or processed, or a connected client has not acknowledged every
	/// order sent so far.
	/// </summary>
	public bool HasPendingOrders
	{
		get
		{
			if (this.pendingOrders.Count > 0 || this.orderCoroutine != null)
			{
				return true;
			}
			foreach (GameClientConnection gameClientConnection in this.GameClientConnections.Values)
			{
				if (gameClientConnection.GameClientConnectionState == GameClientConnectionState.AuthenticatedToServer && gameClientConnection.LastAcknowledgedOrderSerial < this.orderSerial)
				{
					return true;
				}
			}
			return false;
		}
	}

	public bool IsPublic
	{
		get
		{
			return this.Session != null && this.Session.SessionMode == SessionMode.Public;
		}
	}

	/// <summary>
	/// The serial of the last order sent to the clients.
	/// </summary>
	public ulong OrderSerial
	{
		get
		{
			return this.orderSerial;
		}
	}

	/// <summary>
	/// Tells the clients that the server leaves, and shuts the Steam game server down.
	/// </summary>
	public void Disconnect()
	{
		if (this.MessageBox != null)
		{
			Message message = new GameServerLeaveMessage();
			this.SendMessageToClients(ref message);
		}
		if (SteamAPI.SteamGameServer != null)
		{
			SteamGameServer.Shutdown();
		}
	}

	/// <summary>
	/// Opens the server's message box once its Steam game server (or, in single-player, the process itself) is there.
	/// </summary>
	public void OnSteamGameServerCreated()
	{
		if (this.MessageBox == null)
		{
			this.MessageBox = new MessageBox(SteamAPI.SteamGameServerNetworking);
		}
	}

	public void SendMessageToClients(ref Message message)
	{
		List<SteamID> steamIDs = new List<SteamID>();
		foreach (GameClientConnection gameClientConnection in this.GameClientConnections.Values)
		{
			if (gameClientConnection.GameClientConnectionState != GameClientConnectionState.DisconnectedFromServer)
			{
				steamIDs.Add(gameClientConnection.SteamIDRemote);
			}
		}
		if (steamIDs.Count > 0)
		{
			this.SendMessage(ref message, steamIDs.ToArray());
		}
	}

	/// <summary>
	/// The server's own messages (its player controller's orders) go straight into its order queue.
	/// </summary>
	public override void SendMessageToServer(ref Message message)
	{
		GameClientPostOrderMessage gameClientPostOrderMessage = message as GameClientPostOrderMessage;
		if (gameClientPostOrderMessage != null && gameClientPostOrderMessage.Order != null)
		{
			this.pendingOrders.Enqueue(new GameServer.PendingOrder(gameClientPostOrderMessage.Order, this.SteamIDUser, true));
		}
	}

	protected override void Dispose(bool disposing)
	{
		this.pendingOrders.Clear();
		this.tracedOrders.Clear();
		this.orderCoroutine = null;
		// The finalizer (disposing false) leaves the AI alone: its objects may be finalized already.
		if (disposing && this.AIScheduler != null)
		{
			this.AIScheduler.Release();
			this.AIScheduler = null;
		}
		base.Dispose(disposing);
	}

	protected override void GameService_GameChange(object sender, GameChangeEventArgs e)
	{
		base.GameService_GameChange(sender, e);
		if (e.Action == GameChangeAction.Set && this.Game != null)
		{
			PlayerControllerRepository playerControllerRepository = PlayerControllerRepository.GetOrCreate(this.Game);
			PlayerController serverPlayerController = new PlayerController(this);
			serverPlayerController.PlayerID = "server";
			playerControllerRepository.Register(serverPlayerController);
			for (int i = 0; i < this.Game.Empires.Length; i++)
			{
				PlayerController playerController = new PlayerController(this);
				playerController.PlayerID = "server";
				playerController.Empire = this.Game.Empires[i];
				this.Game.Empires[i].PlayerControllers.Server = playerController;
				PlayerController aiPlayerController = new PlayerController(this);
				aiPlayerController.PlayerID = "AI";
				aiPlayerController.Empire = this.Game.Empires[i];
				this.Game.Empires[i].PlayerControllers.AI = aiPlayerController;
			}
			PlayerRepository.GetOrCreate(this.Game, this.Session);
			this.AIScheduler = new AIScheduler();
		}
	}

	protected override void ProcessMessage(ref IMessage message, ref SteamID steamIDRemote)
	{
		GameClientConnection gameClientConnection;
		this.GameClientConnections.TryGetValue((ulong)steamIDRemote, out gameClientConnection);
		switch ((GameClientMessageID)message.ID)
		{
		case GameClientMessageID.InitiateConnection:
		{
			if (gameClientConnection != null && gameClientConnection.GameClientConnectionState != GameClientConnectionState.DisconnectedFromServer)
			{
				Message again = new GameServerInitiateConnectionResponseMessage();
				this.SendMessage(ref again, steamIDRemote);
				break;
			}
			gameClientConnection = new GameClientConnection();
			gameClientConnection.SteamIDRemote = steamIDRemote;
			gameClientConnection.GameClientConnectionFlags = GameClientConnectionFlags.Zero;
			gameClientConnection.GameClientConnectionState = ((this.Session.SessionMode == SessionMode.SinglePlayer) ? GameClientConnectionState.AuthenticatedToServer : GameClientConnectionState.ConnectedToServer);
			gameClientConnection.LastAcknowledgedOrderSerial = this.orderSerial;
			this.GameClientConnections[(ulong)steamIDRemote] = gameClientConnection;
			Message response = new GameServerInitiateConnectionResponseMessage();
			this.SendMessage(ref response, steamIDRemote);
			Message update = new GameServerPlayerUpdateMessage(steamIDRemote, GameServerPlayerUpdateMessage.PlayerAction.Joined);
			this.SendMessageToClients(ref update);
			break;
		}
		case GameClientMessageID.LeaveGame:
			if (gameClientConnection != null)
			{
				gameClientConnection.GameClientConnectionState = GameClientConnectionState.DisconnectedFromServer;
				Message update = new GameServerPlayerUpdateMessage(steamIDRemote, GameServerPlayerUpdateMessage.PlayerAction.Left);
				this.SendMessageToClients(ref update);
			}
			break;
		case GameClientMessageID.AuthTicket:
			if (gameClientConnection != null)
			{
				GameClientAuthTicketMessage gameClientAuthTicketMessage = message as GameClientAuthTicketMessage;
				EAuthSessionResponse authSessionResponse = EAuthSessionResponse.k_EAuthSessionResponseAuthTicketInvalid;
				if (gameClientAuthTicketMessage.Ticket != null && SteamAPI.SteamGameServer != null)
				{
					authSessionResponse = SteamAPI.SteamGameServer.BeginAuthSession(gameClientAuthTicketMessage.Ticket, gameClientAuthTicketMessage.Length, steamIDRemote);
				}
				Diagnostics.Log("[Net] Authentication of {0}: {1} ({2}).", steamIDRemote, authSessionResponse, GameClientState_Authentication.TicketToString(gameClientAuthTicketMessage.Ticket ?? new byte[0], (gameClientAuthTicketMessage.Ticket == null) ? 0u : System.Math.Min(gameClientAuthTicketMessage.Length, (uint)gameClientAuthTicketMessage.Ticket.Length)));
				gameClientConnection.GameClientConnectionState = ((authSessionResponse == EAuthSessionResponse.k_EAuthSessionResponseOK) ? GameClientConnectionState.AuthenticatedToServer : GameClientConnectionState.AuthenticationHasFailed);
				gameClientConnection.LastAcknowledgedOrderSerial = this.orderSerial;
				Message response = new GameServerAuthTicketResponseMessage(authSessionResponse);
				this.SendMessage(ref response, steamIDRemote);
			}
			break;
		case GameClientMessageID.PostOrder:
		{
			GameClientPostOrderMessage gameClientPostOrderMessage = message as GameClientPostOrderMessage;
			if (gameClientConnection != null && gameClientPostOrderMessage.Order != null)
			{
				this.pendingOrders.Enqueue(new GameServer.PendingOrder(gameClientPostOrderMessage.Order, steamIDRemote, false));
			}
			break;
		}
		case GameClientMessageID.PostOrderResponse:
			if (gameClientConnection != null)
			{
				gameClientConnection.LastAcknowledgedOrderSerial = (message as GameClientPostOrderResponseMessage).OrderSerial;
			}
			break;
		case GameClientMessageID.State:
			if (gameClientConnection != null)
			{
				string assemblyQualifiedName = (message as GameClientStateMessage).AssemblyQualifiedName;
				gameClientConnection.GameClientState = assemblyQualifiedName;
				Diagnostics.Log("[Net] {0}: {1}.", steamIDRemote, assemblyQualifiedName.Split(',')[0]);
				PlayerRepository playerRepository = (this.Game == null) ? null : (this.Game.GetService<IPlayerRepositoryService>() as PlayerRepository);
				if (playerRepository != null)
				{
					playerRepository.UpdateGameClientState(steamIDRemote, assemblyQualifiedName);
				}
				Message update = new GameServerPlayerUpdateMessage(steamIDRemote, assemblyQualifiedName, GameServerPlayerUpdateMessage.PlayerAction.StateUpdate);
				this.SendMessageToClients(ref update);
			}
			break;
		case GameClientMessageID.Chat:
		{
			Message chat = new GameServerChatMessage();
			this.SendMessageToClients(ref chat);
			break;
		}
		case GameClientMessageID.DownloadGame:
			if (gameClientConnection != null)
			{
				gameClientConnection.GameClientConnectionFlags |= GameClientConnectionFlags.DownloadGameRequestReceived;
			}
			break;
		case GameClientMessageID.GameDiagnosticsInfo:
			this.OnGameDiagnosticsInfo(message as GameClientDiagnosticsInfoMessage, steamIDRemote);
			break;
		case GameClientMessageID.DumpDownloadResponse:
		{
			GameClientDownloadDumpResponseMessage dump = message as GameClientDownloadDumpResponseMessage;
			if (dump.Buffer != null && !string.IsNullOrEmpty(dump.Filename))
			{
				string fileName = System.IO.Path.Combine(Cyrotor.Unity.Framework.Application.TempDirectory, string.Format("{0}-{1}", steamIDRemote, System.IO.Path.GetFileName(dump.Filename)));
				File.WriteAllBytes(fileName, dump.Buffer);
			}
			break;
		}
		}
	}

	/// <summary>
	/// Takes the orders one at a time: the preprocessor decides; a refused order only answers its ticket; an accepted
	/// one gets the next serial and is sent to every client, which processes it and acknowledges the serial. An order
	/// processed by the server itself runs here to its end before the next order is taken.
	/// </summary>
	protected override void ProcessOrders()
	{
		if (this.orderCoroutine != null)
		{
			this.orderCoroutine.Run();
			if (!this.orderCoroutine.IsFinished)
			{
				this.RaiseTracedOrders();
				return;
			}
			this.orderCoroutine = null;
		}
		while (this.pendingOrders.Count > 0 && this.orderCoroutine == null)
		{
			GameServer.PendingOrder pendingOrder = this.pendingOrders.Dequeue();
			Order order = pendingOrder.Order;
			OrderProcessorInfo orderProcessorInfo;
			if (!(this.orderProcessorInfoByType.TryGetValue(order.GetType(), out orderProcessorInfo) || this.agencyOrderProcessors.TryGetValue(this.Game, order, out orderProcessorInfo)))
			{
				Diagnostics.Log("[Net] No processor for order {0}.", order.GetType().Name);
				this.Respond(pendingOrder, PostOrderResponse.NotProcessed);
				continue;
			}
			if (!orderProcessorInfo.Preprocess(order))
			{
				this.Respond(pendingOrder, PostOrderResponse.PreprocessHasFailed);
				continue;
			}
			this.orderSerial += 1UL;
			pendingOrder.Serial = this.orderSerial;
			Message message = new GameServerPostOrderMessage(order);
			this.SendMessageToClients(ref message);
			if (pendingOrder.Local)
			{
				this.tracedOrders.Add(pendingOrder);
			}
			else
			{
				this.Respond(pendingOrder, PostOrderResponse.Processed);
			}
			if (this.orderProcessorInfoByType.ContainsKey(order.GetType()) && orderProcessorInfo.HasProcessor)
			{
				this.orderCoroutine = Cyrotor.Coroutine.StartCoroutine(orderProcessorInfo.Process(order), null);
				this.orderCoroutine.Run();
				if (this.orderCoroutine.IsFinished)
				{
					this.orderCoroutine = null;
				}
			}
		}
		this.RaiseTracedOrders();
	}

	/// <summary>
	/// The season manager posts the change; it passes when the game's season service knows the new season (every
	/// peer's client applies it).
	/// </summary>
	private bool ChangeSeasonPreprocessor(OrderChangeSeason order)
	{
		ISeasonService seasonService = (this.Game == null) ? null : this.Game.GetService<ISeasonService>();
		return seasonService != null && order.Seasons != null && seasonService.GetSeasonByName(order.NewSeasonName) != null;
	}

	/// <summary>
	/// The server makes the encounter (a city assault for its order), which the main turn state updates from now on,
	/// and posts the join of its contenders in their order's groups (the attacker 0, the defender 1).
	/// </summary>
	private bool CreateEncounterPreprocessor(OrderCreateEncounter order)
	{
		OrderCreateCityAssaultEncounter cityAssault = order as OrderCreateCityAssaultEncounter;
		BattleEncounter battleEncounter = (cityAssault == null) ? new BattleEncounter(order.EncounterGUID) : new BattleCityAssaultEncounter(order.EncounterGUID) { CityGuid = cityAssault.CityGUID };
		battleEncounter.OrderCreateEncounter = order;
		battleEncounter.PlayerController = this.GetPlayerControllerById("server");
		this.Register(battleEncounter);
		List<OrderJoinEncounter.ContenderInfo> contenderInfos = new List<OrderJoinEncounter.ContenderInfo>();
		for (int index = 0; index < order.ContenderGUIDs.Length; index++)
		{
			contenderInfos.Add(new OrderJoinEncounter.ContenderInfo { ContenderGUID = order.ContenderGUIDs[index], Group = (byte)index, Deployment = new Deployment() });
		}
		battleEncounter.PlayerController.PostOrder(new OrderJoinEncounter(order.EncounterGUID, contenderInfos));
		return true;
	}

	/// <summary>
	/// Each garrison not yet in the encounter joins it as a contender; a deployment that places no unit is deployed on the
	/// contender's area once every contender of the order has joined.
	/// </summary>
	private bool JoinEncounterPreprocessor(OrderJoinEncounter order)
	{
		BattleEncounter battleEncounter;
		if (!this.TryGetValue(order.EncounterGUID, out battleEncounter))
		{
			return false;
		}
		List<BattleContender> joined = new List<BattleContender>();
		foreach (OrderJoinEncounter.ContenderInfo contenderInfo in order.ContenderInfos)
		{
			if (!battleEncounter.BattleContenders.Exists(match => match.GUID == contenderInfo.ContenderGUID))
			{
				BattleContender battleContender = new BattleContender(contenderInfo.ContenderGUID, contenderInfo.Group);
				battleContender.ContenderJoinAcknowledges = new List<SteamID>();
				battleContender.Deployment = contenderInfo.Deployment;
				battleEncounter.BattleContenders.Add(battleContender);
				joined.Add(battleContender);
			}
		}
		joined.Where(battleContender => battleContender.Deployment.UnitDeployment == null).ToList().ForEach(battleContender => this.Deploy(battleEncounter, battleContender));
		return true;
	}

	/// <summary>
	/// The contender's deployment area (the battle ground's side and depth, BattleGroundCursor) is centred on its tile and
	/// faces the first contender of the other group. The units of each DeploymentTemplate's class (their "Class"
	/// descriptor), the templates taken by their priority, go by the template's sorting property (highest first) to its
	/// positions in the area that they can stand on, by their priority; a unit left without one stays on the contender's
	/// tile.
	/// </summary>
	private void Deploy(BattleEncounter battleEncounter, BattleContender battleContender)
	{
		IWorldPositionningService worldPositionningService = this.Game.GetService<IWorldPositionningService>();
		IPathfindingService pathfindingService = this.Game.GetService<IPathfindingService>();
		BattleContender opponent = battleEncounter.BattleContenders.Find(match => match.Group != battleContender.Group);
		WorldOrientation forward = (opponent == null) ? battleContender.WorldOrientation : worldPositionningService.GetOrientation(battleContender.WorldPosition, opponent.WorldPosition);
		DeploymentArea area = new DeploymentArea(battleContender.WorldPosition, forward, worldPositionningService.World.WorldParameters);
		area.Initialize(BattleGroundCursor.BattleZoneSideSize, BattleGroundCursor.BattleZoneDepthSize);
		List<Unit> units = battleContender.Garrison.Units.ToList();
		List<UnitDeployment> unitDeployments = new List<UnitDeployment>();
		foreach (DeploymentTemplate template in Databases.GetDatabase<DeploymentTemplate>(true).GetValues().OrderBy(match => match.Priority))
		{
			List<WorldPosition> positions = template.BattleTemplatePositions.OrderBy(position => position.Priority).Select(position => area.RelativePositionToWorldPosition(position.RelativeWorldPosition)).Where(position => area.Contains(position)).Distinct().ToList();
			foreach (Unit unit in units.Where(unit => unit.GetDescriptorFromType("Class") != null && unit.GetDescriptorFromType("Class").Name == template.Name).OrderByDescending(unit => unit.GetPropertyValue(template.UnitSortingPropertyName)).ToList())
			{
				int index = positions.FindIndex(position => pathfindingService.IsTilePassable(position, unit, PathfindingFlags.IgnoreArmies | PathfindingFlags.IgnoreCities | PathfindingFlags.IgnoreClosedBorders | PathfindingFlags.IgnoreEncounterAreas | PathfindingFlags.IgnoreFogOfWar | PathfindingFlags.IgnoreZoneOfControl | PathfindingFlags.IgnorePOI));
				if (index >= 0)
				{
					unitDeployments.Add(new UnitDeployment(unit.GUID, positions[index]));
					positions.RemoveAt(index);
					units.Remove(unit);
				}
			}
		}
		unitDeployments.AddRange(units.Select(unit => new UnitDeployment(unit.GUID, battleContender.WorldPosition)));
		battleContender.Deployment.DeploymentArea = area;
		battleContender.Deployment.UnitDeployment = unitDeployments.ToArray();
	}

	private bool JoinEncounterAcknowledgePreprocessor(OrderJoinEncounterAcknowledge order)
	{
		return this.ChangeBattleContender(order.EncounterGUID, order.ContenderGUID, contender => contender.ContenderJoinAcknowledges.Add(order.SteamIDUser));
	}

	private bool ReadyForDeploymentPreprocessor(OrderReadyForDeployment order)
	{
		return this.ChangeBattleContender(order.EncounterGUID, order.ContenderGUID, contender => contender.ContenderEncounterOptionChoice = order.ContenderEncounterOptionChoice);
	}

	/// <summary>
	/// A contender gets ready for battle while the encounter waits for its contenders; an order that comes once the battle
	/// has begun (the world encounter's ready timer ends after a click readied it) is refused, so it does not take the
	/// contender out of its round.
	/// </summary>
	private bool ReadyForBattlePreprocessor(OrderReadyForBattle order)
	{
		BattleEncounter battleEncounter;
		return this.TryGetValue(order.EncounterGUID, out battleEncounter) && battleEncounter.CurrentState is BattleEncounterState_Deployment_WaitingForContenders && this.ChangeBattleContender(order.EncounterGUID, order.ContenderGUID, contender => contender.ContenderState = ContenderState.ReadyForBattle);
	}

	/// <summary>
	/// The encounter tells the clients the contender's new state (OrderChangeContenderState).
	/// </summary>
	private bool SetDeploymentFinishedPreprocessor(OrderSetDeploymentFinished order)
	{
		BattleEncounter battleEncounter;
		if (!this.TryGetValue(order.EncounterGUID, out battleEncounter))
		{
			return false;
		}
		battleEncounter.SetDeploymentFinished(order.ContenderGUID);
		return true;
	}

	/// <summary>
	/// While the encounter waits for its contenders and the contender is not yet ready for battle, its deployment shifts one
	/// column forward or backward, or is deployed anew (Reset); every client's contender takes the server's deployment.
	/// </summary>
	private bool ChangeDeploymentPreprocessor(OrderChangeDeployment order)
	{
		BattleEncounter battleEncounter;
		BattleContender battleContender = this.GetDeployingContender(order.EncounterGUID, order.ContenderGUID, out battleEncounter);
		if (battleContender == null)
		{
			return false;
		}
		switch (order.Action)
		{
			case OrderChangeDeployment.ChangeAction.Forward:
				battleContender.Deployment.Forward();
				break;
			case OrderChangeDeployment.ChangeAction.Backward:
				battleContender.Deployment.Backward();
				break;
			default:
				this.Deploy(battleEncounter, battleContender);
				break;
		}
		order.Deployment = battleContender.Deployment;
		return true;
	}

	/// <summary>
	/// As a deployment change: the contender's unit goes to the position, which must lie in its deployment area.
	/// </summary>
	private bool ChangeUnitDeploymentPreprocessor(OrderChangeUnitDeployment order)
	{
		BattleEncounter battleEncounter;
		BattleContender battleContender = this.GetDeployingContender(order.EncounterGUID, order.ContenderGUID, out battleEncounter);
		UnitDeployment unitDeployment = (battleContender == null || !battleContender.Deployment.DeploymentArea.Contains(order.WorldPosition)) ? null : Array.Find(battleContender.Deployment.UnitDeployment, match => match.UnitGUID == order.UnitGUID);
		if (unitDeployment != null)
		{
			unitDeployment.WorldPosition = order.WorldPosition;
		}
		return unitDeployment != null;
	}

	/// <summary>
	/// The contender of the server's encounter while it may still deploy; null otherwise.
	/// </summary>
	private BattleContender GetDeployingContender(GameEntityGUID encounterGUID, GameEntityGUID contenderGUID, out BattleEncounter battleEncounter)
	{
		BattleContender battleContender = (this.TryGetValue(encounterGUID, out battleEncounter) && battleEncounter.CurrentState is BattleEncounterState_Deployment_WaitingForContenders) ? battleEncounter.BattleContenders.Find(match => match.GUID == contenderGUID) : null;
		return (battleContender == null || battleContender.ContenderState == ContenderState.ReadyForBattle || battleContender.Deployment.DeploymentArea == null) ? null : battleContender;
	}

	private bool ReadyForNextPhasePreprocessor(OrderReadyForNextPhase order)
	{
		return this.ChangeBattleContender(order.EncounterGUID, order.ContenderGUID, contender => contender.ContenderState = ContenderState.ReadyForNextPhase);
	}

	/// <summary>
	/// The targeting intention reaches the battle's simulation; false out of a battle.
	/// </summary>
	private bool ChangeUnitTargetingPreprocessor(OrderChangeUnitTargeting order)
	{
		BattleEncounter battleEncounter;
		BattleEncounterState_Battle battle = this.TryGetValue(order.EncounterGUID, out battleEncounter) ? battleEncounter.CurrentState as BattleEncounterState_Battle : null;
		return battle != null && battle.ChangeUnitTargeting(order.UnitGUID, order.TargetingIntention);
	}

	/// <summary>
	/// The contender's strategy reaches the battle's simulation, which reports it in its next round; false out of a battle.
	/// </summary>
	private bool ChangeStrategyPreprocessor(OrderChangeStrategy order)
	{
		BattleContender battleContender;
		BattleEncounterState_Battle battle = this.GetBattle(order.EncounterGUID, order.ContenderGUID, out battleContender);
		return battle != null && battle.ChangeStrategy(battleContender, order.Strategy);
	}

	/// <summary>
	/// The unit's strategy reaches the battle's simulation (every client's encounter unit takes it); false out of a battle.
	/// </summary>
	private bool ChangeUnitStrategyPreprocessor(OrderChangeUnitStrategy order)
	{
		BattleContender battleContender;
		BattleEncounterState_Battle battle = this.GetBattle(order.EncounterGUID, order.ContenderGUID, out battleContender);
		return battle != null && battle.ChangeUnitStrategy(order.UnitGUID, order.Strategy);
	}

	/// <summary>
	/// The contender's units of the initiators' body play the user battle action in the battle's simulation; false out of
	/// a battle or for an action or a body that the databases do not hold.
	/// </summary>
	private bool PlayBattleActionPreprocessor(OrderPlayBattleAction order)
	{
		BattleContender battleContender;
		BattleEncounterState_Battle battle = this.GetBattle(order.EncounterGUID, order.ContenderGUID, out battleContender);
		IDatabase<BattleAction> battleActions = Databases.GetDatabase<BattleAction>(false);
		BattleAction battleAction;
		UnitBodyDefinition unitBodyDefinition;
		return battle != null && battleActions != null && battleActions.TryGetValue(order.BattleActionUserName, out battleAction) && Databases.GetDatabase<UnitBodyDefinition>(false).TryGetValue(order.InitiatorsBodyName, out unitBodyDefinition) && battle.ExecuteBattleAction(battleContender, battleAction as BattleActionUser, unitBodyDefinition);
	}

	/// <summary>
	/// The battle state of the server's encounter and its contender; null when either is unknown or the encounter is not
	/// fighting.
	/// </summary>
	private BattleEncounterState_Battle GetBattle(GameEntityGUID encounterGUID, GameEntityGUID contenderGUID, out BattleContender battleContender)
	{
		BattleEncounter battleEncounter;
		battleContender = this.TryGetValue(encounterGUID, out battleEncounter) ? battleEncounter.BattleContenders.Find(match => match.GUID == contenderGUID) : null;
		return (battleContender == null) ? null : battleEncounter.CurrentState as BattleEncounterState_Battle;
	}

	private bool ReadyForNextRoundPreprocessor(OrderReadyForNextRound order)
	{
		return this.ChangeBattleContender(order.EncounterGUID, order.ContenderGUID, contender => contender.ContenderState = ContenderState.ReadyForNextRound);
	}

	private bool EndEncounterPreprocessor(OrderEndEncounter order)
	{
		BattleEncounter battleEncounter;
		if (this.TryGetValue(order.EncounterGUID, out battleEncounter))
		{
			this.Unregister(battleEncounter);
		}
		return true;
	}

	/// <summary>
	/// Applies the change to the contender of the server's encounter; false when either is unknown.
	/// </summary>
	private bool ChangeBattleContender(GameEntityGUID encounterGUID, GameEntityGUID contenderGUID, Action<BattleContender> change)
	{
		BattleEncounter battleEncounter;
		BattleContender battleContender = this.TryGetValue(encounterGUID, out battleEncounter) ? battleEncounter.BattleContenders.Find(match => match.GUID == contenderGUID) : null;
		if (battleContender != null)
		{
			change(battleContender);
		}
		return battleContender != null;
	}

	/// <summary>
	/// The server's market goes to every peer's client as bytes.
	/// </summary>
	private bool RefreshMarketplacePreprocessor(OrderRefreshMarketplace order)
	{
		ITradeManagementService tradeManagementService = (this.Game == null) ? null : this.Game.GetService<ITradeManagementService>();
		order.Bytes = (tradeManagementService == null) ? null : tradeManagementService.DumpAsBytes();
		return order.Bytes != null;
	}

	private bool DebugInfoPreprocessor(OrderDebugInfo order)
	{
		return !string.IsNullOrEmpty(order.Type);
	}

	private IEnumerator DebugInfoProcessor(OrderDebugInfo order)
	{
		Diagnostics.Log("[Order] {0} {1} (turn {2}).", order.Type, string.Join(" ", order.Args ?? new string[0]), (this.Game == null) ? -1 : this.Game.Turn);
		yield break;
	}

	/// <summary>
	/// An army's interaction with a point of interest (the parley's "Talk"): it passes when the army is the order's
	/// empire's and may run the army action that the order names on the target.
	/// </summary>
	private bool InteractWithPreprocessor(OrderInteractWith order)
	{
		IGameEntityRepositoryService repository = (this.Game == null) ? null : this.Game.GetService<IGameEntityRepositoryService>();
		IGameEntity instigator;
		IGameEntity target;
		ArmyAction armyAction;
		if (repository == null || !repository.TryGetValue(order.InstigatorGUID, out instigator) || !repository.TryGetValue(order.TargetGUID, out target) || !Databases.GetDatabase<ArmyAction>(false).TryGetValue(order.ArmyActionName, out armyAction))
		{
			return false;
		}

		Army army = instigator as Army;
		List<StaticString> failureFlags = new List<StaticString>();
		return army != null && army.Empire != null && army.Empire.Index == order.EmpireIndex && armyAction.CanExecute(army, ref failureFlags, target);
	}

	/// <summary>
	/// A quest's elimination action names an empire of the game.
	/// </summary>
	private bool EliminateEmpirePreprocessor(OrderEliminateEmpire order)
	{
		return this.IsEmpire(order.EmpireIndex);
	}

	private bool IsEmpire(int empireIndex)
	{
		return this.Game != null && empireIndex >= 0 && empireIndex < this.Game.Empires.Length;
	}

	/// <summary>
	/// A first contact names two empires of the game, each with its diplomacy, that have not met: their relation is
	/// still Unknown.
	/// </summary>
	private bool NotifyEmpireDiscoveryPreprocessor(OrderNotifyEmpireDiscovery order)
	{
		if (!this.IsEmpire(order.InitiatorEmpireIndex) || !this.IsEmpire(order.DiscoveredEmpireIndex) || order.InitiatorEmpireIndex == order.DiscoveredEmpireIndex)
		{
			return false;
		}

		global::Empire discovered = this.Game.Empires[order.DiscoveredEmpireIndex];
		DepartmentOfForeignAffairs foreignAffairs = this.Game.Empires[order.InitiatorEmpireIndex].GetAgency<DepartmentOfForeignAffairs>();
		return foreignAffairs != null && discovered.GetAgency<DepartmentOfForeignAffairs>() != null && foreignAffairs.GetDiplomaticRelation(discovered).State.Name == DiplomaticRelationState.Names.Unknown;
	}

	/// <summary>
	/// A quest's action locks or unlocks an army action (the parley reads its lock) for an empire of the game on points of
	/// interest.
	/// </summary>
	private bool LockInteractionPreprocessor(OrderLockInteraction order)
	{
		IGameEntity target;
		return this.IsEmpire(order.EmpireIndex) && Databases.GetDatabase<ArmyAction>(false).ContainsKey(order.InteractionName) && order.TargetsGUID.All(guid => this.Game.GetService<IGameEntityRepositoryService>().TryGetValue((GameEntityGUID)guid, out target) && target is PointOfInterest);
	}

	/// <summary>
	/// The city's drop list names a city and one of the AI city states, or none (an empty name).
	/// </summary>
	private bool ChangeAdministrationSpecialityPreprocessor(OrderChangeAdministrationSpeciality order)
	{
		IGameEntity city;
		return this.Game != null && this.Game.GetService<IGameEntityRepositoryService>().TryGetValue(order.CityGuid, out city) && city is City && (StaticString.IsNullOrEmpty(order.AdministrationSpeciality) || Databases.GetDatabase<AICityState>(false).ContainsKey(order.AdministrationSpeciality));
	}

	private bool SelectAffinityStrategicResourcePreprocessor(OrderSelectAffinityStrategicResource order)
	{
		return this.IsStrategicResource(order.EmpireIndex, order.ResourceName);
	}

	private bool RemoveAffinityStrategicResourcePreprocessor(OrderRemoveAffinityStrategicResource order)
	{
		return this.IsStrategicResource(order.EmpireIndex, order.ResourceName);
	}

	/// <summary>
	/// The empire screen's affinity orders name an empire of the game and a strategic resource.
	/// </summary>
	private bool IsStrategicResource(int empireIndex, string resourceName)
	{
		ResourceDefinition resourceDefinition;
		return this.IsEmpire(empireIndex) && Databases.GetDatabase<ResourceDefinition>(false).TryGetValue(resourceName, out resourceDefinition) && resourceDefinition.ResourceType == ResourceDefinition.Type.Strategic;
	}

	private void OnGameDiagnosticsInfo(GameClientDiagnosticsInfoMessage message, SteamID steamIDRemote)
	{
		PlayerRepository playerRepository = (this.Game == null) ? null : (this.Game.GetService<IPlayerRepositoryService>() as PlayerRepository);
		if (playerRepository != null)
		{
			playerRepository.UpdateGameDiagnosticsInfo(steamIDRemote, this.SteamIDUser, new GameDiagnosticsInfo(message.Turn, message.Checksum, message.DumpingMethod));
		}
	}

	/// <summary>
	/// Raises the tickets of the server's own orders once every client has acknowledged them.
	/// </summary>
	private void RaiseTracedOrders()
	{
		while (this.tracedOrders.Count > 0)
		{
			GameServer.PendingOrder pendingOrder = this.tracedOrders[0];
			foreach (GameClientConnection gameClientConnection in this.GameClientConnections.Values)
			{
				if (gameClientConnection.GameClientConnectionState == GameClientConnectionState.AuthenticatedToServer && gameClientConnection.LastAcknowledgedOrderSerial < pendingOrder.Serial)
				{
					return;
				}
			}
			if (this.orderCoroutine != null && pendingOrder.Serial == this.orderSerial)
			{
				return;
			}
			this.tracedOrders.RemoveAt(0);
			this.OnTicketRaised(pendingOrder.Order.TicketNumber, PostOrderResponse.Processed, pendingOrder.Order);
		}
	}

	private void Respond(GameServer.PendingOrder pendingOrder, PostOrderResponse postOrderResponse)
	{
		if (pendingOrder.Local)
		{
			if (postOrderResponse != PostOrderResponse.Processed)
			{
				this.OnTicketRaised(pendingOrder.Order.TicketNumber, postOrderResponse, pendingOrder.Order);
			}
			return;
		}
		Message message = new GameServerPostOrderResponseMessage(pendingOrder.Order, postOrderResponse);
		this.SendMessage(ref message, pendingOrder.SteamIDRemote);
	}

	#region IBattleEncounterRepositoryService

	public void Clear()
	{
		this.battleEncounters.Clear();
	}

	public IEnumerator<BattleEncounter> GetEnumerator()
	{
		return this.battleEncounters.GetEnumerator();
	}

	IEnumerator IEnumerable.GetEnumerator()
	{
		return this.battleEncounters.GetEnumerator();
	}

	public void Register(BattleEncounter battleEncounter)
	{
		if (!this.battleEncounters.Contains(battleEncounter))
		{
			this.battleEncounters.Add(battleEncounter);
		}
	}

	public bool TryGetValue(GameEntityGUID guid, out BattleEncounter battleEncounter)
	{
		battleEncounter = this.battleEncounters.Find((BattleEncounter match) => match.EncounterGUID == guid);
		return battleEncounter != null;
	}

	public void Unregister(BattleEncounter battleEncounter)
	{
		this.battleEncounters.Remove(battleEncounter);
	}

	#endregion

	/// <summary>
	/// An order in the server's queue with its poster; Local for the server's own orders.
	/// </summary>
	private class PendingOrder
	{
		public PendingOrder(Order order, SteamID steamIDRemote, bool local)
		{
			this.Order = order;
			this.SteamIDRemote = steamIDRemote;
			this.Local = local;
		}

		public bool Local { get; private set; }

		public Order Order { get; private set; }

		public ulong Serial { get; set; }

		public SteamID SteamIDRemote { get; private set; }
	}
}
