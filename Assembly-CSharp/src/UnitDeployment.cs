/*
 * Pairs a unit GUID with the world position where that unit is deployed.
 */
using Cyrotor;

public class UnitDeployment
{
    public UnitDeployment(GameEntityGUID unitGUID, WorldPosition worldPosition)
    {
        this.UnitGUID = unitGUID;
        this.WorldPosition = worldPosition;
    }

    public GameEntityGUID UnitGUID { get; set; }
    public WorldPosition WorldPosition { get; set; }
}
