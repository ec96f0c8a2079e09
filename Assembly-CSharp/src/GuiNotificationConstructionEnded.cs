/*
 * Stackable notification that groups finished constructions by the GUID of their context and opens
 * the construction-ended panel. LoadEvent and AddEvent share one path, so the first event and
 * every later stacked event are recorded the same way. Each element is added to its context's list
 * before the base stacking runs.
 */
using System.Collections.Generic;
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Framework;

public class GuiNotificationConstructionEnded : GuiStackableNotification
{
	public AgePrimitiveImage ConstructionImage;

	private Dictionary<GameEntityGUID, List<ConstructibleElement>> constructibleByContext = new Dictionary<GameEntityGUID, List<ConstructibleElement>>();

	public GuiNotificationConstructionEnded()
	{
		this.autoshow = Services.GetService<IGuiNotificationSettingsService>().AutoPopupNotificationConstructionEnded;
		base.GuiNotificationPanelType = typeof(NotificationPanelConstructionEnded);
	}

	public Dictionary<GameEntityGUID, List<ConstructibleElement>> ConstructibleByContext
	{
		get
		{
			return this.constructibleByContext;
		}
	}

	public override bool LoadEvent(Event notification)
	{
		return this.AddEvent(notification);
	}

	public override bool AddEvent(Event notification)
	{
		if (notification is EventConstructionEnded)
		{
			EventConstructionEnded eventConstructionEnded = notification as EventConstructionEnded;
			// Two constructions ending in the same context give one list of two elements. A
			// context not seen before gets a new list with one element.
			if (this.constructibleByContext.ContainsKey(eventConstructionEnded.Context))
			{
				this.constructibleByContext[eventConstructionEnded.Context].Add(eventConstructionEnded.ConstructibleElement);
			}
			else
			{
				List<ConstructibleElement> constructibles = new List<ConstructibleElement>();
				constructibles.Add(eventConstructionEnded.ConstructibleElement);
				this.constructibleByContext.Add(eventConstructionEnded.Context, constructibles);
			}
			return base.AddEvent(notification);
		}
		return false;
	}
}
