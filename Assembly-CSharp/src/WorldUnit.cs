/*
 * Passes a world unit's position change to its alterations as a timed move start, then to the base
 * handler.
 */
using System;
using UnityEngine;

public class WorldUnit : BaseWorldUnit<WorldPawn>
{
    public void OnWorldPositionChange(WorldPosition worldPosition, Vector3 difference, double estimatedTimeOfArrival)
    {
        // Sent only when arrival lies in the future; the remaining time becomes the TimeSpan
        // parameter.
        if (AlterationController != null && estimatedTimeOfArrival > Game.Time)
        {
            AlterationController.NotifyEvent(Alteration.Events.AlterationUnitMove, new object[2]
            {
                Alteration_UnitMove.Action.Start,
                TimeSpan.FromSeconds(estimatedTimeOfArrival - Game.Time)
            });
        }
        base.OnWorldPositionChange(worldPosition, difference);
    }
}
