/*
 * A behaviour-tree action that posts a go-and-attack order for the tree's army over several ticks,
 * then waits for that order to resolve. The first call reads the army, target and route from the
 * tree's variables, checks them and posts the order, keeping the returned ticket. Later calls only
 * poll that ticket until it is raised, then clear it so the node can run again.
 */
using System.Linq;
using System.Xml.Serialization;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Game.Orders;

public class AIBehaviorTreeNode_Action_GotoAndAttack : AIBehaviorTreeNode_Action
{
    public AIBehaviorTreeNode_Action_GotoAndAttack ()
    {
        this.TargetVarName = string.Empty;
    }

    /// <summary>
    /// Non-null only between posting an order and seeing its ticket raised; while it is set,
    /// Execute skips every check and just polls it.
    /// </summary>
    private Ticket ticket;

    [XmlAttribute]
    public string TargetVarName { get; set; }

    [XmlAttribute]
    public string PathVarName { get; set; }

    public override void Release()
    {
        base.Release();
        // Dropping the ticket makes a reused node start with fresh checks rather than report on an
        // earlier order.
        this.ticket = null;
    }

    protected override Cyrotor.Unity.AI.BehaviourTree.State Execute(AIBehaviorTree aiBehaviorTree, params object[] parameters)
    {
        if (this.ticket != null)
        {
            if (this.ticket.Raised)
            {
                // A raised ticket ends the action: failed preprocessing gives Failure with error
                // code 1, and any other response counts as Success.
                if (this.ticket.PostOrderResponse == PostOrderResponse.PreprocessHasFailed)
                {
                    this.ticket = null;
                    aiBehaviorTree.ErrorCode = 1;
                    return Cyrotor.Unity.AI.BehaviourTree.State.Failure;
                }
                this.ticket = null;
                return Cyrotor.Unity.AI.BehaviourTree.State.Success;
            }
            else
            {
                return Cyrotor.Unity.AI.BehaviourTree.State.Running;
            }
        }

        if (!aiBehaviorTree.Variables.ContainsKey("$Army"))
        {
            aiBehaviorTree.LogError("$Army not set");
            return Cyrotor.Unity.AI.BehaviourTree.State.Failure;
        }
        Army army = aiBehaviorTree.Variables["$Army"] as Army;
        if (army == null)
        {
            aiBehaviorTree.LogError("$Army not set");
            return Cyrotor.Unity.AI.BehaviourTree.State.Failure;
        }

        if (!aiBehaviorTree.Variables.ContainsKey(TargetVarName))
        {
            aiBehaviorTree.LogError("${0} not set", TargetVarName);
            return Cyrotor.Unity.AI.BehaviourTree.State.Failure;
        }
        // A missing or wrong-typed value gives null here, which fails the test below without a log
        // entry.
        IGameEntity targetEntity = aiBehaviorTree.Variables[TargetVarName] as IGameEntity;
        if (!(targetEntity is IWorldPositionable))
        {
            return Cyrotor.Unity.AI.BehaviourTree.State.Failure;
        }

        Cyrotor.Unity.Game.IGameService gameService = Services.GetService<IGameService>();
        IGameEntityRepositoryService gameEntityRepositoryService = gameService.Game.Services.GetService<IGameEntityRepositoryService>();
        // A target no longer in the repository counts as done, so the action succeeds without
        // moving.
        if (!gameEntityRepositoryService.Contains(targetEntity.GUID))
        {
            return Cyrotor.Unity.AI.BehaviourTree.State.Success;
        }

        var encounterRepositoryService = gameService.Game.Services.GetService<IEncounterRepositoryService>();
        if (encounterRepositoryService != null)
        {
            // The battle test runs only when the encounter service can be enumerated as
            // encounters; otherwise the army is treated as not in battle.
            var encounterList = encounterRepositoryService as System.Collections.Generic.IEnumerable<Encounter>;
            if (encounterList != null)
            {
                bool isInBattle = encounterList.Any(
                    encounter => encounter.IsGarrisonInEncounter(army.GUID, false)
                    );

                // An army in an encounter keeps the node Running without posting, so the order
                // waits until the battle ends.
                if (isInBattle)
                {
                    return Cyrotor.Unity.AI.BehaviourTree.State.Running;
                }
            }
        }

        GameEntityGUID targetGuid = targetEntity.GUID;

        if (!aiBehaviorTree.Variables.ContainsKey(PathVarName))
        {
            aiBehaviorTree.LogError("{0} not set", PathVarName);
            return Cyrotor.Unity.AI.BehaviourTree.State.Failure;
        }
        WorldPath path = aiBehaviorTree.Variables[PathVarName] as WorldPath;
        // A path needs at least two positions, so a one-position path fails here with error code
        // 3.
        if (path == null || path.Length < 2)
        {
            aiBehaviorTree.LogError("Path is null.");
            aiBehaviorTree.ErrorCode = 3;
            return Cyrotor.Unity.AI.BehaviourTree.State.Failure;   
        }

        if (!path.IsValid)
        {
            aiBehaviorTree.ErrorCode = 3;
            return Cyrotor.Unity.AI.BehaviourTree.State.Failure;
        }

        // The order carries only the path's destination, together with the attacker and defender
        // GUIDs.
        var order = new OrderGoToAndAttack(army.Empire.Index, army.GUID, targetGuid, path);
        aiBehaviorTree.AICommander.Empire.PlayerControllers.AI.PostOrder(order, out this.ticket, (System.EventHandler<TicketRaisedEventArgs>)null);
        // Returning Running sends the next call to the ticket check at the top.
        return Cyrotor.Unity.AI.BehaviourTree.State.Running;
    }
}
