
namespace Cyrotor.Unity.Gui
{
	/// <summary>
	/// A notification that gathers the later events of its kind (AddEvent) instead of making one each, the last one
	/// as its raised event; a game notification, so that the panels see the stackable ones as the game's GuiNotification.
	/// </summary>
	public class GuiNotificationStackable : global::GuiNotification
	{
		public override bool AddEvent(Cyrotor.Unity.Event.Event raisedEvent)
		{
			this.Unread = true;
			this.RaisedEvent = raisedEvent;
			return true;
		}
	}
}
