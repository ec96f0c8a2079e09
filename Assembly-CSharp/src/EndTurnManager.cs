using System;
using System.Collections;
using System.Collections.Generic;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Session;

/// <summary>
/// The end-turn service: follows the game client's states, and ends the local player's turn (the client goes from
/// Turn_Main to Turn_Finished) when the GUI, the validators that panels register, and the client state allow it.
/// </summary>
public class EndTurnManager : Manager, IEndTurnService, IEndTurnControl
{
	private readonly List<Func<bool>> canExecuteValidators = new List<Func<bool>>();

	private readonly List<Func<bool, bool>> endTurnValidators = new List<Func<bool, bool>>();

	public event EventHandler EndTurnValidated;

	public event EventHandler EndTurnRequested;

	public event EventHandler<GameClientStateChangeEventArgs> GameClientStateChange;

	public GameClientState LastGameClientState { get; private set; }

	public int Turn
	{
		get
		{
			IGameService gameService = Services.GetService<IGameService>();
			Game game = (gameService == null) ? null : (gameService.Game as Game);
			return (game == null) ? -1 : game.Turn;
		}
	}

	public override IEnumerator BindServices()
	{
		yield return base.BindServices();
		Services.AddService<IEndTurnService>(this);
	}

	public bool CanEndTurn()
	{
		if (!(this.LastGameClientState is GameClientState_Turn_Main))
		{
			return false;
		}
		for (int i = 0; i < this.canExecuteValidators.Count; i++)
		{
			if (!this.canExecuteValidators[i]())
			{
				return false;
			}
		}
		return true;
	}

	/// <summary>
	/// Moves the game client from Turn_Main to Turn_Finished.
	/// </summary>
	public bool EndTurn()
	{
		if (!(this.LastGameClientState is GameClientState_Turn_Main))
		{
			return false;
		}
		ISessionService sessionService = Services.GetService<ISessionService>();
		IGameClientLauncher gameClientLauncher = (sessionService == null) ? null : (sessionService.Session as IGameClientLauncher);
		if (gameClientLauncher == null || gameClientLauncher.GameClient == null)
		{
			return false;
		}
		gameClientLauncher.GameClient.PostStateChange(typeof(GameClientState_Turn_Finished), new object[0]);
		if (this.EndTurnValidated != null)
		{
			this.EndTurnValidated(this, EventArgs.Empty);
		}
		return true;
	}

	public void NotifyOnGameClientStateChange(GameClientState gameClientState)
	{
		this.LastGameClientState = gameClientState;
		if (this.GameClientStateChange != null)
		{
			this.GameClientStateChange(this, new GameClientStateChangeEventArgs(gameClientState));
		}
	}

	public void RegisterCanExecuteValidator(Func<bool> canExecuteValidator)
	{
		if (!this.canExecuteValidators.Contains(canExecuteValidator))
		{
			this.canExecuteValidators.Add(canExecuteValidator);
		}
	}

	public void RegisterValidator(Func<bool, bool> endTurnValidator)
	{
		if (!this.endTurnValidators.Contains(endTurnValidator))
		{
			this.endTurnValidators.Add(endTurnValidator);
		}
	}

	/// <summary>
	/// Asks to end the turn: each validator gets whether the ones before it agreed; the turn ends if all of them do.
	/// </summary>
	public bool TryToEndTurn()
	{
		if (this.EndTurnRequested != null)
		{
			this.EndTurnRequested(this, EventArgs.Empty);
		}
		if (!this.CanEndTurn())
		{
			return false;
		}
		bool validated = true;
		for (int i = 0; i < this.endTurnValidators.Count; i++)
		{
			validated = this.endTurnValidators[i](validated);
		}
		return validated && this.EndTurn();
	}

	public void UnregisterCanExecuteValidator(Func<bool> canExecuteValidator)
	{
		this.canExecuteValidators.Remove(canExecuteValidator);
	}

	public void UnregisterValidator(Func<bool, bool> endTurnValidator)
	{
		this.endTurnValidators.Remove(endTurnValidator);
	}
}
