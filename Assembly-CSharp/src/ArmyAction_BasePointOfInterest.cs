/*
 * Base army action that collects the points of interest an army can reach in one step. The list is
 * rebuilt on every call and kept in PointsOfInterest for derived actions to read, so callers must
 * list before they inspect it. For each neighbouring tile, the tile's region is searched for a
 * point standing exactly on that tile. A point is kept when the move onto it is passable, its
 * interaction is not blocked and its definition type matches the one requested.
 */
using System;
using System.Collections.Generic;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Game.Orders;
using Cyrotor.Unity.Simulation;
using UnityEngine;
using GameEvent = Cyrotor.Unity.Event.Event;

    public abstract class ArmyAction_BasePointOfInterest : ArmyAction
    {
        #region Constructors

        public ArmyAction_BasePointOfInterest()
            : base()
        {
            this.PointsOfInterest = new List<PointOfInterest>();
        }

        #endregion

        #region Properties

        protected List<PointOfInterest> PointsOfInterest { get; set; }

        #endregion

        #region ArmyAction_BasePointOfInterest

        /// <summary>
        /// Returns the number of points collected; a null or empty type accepts every type.
        /// </summary>
        public int ListNearbyPointsOfInterestOfType(Army army, string type = null)
        {
            if (army == null)
            {
                throw new ArgumentNullException("army");
            }

            // Cleared before the service checks, so a missing game leaves an empty list and
            // returns 0 instead of keeping older results.
            this.PointsOfInterest.Clear();
            IGameService gameService = Services.GetService<IGameService>();
            if (gameService == null)
            {
                return 0;
            }
            Game game = gameService.Game as Game;
            if (game == null)
            {
                return 0;
            }
            IPathfindingService pathfindingService = gameService.Game.Services.GetService<IPathfindingService>();
            IWorldPositionningService worldPositionningService = gameService.Game.Services.GetService<IWorldPositionningService>();
            List<WorldPosition> neighbours = army.WorldPosition.GetNeighbours(game.World.WorldParameters);
            for (int i = 0; i < neighbours.Count; i++)
            {
                Region region = worldPositionningService.GetRegion(neighbours[i]);
                for (int j = 0; j < region.PointOfInterests.Length; j++)
                {
                    PointOfInterest pointOfInterest = region.PointOfInterests[j];
                    if (pointOfInterest.WorldPosition == neighbours[i])
                    {
                        if (pathfindingService != null)
                        {
                            // Passability ignores armies, cities, fog of war, points of interest
                            // and sieges. When no pathfinding service exists, this check is
                            // skipped.
                            bool pathFind = pathfindingService.IsTransitionPassable(army.WorldPosition, pointOfInterest.WorldPosition, army, PathfindingFlags.IgnoreArmies | PathfindingFlags.IgnoreCities | PathfindingFlags.IgnoreFogOfWar | PathfindingFlags.IgnorePOI | PathfindingFlags.IgnoreSieges);
                            if (!pathFind)
                            {
                                // Moves on to the next point in the same region, not to the next
                                // neighbour.
                                continue;
                            }
                        }
                        // Any IsInteractionBlocked value above float.Epsilon, for example 1, drops
                        // this tile's point; a value of 0 passes.
                        if (pointOfInterest.GetPropertyValue(SimulationProperties.IsInteractionBlocked) > float.Epsilon)
                        {
                            break;
                        }
                        string str;
                        if (string.IsNullOrEmpty(type))
                        {
                            this.PointsOfInterest.Add(pointOfInterest);
                        }
                        else if (pointOfInterest.PointOfInterestDefinition.TryGetValue("Type", out str) && str == type)
                        {
                            this.PointsOfInterest.Add(pointOfInterest);
                        }
                        // At most one point per tile is examined, whether or not it matched the
                        // type.
                        break;
                    }
                }
            }
            return this.PointsOfInterest.Count;
        }

        #endregion
    }
