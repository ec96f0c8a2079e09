/*
 * Defines army actions that can be checked against an army and then carried out, with colonization
 * as the one concrete action shown. CanExecute gates an action: the base checks the army and its
 * empire, then the prerequisites, and subclasses add their own checks after that. A failed check
 * appends a reason flag to the caller's list. Execute then turns the action into a player order,
 * reporting a ticket through an out parameter.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Localization;
using Cyrotor.Unity.Simulation;
using Cyrotor.Xml;
using Cyrotor.Unity.Event;

public class ArmyAction : ConstructibleElement
{
    /// <summary>
    /// Static fields are set before any instance constructor runs, so ReadonlyCategory is already
    /// set when copied here.
    /// </summary>
    public ArmyAction()
    {
        TooltipClass = ReadonlyCategory;
        Category = ReadonlyCategory;
        DefaultClass = "ClassEmpire";
    }

    // readonly values that are common to all ArmyActions:
    public static readonly string ReadonlyCategory = "ArmyAction";
    public static readonly StaticString SystemError = (StaticString)"ArmyActionSystemError";
    public static readonly StaticString Hidden = (StaticString)"ArmyActionHidden";
    public static readonly StaticString WIP = (StaticString)"WIP";
    public static readonly StaticString LockedInBattle = (StaticString)"ArmyLockedInBattle";

    /// <summary>
    /// One list shared by every ArmyAction instance.
    /// </summary>
    public static List<StaticString> FailureFlags = new List<StaticString>();

    /// <summary>
    /// Appends at most one flag per call and never clears the caller's list. SystemError means
    /// there is no army, no empire, or the empire is not a MajorEmpire. Hidden means a prerequisite
    /// failed. Subclasses call this first and stop when it returns false.
    /// </summary>
    public virtual bool CanExecute(Army army, ref List<StaticString> failureFlags, params object[] parameters)
    {
        if (army == null || army.Empire == null || !(army.Empire is MajorEmpire))
        {
            failureFlags.Add(SystemError);
            return false;
        }

        if (this.CheckPrerequisites(army))
        {
            return true;
        }
        failureFlags.Add(Hidden);
        return false;
    }

    /// <summary>
    /// The base action orders nothing and always reports a null ticket; subclasses override this to
    /// post their order.
    /// </summary>
    public virtual void Execute(Army army, PlayerController playerController, out Ticket ticket, EventHandler<TicketRaisedEventArgs> ticketRaisedEventHandler, params object[] parameters)
    {
        ticket = null;
    }
    /// <summary>
    /// Convenience overload that passes no ticket handler and discards the resulting ticket.
    /// </summary>
    public virtual void Execute(Army army, PlayerController playerController, params object[] parameters)
    {
        Ticket ticket = null;
        this.Execute(army, playerController, out ticket, null, parameters);
    }
    public virtual String FormatDescription(String description)
    {
        return description;
    }

    public virtual bool IsConcernedByEvent(Event gameEvent, Army army)
    {
        return false;
    }

    public virtual bool IsConcernedByTreasury(Army army)
    {
        return false;
    }

    /// <summary>
    /// An action with no prerequisites always passes. Otherwise every prerequisite must pass, and
    /// the loop stops at the first one that fails.
    /// </summary>
    protected bool CheckPrerequisites(SimulationObjectWrapper context)
    {
        if (this.Prerequisites == null || this.Prerequisites.Length == 0)
        {
            return true;
        }

        for (int i = 0; i < this.Prerequisites.Length; i++)
        {
            if (this.Prerequisites[i].Check(context) == false)
            {
                return false;
            }
        }
        
        return true;
    }
}

[ArmyActionColonizationWorldPlacementCursor]
public class ArmyAction_Colonization : ArmyAction
{
    public static readonly StaticString RegionAlreadyColonized = (StaticString)"ArmyActionRegionAlreadyColonized";

    /// <summary>
    /// Checks run in this order and the first failure decides the flag: base checks, no extra
    /// parameters allowed, a unit able to colonize, the region check, then battle. An army in
    /// battle on a region that cannot be colonized therefore gets RegionAlreadyColonized, not
    /// LockedInBattle.
    /// </summary>
    public override bool CanExecute(Army army, ref List<StaticString> failureFlags, params object[] parameters)
    {
        if (!base.CanExecute(army, ref failureFlags, parameters))
        {
            return false;
        }

        // This action takes no parameters; supplying any hides it.
        if (parameters != null && parameters.Length > 0)
        {
            failureFlags.Add(Hidden);
            return false;
        }

        bool unitAbilityColonize = false;
        // One unit with the colonize ability is enough.
        foreach (Unit unit in army.Units)
        {
            if (unit.CheckUnitAbility(UnitAbility.ReadonlyColonize))
            {
                unitAbilityColonize = true;
                break;
            }
        }

        if (unitAbilityColonize)
        {
            DepartmentOfTheInterior doi = army.Empire.GetAgency<DepartmentOfTheInterior>();
            // An empire without a DepartmentOfTheInterior agency is reported as a system error
            // rather than hidden.
            if (doi != null)
            {
                if (doi.CanColonizeRegion(army.WorldPosition, this))
                {
                    if (army.IsInEncounter)
                    {
                        failureFlags.Add(LockedInBattle);
                        return false;
                    }

                    return true;
                }
                failureFlags.Add(RegionAlreadyColonized);
                return false;
            }
            else
            {
                failureFlags.Add(SystemError);
                return false;
            }
        }

        failureFlags.Add(Hidden);
        return false;
    }

    public override void Execute(Army army, PlayerController playerController, out Ticket ticket, EventHandler<TicketRaisedEventArgs> ticketRaisedEventHandler, params object[] parameters)
    {
        ticket = null;
        // The order carries the empire index, the army GUID and this action's Name; PostOrder
        // fills in the ticket.
        OrderColonize order = new OrderColonize(army.Empire.Index, army.GUID, this.Name);
        playerController.PostOrder(order, out ticket, ticketRaisedEventHandler);
    }
}
