/*
 * Narrows the point-of-interest army action to villages. It offers a shortcut that gathers
 * adjacent villages, and it decides which game events should make an army re-check the action.
 * Village pacification counts only when the village sits on a tile next to the army. Village
 * destruction always counts, and any other event falls through to the base action's rules.
 * Adjacency is tested against the neighbour list of the army's position, built from the current
 * world parameters.
 */
using System.Collections.Generic;
using Cyrotor;
using Cyrotor.Extensions;
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Game.Orders;
using Cyrotor.Unity.Simulation;
using Cyrotor.Unity.Simulation.Advanced;
using Cyrotor.Unity.Xml;
using Cyrotor.Xml;
using UnityEngine;
using UnityGameEvent = Cyrotor.Unity.Event.Event;

    public class ArmyAction_BaseVillage : ArmyAction_BasePointOfInterest
    {
        #region Constructors

        public ArmyAction_BaseVillage()
            : base()
        { }

        #endregion

        #region ArmyAction_BaseVillage

        /// <summary>
        /// Fills the inherited PointsOfInterest list with passable, unblocked adjacent points whose
        /// definition Type is "Village". The count returned by the base call is dropped.
        /// </summary>
        public void ListNearbyVillages(Army army)
        {
            this.ListNearbyPointsOfInterestOfType(army, "Village");
        }

        #endregion

        #region ArmyAction

        public override bool IsConcernedByEvent(UnityGameEvent gameEvent, Army army)
        {
            if (army == null || army.Empire == null)
            {
                return false;
            }

            EventVillagePacified eventVillagePacified = gameEvent as EventVillagePacified;
            if (eventVillagePacified != null)
            {
                if (this.IsVillageNearby(eventVillagePacified.Village, army))
                {
                    return true;
                }
            }
            // Destruction is accepted without any distance test, unlike pacification above.
            EventVillageDestroyed eventVillageDestroyed = gameEvent as EventVillageDestroyed;
            if (eventVillageDestroyed != null)
            {
                return true;
            }

            return base.IsConcernedByEvent(gameEvent, army);
        }

        private bool IsVillageNearby(Village village, Army army)
        {
            IGameService gameService = Services.GetService<IGameService>();
            Game game = gameService.Game as Game;
            
            // Only neighbouring tiles are compared, so a village on the army's own tile does not
            // count as nearby.
            List<WorldPosition> neighbours = army.WorldPosition.GetNeighbours(game.World.WorldParameters);
            for (int i = 0; i < neighbours.Count; i++)
            {
                if(neighbours[i] == village.WorldPosition)
                {
                    return true;
                }
            }
            return false;
        }


        #endregion
    }
