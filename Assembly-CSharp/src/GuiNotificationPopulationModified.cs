/*
 * Stackable notification that records population changes for each city GUID and opens the
 * population modified panel. The first event and every later stacked event take the same path
 * through AddEvent.
 */
using System.Collections.Generic;
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Framework;

public class GuiNotificationPopulationModified : GuiStackableNotification
{
	public AgePrimitiveImage ConstructionImage;

	private Dictionary<GameEntityGUID, GuiNotificationPopulationModified.PopulationEvolution> evolutionByGUID = new Dictionary<GameEntityGUID, GuiNotificationPopulationModified.PopulationEvolution>();

	public GuiNotificationPopulationModified()
	{
		this.autoshow = Services.GetService<IGuiNotificationSettingsService>().AutoPopupNotificationPopulationModified;
		base.GuiNotificationPanelType = typeof(NotificationPanelPopulationModified);
	}

	public Dictionary<GameEntityGUID, GuiNotificationPopulationModified.PopulationEvolution> EvolutionByContext
	{
		get
		{
			return this.evolutionByGUID;
		}
	}

	public override bool LoadEvent(Event notification)
	{
		return this.AddEvent(notification);
	}

	public override bool AddEvent(Event notification)
	{
		if (notification is EventPopulationModified)
		{
			EventPopulationModified eventPopulationModified = notification as EventPopulationModified;
			// Assigning by key keeps one entry per city. A city reported going from 4 to 5 and
			// then from 5 to 6 ends with the pair 5 and 6, so the last event wins rather than
			// spanning both changes.
			this.evolutionByGUID[eventPopulationModified.City.GUID] = new GuiNotificationPopulationModified.PopulationEvolution(eventPopulationModified.OldPopulation, eventPopulationModified.NewPopulation);
			return base.AddEvent(notification);
		}
		return false;
	}

	/// <summary>
	/// Old and new population of one city, as given by that city's latest event.
	/// </summary>
	public class PopulationEvolution
	{
		public float OldValue;

		public float NewValue;

		public PopulationEvolution(float oldValue, float newValue)
		{
			this.OldValue = oldValue;
			this.NewValue = newValue;
		}
	}
}
