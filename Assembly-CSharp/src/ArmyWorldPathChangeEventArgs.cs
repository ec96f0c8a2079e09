/*
 * Carries an army, its new path and an estimated arrival time; only the arrival time can change
 * after creation.
 */
using System;

public class ArmyWorldPathChangeEventArgs : EventArgs
{
    public ArmyWorldPathChangeEventArgs(Army army, WorldPath worldPath, double estimatedTimeOfArrival)
    {
        this.Army = army;
        this.WorldPath = worldPath;
        this.EstimatedTimeOfArrival = estimatedTimeOfArrival;
    }

    public Army Army { get; private set; }
    public double EstimatedTimeOfArrival { get; set; }
    public WorldPath WorldPath { get; private set; }
}
