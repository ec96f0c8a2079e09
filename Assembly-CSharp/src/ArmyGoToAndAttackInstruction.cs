/*
 * Moves an army toward a target and attacks it on arrival. When movement starts on the final leg,
 * a server order locks the target, unless the target is an army that is itself moving. When
 * movement stops, an attack is posted if the target can be reached from the army's position, and
 * any lock taken earlier is released. The target entity is looked up by GUID on first use and then
 * cached. Its GUID is stored in XML after the base instruction's data.
 */
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Xml;
using Cyrotor.Xml.Serialization;
using System;
using System.Linq;
using UnityEngine;

public class ArmyGoToAndAttackInstruction : ArmyGoToInstruction, IXmlSerializable
{
    /// <summary>
    /// True from the moment a lock is posted until its matching unlock is posted, so an unlock is
    /// sent only after a lock.
    /// </summary>
    private bool attackTargetLocked;
    /// <summary>
    /// Cache filled by AttackTarget; it stays null while the GUID resolves to nothing, so every
    /// access retries the lookup.
    /// </summary>
    private IGameEntityWithWorldPosition attackTarget;

    public ArmyGoToAndAttackInstruction(GameEntityGUID armyGuid, GameEntityGUID attackTargetGuid) : base(armyGuid)
    {
        this.AttackTargetGUID = attackTargetGuid;
    }

    protected ArmyGoToAndAttackInstruction()
    {
    }

    public override void ReadXml(XmlReader reader)
    {
        base.ReadXml(reader);
        // Read after the base data, in the same order WriteXml uses.
        this.AttackTargetGUID = reader.ReadElementString<ulong>("AttackTargetGuid");
    }

    public override void WriteXml(XmlWriter writer)
    {
        base.WriteXml(writer);
        writer.WriteElementString<ulong>("AttackTargetGuid", this.AttackTargetGUID);
    }

    public GameEntityGUID AttackTargetGUID { get; private set; }

    protected IGameEntityWithWorldPosition AttackTarget
    {
        get
        {
            if (this.attackTarget == null)
            {
                IGameService service = Services.GetService<IGameService>();
                IGameEntityRepositoryService gameEntityRepositoryService = service.Game.Services.GetService<IGameEntityRepositoryService>();
                IGameEntity gameEntity;
                if (gameEntityRepositoryService.TryGetValue(this.AttackTargetGUID, out gameEntity))
                {
                    this.attackTarget = gameEntity as IGameEntityWithWorldPosition;
                }
            }

            return this.attackTarget;
        }
    }

    protected override void OnStartMoving()
    {
        base.OnStartMoving();
        // Returns early unless the path has no control points or its only control point is its
        // last step, so locking happens only on that last stretch.
        if (this.WorldPath.ControlPoints.Length > 1)
        {
            return;
        }

        if (this.WorldPath.ControlPoints.Length == 1 && this.WorldPath.ControlPoints[0] != this.WorldPath.Length - 1)
        {
            return;
        }

        if (this.AttackTarget != null)
        {
            if (this.AttackTargetGUID == GameEntityGUID.Zero || this.AttackTarget.GUID == GameEntityGUID.Zero)
            {
                this.Cancel(false); 
            }

            // A defending army that is moving under its own pending go-to instruction is left
            // unlocked.
            if (this.AttackTarget is Army)
            {
                Army defender = this.AttackTarget as Army;
                DepartmentOfTransportation agency = defender.Empire.GetAgency<DepartmentOfTransportation>();
                if (agency != null)
                {
                    ArmyGoToInstruction pendingInstruction = agency.ArmiesWithPendingGoToInstructions.Find((ArmyGoToInstruction match) => match.ArmyGUID == defender.GUID);
                    if (pendingInstruction != null && pendingInstruction.IsMoving)
                    {
                        return;
                    }
                }
            }

            OrderLockTarget orderLockTarget = new OrderLockTarget(this.Empire.Index, this.ArmyGUID, this.AttackTargetGUID, true);
            this.Empire.PlayerControllers.Server.PostOrder(orderLockTarget);
            this.attackTargetLocked = true;
        }
    }

    protected override void OnStopMoving()
    {
        base.OnStopMoving();
        if (this.AttackTarget != null)
        {
            IGameService service = Services.GetService<IGameService>();
            IPathfindingService pathfindingService = service.Game.Services.GetService<IPathfindingService>();
            PathfindingContext pathfindingContext = this.Army.Context;
            pathfindingContext.Goal = this.AttackTarget.WorldPosition;
            // The cost ignores armies, cities, fog of war, points of interest and sieges. An
            // infinite cost means the target can't be reached from here, and then no attack is
            // posted.
            float transitionCost = pathfindingService.GetTransitionCost(this.Army.WorldPosition, this.AttackTarget.WorldPosition, pathfindingContext, PathfindingFlags.IgnoreArmies | PathfindingFlags.IgnoreCities | PathfindingFlags.IgnoreFogOfWar | PathfindingFlags.IgnorePOI | PathfindingFlags.IgnoreSieges, null);
            if (!float.IsInfinity(transitionCost))
            {
                OrderAttack orderAttack = new OrderAttack(this.Empire.Index, this.ArmyGUID, this.AttackTargetGUID);
                this.Empire.PlayerControllers.Server.PostOrder(orderAttack);
            }

            // The lock is released after the attack order has been posted.
            if (this.attackTargetLocked)
            {
                OrderLockTarget orderLockTarget = new OrderLockTarget(this.Empire.Index, this.ArmyGUID, this.AttackTargetGUID, false);
                this.Empire.PlayerControllers.Server.PostOrder(orderLockTarget);
                this.attackTargetLocked = false;
            }
        }
    }
}
