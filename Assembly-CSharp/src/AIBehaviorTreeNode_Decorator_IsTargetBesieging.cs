/*
 * Checks whether an army held in a behaviour-tree variable is besieging, and optionally whether it
 * is besieging one city held in another variable. Besieging is read from a status tag on the
 * army's simulation object. The city test also uses the city's record of its besieging empire and
 * requires the army to stand on one of the city's districts. Any PositiveCheckOn other than "YES"
 * inverts the test, and the inverted form ignores the city.
 */
using Cyrotor.Unity.AI.BehaviourTree;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using System;
using Cyrotor;
using Cyrotor.Unity.Gui;
using System.Linq;
using System.Xml.Serialization;
using UnityEngine;

public class AIBehaviorTreeNode_Decorator_IsTargetBesieging : AIBehaviorTreeNode_Decorator
{
    // Methods
    public AIBehaviorTreeNode_Decorator_IsTargetBesieging()
    {
        PositiveCheckOn = "YES";
    }

    // Properties
    [XmlAttribute]
    public string TargetVarName
    {
        get;
        set;
    }
    [XmlAttribute]
    public string TargetCityVarName
    {
        get;
        set;
    }
    [XmlAttribute]
    public string PositiveCheckOn
    {
        get;
        set;
    }

    /// <summary>
    /// This is set only to true and never reset, so it keeps true after any run that saw "YES".
    /// </summary>
    bool positiveCheck;

    // Methods
    protected override State Execute(AIBehaviorTree aiBehaviorTree, params object[] parameters)
    {
        // The as cast turns a value of another type into null, so a non-army, a null value and a
        // missing key all fail with code 10.
        Army ennemyForce = aiBehaviorTree.Variables.ContainsKey(TargetVarName) ? aiBehaviorTree.Variables[TargetVarName] as Army : null;
        if (ennemyForce == null)
        {
            aiBehaviorTree.ErrorCode = 10;
            return State.Failure;
        }

        if (PositiveCheckOn.Equals("YES"))
            positiveCheck = true;

        City city = null;
        if (!string.IsNullOrEmpty(TargetCityVarName))
        {
            IGameEntity gameEntity = aiBehaviorTree.Variables[TargetCityVarName] as IGameEntity;
            // A null value also fails this type test. This path logs an error but sets no
            // ErrorCode.
            if (!(gameEntity is City))
            {
                aiBehaviorTree.LogError("${0} is not a city", new object[] { TargetCityVarName });
                return State.Failure;
            }
            city = gameEntity as City;
            IGameService gameService = Services.GetService<IGameService>();
            IGameEntityRepositoryService gameEntityRepositoryService = gameService.Game.Services.GetService<IGameEntityRepositoryService>();
            // A City object held in the variable may no longer be registered in the repository,
            // and that case fails with code 10.
            if (!gameEntityRepositoryService.Contains(city.GUID))
            {
                aiBehaviorTree.LogError("${0} doesn't exists", new object[] { TargetCityVarName });
                aiBehaviorTree.ErrorCode = 10;
                return State.Failure;
            }
        }

       
        bool doesArmyBesieging = ennemyForce.SimulationObject.Tags.Contains(DepartmentOfTheInterior.ArmyStatusBesiegerDescriptorName);

        if (positiveCheck)
        {
            if (doesArmyBesieging)
            {
                if (city != null)
                {
                    // All three conditions must hold: the city records a besieging empire, its
                    // index matches the army's empire, and the army stands exactly on a district's
                    // position. For example, an army of empire 3 next to a district, but not on
                    // one, fails.
                    if (city.BesiegingEmpire != null
                        && city.BesiegingEmpireIndex == ennemyForce.Empire.Index
                        && city.Districts.Any(delegate(District district)
                        {
                            return district.WorldPosition == ennemyForce.WorldPosition;
                        })
                        )
                        return State.Success;
                    
                    else
                    {
                        aiBehaviorTree.LogError("{0} is not besieging {1}", new object[] { TargetVarName, TargetCityVarName });
                        aiBehaviorTree.ErrorCode = 18;
                        return State.Failure;
                    }

                }
                return State.Success;
            }
            // Code 18 covers both an army that is not besieging at all and one besieging a
            // different city.
            aiBehaviorTree.ErrorCode = 18;
            return State.Failure;
        }
        else
        {
            if (!doesArmyBesieging)
            {
                return State.Success;
            }
            aiBehaviorTree.ErrorCode = 19;
            return State.Failure;
        }

    }
}
