/*
 * Wraps a trade route for display with its outbound city, its destination city and the distinct
 * empires whose cities lie in its intermediate regions. All of this is resolved once in the
 * constructor through the world positioning service. A route tagged broken keeps only its outbound
 * city, leaving InboundCity null and the traversing list empty, and ToString reflects that case.
 */
using System;
using System.Collections.Generic;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Simulation;
using Cyrotor.Unity.Validator;

public class GuiTradeRoute
{
	public GuiTradeRoute(City outboundCity, TradeRoute tradeRoute)
	{
		this.TradeRoute = tradeRoute;
		this.OutboundCity = outboundCity;
		Diagnostics.Assert(this.OutboundCity != null);
		IGameService gameService = Services.GetService<IGameService>();
		IWorldPositionningService worldPositionningService = gameService.Game.Services.GetService<IWorldPositionningService>();
		Region region = worldPositionningService.GetRegion(this.TradeRoute.ToRegionIndex);
		this.TraversingEmpires = new List<Empire>();
		bool isBroken = false;
		if (tradeRoute.SimulationObject != null && tradeRoute.SimulationObject.Tags.Contains(global::TradeRoute.TradeRouteStatusBroken))
		{
			isBroken = true;
		}
		if (!isBroken)
		{
			for (int i = 0; i < this.TradeRoute.IntermediateRegions.Count; i++)
			{
				Region intermediateRegion = worldPositionningService.GetRegion(this.TradeRoute.IntermediateRegions[i]);
				// Each empire is listed once, in the order its first city appears along the
				// intermediate regions; regions without a city add nothing.
				if (intermediateRegion.City != null && !this.TraversingEmpires.Contains(intermediateRegion.City.Empire))
				{
					this.TraversingEmpires.Add(intermediateRegion.City.Empire);
				}
			}
			this.InboundCity = region.City;
			Diagnostics.Assert(this.InboundCity != null);
		}
	}

	public TradeRoute TradeRoute { get; private set; }

	public City OutboundCity { get; private set; }

	public City InboundCity { get; private set; }

	public List<Empire> TraversingEmpires { get; private set; }

	public float GetPropertyValue(StaticString propertyName)
	{
		// Returns 0 when the route has no simulation object instead of failing.
		if (this.TradeRoute != null && this.TradeRoute.SimulationObject != null)
		{
			return this.TradeRoute.SimulationObject.GetPropertyValue(propertyName);
		}
		return 0f;
	}

	public override string ToString()
	{
		if (this.InboundCity != null)
		{
			return this.OutboundCity.LocalizedName + " -> " + this.InboundCity.LocalizedName;
		}
		return this.OutboundCity.LocalizedName + " ->< ";
	}
}
