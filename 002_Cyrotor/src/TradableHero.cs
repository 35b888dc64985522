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
	/// Returns false when the trade service, design or unit cannot be found, or the entity
	/// repository is missing.
	/// </summary>
	public override bool TryAllocateTo(Empire empire, float quantity, params object[] parameters)
	{
		if (empire == null)
		{
			throw new NullReferenceException("empire");
		}

		DepartmentOfEducation agency = empire.GetAgency<DepartmentOfEducation>();
		if (agency != null)
		{
			IGameService service = Services.GetService<IGameService>();
			if (service != null && service.Game != null)
			{
				ITradeManagementService service2 = service.Game.Services.GetService<ITradeManagementService>();
				if (service2 == null)
				{
					return false;
				}
				UnitDesign unitDesign = null;
				DepartmentOfDefense agency2 = empire.GetAgency<DepartmentOfDefense>();
				if (agency2 != null)
				{
					// Prefers a design the empire already has with the same barcode.
					unitDesign = (from iterator in agency2.UnitDesignDatabase.GetAvailableUnitDesignsAsEnumerable()
					where iterator.Barcode == this.Barcode
					select iterator).FirstOrDefault<UnitDesign>();
				}
				if (unitDesign == null)
				{
					// Otherwise the design held by trade management is registered with the empire.
					service2.TryRetrieveUnitDesign(this.Barcode, out unitDesign);
					if (unitDesign != null)
					{
						unitDesign = agency2.RegisterHeroUnitDesign(unitDesign);
						// The registered design gets the traded barcode so later lookups by
						// barcode find it.
						unitDesign.Barcode = this.Barcode;
					}
				}
				Unit unit;
				if (unitDesign != null && service2.TryRetrieveUnit(this.GameEntityGUID, out unit))
				{
					// The unit then points to the empire's design object; barcodes must already
					// match.
					Diagnostics.Assert(unit.UnitDesign.Barcode == unitDesign.Barcode);
					unit.UnitDesign = unitDesign;
					agency.CreateHero(unit);
					IGameEntityRepositoryService service3 = service.Game.Services.GetService<IGameEntityRepositoryService>();
					if (service3 != null)
					{
						service3.Register(unit);
						unit.Refresh(true);
						unit.UpdateExperienceReward(empire);
						unit.UpdateShiftingForm();
						IEventService service4 = Services.GetService<IEventService>();
						if (service4 != null)
						{
							service4.Notify(new EventHeroAvailable(empire, unit));
						}
						return true;
					}
					// Without a repository the hero is removed again so the empire keeps no
					// unregistered hero.
					agency.InternalRemoveHero(unit);
				}
			}
		}
		return false;
	}
}
