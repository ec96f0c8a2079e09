/*
 * Wraps a game interface and forwards orders to the server as post-order messages, but only when
 * the controller has a non-empty player ID; otherwise the order is dropped without any error.
 */
using System;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Game.Orders;
using Cyrotor.Unity.Messaging;


public class PlayerController : global::Cyrotor.Unity.Game.PlayerController
{
    public PlayerController(IGameInterface gameInterface)
    {
        if (gameInterface == null)
        {
            throw new ArgumentNullException("gameInterface", "The game interface argument must not be null.");
        }

        this.GameInterface = gameInterface;
    }

    public IGameInterface GameInterface { get; private set; }

    public void PostOrder(Order order)
    {
        if (!string.IsNullOrEmpty((string)this.PlayerID))
        {
            Message message = new GameClientPostOrderMessage(order);
            this.GameInterface.SendMessageToServer(ref message);
        }
    }

    public void PostOrder(Order order, out Ticket ticket, EventHandler<TicketRaisedEventArgs> eventHandler = null)
    {
        // The ticket stays null whenever the order is not sent, so callers must check it before
        // use.
        ticket = null;
        if (!string.IsNullOrEmpty((string)this.PlayerID))
        {
            Message message = new GameClientPostOrderMessage(order);
            // Tracing happens before sending, so the ticket and its handler are in place before
            // the message leaves.
            this.GameInterface.Trace(order, out ticket, eventHandler);
            this.GameInterface.SendMessageToServer(ref message);
        }
    }
}
