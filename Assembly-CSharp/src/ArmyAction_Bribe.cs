/*
 * Army action that lets an empire bribe a village on a tile next to its army. CanExecute checks
 * the services and the empire's research (DepartmentOfScience.CanBribe). It then checks the first
 * Village or entity list found in its parameters, resolving points of interest to villages through
 * the owning minor empire's BarbarianCouncil. FillTargets uses the same checks to offer adjacent
 * villages to the target cursor, and Execute posts an OrderBribeVillage for the chosen target. The
 * cost of the last village priced is cached as text for FormatDescription, so descriptions are
 * filled only after CanExecute or FillTargets has run.
 */
using System;
using System.Collections.Generic;
using Cyrotor;
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Game.Orders;
using Cyrotor.Unity.Simulation;
using UnityEngine;
using UnityGameEvent = Cyrotor.Unity.Event.Event;

    /// <summary>
    /// Selects the target-selection world cursor for this action through the attribute defined
    /// alongside it.
    /// </summary>
    [ArmyActionWorldCursor(typeof(ArmyActionTargetSelectionWorldCursor))]
    public class ArmyAction_Bribe : ArmyAction_BaseVillage, IArmyActionWithTargetSelection
    {
        #region Fields

        public static readonly StaticString CannotAfford = "ArmyActionCannotAffordBribe";
        public static readonly StaticString OneVillageOrManyLocked = "ArmyActionOneVillageOrManyLocked";
        public static readonly StaticString VillageAlreadyPacified = "ArmyActionAlreadyPacified";

        /// <summary>
        /// Formatted cost of the last village that reached the affordability step; reset at the
        /// start of each CanExecute call.
        /// </summary>
        private string lastBribeCostDescription;

        #endregion

        #region Constructors

        public ArmyAction_Bribe()
        { }

        #endregion
        #region ArmyAction

        public override bool CanExecute(Army army, ref List<StaticString> failureFlags, params object[] parameters)
        {
            // Reset first so that a cost from an earlier call cannot show up when no village is
            // priced this time.
            this.lastBribeCostDescription = string.Empty;
            if (!base.CanExecute(army, ref failureFlags, parameters))
            {
                return false;
            }
            IGameService gameService = Services.GetService<IGameService>();
            if (gameService == null)
            {
                failureFlags.Add(ArmyAction.SystemError);
                return false;
            }
            Game game = gameService.Game as Game;
            if (game == null)
            {
                failureFlags.Add(ArmyAction.SystemError);
                return false;
            }
            IWorldPositionningService worldPositionningService = gameService.Game.Services.GetService<IWorldPositionningService>();
            if (worldPositionningService == null)
            {
                failureFlags.Add(ArmyAction.SystemError);
                return false;
            }
            if (army.Empire == null)
            {
                failureFlags.Add(ArmyAction.Hidden);
                return false;
            }

            DepartmentOfScience agency = army.Empire.GetAgency<DepartmentOfScience>();
            // Without the research, the action is hidden rather than shown as unavailable.
            if (agency.CanBribe() == false)
            {
                failureFlags.Add(ArmyAction.Hidden);
                return false;
            }

            bool shouldDisplayAction = false; ;
            // Only the first Village or entity list among the parameters is examined; the loop
            // breaks after either one.
            for (int i = 0; i < parameters.Length; i++)
            {
                if (parameters[i] is Village)
                {
                    if (this.CanBribe(army, parameters[i] as Village, ref shouldDisplayAction, failureFlags))
                    {
                        return true;
                    }
                    // A single village that fails stops the scan, leaving its failure flags for
                    // the caller.
                    break;
                }
                else if (parameters[i] is List<IGameEntity>)
                {
                    List<IGameEntity> entities = (List<IGameEntity>)parameters[i];
                    if (army.IsInEncounter)
                    {
                        failureFlags.Add(ArmyAction.LockedInBattle);
                        return false;
                    }
                    for (int j = 0; j < entities.Count; j++)
                    {
                        if (entities[j] is Village)
                        {
                            // The first bribable entity ends the check with true, so flags are
                            // gathered only for entities checked before it.
                            if (this.CanBribe(army, entities[j] as Village, ref shouldDisplayAction, failureFlags))
                            {
                                return true;
                            }
                        }
                        else if (entities[j] is PointOfInterest)
                        {
                            if (this.CanBribe(army, entities[j] as PointOfInterest, worldPositionningService, ref shouldDisplayAction, failureFlags))
                            {
                                return true;
                            }
                        }
                    }
                    break;
                }
            }
            // When at least one village was found, the action stays visible and its failure flags
            // explain why it cannot run; otherwise it is hidden.
            if (!shouldDisplayAction)
            {
                failureFlags.Add(ArmyAction.Hidden);
            }
            return false;
        }

        public override void Execute(Army army, PlayerController playerController, out Ticket ticket, EventHandler<TicketRaisedEventArgs> ticketRaisedEventHandler, params object[] parameters)
        {
            ticket = null;
            PointOfInterest pointofInterest = null;
            if (parameters != null && parameters.Length > 0 && parameters[0] is PointOfInterest)
            {
                pointofInterest = parameters[0] as PointOfInterest;
            }
            else if (parameters != null && parameters.Length > 0 && parameters[0] is Village)
            {
                pointofInterest = (parameters[0] as Village).PointOfInterest;
            }
            // The shared static failure flags are cleared even when no target is found and nothing
            // is posted.
            ArmyAction.FailureFlags.Clear();
            if (pointofInterest == null)
            {
                return;
            }
            // The order carries the empire index and the village's position; the ticket and the
            // callback go through PostOrder.
            OrderBribeVillage order = new OrderBribeVillage(army.Empire.Index, pointofInterest.WorldPosition);
            playerController.PostOrder(order, out ticket, ticketRaisedEventHandler);
        }
        #endregion

        #region IArmyActionWithTargetSelection

        public void FillTargets(Army army, List<IGameEntity> gameEntities, ref List<StaticString> failureFlags)
        {
            IGameService gameService = Services.GetService<IGameService>();
            if (gameService == null)
            {
                return;
            }
            IWorldPositionningService worldPositionningService = gameService.Game.Services.GetService<IWorldPositionningService>();

            // Collects adjacent villages into the inherited list, then runs each one through the
            // point-of-interest CanBribe.
            base.ListNearbyPointsOfInterestOfType(army, "Village");
            bool shouldDisplayAction = false;
            for (int i = 0; i < this.PointsOfInterest.Count; i++)
            {
                bool valid = this.CanBribe(army, this.PointsOfInterest[i], worldPositionningService, ref shouldDisplayAction, failureFlags);
                // Villages that cannot be bribed are still offered once shouldDisplayAction is
                // set, so the cursor can show them with their failure reasons.
                if (valid || shouldDisplayAction)
                {
                    gameEntities.Add(this.PointsOfInterest[i]);
                }
            }
        }

        #endregion

        #region ArmyAction_Bribe

        public ConstructionCost[] GetBribeCosts(Army army, Village village)
        {
            // The base price comes from the village's own empire and is then converted into
            // EmpireMoney for the bribing empire under the "Bribe" key.
            float bribeCost = village.Empire.GetPropertyValue(SimulationProperties.BribeCost);
            float value = DepartmentOfTheTreasury.ConvertCostsTo(DepartmentOfTheTreasury.Resources.EmpireMoney, "Bribe", bribeCost, army.Empire);
            // Example: a BribeCost of 50 that the treasury converts to 60 yields one instant cost
            // of 60 EmpireMoney.
            return new ConstructionCost[]
			{
				new ConstructionCost(DepartmentOfTheTreasury.Resources.EmpireMoney, value, true)
			};
        }

        #endregion

        #region ArmyActionWith Cost

        public override string FormatDescription(string description)
        {
            description = AgeLocalizer.Instance.LocalizeString(description);
            if (!string.IsNullOrEmpty(this.lastBribeCostDescription))
            {
                // The cached cost fills the localized text's format placeholder; with no cached
                // cost, the localized text is returned unchanged.
                description = string.Format(description, this.lastBribeCostDescription);
            }
            return description;
        }

        #endregion

        #region ArmyAction_BaseVillage

        public override bool IsConcernedByEvent(UnityGameEvent gameEvent, Army army)
        {
            if (army == null || army.Empire == null)
            {
                return false;
            }

            // Finishing TechnologyDefinitionMapActionParley for this army's empire always counts,
            // before the CanBribe test below.
            EventTechnologyEnded eventTechnologyEnded = gameEvent as EventTechnologyEnded;
            if (eventTechnologyEnded != null)
            {
                if (eventTechnologyEnded.Empire == army.Empire)
                {
                    TechnologyDefinition tech = eventTechnologyEnded.ConstructibleElement as TechnologyDefinition;
                    if (tech.Name == "TechnologyDefinitionMapActionParley")
                    {
                        return true;
                    }
                }
            }

            // While bribing is unavailable, no other event matters; otherwise village pacification
            // and destruction are judged by the base class.
            DepartmentOfScience agency = army.Empire.GetAgency<DepartmentOfScience>();
            if (agency.CanBribe() == false)
            {
                return false;
            }
            return base.IsConcernedByEvent(gameEvent, army);
        }

        /// <summary>
        /// Treasury changes matter whenever the empire can bribe, because affordability is the last
        /// test in CanBribe.
        /// </summary>
        public override bool IsConcernedByTreasury(Army army)
        {
            if (army == null || army.Empire == null)
            {
                return false;
            }
            DepartmentOfScience agency = army.Empire.GetAgency<DepartmentOfScience>();
            if (agency.CanBribe() == false)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Only points with an improvement, in a region owned by a minor empire, are resolved to a
        /// village. Any other point returns false without touching shouldDisplayAction or the
        /// flags.
        /// </summary>
        private bool CanBribe(Army army, PointOfInterest target, IWorldPositionningService worldPositionningService, ref bool shouldDisplayAction, List<StaticString> failureFlags = null)
        {
            if (target.PointOfInterestImprovement != null)
            {
                Region region = worldPositionningService.GetRegion(target.WorldPosition);
                if (region != null && region.MinorEmpire != null)
                {
                    BarbarianCouncil council = region.MinorEmpire.GetAgency<BarbarianCouncil>();

                    Village village = council.GetVillageAt(target.WorldPosition);
                    return CanBribe(army, village, ref shouldDisplayAction, failureFlags);
                }
            }
            return false;
        }

        /// <summary>
        /// A null village returns false and changes nothing. Any other village sets
        /// shouldDisplayAction, then runs the pacified, lock and affordability tests in that order.
        /// </summary>
        private bool CanBribe(Army army, Village village, ref bool shouldDisplayAction, List<StaticString> failureFlags)
        {
            if (village != null)
            {
                shouldDisplayAction = true;
                if (village.HasBeenPacified)
                {
                    failureFlags.Add(ArmyAction_Bribe.VillageAlreadyPacified);
                    return false;
                }
                // The lock is checked per empire and per action name; its flag is added only once,
                // however many villages are locked.
                if (village.PointOfInterest.Interaction.IsLocked(army.Empire.Index, (string)base.Name))
                {
                    if (!failureFlags.Contains(ArmyAction_Bribe.OneVillageOrManyLocked))
                    {
                        failureFlags.Add(ArmyAction_Bribe.OneVillageOrManyLocked);
                    }
                    return false;
                }
                ConstructionCost[] bribeCosts = this.GetBribeCosts(army, village);
                // The cost text is cached before the affordability test, so FormatDescription can
                // show the price even when the empire cannot pay it.
                this.lastBribeCostDescription = GuiFormater.FormatCost(army.Empire, bribeCosts, false, 1);
                DepartmentOfTheTreasury agency = army.Empire.GetAgency<DepartmentOfTheTreasury>();
                if (agency.CanAfford(bribeCosts))
                {
                    return true;
                }
                if (failureFlags != null)
                {
                    failureFlags.Add(ArmyAction_Bribe.CannotAfford);
                }
            }
            return false;
        }

        #endregion
    }
