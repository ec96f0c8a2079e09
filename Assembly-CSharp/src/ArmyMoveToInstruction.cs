/*
 * Plain data for one move: start, end, intermediate positions and estimated arrival time.
 */
using Cyrotor;

public class ArmyMoveToInstruction
{
    public ArmyMoveToInstruction()
    {
    }

    public double EstimatedTimeOfArrival { get; set; }

    public WorldPosition From { get; set; }

    public WorldPosition To { get; set; }

    public WorldPosition[] IntermediatesPositions { get; set; }
}
