/*
 * Game server interface that can send a message to clients.
 */
using System;

public interface IGameServer : IDisposable, IGameInterface
{
    void SendMessageToClients(ref Cyrotor.Unity.Messaging.Message message);
}
