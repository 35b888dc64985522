/*
 * Keeps each city's militia near a target size, once per game turn, for major empires only. The
 * target is the militia's maximum slot count scaled by a curve of the empire's ownership of the
 * city. If no curve is set, the full slot count is used. Missing units are requested through a
 * create order, at most 10 per update. Extra units are removed through a destroy order, taken from
 * the end of the standard unit list. Both kinds of order are posted to the empire's server player
 * controller.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Game.Orders;
using Cyrotor.Unity.Simulation;
using Cyrotor.Unity.Simulation.Advanced;
using Cyrotor.Xml;
using Cyrotor.Xml.Serialization;
using UnityEngine;

public partial class DepartmentOfTheInterior : Agency, IXmlSerializable
{
	[Flags]
	public enum BesiegingSeafaringArmyStatus
	{
		CityDefensePointLossPerTurn = 0
	}

	private IEnumerator UpdateMilitia()
	{
	    {
	        IGameService gameService = Services.GetService<IGameService>();
	        Diagnostics.Assert(gameService != null);
	        Diagnostics.Assert(gameService.Game != null);
	        Game game;
	        game = (gameService.Game as Game);
	        // Minor empires and a missing game exit at once without updating anything.
	        if (base.Empire is MajorEmpire && game != null)
	        {
	            // The turn guard makes further calls within the same turn do nothing.
	            if (this.TurnWhenMilitiaWasLastUpdated < game.Turn)
	            {
	                for (int i = 0; i < this.cities.Count; i++)
	                {
	                    // Besieged cities, cities without a militia and razed cities keep their
	                    // militia unchanged.
	                    if (this.cities[i].BesiegingEmpire != null)
	                    {
	                        continue;
	                    }
	                    if (this.cities[i].Militia == null)
	                    {
	                        continue;
	                    }
	                    if (this.cities[i].SimulationObject.Tags.Contains(City.TagCityStatusRazed))
	                    {
	                        continue;
	                    }
	                    float militiaRatio = 1f;
	                    if (DepartmentOfTheInterior.MilitiaRecoverByOwnershipCurve != null)
	                    {
	                        // The curve is evaluated at this empire's ownership value for the
	                        // city.
	                        militiaRatio = DepartmentOfTheInterior.MilitiaRecoverByOwnershipCurve.Evaluate(this.cities[i].Ownership[base.Empire.Index]);
	                    }
	                    int unitsCount = this.cities[i].Militia.UnitsCount;
	                    int maximumUnitSlotCount = (int)this.cities[i].Militia.GetPropertyValue(SimulationProperties.MaximumUnitSlotCount);
	                    // The cast truncates the result. For example, 8 slots at ratio 0.55 gives
	                    // 4.4, so the target is 4.
	                    int targetUnitsCount = (int)(maximumUnitSlotCount * militiaRatio);
	                    if (unitsCount < targetUnitsCount)
	                    {
	                        // For example, with a target of 4 and 1 existing unit, 3 units are
	                        // created. A gap of 25 creates only 10 this turn, and the rest waits
	                        // for later turns.
	                        int unitsToCreateCount = Math.Min(targetUnitsCount - unitsCount, 10);
	                        GameEntityGUID[] newUnitGUIDs = new GameEntityGUID[unitsToCreateCount];
	                        for (int j = 0; j < newUnitGUIDs.Length; j++)
	                        {
	                            // The new units' GUIDs are generated here and sent with the order.
	                            newUnitGUIDs[j] = this.GameEntityRepositoryService.GenerateGUID();
	                        }
	                        OrderCreateMilitiaUnits order = new OrderCreateMilitiaUnits(base.Empire.Index);
	                        order.CityGameEntityGUID = this.cities[i].GUID;
	                        order.GameEntityGUIDs = newUnitGUIDs;
	                        ((MajorEmpire)base.Empire).PlayerControllers.Server.PostOrder(order);
	                    }
	                    // This check and the creation check are exclusive, so one pass issues at
	                    // most one order per city.
	                    if (targetUnitsCount < unitsCount)
	                    {
	                        Unit[] standardUnitsAsArray = this.cities[i].Militia.StandardUnitsAsArray;
	                        // Units are destroyed only from the standard units, capped at how many
	                        // exist. With 6 units and a target of 4, the last two standard units
	                        // are removed.
	                        int unitsToDestroyCount = Math.Min(unitsCount - targetUnitsCount, standardUnitsAsArray.Length);
	                        GameEntityGUID[] destroyedUnitGUIDs = new GameEntityGUID[unitsToDestroyCount];
	                        for (int k = 0; k < destroyedUnitGUIDs.Length; k++)
	                        {
	                            destroyedUnitGUIDs[k] = standardUnitsAsArray[standardUnitsAsArray.Length - k - 1].GUID;
	                        }
	                        OrderDestroyMilitiaUnits order = new OrderDestroyMilitiaUnits(base.Empire.Index);
	                        order.CityGameEntityGUID = this.cities[i].GUID;
	                        order.GameEntityGUIDs = destroyedUnitGUIDs;
	                        ((MajorEmpire)base.Empire).PlayerControllers.Server.PostOrder(order);
	                    }
	                }
	                // The turn is recorded even when no city needed an order.
	                this.TurnWhenMilitiaWasLastUpdated = game.Turn;
	            }
	            yield break;
	        }
	    }
	    yield break;
	}
}
