/*
 * Lists an army's deployable unit GUIDs, its deployed units with their positions, and its
 * deployment area.
 */
using System.Collections.Generic;

using Cyrotor;

public class Actor
{
    public Actor()
    { }

    public GameEntityGUID ArmyGuid { get; set; }
    public List<GameEntityGUID> DeployableUnits { get; set; }
    public List<UnitDeployment> DeployedUnits { get; set; }
    public DeploymentArea DeploymentArea { get; set; }
}
