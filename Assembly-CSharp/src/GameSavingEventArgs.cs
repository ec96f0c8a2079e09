/*
 * Event data that hands the save Archive to game-saving handlers.
 */
using System;
using Cyrotor.IO;


public class GameSavingEventArgs : EventArgs
{
	public GameSavingEventArgs(Archive archive)
	{
		this.Archive = archive;
	}

	public Archive Archive { get; private set; }
}
