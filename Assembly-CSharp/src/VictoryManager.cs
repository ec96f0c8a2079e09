using System;
using System.Collections;
using System.Collections.Generic;
using Cyrotor;
using Cyrotor.Diagnostics;
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Simulation.Advanced;

/// <summary>
/// The game's victory management service: each turn it evaluates the VictoryCondition rows on each major empire (an
/// interpreter condition reads the empire's properties and the register Turn) and raises VictoryConditionRaised for
/// each condition newly met. On each peer it also ends the game-ending phase: the game end is dealt with once
/// EventGameEnded has been raised and no GUI is there to show it (the game-ended panel deals with it otherwise).
/// </summary>
public class VictoryManager : GameAncillary, IVictoryManagementService
{
	private readonly List<KeyValuePair<VictoryCondition, global::Empire>> raisedThisTurn = new List<KeyValuePair<VictoryCondition, global::Empire>>();

	private readonly HashSet<string> alreadyRaised = new HashSet<string>();

	private IEventService eventService;

	public event EventHandler<VictoryConditionRaisedEventArgs> VictoryConditionRaised;

	public override IEnumerator BindServices(IServiceContainer serviceContainer)
	{
		yield return base.BindServices(serviceContainer);
		serviceContainer.AddService<IVictoryManagementService>(this);
		this.eventService = Services.GetService<IEventService>();
		if (this.eventService != null)
		{
			this.eventService.EventRaise += this.EventService_EventRaise;
		}
	}

	public void CheckForVictoryConditions(int turn)
	{
		IDatabase<VictoryCondition> database = Databases.GetDatabase<VictoryCondition>(false);
		if (database == null || base.Game == null)
		{
			return;
		}
		VictoryCondition[] victoryConditions = database.GetValues();
		for (int empireIndex = 0; empireIndex < base.Game.Empires.Length; empireIndex++)
		{
			global::Empire empire = base.Game.Empires[empireIndex];
			if (!(empire is MajorEmpire))
			{
				continue;
			}
			InterpreterContext context = new InterpreterContext(empire.SimulationObject);
			context.Register("Turn", (float)turn);
			for (int index = 0; index < victoryConditions.Length; index++)
			{
				VictoryCondition victoryCondition = victoryConditions[index];
				string key = victoryCondition.Name + "#" + empire.Index;
				if (this.alreadyRaised.Contains(key) || !victoryCondition.Evaluate(context))
				{
					continue;
				}
				this.alreadyRaised.Add(key);
				this.raisedThisTurn.Add(new KeyValuePair<VictoryCondition, global::Empire>(victoryCondition, empire));
				Diagnostics.Log("[VictoryManager] Turn {0}: empire {1} meets the {2} condition '{3}'.", turn, empire.Index, victoryCondition.Category, victoryCondition.Name);
				if (this.VictoryConditionRaised != null)
				{
					this.VictoryConditionRaised(this, new VictoryConditionRaisedEventArgs(victoryCondition, empire));
				}
			}
		}
	}

	/// <summary>
	/// Forgets the conditions raised this turn (the game end they caused has been dealt with); a condition raised once
	/// for an empire is not raised again, so play goes on.
	/// </summary>
	public void DiscardAllVictoryConditionsRaisedThisTurn()
	{
		this.raisedThisTurn.Clear();
	}

	protected override void Releasing()
	{
		if (this.eventService != null)
		{
			this.eventService.EventRaise -= this.EventService_EventRaise;
			this.eventService = null;
		}
		this.raisedThisTurn.Clear();
		this.alreadyRaised.Clear();
		base.Releasing();
	}

	private void EventService_EventRaise(object sender, EventRaiseEventArgs e)
	{
		if (e.RaisedEvent is EventGameEnded && Services.GetService<IGuiService>() == null)
		{
			this.eventService.Notify(new EventDealtWithGameEndingConditions());
		}
	}
}
