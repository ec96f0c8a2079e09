/*
 * Picks the next move for a single army each time its mission parameters are computed. An army
 * below half health is sent toward the closest reachable city of its empire, or toward a healing
 * point of interest in a city's region; any other army is sent to a random stoppable, passable
 * ground tile within its vision range. Initialize must run first, because it caches the position
 * and pathfinding services that the search uses. SetParameters binds the army.
 * TryComputeArmyMissionParameter creates the army mission, and Running ticks it and turns its
 * outcome into this mission's completion. Interrupted clears the army GUID, which makes
 * TryGetArmyData fail and Running report Interrupted.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;


public class AICommanderMission_DefaultMission : 
    AICommanderMission
{
    private IWorldPositionningService worldPositionningService;
    private IPathfindingService pathfindingService;
    public AICommanderMission_DefaultMission()
    {
    }

    public override void Initialize(AICommander commander)
    {
        base.Initialize(commander);
        var gameService = Services.GetService<IGameService>();
        // The cast names the framework's provider in full because `using System` also brings
        // System.IServiceProvider into scope, and the generic GetService comes from the framework
        // interface.
        this.worldPositionningService = gameService.Game.Services.GetService<IWorldPositionningService>();
        this.pathfindingService = gameService.Game.Services.GetService<IPathfindingService>();
    }

    public override void SetParameters(AICommanderMissionDefinition missionDefinition, params object[] parameters)
    {
        base.SetParameters(missionDefinition, parameters);
        // parameters[0] must be the army's GameEntityGUID: an empty array or another type makes
        // this line throw.
        this.SetArmy((GameEntityGUID)parameters[0]);
        AIData_Army aidata = this.aiDataRepository.GetAIData<AIData_Army>(this.AIDataArmyGUID);
        if (aidata != null)
        {
            // The tag is cleared because Running fails this mission whenever the tag is not 0.
            aidata.Tag = 0U;
        }
    }

    /// <summary>
    /// Only checks that the GUID is valid; it does not check that AI data exists for it.
    /// </summary>
    protected override bool TryGetArmyData()
    {
        bool result;
        if (this.AIDataArmyGUID.IsValid)
        {
            result = true;
        }
        else
        {
            result = false;
        }

        return result;
    }

    protected override void Interrupted()
    {
        base.Interrupted();
        // A Zero GUID makes the next Running call mark the mission Interrupted.
        this.AIDataArmyGUID = GameEntityGUID.Zero;
    }

    protected override bool TryComputeArmyMissionParameter()
    {
        AIData_Army aidata = this.aiDataRepository.GetAIData<AIData_Army>(this.AIDataArmyGUID);

        // An army whose tag is 3 gets no new army mission, neither healing nor patrol.
        if (aidata == null || aidata.Tag == 3u)
        {
            return false;
        }

        float health = aidata.Army.GetPropertyValue(SimulationProperties.Health);
        float maxHealth = aidata.Army.GetPropertyValue(SimulationProperties.MaximumHealth);
        // Example: 40/100 = 0.4 seeks healing, while 50/100 = 0.5 patrols. If maximum health is 0,
        // float division gives NaN or infinity, neither of which is below 0.5, so the army
        // patrols.
        if (health / maxHealth < 0.5f)
        {
            DepartmentOfTheInterior agency = Commander.Empire.GetAgency<DepartmentOfTheInterior>();

            if (agency != null)
            {
                int distance = 0;
                // minDistance holds the shortest path length accepted so far. The straight
                // distance from GetDistance is only a filter: a path is requested only when that
                // distance is below the current best, and the target changes only when the path
                // itself is shorter.
                int minDistance = int.MaxValue;
                IWorldPositionable target = null;
                for (int i = 0; i < agency.Cities.Count; i++)
                {
                    // Compute best city to reach
                    City city = agency.Cities[i];
                    distance = this.worldPositionningService.GetDistance(aidata.Army.WorldPosition, city.WorldPosition);

                    if (distance < minDistance)
                    {
                        PathfindingResult result = this.pathfindingService.FindPath(aidata.Army, aidata.Army.WorldPosition, city.WorldPosition, PathfindingManager.RequestMode.Default, null, 0, null);

                        if (result != null)
                        {
                            // Example: city A has a path of 7, so it becomes the target with min
                            // 7. City B is 9 away, so it is skipped without a path request. A
                            // point of interest 5 away with a path of 6 then replaces A with min
                            // 6.
                            if (result.CompletPathLength < minDistance)
                            {
                                target = city;
                                minDistance = result.CompletPathLength;
                            }
                        }
                    }

                    // compute best point of interest in region to reach
                    for (int j = 0; j < city.Region.PointOfInterests.Length; j++)
                    {
                        // Only points of interest with a positive regen limit distance count as
                        // healing sites. The regions of every city are scanned, whether or not
                        // that city was picked.
                        float unitLimitDistance = city.Region.PointOfInterests[j].GetPropertyValue(SimulationProperties.UnitRegenLimitDistance);

                        if (unitLimitDistance > 0)
                        {
                            distance = this.worldPositionningService.GetDistance(aidata.Army.WorldPosition, (city.Region.PointOfInterests[j]).WorldPosition);

                            if (distance < minDistance)
                            {
                                PathfindingResult result = this.pathfindingService.FindPath(aidata.Army, aidata.Army.WorldPosition, (city.Region.PointOfInterests[j]).WorldPosition, PathfindingManager.RequestMode.Default, null, 0, null);

                                if (result != null)
                                {
                                    if (result.CompletPathLength < minDistance)
                                    {
                                        target = city.Region.PointOfInterests[j];
                                        minDistance = result.CompletPathLength;
                                    }
                                }
                            }
                        }
                    }
                }

                
                // If nothing is reachable, or the health mission cannot be created, control falls
                // through to patrolling.
                if (target != null)
                {
                    // The "DefaultHealth" parameters are given in this order: target position,
                    // then the target object.
                    var param = new List<object>
                    {
                        target.WorldPosition,
                        target
                    };
                    if (this.TryCreateArmyMission(this.AIDataArmyGUID, "DefaultHealth", param))
                    {
                        return true;
                    }
                }

            }

        }

        WorldPosition initialPosition = aidata.Army.WorldPosition;
        // The patrol radius is the army's line-of-sight vision range.
        int range = aidata.Army.LineOfSightVisionRange;

        WorldPosition toReach = new WorldPosition();
        if (this.TryGetNextPatrolingInRange(initialPosition, range, out toReach))
        {
            var param = new List<object>
            {
              toReach
            };
            if (this.TryCreateArmyMission(this.AIDataArmyGUID, "PatrolAt", param))
            {
                return true;
            }
        }

        return false;
    }

    protected override void Running()
    {
        // Zero is the value that Interrupted leaves behind.
        if (this.AIDataArmyGUID == GameEntityGUID.Zero)
        {
            this.Completion = AICommanderMission.AICommanderMissionCompletion.Interrupted;
        }
        else
        {
            AIData_Army aidata = this.aiDataRepository.GetAIData<AIData_Army>(this.AIDataArmyGUID);
            if (aidata == null)
            {
                this.Completion = AICommanderMission.AICommanderMissionCompletion.Interrupted;
            }
            else if (aidata.Army == null)
            {
                this.Completion = AICommanderMission.AICommanderMissionCompletion.Fail;
            }
            else if (aidata.Tag != 0u)
            {
                this.Completion = AICommanderMission.AICommanderMissionCompletion.Fail;
            }
            else
            {
                switch (aidata.ArmyMission.Completion)
                {
                    case AIArmyMission.AIArmyMissionCompletion.Running:
                        aidata.ArmyMission.Tick();
                        break;
                    // Success does not finish this mission: the army mission is reset and the
                    // mission returns to Initializing.
                    case AIArmyMission.AIArmyMissionCompletion.Success:
                        aidata.ArmyMission.Reset();
                        this.Completion = AICommanderMission.AICommanderMissionCompletion.Initializing;
                        break;
                    case AIArmyMission.AIArmyMissionCompletion.Fail:
                        AIArmyMission.AIArmyMissionErrorCode errorCode = aidata.ArmyMission.ErrorCode;
                        switch (errorCode)
                        {
                            // These errors reset the army mission and stop ticking, but leave
                            // Completion unchanged.
                            case AIArmyMission.AIArmyMissionErrorCode.DestinationNotReached:
                            case AIArmyMission.AIArmyMissionErrorCode.NoMovementPoint:
                            case AIArmyMission.AIArmyMissionErrorCode.NoSavingPosition:
                                this.State = TickableState.NoTick;
                                aidata.ArmyMission.Reset();
                                return;
                            // An unreachable destination also stops ticking, and goes back to
                            // Initializing so that a new target can be computed.
                            case AIArmyMission.AIArmyMissionErrorCode.InvalidDestination:
                                {
                                    this.State = TickableState.NoTick;
                                    aidata.ArmyMission.Reset();
                                    this.Completion = AICommanderMission.AICommanderMissionCompletion.Initializing;
                                    return;
                                }
                            default:
                                // WaitForHeal stops ticking and resets, and SearchFail only
                                // resets. Both then fail, as does any other error code, which
                                // fails without a reset.
                                if (errorCode == AIArmyMission.AIArmyMissionErrorCode.WaitForHeal)
                                {
                                    this.State = TickableState.NoTick;
                                    aidata.ArmyMission.Reset();
                                }
                                else if (errorCode == AIArmyMission.AIArmyMissionErrorCode.SearchFail)
                                {
                                    aidata.ArmyMission.Reset();
                                }

                                this.Completion = AICommanderMission.AICommanderMissionCompletion.Fail;
                                return;
                        }
                }
            }
        }
    }

    
    /// <summary>
    /// Builds a WorldCircle around the start, which throws if the start is invalid or the range is
    /// negative. It keeps the tiles that are stoppable and passable for ground movement and picks
    /// one at random with a new time-seeded Random. The result is false when no tile is left, or
    /// when the pick is the start tile itself, so a lone candidate at the start tile always fails.
    /// </summary>
    protected bool TryGetNextPatrolingInRange(WorldPosition initialPosition, int range, out WorldPosition toReach)
    {
        var gameService = Services.GetService<IGameService>();
        WorldCircle worldCircle = new WorldCircle(initialPosition, range);

        Game game = gameService.Game as Game;
        List<WorldPosition> positions = new List<WorldPosition>(worldCircle.GetWorldPositions(game.World.WorldParameters));
        var random = new Random();
        IPathfindingService pathfindingService = gameService.Game.Services.GetService<IPathfindingService>();
        // A tile survives only if it passes both filters.
        positions.RemoveAll((WorldPosition match) => !pathfindingService.IsTileStopable(match, PathfindingMovementCapacity.Ground, 0));
        positions.RemoveAll((WorldPosition match) => !pathfindingService.IsTilePassable(match, PathfindingMovementCapacity.Ground, 0));
        if (positions.Count == 0)
        {
            toReach = WorldPosition.Invalid;
            return false;
        }

        WorldPosition target = positions[random.Next(positions.Count)];
        toReach = target;
        if (toReach != WorldPosition.Invalid && toReach != initialPosition)
        {
            return true;
        }
        return false;
    }
}
