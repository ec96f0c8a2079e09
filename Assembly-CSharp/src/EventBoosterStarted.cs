/*
 * Carries a started booster, tagged with the receiving empire and the fixed event name.
 */
using System;
using Cyrotor;
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Game;


public class EventBoosterStarted : GameEvent
{
	public static StaticString Name = "EventBoosterStarted";

	public Booster Booster { get; private set; }

	public EventBoosterStarted(Cyrotor.Unity.Game.Empire empire, Booster booster) : base(empire, Name)
	{
		// Throwing here means Booster is never null on any instance.
		if (booster == null)
		{
			throw new ArgumentNullException("booster");
		}
		Booster = booster;
	}
}
