/*
 * The server's side of an encounter: its contenders, the order that created it, the player controller
 * it posts through, and the state machine of the BattleEncounterState_* states, updated by the game
 * server's main turn state in this order: Setup_WaitForContendersAcknowledge, Deployment,
 * Deployment_WaitingForContenders, Countdown, Battle, Report, Terminate.
 */
using System;
using System.Collections.Generic;

using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;

/// <summary>
/// An encounter that the game server holds in its battle encounter repository and updates in the main
/// turn state.
/// </summary>
public class BattleEncounter
{
	/// <summary>
	/// Set by the encounters that place the defender themselves (city assaults).
	/// </summary>
	protected bool forceDefenderPosition;

	private readonly FiniteStateMachine finiteStateMachine = new FiniteStateMachine();

	public BattleEncounter(GameEntityGUID encounterGUID)
	{
		this.EncounterGUID = encounterGUID;
		this.BattleContenders = new List<BattleContender>();
		this.finiteStateMachine.RegisterInitialState(new BattleEncounterState_Setup_WaitForContendersAcknowledge(this));
		this.finiteStateMachine.RegisterState(new BattleEncounterState_Deployment(this));
		this.finiteStateMachine.RegisterState(new BattleEncounterState_Deployment_WaitingForContenders(this));
		this.finiteStateMachine.RegisterState(new BattleEncounterState_Countdown(this));
		this.finiteStateMachine.RegisterState(new BattleEncounterState_Battle(this));
		this.finiteStateMachine.RegisterState(new BattleEncounterState_Report(this));
		this.finiteStateMachine.RegisterState(new BattleEncounterState_Terminate(this));

		// The first state begins on the first Update, once the creator has set the order and the
		// player controller.
		this.finiteStateMachine.PostStateChange(this.finiteStateMachine.InitialStateType);
	}

	public List<BattleContender> BattleContenders { get; private set; }

	/// <summary>
	/// The state the encounter is in (a battle's commands go to BattleEncounterState_Battle).
	/// </summary>
	public FiniteState CurrentState
	{
		get
		{
			return this.finiteStateMachine.CurrentState;
		}
	}

	public GameEntityGUID EncounterGUID { get; private set; }

	public OrderCreateEncounter OrderCreateEncounter { get; set; }

	public PlayerController PlayerController { get; set; }

	public virtual bool IsGarrisonInEncounter(GameEntityGUID guid)
	{
		return this.BattleContenders.Exists(match => match.GUID == guid);
	}

	public void PostStateChange(Type type, params object[] parameters)
	{
		this.finiteStateMachine.PostStateChange(type, parameters);
	}

	/// <summary>
	/// Sets every contender to the state and tells the clients, one order a contender.
	/// </summary>
	public void SetContendersState(ContenderState contenderState)
	{
		for (int index = 0; index < this.BattleContenders.Count; index++)
		{
			this.SetContenderState(this.BattleContenders[index], contenderState);
		}
	}

	public void SetDeploymentFinished(GameEntityGUID contenderGUID)
	{
		BattleContender contender = this.BattleContenders.Find(match => match.GUID == contenderGUID);
		if (contender != null)
		{
			this.SetContenderState(contender, ContenderState.ReadyForBattle_DeploymentFinished);
		}
	}

	public void Update()
	{
		this.finiteStateMachine.Update();
	}

	private void SetContenderState(BattleContender contender, ContenderState contenderState)
	{
		contender.ContenderState = contenderState;
		if (this.PlayerController != null)
		{
			this.PlayerController.PostOrder(new OrderChangeContenderState(this.EncounterGUID, contender.GUID, contenderState));
		}
	}
}
