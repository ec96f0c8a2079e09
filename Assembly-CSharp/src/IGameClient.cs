/*
 * Game client interface that can disconnect with a reason and an error code.
 */
using System;

public interface IGameClient : IDisposable, IGameInterface
{
    void Disconnect(GameDisconnectionReason reason = GameDisconnectionReason.Default, int errorCode = 0);
}
