/*
 * Medium-priority notification that opens GameResearchScreen and tracks the empire's research
 * queue. LoadEvent subscribes to changes in the queue. The handler hides the notification while
 * the queue has entries and shows it when the queue is empty. ReleaseEvent unsubscribes.
 */
using Cyrotor;
using Cyrotor.Unity.Gui;

public class GuiNotificationTechnologyNeeded : GuiNotification
{
	#region Privates
	private DepartmentOfScience departmentOfScience;
	#endregion


	public GuiNotificationTechnologyNeeded() : base()
	{
		base.GuiNotificationPanelType = typeof(GameResearchScreen);
		base.Priority = GuiNotificationPriority.Medium;
	}

	public override bool CanProcessEndTurn()
	{
		// End of turn may proceed once the notification is read or while any research is queued.
		return this.Unread == false || departmentOfScience.ResearchQueue.Length > 0;
	}

	public override bool LoadEvent(Cyrotor.Unity.Event.Event raisedEvent)
	{
		// Because && short-circuits, base.LoadEvent runs only for an EventTechnologyNeeded, and
		// departmentOfScience is set only after it succeeds.
		if (raisedEvent is EventTechnologyNeeded && base.LoadEvent(raisedEvent))
		{
			EventTechnologyNeeded eventTechnologyNeeded = raisedEvent as EventTechnologyNeeded;
			this.departmentOfScience = eventTechnologyNeeded.Empire.GetAgency<DepartmentOfScience>();
			this.departmentOfScience.ResearchQueue.CollectionChanged += new System.ComponentModel.CollectionChangeEventHandler(ResearchQueue_CollectionChanged);
			return true;
		}
		return false;
	}

	public override void ReleaseEvent()
	{
		base.ReleaseEvent();

		if (this.departmentOfScience != null)
		{
			// Removing a fresh delegate works because delegates built from the same method and
			// target compare equal.
			this.departmentOfScience.ResearchQueue.CollectionChanged -= new System.ComponentModel.CollectionChangeEventHandler(ResearchQueue_CollectionChanged);
			this.departmentOfScience = null;
		}
	}

	private void ResearchQueue_CollectionChanged(object sender, System.ComponentModel.CollectionChangeEventArgs e)
	{
		base.Visible = (this.departmentOfScience.ResearchQueue.Length == 0);
		// A notification that becomes hidden is also closed if it was open.
		if (base.Visible == false && this.Open == true)
		{
			this.Open = false;
		}
		base.GuiNotificationService.Refresh();
	}
}
