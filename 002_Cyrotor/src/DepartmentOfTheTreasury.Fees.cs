using System;
using System.Collections.Generic;
using Cyrotor;

/// <summary>
/// The department of the treasury's fees: the toll a Roving Clans empire takes on the other
/// empires' marketplace transactions, and the price of forcing shifters into their other form.
/// </summary>
public partial class DepartmentOfTheTreasury
{
	/// <summary>
	/// The empire property giving the share of a transaction's price taken as toll (0.1: a tenth).
	/// </summary>
	public static readonly StaticString TollFeeRatio = new StaticString("TollFeeRatio");

	/// <summary>
	/// The unit property giving what forcing the unit into its other form costs, in orbs.
	/// </summary>
	public static readonly StaticString ForceShiftingCost = new StaticString("ForceShiftingCost");

	/// <summary>
	/// The toll the empire takes on a marketplace transaction: the empire's share of its price (a
	/// sale's as a purchase's); nothing on its own transactions.
	/// </summary>
	public float GetRovingClansTollFee(TradableTransaction transaction)
	{
		if (transaction == null || base.Empire == null || transaction.EmpireIndex == (uint)base.Empire.Index)
		{
			return 0f;
		}
		return Math.Abs(transaction.Price) * base.Empire.GetPropertyValue(DepartmentOfTheTreasury.TollFeeRatio);
	}

	/// <summary>
	/// What forcing the units into their other form costs, paid at once in orbs: the sum of the
	/// units' own prices.
	/// </summary>
	public ConstructionCost[] GetUnitForceShiftingCost(IEnumerable<Unit> units)
	{
		float value = 0f;
		if (units != null)
		{
			foreach (Unit unit in units)
			{
				if (unit != null)
				{
					value += unit.GetPropertyValue(DepartmentOfTheTreasury.ForceShiftingCost);
				}
			}
		}
		return new ConstructionCost[]
		{
			new ConstructionCost(DepartmentOfTheTreasury.Resources.Orb, value, true, false)
		};
	}
}
