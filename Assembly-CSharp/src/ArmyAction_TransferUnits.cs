using System.Collections.Generic;
using System.Xml.Serialization;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;

/// <summary>
/// Moves the units picked in the army's list to another place: executing it opens the transfer placement cursor with
/// the army, this action and the units; AllowedTransferTarget (from the data) limits the targets to cities or to
/// armies and terrain.
/// </summary>
public class ArmyAction_TransferUnits : ArmyAction, IArmyActionWithUnitSelection
{
	public enum AllowedTransferTargetType
	{
		Any,
		City,
		Army
	}

	public static readonly StaticString NoUnitSelected = "ArmyActionNoUnitSelected";

	[XmlAttribute]
	public AllowedTransferTargetType AllowedTransferTarget { get; set; }

	public override bool CanExecute(Army army, ref List<StaticString> failureFlags, params object[] parameters)
	{
		if (!base.CanExecute(army, ref failureFlags, parameters))
		{
			return false;
		}
		if (army.IsInEncounter)
		{
			failureFlags.Add(ArmyAction.LockedInBattle);
			return false;
		}
		if (ArmyAction_TransferUnits.GetUnits(parameters).Length == 0)
		{
			failureFlags.Add(ArmyAction_TransferUnits.NoUnitSelected);
			return false;
		}
		return true;
	}

	public override void Execute(Army army, PlayerController playerController, out Ticket ticket, System.EventHandler<TicketRaisedEventArgs> ticketRaisedEventHandler, params object[] parameters)
	{
		ticket = null;
		Services.GetService<Cyrotor.Unity.View.ICursorService>().ChangeCursor(typeof(TransferUnitWorldPlacementCursor), new object[] { army, this, ArmyAction_TransferUnits.GetUnits(parameters) });
	}

	private static Unit[] GetUnits(object[] parameters)
	{
		if (parameters != null && parameters.Length > 0)
		{
			if (parameters[0] is Unit[])
			{
				return (Unit[])parameters[0];
			}
			if (parameters[0] is IEnumerable<Unit>)
			{
				return new List<Unit>((IEnumerable<Unit>)parameters[0]).ToArray();
			}
		}
		return new Unit[0];
	}
}
