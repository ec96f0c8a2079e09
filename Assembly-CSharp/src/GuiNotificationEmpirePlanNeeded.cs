/*
 * Low-priority notification that opens the empire plan modal panel. It can neither be dismissed
 * nor let the turn end until the empire's planning department reports that a plan has been chosen.
 * That department is fetched only when LoadEvent succeeds, so CanDismiss and CanProcessEndTurn
 * depend on a successful load first.
 */
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Gui;

public class GuiNotificationEmpirePlanNeeded : GuiNotification
{
	private DepartmentOfPlanificationAndDevelopment departmentOfPlanificationAndDevelopment;

	public GuiNotificationEmpirePlanNeeded()
	{
		this.Priority = GuiNotification.GuiNotificationPriority.Low;
		base.GuiNotificationPanelType = typeof(EmpirePlanModalPanel);
	}

	public override bool CanDismiss()
	{
		return this.departmentOfPlanificationAndDevelopment.IsEmpirePlanChoiced;
	}

	public override bool CanProcessEndTurn()
	{
		return this.departmentOfPlanificationAndDevelopment.IsEmpirePlanChoiced;
	}

	public override bool LoadEvent(Event raisedEvent)
	{
		if (raisedEvent is EventEmpirePlanNeeded && base.LoadEvent(raisedEvent))
		{
			EventEmpirePlanNeeded eventEmpirePlanNeeded = raisedEvent as EventEmpirePlanNeeded;
			this.departmentOfPlanificationAndDevelopment = eventEmpirePlanNeeded.Empire.GetAgency<DepartmentOfPlanificationAndDevelopment>();
			return true;
		}
		return false;
	}
}
