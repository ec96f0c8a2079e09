/*
 * Decides whether an army may start or end a siege of an enemy city, and posts the order that
 * toggles it. CanExecute and Execute find the target city the same way: from the first District in
 * the parameters when any parameters are given, otherwise from the city of the region the army
 * stands in. The private IsActive overload counts a siege as running only when that city is
 * besieged by the army's own empire. That flag decides whether the order starts or ends the siege.
 * IsConcernedByEvent reports which diplomatic events concern the action, but only for empires that
 * carry a given faction tag.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;

namespace Cyrotor.Endless.Fantasy
{
    public class ArmyAction_Siege : ToggleArmyAction
    {
        #region LocalizationKeys
        /// <summary>
        /// Added to failureFlags when no siege by this empire is running yet and
        /// DepartmentOfDefense.CanBesiegeCity refuses to start one.
        /// </summary>
        public static readonly StaticString SiegeCannotStart = "ArmyActionSiegeCannotStart";
        public static readonly StaticString InvalidDiplomaticAbilities = "ArmyActionSiegeInvalidDiplomaticAbilities";
        #endregion

        #region IArmyAction implementation
        /// <inheritdoc />
        public override bool IsActive(Army army)
        {
            // A null army counts as not besieging, because both GetRegion and the overload below
            // read members of the army.
            if (army == null)
            {
                return false;
            }

            Region region = this.GetRegion(army);

            return this.IsActive(army, region);
        }
        /// <inheritdoc />
        public override bool CanExecute(Army army, ref List<StaticString> failureFlags, params object[] parameters)
        {
            // The base rules are checked first, so if they fail none of the siege checks run.
            if (!base.CanExecute(army, ref failureFlags, parameters))
            {
                return false;
            }

            if (army.IsInEncounter)
            {
                failureFlags.Add(LockedInBattle);
                return false;
            }

            // When parameters are given, the target comes only from them and the army's own
            // position is never checked. Without parameters, the army must stand on a district of
            // the city in its region.
            if (parameters != null && parameters.Length > 0)
            {
                District districtTarget = null;
                // Retrieving targets from Parameters.
                for (int i = 0; i < parameters.Length; ++i)
                {
                    if (parameters[i] is District)
                    {
                        // Only the first District counts; any later ones are ignored.
                        districtTarget = parameters[i] as District;
                        break;
                    }
                }

                // If there is no District parameter, or the district belongs to the army's empire,
                // the else branch hides the action.
                if (districtTarget != null && districtTarget.Empire != army.Empire)
                {
                    if (army.IsInEncounter)
                    {
                        failureFlags.Add(LockedInBattle);
                        return false;
                    }

                    // If another empire already besieges the city, the action fails without adding
                    // a flag.
                    if (districtTarget.City.BesiegingEmpire != null && districtTarget.City.BesiegingEmpire != army.Empire)
                    {
                        return false;
                    }

                    // The owner of the city, not of the district, decides here; a city of the
                    // army's own empire hides the action.
                    if (districtTarget.City.Empire == army.Empire)
                    {
                        failureFlags.Add(Hidden);
                        return false;
                    }

                    // With no siege by this empire running, this is a request to start one, and
                    // DepartmentOfDefense decides. If the siege is already running, the action
                    // ends it and is always allowed (return true below).
                    if (!this.IsActive(army, districtTarget.City.Region))
                    {
                        DepartmentOfDefense departmentOfDefense1 = army.Empire.GetAgency<DepartmentOfDefense>();
                        if (departmentOfDefense1 != null)
                        {
                            if (departmentOfDefense1.CanBesiegeCity(army, districtTarget.City, false, true))
                            {
                                return true;
                            }
                            else
                            {
                                failureFlags.Add(SiegeCannotStart);
                                return false;
                            }
                        }
                        else
                        {
                            // SystemError marks an empire that has no DepartmentOfDefense agency.
                            failureFlags.Add(SystemError);
                            return false;
                        }
                    }

                    return true;
                }
                else
                {
                    failureFlags.Add(Hidden);
                    return false;
                }
            }

            Region region = this.GetRegion(army);
            // A region without a city hides the action.
            if (region.City == null)
            {
                failureFlags.Add(Hidden);
                return false;
            }

            if (region.City.Empire == army.Empire)
            {
                failureFlags.Add(Hidden);
                return false;
            }

            // Same rule as the targeted path: a siege by a different empire blocks this one
            // without a flag.
            if (region.City.BesiegingEmpire != null &&
                region.City.BesiegingEmpire != army.Empire)
            {
                return false;
            }

            // The army must stand exactly on one of the city's district tiles. For example, an
            // army on a tile next to a district, inside the same region, gets Hidden.
            if (!region.City.Districts.Any(match => match.WorldPosition == army.WorldPosition))
            {
                failureFlags.Add(Hidden);
                return false;
            }

            // Same start-versus-stop rule as the targeted path.
            if (!this.IsActive(army, region))
            {
                DepartmentOfDefense departmentOfDefense2 = army.Empire.GetAgency<DepartmentOfDefense>();
                if (departmentOfDefense2 != null)
                {
                    if (departmentOfDefense2.CanBesiegeCity(army, region.City, false, true))
                    {
                        return true;
                    }
                    else
                    {
                        failureFlags.Add(SiegeCannotStart);
                        return false;
                    }
                }
                else
                {
                    failureFlags.Add(SystemError);
                    return false;
                }
            }

            return true;
        }
        /// <inheritdoc />
        public override void Execute(Army army, PlayerController playerController, out Ticket ticket, EventHandler<TicketRaisedEventArgs> ticketRaisedEventHandler, params object[] parameters)
        {
            // Ticket stays null on every path that posts no order, including the one that shows
            // the war declaration prompt.
            ticket = null;

            if (army == null || playerController == null)
            {
                return;
            }

            // Stays null when the District parameter is missing or owned by the army's empire, or
            // when the region has no city; then nothing happens.
            City cityTarget = null;

            // Targeted location execution.
            if (parameters != null && parameters.Length > 0)
            {
                District districtTarget = null;

                // Retrieving targets from Parameters.
                for (int i = 0; i < parameters.Length; ++i)
                {
                    if (parameters[i] is District)
                    {
                        districtTarget = parameters[i] as District;
                        break;
                    }
                }

                if (districtTarget != null && districtTarget.Empire != army.Empire)
                {
                    cityTarget = districtTarget.City;
                }
            }
            else
            {
                // Outside siege
                Region region = this.GetRegion(army);
                cityTarget = region.City;
            }

            if (cityTarget != null)
            {
                // Read before posting, so the order asks for the opposite state. For example, if
                // the city is besieged by army.Empire, isActive is true and the order carries
                // false, which lifts the siege.
                bool isActive = this.IsActive(army, cityTarget.Region);

                // If the current Empire can not attack the target empire, player has to declare war before successfully executing the action.
                DepartmentOfForeignAffairs departmentOfForeignAffairs = army.Empire.GetAgency<DepartmentOfForeignAffairs>();
                // When foreign affairs does not allow besieging this city, the war declaration
                // panel is shown for the city's owner instead, and this call posts no order.
                if (cityTarget != null && !departmentOfForeignAffairs.CanBesiegeCity(cityTarget))
                {
                    IGuiService guiService = Services.GetService<IGuiService>();
                    guiService.GetGuiPanel<WarDeclarationModalPanel>().Show(cityTarget.Empire, "%ConfirmOrderDeclareWarToToggleSiegeDescription");
                }
                else
                {
                    // The order names the empire by index and the city and army by GUID.
                    OrderToggleSiege order = new OrderToggleSiege(army.Empire.Index, cityTarget.GUID, army.GUID, !isActive);

                    playerController.PostOrder(order, out ticket, ticketRaisedEventHandler);
                }

            }
        }
        #endregion

        #region IGameEntityScopeChange implementation
        /// <inheritdoc />
        public override bool IsConcernedByEvent(Cyrotor.Unity.Event.Event gameEvent, Army army)
        {
            if (army == null || army.Empire == null)
            {
                return false;
            }

            // Empires without this tag return false here, so the base implementation is never
            // consulted for them.
            if (!army.Empire.SimulationObject.Tags.Contains("FactionTraitAffinityStrategic"))
            {
                return false;
            }

            EventDiplomaticRelationStateChange eventDiplomaticRelationStateChange = gameEvent as EventDiplomaticRelationStateChange;
            // Any change in the army's own empire's relation state counts, except a change to
            // Unknown.
            if (eventDiplomaticRelationStateChange != null && eventDiplomaticRelationStateChange.Empire == army.Empire && eventDiplomaticRelationStateChange.DiplomaticRelationStateName != DiplomaticRelationState.Names.Unknown)
            {
                return true;
            }

            EventDiplomaticContractStateChange eventDiplomaticContractStateChange = gameEvent as EventDiplomaticContractStateChange;
            // Contract events count only when the army's empire is the proposer or the receiver,
            // and only once the contract is Signed.
            if (eventDiplomaticContractStateChange != null && eventDiplomaticContractStateChange.DiplomaticContract != null && (eventDiplomaticContractStateChange.DiplomaticContract.EmpireWhichProposes == army.Empire || eventDiplomaticContractStateChange.DiplomaticContract.EmpireWhichReceives == army.Empire))
            {
                if (eventDiplomaticContractStateChange.DiplomaticContract.State == DiplomaticContractState.Signed)
                {
                    return true;
                }
            }

            // All other events are left to the base rules.
            if (base.IsConcernedByEvent(gameEvent, army))
            {
                return true;
            }

            return false;
        }
        #endregion

        #region Auxiliaries
        /// <summary>
        /// Resolves the region from the army's world position, using the positioning service of the
        /// current game.
        /// </summary>
        private Region GetRegion(Army army)
        {
            IGameService gameService = Services.GetService<IGameService>();
            IWorldPositionningService worldPositionService = gameService.Game.Services.GetService<IWorldPositionningService>();

            return worldPositionService.GetRegion(army.WorldPosition);
        }
        /// <summary>
        /// A siege by another empire counts as not active, which is why the callers check
        /// BesiegingEmpire separately.
        /// </summary>
        private bool IsActive(Army army, Region region)
        {
            return region.City != null && region.City.BesiegingEmpire == army.Empire;
        }
        #endregion
    }
}
