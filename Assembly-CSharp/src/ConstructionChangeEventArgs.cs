using System;

/// <summary>
/// Tells that a construction was started (queued), cancelled or completed in the queue of a context (a city).
/// </summary>
public class ConstructionChangeEventArgs : EventArgs
{
	public ConstructionChangeEventArgs(ConstructionChangeEventAction action, object context, Construction construction)
	{
		this.Action = action;
		this.Context = context;
		this.Construction = construction;
	}

	public ConstructionChangeEventAction Action { get; private set; }

	public Construction Construction { get; private set; }

	public object Context { get; private set; }
}
