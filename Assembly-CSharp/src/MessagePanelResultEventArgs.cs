/*
 * Event data carrying the MessagePanelResult produced by a button press or an expired countdown.
 */
using System;

public class MessagePanelResultEventArgs : EventArgs
{
	public MessagePanelResultEventArgs(MessagePanelResult result)
	{
		this.Result = result;
	}

	public MessagePanelResult Result
	{
		get;
		private set;
	}
}
