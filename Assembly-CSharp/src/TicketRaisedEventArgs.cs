using System;
using Cyrotor.Unity.Game.Orders;

/// <summary>
/// Tells a ticket's listener how the server answered the order it traces.
/// </summary>
public class TicketRaisedEventArgs : EventArgs
{
	public TicketRaisedEventArgs(Order order, PostOrderResponse result)
	{
		this.Order = order;
		this.Result = result;
	}

	public Order Order { get; private set; }

	public PostOrderResponse Result { get; private set; }
}
