/*
 * Turns a hero bought on the market into a hero of the buying empire. The code resolves a unit
 * design that matches this tradable's barcode, then fetches the traded unit by GUID from the trade
 * management service. It attaches that design to the unit, makes the unit a hero through the
 * education department and registers it as a game entity. An EventHeroAvailable notification
 * follows when the event service exists.
 */
using System;
using System.Linq;
using Cyrotor;
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;

public class TradableHero : TradableUnit
{
	public static StaticString ReadOnlyCategory = new StaticString("TradableHero");

	public TradableHero()
	{
	}

	/// <summary>
	/// Returns true only after the hero has been created and registered. A missing agency, service,
	/// design or unit gives false.
	/// </summary>
	public override bool TryAllocateTo(Empire empire, float quantity, params object[] parameters)
	{
		if (empire == null)
		{
			throw new NullReferenceException("empire");
		}

		DepartmentOfEducation departmentOfEducation = empire.GetAgency<DepartmentOfEducation>();
		if (departmentOfEducation != null)
		{
			IGameService gameService = Services.GetService<IGameService>();
			if (gameService != null && gameService.Game != null)
			{
				ITradeManagementService tradeManagementService = gameService.Game.Services.GetService<ITradeManagementService>();
				if (tradeManagementService == null)
				{
					return false;
				}
				UnitDesign unitDesign = null;
				DepartmentOfDefense departmentOfDefense = empire.GetAgency<DepartmentOfDefense>();
				if (departmentOfDefense != null)
				{
					// The empire's own available design with the same barcode is used first.
					unitDesign = (from design in departmentOfDefense.UnitDesignDatabase.GetAvailableUnitDesignsAsEnumerable()
					where design.Barcode == this.Barcode
					select design).FirstOrDefault<UnitDesign>();
				}
				if (unitDesign == null)
				{
					// Otherwise the design kept by the trade service is registered as a hero
					// design. The returned design replaces the retrieved one and gets this
					// tradable's barcode.
					tradeManagementService.TryRetrieveUnitDesign(this.Barcode, out unitDesign);
					if (unitDesign != null)
					{
						unitDesign = departmentOfDefense.RegisterHeroUnitDesign(unitDesign);
						unitDesign.Barcode = this.Barcode;
					}
				}
				Unit unit;
				if (unitDesign != null && tradeManagementService.TryRetrieveUnit(this.GameEntityGUID, out unit))
				{
					// The unit's current design must share the barcode. The unit is then moved
					// onto the empire's design object before it becomes a hero.
					Diagnostics.Assert(unit.UnitDesign.Barcode == unitDesign.Barcode);
					unit.UnitDesign = unitDesign;
					departmentOfEducation.CreateHero(unit);
					IGameEntityRepositoryService gameEntityRepositoryService = gameService.Game.Services.GetService<IGameEntityRepositoryService>();
					if (gameEntityRepositoryService != null)
					{
						gameEntityRepositoryService.Register(unit);
						unit.Refresh(true);
						unit.UpdateExperienceReward(empire);
						unit.UpdateShiftingForm();
						IEventService eventService = Services.GetService<IEventService>();
						if (eventService != null)
						{
							eventService.Notify(new EventHeroAvailable(empire, unit));
						}
						return true;
					}
					// Without an entity repository the hero created above is removed again, and
					// allocation reports failure.
					departmentOfEducation.InternalRemoveHero(unit);
				}
			}
		}
		return false;
	}
}
