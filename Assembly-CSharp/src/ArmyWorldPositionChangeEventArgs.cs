/*
 * Carries an army, its new grid position, an estimated arrival time and whether the move is a
 * teleport, with one constructor for each combination.
 */
using System;

public class ArmyWorldPositionChangeEventArgs : EventArgs
{
    public ArmyWorldPositionChangeEventArgs(Army army, WorldPosition worldPosition)
    {
        this.Army = army;
        this.WorldPosition = worldPosition;
        this.IsATeleport = false;
    }

    public ArmyWorldPositionChangeEventArgs(Army army, WorldPosition worldPosition, double estimatedTimeOfArrival)
    {
        this.Army = army;
        this.WorldPosition = worldPosition;
        this.EstimatedTimeOfArrival = estimatedTimeOfArrival;
        this.IsATeleport = false;
    }

    /// <summary>
    /// Only this constructor can mark a teleport, and neither it nor the first one sets an arrival
    /// time, which then stays 0.
    /// </summary>
    public ArmyWorldPositionChangeEventArgs(Army army, WorldPosition worldPosition, bool shouldTeleport)
    {
        this.Army = army;
        this.WorldPosition = worldPosition;
        this.IsATeleport = shouldTeleport;
    }

    public Army Army { get; private set; }
    public bool IsATeleport { get; private set; }
    public double EstimatedTimeOfArrival { get; private set; }
    public WorldPosition WorldPosition { get; private set; }
}
