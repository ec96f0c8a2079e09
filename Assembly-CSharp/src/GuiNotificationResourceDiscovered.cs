/*
 * A stackable notification that groups discovered resources by city. For each added event it scans
 * every city of the discovering empire. When a point of interest in a city's region is explored by
 * that empire, is a resource deposit, and names the discovered resource, that resource is recorded
 * under the city's GUID. LoadEvent takes the same path.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Cyrotor;
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;

public class GuiNotificationResourceDiscovered : GuiStackableNotification
{
	private Dictionary<GameEntityGUID, List<ResourceDefinition>> resourcesByContext = new Dictionary<GameEntityGUID, List<ResourceDefinition>>();

	public Dictionary<GameEntityGUID, List<ResourceDefinition>> ResourcesByContext
	{
		get
		{
			return this.resourcesByContext;
		}
	}

	public override bool LoadEvent(Event notification)
	{
		return this.AddEvent(notification);
	}

	public override bool AddEvent(Event notification)
	{
		// Events of other types are rejected without changing the map.
		if (!(notification is EventResourceDiscovered))
		{
			return false;
		}
		EventResourceDiscovered eventResourceDiscovered = notification as EventResourceDiscovered;
		ReadOnlyCollection<City> cities = eventResourceDiscovered.Empire.GetAgency<DepartmentOfTheInterior>().Cities;
		IGameService service = Services.GetService<IGameService>();
		IWorldPositionningService worldPositionningService = service.Game.Services.GetService<IWorldPositionningService>();
		string key;
		string resourceName;
		for (int i = 0; i < cities.Count; i++)
		{
			for (int j = 0; j < cities[i].Region.PointOfInterests.Length; j++)
			{
				PointOfInterest pointOfInterest = cities[i].Region.PointOfInterests[j];
				// A non-zero AND of the tile's exploration bits with the empire's bits means this
				// empire has explored the deposit. The type and name keys must both be present and
				// match.
				if ((worldPositionningService.GetExplorationBits(pointOfInterest.WorldPosition) & eventResourceDiscovered.Empire.Bits) > 0 && pointOfInterest.PointOfInterestDefinition.TryGetValue((StaticString)"Type", out key) && key == "ResourceDeposit" && pointOfInterest.PointOfInterestDefinition.TryGetValue((StaticString)"ResourceName", out resourceName) && (StaticString)resourceName == eventResourceDiscovered.ResourceDefinition.Name)
				{
					// Each matching deposit adds one entry, so two matching deposits in one region
					// put the same definition twice in that city's list.
					if (this.resourcesByContext.ContainsKey(cities[i].GUID))
					{
						this.resourcesByContext[cities[i].GUID].Add(eventResourceDiscovered.ResourceDefinition);
					}
					else
					{
						List<ResourceDefinition> resources = new List<ResourceDefinition>();
						resources.Add(eventResourceDiscovered.ResourceDefinition);
						this.resourcesByContext.Add(cities[i].GUID, resources);
					}
				}
			}
		}
		// The count is checked on the whole map, which keeps entries from earlier events. Only the
		// first event with no match is refused, and after that later non-matching events still
		// reach the base.
		return this.resourcesByContext.Count != 0 && base.AddEvent(notification);
	}
}
