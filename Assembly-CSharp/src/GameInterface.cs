/*
 * Base for the game-side front end of a session. At construction it hooks the session, the Steam
 * user, the global game service and a finite state machine together, and it builds order
 * processors from the OrderProcessor attributes on the concrete subclass. Each Update advances the
 * state machine, then drains the message box into ProcessMessage, then calls ProcessOrders;
 * subclasses override both of those. Orders can be traced with tickets keyed by ticket number, and
 * a subclass calls OnTicketRaised to fire and discard them. TakeSnapshot records per-empire
 * statistics, weighted scores and ranks for the current turn, and Game follows the game service's
 * set and release notifications.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Interop.Steamworks;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Game.Orders;
using Cyrotor.Unity.Messaging;
using Cyrotor.Unity.Session;
using Cyrotor.Unity.Simulation;
using Cyrotor.Unity.Xml;

public abstract class GameInterface : IDisposable, IPlayerControllerRepositoryControl, IGameInterface
{
	/// <summary>
	/// Set once Dispose(bool) has run on either path; any later call does nothing.
	/// </summary>
	private bool disposed;

	/// <summary>
	/// Set when managed cleanup begins, so that cleanup runs at most once.
	/// </summary>
	private bool disposing;

	/// <summary>
	/// Tickets waiting for a response, grouped by order ticket number so that several traces of one
	/// order all fire together.
	/// </summary>
	private Dictionary<ulong, List<Ticket>> ticketsByOrderID = new Dictionary<ulong, List<Ticket>>();

	public event EventHandler<FiniteStateChangeEventArgs> StateChange;

	public FiniteState CurrentState
	{
		get
		{
			return this.FiniteStateMachine.CurrentState;
		}
	}

	/// <summary>
	/// Assigned by GameService_GameChange and cleared on release or disposal;
	/// GetPlayerControllerById and TakeSnapshot both check it for null.
	/// </summary>
	public Game Game { get; private set; }

	public MessageBox MessageBox { get; protected set; }

	public SteamID SteamIDUser { get; private set; }

	internal Session Session { get; private set; }

	protected IGameService GameService { get; private set; }

	protected FiniteStateMachine FiniteStateMachine { get; private set; }

	/// <summary>
	/// Filled in the constructor from OrderProcessor attributes, with one entry per order type.
	/// </summary>
	protected Dictionary<Type, OrderProcessorInfo> orderProcessorInfoByType = new Dictionary<Type, OrderProcessorInfo>();

	public GameInterface(Session session)
	{
		this.Session = session;
		this.Session.SessionChange += this.Session_SessionChange;
		// Stays Zero when Steam is not running, so construction still succeeds offline.
		this.SteamIDUser = SteamID.Zero;
		if (SteamAPI.IsSteamRunning)
		{
			this.SteamIDUser = SteamAPI.SteamUser.SteamID;
		}
		this.FiniteStateMachine = new FiniteStateMachine();
		this.FiniteStateMachine.StateChange += this.FiniteStateMachine_StateChange;
		this.GameService = Services.GetService<IGameService>();
		// Without a registered game service, Game is never assigned and GetPlayerControllerById
		// always throws.
		if (this.GameService != null)
		{
			this.GameService.GameChange += this.GameService_GameChange;
			this.GameService.CreateGameComplete += this.GameService_CreateGameComplete;
		}
		// Attributes are read from the runtime type with inheritance, so a subclass also picks up
		// processors declared on its base classes; two attributes with the same OrderType make
		// Dictionary.Add throw and abort construction.
		foreach (OrderProcessorAttribute customAttribute in base.GetType().GetCustomAttributes(typeof(OrderProcessorAttribute), true) as OrderProcessorAttribute[])
		{
			OrderProcessorInfo orderProcessorInfo = new OrderProcessorInfo();
			orderProcessorInfo.Initialize(this, customAttribute);
			this.orderProcessorInfoByType.Add(customAttribute.OrderType, orderProcessorInfo);
		}
	}

	/// <summary>
	/// Finalizer path: Dispose(false) skips unhooking events and disposing the message box, and
	/// only clears fields.
	/// </summary>
	~GameInterface()
	{
		this.Dispose(false);
		this.Session = null;
	}

	/// <summary>
	/// After this call, the finalizer's own Dispose(false) finds disposed set and does nothing.
	/// </summary>
	public void Dispose()
	{
		this.Dispose(true);
	}

	/// <summary>
	/// Delegates to the game's player controller repository. It throws InvalidOperationException
	/// when no game is set, and returns null when the service is missing or does not implement the
	/// control interface.
	/// </summary>
	public PlayerController GetPlayerControllerById(StaticString id)
	{
		if (this.Game == null)
		{
			throw new InvalidOperationException();
		}
		IPlayerControllerRepositoryControl playerControllerRepositoryControl = this.Game.GetService<IPlayerControllerRepositoryService>() as IPlayerControllerRepositoryControl;
		if (playerControllerRepositoryControl != null)
		{
			return playerControllerRepositoryControl.GetPlayerControllerById(id);
		}
		return null;
	}

	public void PostStateChange(Type type, params object[] parameters)
	{
		this.FiniteStateMachine.PostStateChange(type, parameters);
	}

	/// <summary>
	/// Messages are dropped silently while no MessageBox has been assigned.
	/// </summary>
	public void SendMessage(ref Message message, params SteamID[] steamIDRemotes)
	{
		if (this.MessageBox != null)
		{
			this.MessageBox.SendMessage(ref message, steamIDRemotes);
		}
	}

	public abstract void SendMessageToServer(ref Message message);

	/// <summary>
	/// Builds a snapshot named after the turn, such as "Turn #12", with a child per major empire
	/// holding each statistic tagged Empire. It then writes each score definition's weighted sum
	/// into those children, tracks the best value per score on the turn snapshot, and stores ranks
	/// for Ranked scores. It returns without effect when there is no game, no statistics service or
	/// no statistic database; scores are skipped when the score database is missing.
	/// </summary>
	public void TakeSnapshot()
	{
		if (this.Game == null)
		{
			return;
		}
		IGameStatisticsManagementService service = Services.GetService<IGameStatisticsManagementService>();
		if (service == null)
		{
			return;
		}
		IDatabase<GameStatisticDefinition> statisticDatabase = Databases.GetDatabase<GameStatisticDefinition>(false);
		IDatabase<GameScoreDefinition> scoreDatabase = Databases.GetDatabase<GameScoreDefinition>(false);
		if (statisticDatabase != null)
		{
			string name = string.Format("Turn #{0}", this.Game.Turn);
			Snapshot snapshot = service.TakeSnapshot(name);
			if (snapshot != null)
			{
				snapshot.Write("Turn", this.Game.Turn, Snapshot.WriteMode.Overwrite);
				StaticString tagEmpire = new StaticString("Empire");
				List<GameStatisticDefinition> empireStatistics = Enumerable.ToList<GameStatisticDefinition>(Enumerable.Where<GameStatisticDefinition>(statisticDatabase, (GameStatisticDefinition iterator) => iterator.Tags.Contains(tagEmpire)));
				if (empireStatistics.Count > 0)
				{
					foreach (Empire empire in this.Game.Empires)
					{
						MajorEmpire majorEmpire = empire as MajorEmpire;
						// Iteration stops at the first non-major empire instead of skipping it, so
						// only the major empires listed before it are recorded.
						if (majorEmpire == null)
						{
							break;
						}
						name = (string)majorEmpire.Name;
						Snapshot empireSnapshot = snapshot.TakeSnapshot(name);
						if (empireSnapshot != null)
						{
							for (int i = 0; i < empireStatistics.Count; i++)
							{
								GameStatisticDefinition gameStatisticDefinition = empireStatistics[i];
								float value;
								// A statistic that yields no value is left unwritten for this
								// empire.
								if (gameStatisticDefinition.TryGetValue(this.Game, majorEmpire, out value))
								{
									Snapshot.WriteMode writeMode = Snapshot.WriteMode.Overwrite;
									empireSnapshot.Write((string)gameStatisticDefinition.Name, value, writeMode);
								}
							}
						}
					}
				}
				if (scoreDatabase != null)
				{
					StaticString tagRanked = new StaticString("Ranked");
					List<GameScoreComparer> scoreComparers = new List<GameScoreComparer>();
					foreach (Empire empire in this.Game.Empires)
					{
						MajorEmpire majorEmpire = empire as MajorEmpire;
						if (majorEmpire == null)
						{
							break;
						}
						name = (string)majorEmpire.Name;
						Snapshot empireSnapshot = snapshot.TakeSnapshot(name);
						if (empireSnapshot != null)
						{
							// A comparer exists only for empires whose snapshot was created, so
							// ranking covers just those.
							scoreComparers.Add(new GameScoreComparer(majorEmpire, empireSnapshot));
							foreach (GameScoreDefinition gameScoreDefinition in scoreDatabase)
							{
								float score = 0f;
								// The score is the weighted sum of the referenced statistics found
								// in the empire snapshot, and missing ones add nothing. Example:
								// A=10 with weight 2 and B=5 with weight 0.5 give 10*2 + 5*0.5 =
								// 22.5.
								if (gameScoreDefinition.WeighedGameStatisticReferences != null)
								{
									for (int i = 0; i < gameScoreDefinition.WeighedGameStatisticReferences.Length; i++)
									{
										name = (string)gameScoreDefinition.WeighedGameStatisticReferences[i];
										float statisticValue;
										if (empireSnapshot.TryRead(name, out statisticValue))
										{
											score += statisticValue * gameScoreDefinition.WeighedGameStatisticReferences[i].Weight;
										}
									}
								}
								Snapshot.WriteMode writeMode = Snapshot.WriteMode.Overwrite;
								empireSnapshot.Write((string)gameScoreDefinition.Name, score, writeMode);
								// The best value per score across empires is kept on the turn
								// snapshot under "Highest" plus the score name, and is rewritten
								// only when this empire's score exceeds the value read.
								float highestScore = 0f;
								name = "Highest" + (string)gameScoreDefinition.Name;
								snapshot.TryRead(name, out highestScore);
								if (score > highestScore)
								{
									highestScore = score;
									snapshot.Write(name, highestScore, Snapshot.WriteMode.Overwrite);
								}
							}
						}
					}
					if (scoreComparers.Count > 0)
					{
						foreach (GameScoreDefinition gameScoreDefinition in scoreDatabase)
						{
							if (gameScoreDefinition.Tags.Contains(tagRanked))
							{
								for (int i = 0; i < scoreComparers.Count; i++)
								{
									// Each comparer is reset with this definition's name before
									// sorting, so the sort and ranking use the Score it then
									// exposes.
									scoreComparers[i].Reset(gameScoreDefinition.Name);
								}
								// Sorts from the highest score to the lowest.
								scoreComparers.Sort((GameScoreComparer left, GameScoreComparer right) => right.Score.CompareTo(left.Score));
								for (int i = 0; i < scoreComparers.Count; i++)
								{
									// Tied scores share the rank of the first equal entry.
									// Example: scores 50, 30, 30, 10 give ranks 0, 1, 1, 3. At
									// index 2, rank steps back to 1 and stops there because 30
									// differs from 50.
									int rank = i;
									while (rank > 0)
									{
										if (scoreComparers[i].Score != scoreComparers[rank - 1].Score)
										{
											break;
										}
										rank--;
									}
									scoreComparers[i].MajorEmpire.GameScores.Set(gameScoreDefinition.Name, scoreComparers[i].Score, rank);
								}
							}
						}
					}
				}
			}
		}
	}

	/// <summary>
	/// Creates the ticket returned through the out parameter and files it under the order's ticket
	/// number, where it stays until OnTicketRaised is called with that number. A null order throws
	/// ArgumentNullException.
	/// </summary>
	public void Trace(Order order, out Ticket ticket, EventHandler<TicketRaisedEventArgs> eventHandler)
	{
		if (order == null)
		{
			throw new ArgumentNullException("order");
		}
		ticket = new Ticket(order, eventHandler);
		List<Ticket> tickets = null;
		if (!this.ticketsByOrderID.TryGetValue(order.TicketNumber, out tickets))
		{
			tickets = new List<Ticket>();
			this.ticketsByOrderID.Add(order.TicketNumber, tickets);
		}
		tickets.Add(ticket);
	}

	/// <summary>
	/// Each call runs in a fixed order: the state machine, then incoming messages, then orders.
	/// </summary>
	public virtual void Update()
	{
		this.FiniteStateMachine.Update();
		this.UpdateMessageBoxAndProcessOrders();
	}

	public virtual void UpdateMessageBoxAndProcessOrders()
	{
		IMessage message = null;
		SteamID steamIDRemote = default(SteamID);
		if (this.MessageBox != null)
		{
			// Drains every queued message in one call, handing each one and its sender to
			// ProcessMessage.
			while (this.MessageBox.TryReceiveMessage(ref message, ref steamIDRemote))
			{
				this.ProcessMessage(ref message, ref steamIDRemote);
			}
		}
		this.ProcessOrders();
	}

	/// <summary>
	/// Drains incoming messages the same way, but never advances the state machine or calls
	/// ProcessOrders.
	/// </summary>
	public virtual void UpdateSession()
	{
		IMessage message = null;
		SteamID steamIDRemote = default(SteamID);
		if (this.MessageBox != null)
		{
			while (this.MessageBox.TryReceiveMessage(ref message, ref steamIDRemote))
			{
				this.ProcessMessage(ref message, ref steamIDRemote);
			}
		}
	}

	/// <summary>
	/// Managed cleanup runs only for an explicit Dispose: it aborts and clears the state machine,
	/// unhooks the game service events and disposes the message box. Field clearing runs on either
	/// path. The session subscription is removed by Session_SessionChange, not here.
	/// </summary>
	protected virtual void Dispose(bool disposing)
	{
		if (!this.disposed)
		{
			if (!this.disposing && disposing)
			{
				this.disposing = disposing;
				this.FiniteStateMachine.Abort();
				this.FiniteStateMachine.Clear();
				if (this.GameService != null)
				{
					this.GameService.GameChange -= this.GameService_GameChange;
					this.GameService.CreateGameComplete -= this.GameService_CreateGameComplete;
				}
				if (this.MessageBox != null)
				{
					this.MessageBox.Dispose();
					this.MessageBox = null;
				}
			}
			this.ticketsByOrderID.Clear();
			this.orderProcessorInfoByType.Clear();
			this.FiniteStateMachine = null;
			this.GameService = null;
			this.MessageBox = null;
			this.Session = null;
			this.Game = null;
			this.disposed = true;
		}
	}

	/// <summary>
	/// Forwards state machine changes to StateChange listeners, keeping the original sender.
	/// </summary>
	protected virtual void FiniteStateMachine_StateChange(object sender, FiniteStateChangeEventArgs e)
	{
		if (this.StateChange != null)
		{
			this.StateChange(sender, e);
		}
	}

	/// <summary>
	/// A Set whose game is not a Game leaves Game null because of the as cast.
	/// </summary>
	protected virtual void GameService_GameChange(object sender, GameChangeEventArgs e)
	{
		switch (e.Action)
		{
		case GameChangeAction.Set:
			this.Game = (e.Game as Game);
			return;
		case GameChangeAction.Releasing:
			this.Game = null;
			return;
		default:
			return;
		}
	}

	/// <summary>
	/// Does nothing in the base class; subclasses handle each received message here.
	/// </summary>
	protected virtual void ProcessMessage(ref IMessage message, ref SteamID steamIDRemote)
	{
	}

	/// <summary>
	/// Does nothing in the base class; it is called once per Update, after messages are drained.
	/// </summary>
	protected virtual void ProcessOrders()
	{
	}

	/// <summary>
	/// Unsubscribes only on Release; any other session change is ignored.
	/// </summary>
	protected virtual void Session_SessionChange(object sender, SessionChangeEventArgs e)
	{
		SessionChangeAction action = e.Action;
		if (action != SessionChangeAction.Release)
		{
			return;
		}
		this.Session.SessionChange -= this.Session_SessionChange;
	}

	/// <summary>
	/// Sets the resolved order on every ticket filed under the number and raises each one with the
	/// response. It then removes the entry so each ticket fires once, and an unknown number is
	/// ignored.
	/// </summary>
	protected void OnTicketRaised(ulong ticketNumber, PostOrderResponse action, Order order)
	{
		List<Ticket> tickets = null;
		if (this.ticketsByOrderID.TryGetValue(ticketNumber, out tickets))
		{
			for (int i = 0; i < tickets.Count; i++)
			{
				tickets[i].Order = order;
				tickets[i].Raise(action);
			}
			this.ticketsByOrderID.Remove(ticketNumber);
		}
	}

	private void GameService_CreateGameComplete(object sender, CreateGameCompleteEventArgs e)
	{
	}
}
