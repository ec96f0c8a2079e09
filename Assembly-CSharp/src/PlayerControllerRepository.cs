/*
 * Keeps the game's player controllers in registration order, without duplicates, and tracks the
 * active one. Changing the active controller raises ActivePlayerControllerChange. Unregistering
 * the active controller clears it through the same path, so listeners also hear of that.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Cyrotor;

/// <summary>
/// The game's player controllers by player ID, with the active one (the local player's, which the GUI posts through).
/// </summary>
public class PlayerControllerRepository : IPlayerControllerRepositoryService, IPlayerControllerRepositoryControl
{
	private readonly List<PlayerController> playerControllers = new List<PlayerController>();

	public event EventHandler<ActivePlayerControllerChangeEventArgs> ActivePlayerControllerChange;

	public PlayerController ActivePlayerController { get; private set; }

	/// <summary>
	/// The repository the game holds, made and registered in the game's services the first time.
	/// </summary>
	public static PlayerControllerRepository GetOrCreate(Game game)
	{
		// The as-cast yields null for a service of another class, and then a new repository is
		// made and added.
		PlayerControllerRepository playerControllerRepository = game.GetService<IPlayerControllerRepositoryService>() as PlayerControllerRepository;
		if (playerControllerRepository == null)
		{
			playerControllerRepository = new PlayerControllerRepository();
			game.Services.AddService<IPlayerControllerRepositoryService>(playerControllerRepository);
		}
		return playerControllerRepository;
	}

	public IEnumerator<PlayerController> GetEnumerator()
	{
		return this.playerControllers.GetEnumerator();
	}

	IEnumerator IEnumerable.GetEnumerator()
	{
		return this.playerControllers.GetEnumerator();
	}

	public PlayerController GetPlayerControllerById(StaticString id)
	{
		// Compares PlayerID with the id's string form and returns the first match, or null when
		// none matches.
		return this.playerControllers.Find((PlayerController match) => match.PlayerID == (string)id);
	}

	public void Register(PlayerController playerController)
	{
		if (playerController == null)
		{
			throw new ArgumentNullException("playerController");
		}
		// Registering the same controller twice keeps a single entry.
		if (!this.playerControllers.Contains(playerController))
		{
			this.playerControllers.Add(playerController);
		}
	}

	public void SetActivePlayerController(PlayerController playerController)
	{
		// Setting the controller that is already active raises no event.
		if (this.ActivePlayerController != playerController)
		{
			this.ActivePlayerController = playerController;
			if (this.ActivePlayerControllerChange != null)
			{
				this.ActivePlayerControllerChange(this, new ActivePlayerControllerChangeEventArgs(playerController));
			}
		}
	}

	public void Unregister(PlayerController playerController)
	{
		// Removing an unregistered controller does nothing. If the removed controller was active,
		// the event then reports null.
		this.playerControllers.Remove(playerController);
		if (this.ActivePlayerController == playerController)
		{
			this.SetActivePlayerController(null);
		}
	}
}
