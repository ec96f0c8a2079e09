/*
 * Declares how a battle unit picks a target world position from the whole battle simulation's
 * state.
 */
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Localization;
using Cyrotor.Unity.Simulation;
using Cyrotor.Unity.Xml;
using Cyrotor.Utilities.Maps;
using Cyrotor.Xml;
using Cyrotor.Xml.Serialization;

public interface IBattleTargeting
{
    /// <summary>
    /// The caller supplies the random source used for any random choice.
    /// </summary>
    WorldPosition ComputeTarget(BattleSimulationUnit unit, BattleSimulation battleSimulation, Cyrotor.Utilities.Random random);
}
