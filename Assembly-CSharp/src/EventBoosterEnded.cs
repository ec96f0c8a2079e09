/*
 * A game event telling an empire that one of its boosters has ended.
 */
using System;
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Game;

public class EventBoosterEnded : GameEvent
{
    public static Cyrotor.StaticString Name = "EventBoosterEnded";

    public EventBoosterEnded(Cyrotor.Unity.Game.Empire empire, Booster booster)
        : base(empire, Name)
    {
        // This check guarantees that Booster is never null for anyone reading the event.
        if (booster == null)
        {
            throw new ArgumentNullException("booster");
        }

        this.Booster = booster;
    }

    public Booster Booster {get; private set; }
}
