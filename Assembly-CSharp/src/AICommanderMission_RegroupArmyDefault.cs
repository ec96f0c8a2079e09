/*
 * Gathers the units named in an army request into one army for an AI regroup commander.
 * SetParameters sorts the requested unit GUIDs by the garrison that holds them and sets aside the
 * first hero it finds. TryGetArmyData picks a seed garrison and either adopts an army whose units
 * are all listed, or posts an order that splits the listed units into a new army; the ticket
 * callback then records that army. TryComputeArmyMissionParameter sends the army to the nearest
 * remaining garrison, and Running calls TransferUnits once the army is in reach; the transfer
 * callback removes that garrison's entry and restarts initialization. When unitsByGarrison is
 * empty the mission succeeds, and Success hands the army and the hero to the request message on
 * the blackboard.
 */
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Game.Orders;
using Cyrotor.Unity.Simulation;
using Cyrotor.Xml;
using Cyrotor.Xml.Serialization;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class AICommanderMission_RegroupArmyDefault : AICommanderMission
{
    /// <summary>
    /// Number of new-army orders posted by TryGetArmyData whose tickets have not yet been raised.
    /// No further order is posted while it is non-zero.
    /// </summary>
    private int waitingArmies;

    private IWorldPositionningService worldPositionningService;

    private IGameEntityRepositoryService gameEntityRepositoryService;

    /// <summary>
    /// Garrison the army is currently heading to. It is saved and restored by GUID and cast to
    /// IWorldPositionable wherever its position is needed.
    /// </summary>
    private IGarrison currentTarget;

    /// <summary>
    /// Ticket of the unit transfer posted by TransferUnits. Pending returns early while it is
    /// non-null.
    /// </summary>
    private Ticket currentTicket;

    /// <summary>
    /// Units still to be collected, keyed by the garrison that held them when listed. An entry is
    /// removed once its units are adopted or transferred, so an empty dictionary means nothing is
    /// left to collect.
    /// </summary>
    private Dictionary<IGarrison, List<GameEntityGUID>> unitsByGarrison = new Dictionary<IGarrison, List<GameEntityGUID>>();

    /// <summary>
    /// First hero found among the requested units. It is kept out of unitsByGarrison and only
    /// assigned to the finished army in Success.
    /// </summary>
    private GameEntityGUID heroGUID = GameEntityGUID.Zero;

    private AICommander_RegroupArmy CommanderRegroupArmy
    {
        get
        {
            return Commander as AICommander_RegroupArmy;
        }
    }

    /// <summary>
    /// Resolves the world and entity services from the running game, so a mission can only be built
    /// while a game is loaded.
    /// </summary>
    public AICommanderMission_RegroupArmyDefault()
    {
        IGameService service = Services.GetService<IGameService>();
        this.worldPositionningService = service.Game.Services.GetService<IWorldPositionningService>();
        this.gameEntityRepositoryService = service.Game.Services.GetService<IGameEntityRepositoryService>();
    }

    /// <summary>
    /// Reads fields in the same order WriteXml writes them: the target attribute, then the base
    /// data, then the UnitsByGarrisons element with its Count attribute.
    /// </summary>
    public override void ReadXml(XmlReader reader)
    {
        IGameEntity gameEntity;
        // A missing target is written as GameEntityGUID.Zero, which fails IsValid and leaves
        // currentTarget null.
        GameEntityGUID currentTargetGuid = (GameEntityGUID)reader.GetAttribute<ulong>("CurrentTargetGUID");
        if (currentTargetGuid.IsValid && this.gameEntityRepositoryService.TryGetValue(currentTargetGuid, out gameEntity) && gameEntity is IGarrison)
        {
            this.currentTarget = (gameEntity as IGarrison);
        }
        base.ReadXml(reader);
        // After base.ReadXml the reader sits on the UnitsByGarrisons element, so this Count is
        // that element's entry count.
        int garrisonCount = reader.GetAttribute<int>("Count");
        if (garrisonCount > 0)
        {
            reader.ReadStartElement("UnitsByGarrisons");
            for (int i = 0; i < garrisonCount; i++)
            {
                GameEntityGUID garrisonGuid = (GameEntityGUID)reader.GetAttribute<ulong>("GarrisonGuid");
                int unitCount = reader.GetAttribute<int>("Count");
                // An entry is rebuilt only when its garrison still resolves to an IGarrison and it
                // lists at least one unit; otherwise the entry is skipped as a whole.
                if (garrisonGuid.IsValid && unitCount > 0 && this.gameEntityRepositoryService.TryGetValue(garrisonGuid, out gameEntity) && gameEntity is IGarrison)
                {
                    reader.ReadStartElement("Units");
                    List<GameEntityGUID> unitGuids = new List<GameEntityGUID>();
                    for (int j = 0; j < unitCount; j++)
                    {
                        GameEntityGUID unitGuid = (GameEntityGUID)reader.ReadElementString<ulong>("UnitGuid");
                        unitGuids.Add(unitGuid);
                        // Puts tag 3 back on each restored unit, as SetParameters does, so Release
                        // later resets the same units to 0.
                        base.aiDataRepository.GetAIData<AIData_Unit>(unitGuid).Tag = 3u;
                    }
                    this.unitsByGarrison.Add(gameEntity as IGarrison, unitGuids);
                    reader.ReadEndElement();
                }
                else
                {
                    // Skip discards the whole Units element and its children, which keeps the
                    // reader aligned on the next entry.
                    reader.Skip();
                }
            }
            reader.ReadEndElement();
        }
        else
        {
            // With a count of zero, the empty wrapper element is skipped so the reader moves past
            // it.
            reader.Skip();
        }
    }

    public override void WriteXml(XmlWriter writer)
    {
        // Zero stands for no target, matching the IsValid check in ReadXml.
        GameEntityGUID currentTargetGuid = GameEntityGUID.Zero;
        if (this.currentTarget != null)
        {
            currentTargetGuid = this.currentTarget.GUID;
        }
        writer.WriteAttributeString<ulong>("CurrentTargetGUID", (ulong)currentTargetGuid);
        base.WriteXml(writer);
        // Count is written as an attribute on the wrapper so ReadXml can read it before stepping
        // into the entries.
        writer.WriteStartElement("UnitsByGarrisons");
        writer.WriteAttributeString<int>("Count", this.unitsByGarrison.Count);
        foreach (KeyValuePair<IGarrison, List<GameEntityGUID>> garrisonUnits in this.unitsByGarrison)
        {
            writer.WriteStartElement("Units");
            writer.WriteAttributeString<ulong>("GarrisonGuid", (ulong)garrisonUnits.Key.GUID);
            writer.WriteAttributeString<int>("Count", garrisonUnits.Value.Count);
            for (int i = 0; i < garrisonUnits.Value.Count; i++)
            {
                writer.WriteElementString<ulong>("UnitGuid", (ulong)garrisonUnits.Value[i]);
            }
            writer.WriteEndElement();
        }
        writer.WriteEndElement();
    }

    /// <summary>
    /// Builds unitsByGarrison from the commander's unit list. Invalid GUIDs and units without AI
    /// data are ignored. For example, if units a and b sit in army X and c is the hero of city Y,
    /// the result is {X: [a, b]} with heroGUID = c.
    /// </summary>
    public override void SetParameters(AICommanderMissionDefinition missionDefinition, params object[] parameters)
    {
        base.SetParameters(missionDefinition, parameters);
        for (int i = 0; i < this.CommanderRegroupArmy.Units.Length; i++)
        {
            AIData_Unit aIData_Unit;
            if (this.CommanderRegroupArmy.Units[i].IsValid && base.aiDataRepository.TryGetAIData<AIData_Unit>(this.CommanderRegroupArmy.Units[i], out aIData_Unit))
            {
                Unit unit = aIData_Unit.Unit;
                if (unit != null && unit.Garrison.Hero == unit)
                {
                    // Only the first hero is kept; any later heroes in the list are neither
                    // grouped nor tagged.
                    if (this.heroGUID == GameEntityGUID.Zero)
                    {
                        this.heroGUID = this.CommanderRegroupArmy.Units[i];
                    }
                }
                else
                {
                    // The first time a garrison is seen, any commander mission running on its army
                    // is interrupted and the army is tagged 3, before the unit is added.
                    if (!this.unitsByGarrison.ContainsKey(aIData_Unit.Unit.Garrison))
                    {
                        this.unitsByGarrison.Add(aIData_Unit.Unit.Garrison, new List<GameEntityGUID>());
                        AIData_Army aIData_Army;
                        if (base.aiDataRepository.TryGetAIData<AIData_Army>(aIData_Unit.Unit.Garrison.GUID, out aIData_Army))
                        {
                            if (aIData_Army.CommanderMission != null)
                            {
                                aIData_Army.CommanderMission.Interrupt();
                            }
                            aIData_Army.Tag = 3u;
                        }
                    }
                    this.unitsByGarrison[aIData_Unit.Unit.Garrison].Add(this.CommanderRegroupArmy.Units[i]);
                    aIData_Unit.Tag = 3u;
                }
            }
        }
    }

    /// <summary>
    /// Resets to 0 the tags SetParameters and ReadXml set: every unit still listed and the army
    /// data of every key garrison. It then clears the dictionary and drops the service references
    /// before the base release.
    /// </summary>
    public override void Release()
    {
        foreach (KeyValuePair<IGarrison, List<GameEntityGUID>> garrisonUnits in this.unitsByGarrison)
        {
            for (int i = 0; i < garrisonUnits.Value.Count; i++)
            {
                AIData_Unit aIData_Unit;
                if (base.aiDataRepository.TryGetAIData<AIData_Unit>(garrisonUnits.Value[i], out aIData_Unit))
                {
                    aIData_Unit.Tag = 0u;
                }
            }
            AIData_Army aIData_Army;
            if (base.aiDataRepository.TryGetAIData<AIData_Army>(garrisonUnits.Key.GUID, out aIData_Army))
            {
                aIData_Army.Tag = 0u;
            }
        }
        this.unitsByGarrison.Clear();
        this.gameEntityRepositoryService = null;
        this.worldPositionningService = null;
        base.Release();
    }

    /// <summary>
    /// Releases the army the mission holds: unassigns this mission, forgets the GUID, stops ticking
    /// and clears the army's tag. It then sets the request message back to Pending.
    /// </summary>
    protected override void Fail()
    {
        base.Fail();
        if (this.AIDataArmyGUID != GameEntityGUID.Zero)
        {
            AIData_Army aIData = base.aiDataRepository.GetAIData<AIData_Army>(this.AIDataArmyGUID);
            aIData.UnassignCommanderMisison();
            this.AIDataArmyGUID = GameEntityGUID.Zero;
            base.State = TickableState.NoTick;
            aIData.Tag = 0u;
        }
        RequestArmyMessage requestArmyMessage = base.Commander.AIPlayer.Blackboard.GetMessage(this.CommanderRegroupArmy.RequestArmyMessageID) as RequestArmyMessage;
        if (requestArmyMessage != null)
        {
            requestArmyMessage.ExecutionState = RequestUnitListMessage.RequestUnitListState.Pending;
        }
    }

    /// <summary>
    /// Does work only when no army is held and no new-army order is in flight. It returns true only
    /// once AIDataArmyGUID is set, either here by adopting an army or earlier by the ticket
    /// callback.
    /// </summary>
    protected override bool TryGetArmyData()
    {
        if (this.AIDataArmyGUID == GameEntityGUID.Zero && this.waitingArmies == 0)
        {
            RequestArmyMessage requestArmyMessage = base.Commander.AIPlayer.Blackboard.GetMessage(this.CommanderRegroupArmy.RequestArmyMessageID) as RequestArmyMessage;
            if (requestArmyMessage != null)
            {
                // The request is marked Regrouping before any garrison is examined.
                requestArmyMessage.ExecutionState = RequestUnitListMessage.RequestUnitListState.Regrouping;
            }
            IGarrison garrison = null;
            int largestUnitCount = 0;
            foreach (KeyValuePair<IGarrison, List<GameEntityGUID>> garrisonUnits in this.unitsByGarrison)
            {
                // Prunes each list of units that no longer exist or have left that garrison. The
                // i-- keeps the index on the element that moved into the removed slot.
                for (int i = 0; i < garrisonUnits.Value.Count; i++)
                {
                    IGameEntity gameEntity;
                    Unit unit;
                    if (this.gameEntityRepositoryService.TryGetValue(garrisonUnits.Value[i], out gameEntity) && gameEntity is Unit)
                    {
                        unit = (gameEntity as Unit);
                        if (unit.Garrison == garrisonUnits.Key)
                        {
                            continue;
                        }
                    }
                    garrisonUnits.Value.RemoveAt(i);
                    i--;
                }
                // Picks the garrison with the most listed units, but a garrison that is not
                // IWorldPositionable replaces the pick whenever it is reached. With {A:2, B:5,
                // C:3}, A is picked at 2, B replaces it at 5, and C stays out because 3 < 5. If
                // every list was pruned to empty, 0 < 0 never holds, so the pick stays null and
                // the mission fails.
                if (largestUnitCount < garrisonUnits.Value.Count || !(garrisonUnits.Key is IWorldPositionable))
                {
                    largestUnitCount = garrisonUnits.Value.Count;
                    garrison = garrisonUnits.Key;
                }
            }
            if (garrison == null)
            {
                base.Completion = AICommanderMission.AICommanderMissionCompletion.Fail;
                return false;
            }
            WorldPosition tile = WorldPosition.Invalid;
            if (garrison is Army)
            {
                // Any mission other than the default one is interrupted on the seed army.
                AIData_Army aIData = base.aiDataRepository.GetAIData<AIData_Army>(garrison.GUID);
                if (aIData.CommanderMission != null && !(aIData.CommanderMission is AICommanderMission_DefaultMission))
                {
                    aIData.CommanderMission.Interrupt();
                }
                // If the army has units that are not listed, only the listed ones are split off. A
                // spawn tile is sought among its six neighbours, in orientation order 0 to 5.
                if (aIData.Army.StandardUnits.Count != this.unitsByGarrison[garrison].Count)
                {
                    aIData.Tag = 3u;
                    for (int j = 0; j < 6; j++)
                    {
                        tile = this.worldPositionningService.GetNeighbourTile(aIData.Army.WorldPosition, (WorldOrientation)j, 1);
                        if (tile.IsValid && DepartmentOfDefense.CheckWhetherTargetPositionIsValidForUseAsArmySpawnLocation(tile, PathfindingMovementCapacity.Ground))
                        {
                            break;
                        }
                    }
                }
                else
                {
                    // The army holds exactly the listed units, so it is adopted whole: this
                    // mission takes it over and its entry is removed, since nothing is left to
                    // transfer from it.
                    this.AIDataArmyGUID = garrison.GUID;
                    if (aIData.CommanderMission != null)
                    {
                        aIData.CommanderMission.Interrupt();
                    }
                    aIData.AssignCommanderMission(this);
                    this.unitsByGarrison.Remove(garrison);
                    aIData.Tag = 3u;
                }
            }
            else if (garrison is MinorEmpireGarrison)
            {
                // The search uses the six neighbours of the garrison's own village, starting at a
                // random orientation and rotating one step per try.
                WorldPosition worldPosition = ((Village)garrison).WorldPosition;
                WorldOrientation worldOrientation = (WorldOrientation)UnityEngine.Random.Range(0, 6);
                for (int k = 0; k < 6; k++)
                {
                    tile = this.worldPositionningService.GetNeighbourTile(worldPosition, worldOrientation, 1);
                    if (tile.IsValid && DepartmentOfDefense.CheckWhetherTargetPositionIsValidForUseAsArmySpawnLocation(tile, PathfindingMovementCapacity.Ground))
                    {
                        break;
                    }
                    worldOrientation = worldOrientation.Rotate(1);
                }
            }
            else if (garrison is City)
            {
                // Searches the city's districts ring by ring by distance from the city centre (0,
                // 1, 2, ...) and takes the first district tile that can hold a spawned army. ringIsEmpty
                // stays true when a ring has no district at all, which ends the search. For
                // example, with districts at distances 0, 2 and 3 and an unusable centre, ring 1
                // is empty, so the search stops there with no tile.
                City city = garrison as City;
                bool searching = true;
                bool ringIsEmpty = false;
                int ringDistance = 0;
                while (searching && !ringIsEmpty)
                {
                    ringIsEmpty = true;
                    for (int l = 0; l < city.Districts.Count; l++)
                    {
                        if (this.worldPositionningService.GetDistance(city.WorldPosition, city.Districts[l].WorldPosition) == ringDistance)
                        {
                            ringIsEmpty = false;
                            if (DepartmentOfDefense.CheckWhetherTargetPositionIsValidForUseAsArmySpawnLocation(city.Districts[l].WorldPosition, PathfindingMovementCapacity.Ground))
                            {
                                tile = city.Districts[l].WorldPosition;
                                searching = false;
                                ringIsEmpty = false;
                                break;
                            }
                        }
                    }
                    ringDistance++;
                }
            }
            else if (garrison is IWorldPositionable)
            {
                // Any other positioned garrison is searched over its six neighbours from a random
                // start orientation, as for minor empires.
                WorldPosition garrisonPosition = (garrison as IWorldPositionable).WorldPosition;
                WorldOrientation orientation = (WorldOrientation)UnityEngine.Random.Range(0, 6);
                for (int m = 0; m < 6; m++)
                {
                    tile = this.worldPositionningService.GetNeighbourTile(garrisonPosition, orientation, 1);
                    if (tile.IsValid && DepartmentOfDefense.CheckWhetherTargetPositionIsValidForUseAsArmySpawnLocation(tile, PathfindingMovementCapacity.Ground))
                    {
                        break;
                    }
                    orientation = orientation.Rotate(1);
                }
            }
            if (tile.IsValid)
            {
                Ticket ticket;
                // Moves the listed units out of the garrison into a new army on the chosen tile.
                // The callback adopts that army, and waitingArmies blocks another order until the
                // callback runs.
                OrderTransferGarrisonToNewArmy orderTransferGarrisonToNewArmy = new OrderTransferGarrisonToNewArmy(base.Commander.Empire.Index, garrison.GUID, this.unitsByGarrison[garrison].ToArray(), tile, "Regroup", false);
                base.Commander.Empire.PlayerControllers.Server.PostOrder(orderTransferGarrisonToNewArmy, out ticket, new EventHandler<TicketRaisedEventArgs>(this.OrderTransferUnitToNewArmyTicketRaised));
                this.waitingArmies++;
            }
        }
        return this.AIDataArmyGUID != GameEntityGUID.Zero;
    }

    /// <summary>
    /// Needs an army. When no garrison remains to visit, the mission is complete. Otherwise it
    /// creates a RegroupArmyAt army mission toward the nearest remaining garrison's position.
    /// </summary>
    protected override bool TryComputeArmyMissionParameter()
    {
        if (this.AIDataArmyGUID != GameEntityGUID.Zero)
        {
            this.currentTarget = this.GetClosestGarrison();
            if (this.currentTarget == null)
            {
                base.Completion = AICommanderMission.AICommanderMissionCompletion.Success;
                return false;
            }
            List<object> missionParameters = new List<object>();
            missionParameters.Add((this.currentTarget as IWorldPositionable).WorldPosition);
            if (base.TryCreateArmyMission(this.AIDataArmyGUID, "RegroupArmyAt", missionParameters))
            {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Drives the army mission and decides when to merge. While the army mission is running it is
    /// ticked. When it ends in success or failure within distance 1 of the target (the same tile or
    /// a neighbouring one), TransferUnits is called.
    /// </summary>
    protected override void Running()
    {
        base.Running();
        if (this.AIDataArmyGUID == GameEntityGUID.Zero)
        {
            base.Completion = AICommanderMission.AICommanderMissionCompletion.Interrupted;
            return;
        }
        AIData_Army aIData = base.aiDataRepository.GetAIData<AIData_Army>(this.AIDataArmyGUID);
        if (aIData.ArmyMission == null)
        {
            // Initializing makes the base class compute the mission parameters and create an army
            // mission again.
            base.Completion = AICommanderMission.AICommanderMissionCompletion.Initializing;
            return;
        }
        AIArmyMission.AIArmyMissionCompletion completion = aIData.ArmyMission.Completion;
        if (completion != AIArmyMission.AIArmyMissionCompletion.Running)
        {
            if (completion == AIArmyMission.AIArmyMissionCompletion.Fail)
            {
                if (this.worldPositionningService.GetDistance((this.currentTarget as IWorldPositionable).WorldPosition, aIData.Army.WorldPosition) <= 1)
                {
                    this.TransferUnits();
                }
                else
                {
                    AIArmyMission.AIArmyMissionErrorCode errorCode = aIData.ArmyMission.ErrorCode;
                    // These errors park the mission: the army mission is reset, ticking stops, and
                    // the request shows RegroupingPending while the completion stays Running.
                    if (errorCode == AIArmyMission.AIArmyMissionErrorCode.DestinationNotReached || errorCode == AIArmyMission.AIArmyMissionErrorCode.NoMovementPoint || errorCode == AIArmyMission.AIArmyMissionErrorCode.NoSavingPosition)
                    {
                        aIData.ResetArmyMission();
                        base.State = TickableState.NoTick;
                        RequestArmyMessage requestArmyMessage = base.Commander.AIPlayer.Blackboard.GetMessage(this.CommanderRegroupArmy.RequestArmyMessageID) as RequestArmyMessage;
                        if (requestArmyMessage != null)
                        {
                            requestArmyMessage.ExecutionState = RequestUnitListMessage.RequestUnitListState.RegroupingPending;
                        }
                        base.Completion = AICommanderMission.AICommanderMissionCompletion.Running;
                    }
                    else
                    {
                        // A missing path stops ticking before reinitializing, while OrderGoToFail
                        // or EnemyOnPath reinitializes with optional ticking. Any other error
                        // fails the mission.
                        if (errorCode == AIArmyMission.AIArmyMissionErrorCode.PathNotFound)
                        {
                            base.Completion = AICommanderMission.AICommanderMissionCompletion.Initializing;
                            base.State = TickableState.NoTick;
                            aIData.ResetArmyMission();
                        }
                        else if (errorCode == AIArmyMission.AIArmyMissionErrorCode.OrderGoToFail || errorCode == AIArmyMission.AIArmyMissionErrorCode.EnemyOnPath)
                        {
                            base.Completion = AICommanderMission.AICommanderMissionCompletion.Initializing;
                            aIData.ResetArmyMission();
                            base.State = TickableState.Optional;
                        }
                        else
                        {
                            base.Completion = AICommanderMission.AICommanderMissionCompletion.Fail;
                        }
                    }
                }
            }
            else if (completion == AIArmyMission.AIArmyMissionCompletion.Success)
            {
                if (this.worldPositionningService.GetDistance((this.currentTarget as IWorldPositionable).WorldPosition, aIData.Army.WorldPosition) <= 1)
                {
                    this.TransferUnits();
                }
                else
                {
                    // The army mission reported success but the army is still two or more tiles
                    // from the target, so a new army mission is built.
                    aIData.ResetArmyMission();
                    base.Completion = AICommanderMission.AICommanderMissionCompletion.Initializing;
                }
            }
        }
        else
        {
            aIData.ArmyMission.Tick();
        }
    }

    /// <summary>
    /// Waits while a transfer ticket exists. Otherwise it marks the request RegroupingPending and
    /// stops ticking.
    /// </summary>
    protected override void Pending()
    {
        base.Pending();
        if (this.currentTicket != null)
        {
            return;
        }
        RequestArmyMessage requestArmyMessage = base.Commander.AIPlayer.Blackboard.GetMessage(this.CommanderRegroupArmy.RequestArmyMessageID) as RequestArmyMessage;
        if (requestArmyMessage != null)
        {
            requestArmyMessage.ExecutionState = RequestUnitListMessage.RequestUnitListState.RegroupingPending;
        }
        base.State = TickableState.NoTick;
    }

    /// <summary>
    /// Hands the gathered army to the requester. The hero is assigned only if the army has none and
    /// DepartmentOfEducation allows it; that order is posted without a callback. The army's GUID
    /// and the ArmyAvailable state are written to the request only when the message still exists.
    /// AIDataArmyGUID is then cleared, so a later call does nothing.
    /// </summary>
    protected override void Success()
    {
        base.Success();
        if (this.AIDataArmyGUID != GameEntityGUID.Zero)
        {
            AIData_Army aIData = base.aiDataRepository.GetAIData<AIData_Army>(this.AIDataArmyGUID);
            aIData.UnassignCommanderMisison();
            if (this.heroGUID != GameEntityGUID.Zero && aIData.Army.Hero == null)
            {
                IGameEntity gameEntity;
                if (this.gameEntityRepositoryService.TryGetValue(this.heroGUID, out gameEntity))
                {
                    Unit unit = gameEntity as Unit;
                    if (unit != null && DepartmentOfEducation.CanAssignHeroTo(unit, aIData.Army))
                    {
                        OrderChangeHeroAssignment order = new OrderChangeHeroAssignment(base.Commander.Empire.Index, this.heroGUID, aIData.Army.GUID);
                        base.Commander.Empire.PlayerControllers.Client.PostOrder(order);
                    }
                }
            }
            RequestArmyMessage requestArmyMessage = base.Commander.AIPlayer.Blackboard.GetMessage(this.CommanderRegroupArmy.RequestArmyMessageID) as RequestArmyMessage;
            if (requestArmyMessage != null)
            {
                aIData.Tag = 4u;
                requestArmyMessage.ArmyGUID = aIData.Army.GUID;
                requestArmyMessage.ExecutionState = RequestUnitListMessage.RequestUnitListState.ArmyAvailable;
                requestArmyMessage.TimeOut = 1;
            }
            this.AIDataArmyGUID = GameEntityGUID.Zero;
            base.State = TickableState.NoTick;
        }
    }

    /// <summary>
    /// waitingArmies is decremented on both paths. On failure the mission reinitializes, so
    /// TryGetArmyData can post again once the count is back to zero. On success the source
    /// garrison's entry is removed, because its listed units now form the new army; the source
    /// army's tag is cleared and the new army is adopted and tagged 3.
    /// </summary>
    private void OrderTransferUnitToNewArmyTicketRaised(object sender, TicketRaisedEventArgs e)
    {
        if (e.Result != PostOrderResponse.Processed)
        {
            base.Completion = AICommanderMission.AICommanderMissionCompletion.Initializing;
            this.waitingArmies--;
            return;
        }
        this.waitingArmies--;
        OrderTransferGarrisonToNewArmy orderCreateArmyFromEntities = e.Order as OrderTransferGarrisonToNewArmy;
        IGarrison transferredGarrison = this.unitsByGarrison.Keys.FirstOrDefault((IGarrison match) => match.GUID == orderCreateArmyFromEntities.GarrisonGuid);
        this.unitsByGarrison.Remove(transferredGarrison);
        AIData_Army aIData_Army = base.aiDataRepository.GetAIData<AIData_Army>(orderCreateArmyFromEntities.GarrisonGuid);
        if (aIData_Army != null)
        {
            aIData_Army.Tag = 0u;
        }
        AIData_Army aIData = base.aiDataRepository.GetAIData<AIData_Army>(orderCreateArmyFromEntities.ArmyGuid);
        if (aIData != null)
        {
            aIData.UnassignArmyMission();
            this.AIDataArmyGUID = aIData.GameEntity.GUID;
            aIData.AssignCommanderMission(this);
            aIData.Tag = 3u;
        }
    }

    /// <summary>
    /// On failure the mission fails. On success the target's entry is dropped even if
    /// ClampUnitToGarrison sent only part of its units. A target army that still has units loses
    /// its army mission and tag, and the mission reinitializes toward the next garrison.
    /// </summary>
    private void OrderTransferUnitToArmyTicketRaised(object sender, TicketRaisedEventArgs e)
    {
        if (e.Result != PostOrderResponse.Processed)
        {
            base.Completion = AICommanderMission.AICommanderMissionCompletion.Fail;
            return;
        }
        this.unitsByGarrison.Remove(this.currentTarget);
        AIData_Army aIData_Army;
        if (this.currentTarget.GUID.IsValid && this.currentTarget.StandardUnits.Count > 0 && base.aiDataRepository.TryGetAIData<AIData_Army>(this.currentTarget.GUID, out aIData_Army))
        {
            aIData_Army.UnassignArmyMission();
            aIData_Army.Tag = 0u;
        }
        base.Completion = AICommanderMission.AICommanderMissionCompletion.Initializing;
    }

    /// <summary>
    /// Linear search for the minimum distance from the army to each remaining garrison. On a tie
    /// the garrison enumerated first is kept, and an empty dictionary returns null.
    /// </summary>
    private IGarrison GetClosestGarrison()
    {
        AIData_Army aIData = base.aiDataRepository.GetAIData<AIData_Army>(this.AIDataArmyGUID);
        IGarrison result = null;
        int shortestDistance = int.MaxValue;
        foreach (IGarrison garrison in this.unitsByGarrison.Keys)
        {
            int distance = this.worldPositionningService.GetDistance(aIData.Army.WorldPosition, (garrison as IWorldPositionable).WorldPosition);
            if (shortestDistance > distance)
            {
                shortestDistance = distance;
                result = garrison;
            }
        }
        return result;
    }

    /// <summary>
    /// Takes candidates in list order up to the army's free slots, Max(0, MaximumUnitSlot -
    /// CurrentUnitSlot). For example, with 6 maximum, 4 used and 5 candidates, the first 2 are
    /// returned. A full or overfull army yields an empty array.
    /// </summary>
    private void ClampUnitToGarrison(IGarrison currentTarget, List<GameEntityGUID> unitListCandidate, out GameEntityGUID[] unitsToGarrison)
    {
        int freeSlotCount = Math.Max(0, currentTarget.MaximumUnitSlot - currentTarget.CurrentUnitSlot);
        int transferCount = Math.Min(unitListCandidate.Count, freeSlotCount);
        unitsToGarrison = new GameEntityGUID[transferCount];
        for (int i = 0; i < unitListCandidate.Count; i++)
        {
            if (i == transferCount)
            {
                break;
            }
            unitsToGarrison[i] = unitListCandidate[i];
        }
    }

    /// <summary>
    /// Requires currentTarget to still be a key of unitsByGarrison. It posts a transfer of the
    /// clamped units from the target into the army and waits in Pending for the callback. If
    /// nothing fits, the mission fails.
    /// </summary>
    private void TransferUnits()
    {
        AIData_Army aIData_Army = base.aiDataRepository.GetAIData<AIData_Army>(this.AIDataArmyGUID);
        GameEntityGUID[] unitsToTransfer;
        this.ClampUnitToGarrison(aIData_Army.Army, this.unitsByGarrison[this.currentTarget], out unitsToTransfer);
        if (unitsToTransfer.Length > 0)
        {
            OrderTransferUnits order = new OrderTransferUnits(base.Commander.Empire.Index, this.currentTarget.GUID, this.AIDataArmyGUID, unitsToTransfer);
            base.Commander.Empire.PlayerControllers.Server.PostOrder(order, out this.currentTicket, new EventHandler<TicketRaisedEventArgs>(this.OrderTransferUnitToArmyTicketRaised));
            base.Completion = AICommanderMission.AICommanderMissionCompletion.Pending;
            // While this mission commands the army, its finished army mission is unassigned and
            // the army keeps tag 3.
            if (aIData_Army.CommanderMission == this)
            {
                aIData_Army.UnassignArmyMission();
                aIData_Army.Tag = 3u;
            }
        }
        else
        {
            base.Completion = AICommanderMission.AICommanderMissionCompletion.Fail;
        }
    }
}
