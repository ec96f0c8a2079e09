/*
 * Asks the world positioning service for targets in range of the tree's "$Army". The search can be
 * limited to the empire stored under TargetEmpireVarName and to major factions only. In positive
 * mode it stores the list it finds under Output_TargetListVarName and succeeds only when that list
 * is not empty, setting code 8 otherwise. In negative mode success means the service call returned
 * false, and if it returned true the output variable is set to null with code 9. The services are
 * looked up again through the global game service on every run.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Session;
using UnityEngine;
using Cyrotor.Unity.AI.BehaviourTree;

public class AIBehaviorTreeNode_Decorator_GetTargetInRange : AIBehaviorTreeNode_Decorator
{
	public AIBehaviorTreeNode_Decorator_GetTargetInRange()
	{
		this.PositiveCheckOn = "YES";
		this.TargetMajorFactionOnly = false;
		// An empty TargetEmpireVarName means no empire filter.
		this.TargetEmpireVarName = string.Empty;
	}
    [XmlAttribute]
    public string Output_TargetListVarName { get; set; }
    [XmlAttribute]
    public string PositiveCheckOn { get; set; }
    [XmlAttribute]
    public bool TargetMajorFactionOnly { get; set; }
    [XmlAttribute]
    public string TargetEmpireVarName { get; set; }

    protected override State Execute(AIBehaviorTree aiBehaviorTree, params object[] parameters)
	{
        if (!aiBehaviorTree.Variables.ContainsKey("$Army"))
		{
            aiBehaviorTree.LogError("$Army not set", new object[] { });
            return State.Failure;
		}
        Army myArmy = aiBehaviorTree.Variables["$Army"] as Army;
        // The flag is sticky here as well: it is only ever set to true and is never reset.
        if (this.PositiveCheckOn.Equals("YES"))
        {
            this.positiveCheck = true;
        }
        // The index -1 is passed to the service when no empire variable is configured.
        int empireIndex = -1;
        if (this.TargetEmpireVarName != string.Empty)
        {
            Empire empire = aiBehaviorTree.Variables[this.TargetEmpireVarName] as Empire;
            // A missing empire or a stored value of another type gives error code 25.
            if (empire == null)
            {
                aiBehaviorTree.ErrorCode = 25;
                return State.Failure;
            }
            empireIndex = empire.Index;
        }
        IGameService service = Services.GetService<IGameService>();
        IWorldPositionningService positionSrv = service.Game.Services.GetService<IWorldPositionningService>();
        List<IWorldPositionable> targetList = new List<IWorldPositionable>();
        if (this.positiveCheck)
        {
            List<IWorldPositionable> warlords;
            // In positive mode the call's return value is ignored and only the size of the list
            // decides the result. AddRange needs the service to return a non-null list.
            positionSrv.TryGetListOfTargetInRange(myArmy, empireIndex, this.TargetMajorFactionOnly, out warlords);
            targetList.AddRange(warlords);
            if (targetList.Count != 0)
            {
                // The variable is overwritten or added, so each run replaces the list stored by
                // the previous run.
                if (aiBehaviorTree.Variables.ContainsKey(this.Output_TargetListVarName))
                {
                    aiBehaviorTree.Variables[ this.Output_TargetListVarName] = targetList;
                }
                else
                {
                    aiBehaviorTree.Variables.Add(this.Output_TargetListVarName, targetList);
                }
                return State.Success;
            }
            else
            {
                aiBehaviorTree.ErrorCode = 8;
                return State.Failure;
            }
        }
        else
        {
            // Negative mode decides on the call's bool result, not on the list size, and the out
            // argument replaces the empty list created above.
            if (!positionSrv.TryGetListOfTargetInRange(myArmy, empireIndex, this.TargetMajorFactionOnly, out targetList))
            {
                return State.Success;
            }
            else
            {
                if (aiBehaviorTree.Variables.ContainsKey(this.Output_TargetListVarName))
                {
                    // The output variable is cleared so that later nodes do not read a stale
                    // target list from an earlier run.
                    aiBehaviorTree.Variables[this.Output_TargetListVarName] = null;
                }
                else
                {
                    aiBehaviorTree.Variables.Add(this.Output_TargetListVarName, null);
                }
                aiBehaviorTree.ErrorCode = 9;
                return State.Failure;
            }
        }
	}
    // Private members -------------------------------------------------------------------------------------
    private bool positiveCheck;
}
