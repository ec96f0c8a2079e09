/*
 * Describes one army's part in a battle: its available units, default deployment, deployment area,
 * side, orientation and position, all set through public properties.
 */
using System.Collections.Generic;

using Cyrotor;
using Cyrotor.Unity.Framework;

public class BattleActor
{
    public BattleActor()
    { }

    public Army Army { get; set; }
    public List<GameEntityGUID> AvailableUnits { get; set; }
    public List<UnitDeployment> DefaultDeployedUnits { get; set; }
    public DeploymentArea DeploymentArea { get; set; }
    public int Side { get; set; }
    public WorldOrientation WorldOrientation { get; set; }
    public WorldPosition WorldPosition { get; set; }
}
