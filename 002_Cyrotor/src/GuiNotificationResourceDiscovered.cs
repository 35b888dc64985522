/*
 * Stacks resource-discovery events and groups matching resource deposits by city of the
 * discovering empire. A deposit counts when it lies in that city's region, matches the discovered
 * resource, and the empire has explored it. LoadEvent and AddEvent share one path, so the first
 * event and each stacked event fill the same dictionary, which the panel reads through
 * ResourcesByContext.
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
	/// <summary>
	/// Keyed by city GUID. The lists grow across stacked events and are not cleared in this class.
	/// </summary>
	private Dictionary<GameEntityGUID, List<PointOfInterest>> resourcesByContext = new Dictionary<GameEntityGUID, List<PointOfInterest>>();

	public Dictionary<GameEntityGUID, List<PointOfInterest>> ResourcesByContext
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
		if (notification is EventResourceDiscovered)
		{
			EventResourceDiscovered eventResourceDiscovered = notification as EventResourceDiscovered;
			ReadOnlyCollection<City> cities = eventResourceDiscovered.Empire.GetAgency<DepartmentOfTheInterior>().Cities;
			IGameService gameService = Services.GetService<IGameService>();
			IWorldPositionningService worldPositionningService = gameService.Game.Services.GetService<IWorldPositionningService>();
			for (int i = 0; i < cities.Count; i++)
			{
				for (int j = 0; j < cities[i].Region.PointOfInterests.Length; j++)
				{
					PointOfInterest pointOfInterest = cities[i].Region.PointOfInterests[j];
					string pointOfInterestType;
					string resourceName;
					// A point matches only if three things hold: its exploration bits share at
					// least one bit with the empire's bits, its definition has Type equal to
					// ResourceDeposit, and its ResourceName equals the discovered resource's name.
					// A missing key makes TryGetValue fail and skips the point.
					if ((worldPositionningService.GetExplorationBits(pointOfInterest.WorldPosition) & eventResourceDiscovered.Empire.Bits) > 0u && pointOfInterest.PointOfInterestDefinition.TryGetValue("Type", out pointOfInterestType) && pointOfInterestType == "ResourceDeposit" && pointOfInterest.PointOfInterestDefinition.TryGetValue("ResourceName", out resourceName) && (StaticString)resourceName == eventResourceDiscovered.ResourceDefinition.Name)
					{
						if (this.resourcesByContext.ContainsKey(cities[i].GUID))
						{
							this.resourcesByContext[cities[i].GUID].Add(pointOfInterest);
						}
						else
						{
							List<PointOfInterest> cityResources = new List<PointOfInterest>();
							cityResources.Add(pointOfInterest);
							this.resourcesByContext.Add(cities[i].GUID, cityResources);
						}
					}
				}
			}
			// The count covers the whole dictionary. Once an earlier event has added entries, a
			// new event with no matching deposit still reaches the base call.
			if (this.resourcesByContext.Count == 0)
			{
				return false;
			}
			// The base call decides whether the event is stacked, and its result becomes this
			// method's result.
			if (base.AddEvent(notification))
			{
				return true;
			}
		}
		return false;
	}
}
