/*
 * Repository of player controllers that tracks one active controller, set through
 * SetActivePlayerController, and offers an ActivePlayerControllerChange event.
 */
using System;
using Cyrotor.Unity.Framework;

public interface IPlayerControllerRepositoryService : IService, IRepositoryService<PlayerController>
{
    event EventHandler<ActivePlayerControllerChangeEventArgs> ActivePlayerControllerChange;

    PlayerController ActivePlayerController { get; }

    void SetActivePlayerController(PlayerController playerController);
}
