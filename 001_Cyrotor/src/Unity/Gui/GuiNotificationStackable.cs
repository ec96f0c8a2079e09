
namespace Cyrotor.Unity.Gui
{
    /// <summary>
    /// A notification that gathers the later events of its kind (AddEvent) instead of making one each.
    /// </summary>
    public class GuiNotificationStackable : GuiNotification
    {
        public virtual bool AddEvent(Cyrotor.Unity.Event.Event raisedEvent)
        {
            this.Unread = true;
            return true;
        }
    }
}
