/*
 * Game interface shared by client and server: a finite state with a change event and current
 * state, a user ID and the game. It can post a state change by type, send a message to the server
 * by ref, and trace an order to an out ticket with an optional handler.
 */
using System;
using Cyrotor.Interop.Steamworks;
using Cyrotor.Unity.Framework;

public interface IGameInterface : IDisposable
{
    event EventHandler<FiniteStateChangeEventArgs> StateChange;

    FiniteState CurrentState { get; }

    SteamID SteamIDUser { get; }

    Game Game { get; }

    void PostStateChange(Type type, params object[] parameters);

    void SendMessageToServer(ref Cyrotor.Unity.Messaging.Message message);

    void Trace(Cyrotor.Unity.Game.Orders.Order order, out Ticket ticket, EventHandler<TicketRaisedEventArgs> eventHandler = null);
}
