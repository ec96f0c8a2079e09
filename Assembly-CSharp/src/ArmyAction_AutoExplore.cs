/*
 * Toggle army action whose availability check never succeeds. After the base checks it flags a
 * battle lock and hides itself when parameters are supplied, and it always ends by adding the
 * WIPAutoExplore flag and returning false. Execute posts no order and returns a null ticket.
 */
using System;
using System.Collections.Generic;
using Cyrotor;
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Game.Orders;

    public class ArmyAction_AutoExplore : ToggleArmyAction
    {
        #region Constructors

        public ArmyAction_AutoExplore()
        {
        }

        #endregion
        #region Static fields

        public static readonly StaticString WIPAutoExplore = "WIPAutoExplore";

        #endregion
        #region ArmyAction

        public override bool CanExecute(Army army, ref List<StaticString> failureFlags, params object[] parameters)
        {
            if (!base.CanExecute(army, ref failureFlags, parameters))
            {
                return false;
            }
            if (army.IsInEncounter)
            {
                // An army in an encounter reports LockedInBattle and returns before the
                // WIPAutoExplore flag is added.
                failureFlags.Add(ArmyAction.LockedInBattle);
                return false;
            }
            if (parameters != null && parameters.Length > 0)
            {
                // Hidden is added without returning, so WIPAutoExplore is still appended after it.
                failureFlags.Add(ArmyAction.Hidden);
            }
            failureFlags.Add(WIPAutoExplore);
            return false;
        }

        public override void Execute(Army army, PlayerController playerController, out Ticket ticket, EventHandler<TicketRaisedEventArgs> ticketRaisedEventHandler, params object[] parameters)
        {
            ticket = null;
        }
        #endregion
    }
