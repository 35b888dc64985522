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

	/// <summary>
	/// Runs once per game turn for major empires only; the turn stamp keeps a second call in the
	/// same turn from posting duplicate orders.
	/// </summary>
	private IEnumerator UpdateMilitia()
	{
	    {
	        IGameService service = Services.GetService<IGameService>();
	        Diagnostics.Assert(service != null);
	        Diagnostics.Assert(service.Game != null);
	        Game game;
	        game = (service.Game as Game);
	        if (base.Empire is MajorEmpire && game != null)
	        {
	            if (this.TurnWhenMilitiaWasLastUpdated < game.Turn)
	            {
	                for (int i = 0; i < this.cities.Count; i++)
	                {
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
	                    // Target fraction of militia slots, 1 when no curve is set, so the city
	                    // keeps its full slot count.
	                    float value = 1f;
	                    if (DepartmentOfTheInterior.MilitiaRecoverByOwnershipCurve != null)
	                    {
	                        value = DepartmentOfTheInterior.MilitiaRecoverByOwnershipCurve.Evaluate(this.cities[i].Ownership[base.Empire.Index]);
	                    }
	                    int unitsCount = this.cities[i].Militia.UnitsCount;
	                    int num = (int)this.cities[i].Militia.GetPropertyValue(SimulationProperties.MaximumUnitSlotCount);
	                    // Truncates toward zero, e.g. 7 slots at 0.5 gives a target of 3 units.
	                    int num2 = (int)((float)num * value);
	                    if (unitsCount < num2)
	                    {
	                        // At most 10 units are requested per city per turn, so a large gap is
	                        // closed over several turns.
	                        int num3 = Math.Min(num2 - unitsCount, 10);
	                        GameEntityGUID[] array = new GameEntityGUID[num3];
	                        for (int j = 0; j < array.Length; j++)
	                        {
	                            array[j] = this.GameEntityRepositoryService.GenerateGUID();
	                        }
	                        OrderCreateMilitiaUnits order = new OrderCreateMilitiaUnits(base.Empire.Index);
	                        order.CityGameEntityGUID = this.cities[i].GUID;
	                        order.GameEntityGUIDs = array;
	                        ((MajorEmpire)base.Empire).PlayerControllers.Server.PostOrder(order);
	                    }
	                    if (num2 < unitsCount)
	                    {
	                        // Trims from the end of the standard unit array, never more than that
	                        // array holds.
	                        Unit[] standardUnitsAsArray = this.cities[i].Militia.StandardUnitsAsArray;
	                        int num4 = Math.Min(unitsCount - num2, standardUnitsAsArray.Length);
	                        GameEntityGUID[] array2 = new GameEntityGUID[num4];
	                        for (int k = 0; k < array2.Length; k++)
	                        {
	                            array2[k] = standardUnitsAsArray[standardUnitsAsArray.Length - k - 1].GUID;
	                        }
	                        OrderDestroyMilitiaUnits order2 = new OrderDestroyMilitiaUnits(base.Empire.Index);
	                        order2.CityGameEntityGUID = this.cities[i].GUID;
	                        order2.GameEntityGUIDs = array2;
	                        ((MajorEmpire)base.Empire).PlayerControllers.Server.PostOrder(order2);
	                    }
	                }
	                // Stamped even if some cities were skipped, so they wait until next turn.
	                this.TurnWhenMilitiaWasLastUpdated = game.Turn;
	            }
	            yield break;
	        }
	    }
	    yield break;
	}
}
