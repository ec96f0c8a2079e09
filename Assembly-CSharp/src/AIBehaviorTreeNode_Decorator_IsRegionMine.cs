/*
 * Decides whether the region under a world position is colonised by the commander's own empire,
 * and succeeds or fails on that answer. The position comes from a named behaviour-tree variable.
 * Its cell in the regions grid map gives a short region index. That index picks the region from
 * the world's region list for the atlas helper's colonisation test.
 */
using Cyrotor.Unity.AI.BehaviourTree;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Utilities.Maps;
using System;
using Cyrotor;
using Cyrotor.Unity.Gui;
using System.Xml.Serialization;
using UnityEngine;

public class AIBehaviorTreeNode_Decorator_IsRegionMine : AIBehaviorTreeNode_Decorator
{
    // Methods
    public AIBehaviorTreeNode_Decorator_IsRegionMine()
    {
        PositiveCheckOn = "YES";
    }

    // Properties
    [XmlAttribute]
    public string PositiveCheckOn
    {
        get;
        set;
    }
    [XmlAttribute]
    public string PositionVarName
    {
        get;
        set;
    }

    /// <summary>
    /// This is set only when PositiveCheckOn is exactly "YES" (case-sensitive), and it is never
    /// reset to false. Otherwise it keeps its default of false, and the test is inverted.
    /// </summary>
    bool positiveCheck;

    // Methods
    protected override State Execute(AIBehaviorTree aiBehaviorTree, params object[] parameters)
    {
        if (!aiBehaviorTree.Variables.ContainsKey(PositionVarName))
        {
            // A missing variable logs an error but leaves ErrorCode unchanged.
            aiBehaviorTree.LogError("${0} not set", new object[] { PositionVarName });
            return State.Failure;
        }
        WorldPosition position = (WorldPosition)aiBehaviorTree.Variables[PositionVarName];
        // This check means the grid lookup below, which throws on an invalid position, is never
        // reached with one. Failure here sets code 2.
        if (!position.IsValid)
        {
            aiBehaviorTree.ErrorCode = 2;
            return State.Failure;
        }
        IGameService service = Services.GetService<IGameService>();
        Game game = service.Game as Game;
        GridMap<short> map = game.World.Atlas.GetMap(WorldAtlas.Maps.Regions) as GridMap<short>;
        short regionIndex = map.GetValue(position);
        IWorldAtlasAIHelper worldAtlasAIHelper = AIScheduler.Services.GetService<IWorldAtlasAIHelper>();

        if (PositiveCheckOn.Equals("YES"))
            positiveCheck = true;

        if (positiveCheck)
        {
            if (worldAtlasAIHelper.IsRegionColonized(aiBehaviorTree.AICommander.Empire, game.World.Regions[regionIndex]))
            {
                return State.Success;
            }
            // Codes 6 and 7 tell which way the test failed: 6 means a wanted colonised region is
            // not colonised, and 7 means an unwanted one is.
            aiBehaviorTree.ErrorCode = 6;
            return State.Failure;
        }
        else
        {
            if (!worldAtlasAIHelper.IsRegionColonized(aiBehaviorTree.AICommander.Empire, game.World.Regions[regionIndex]))
            {
                return State.Success;
            }
            aiBehaviorTree.ErrorCode = 7;
            return State.Failure;
        }
    }
}
