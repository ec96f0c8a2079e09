/*
 * Event arguments that carry one PlayerController, fixed at construction and read through
 * ActivePlayerController.
 */
using System;

public class ActivePlayerControllerChangeEventArgs : EventArgs
{
	public ActivePlayerControllerChangeEventArgs(PlayerController activePlayerController)
	{
		this.ActivePlayerController = activePlayerController;
	}

	public PlayerController ActivePlayerController { get; private set; }
}
