using System;
using System.Linq;
using Cyrotor;
using Cyrotor.Unity.Game.Orders;

/// <summary>
/// The server's checks of the season orders: the season manager's change of season, the votes for
/// the next winter's effects and the bids for immunity to it, both paid in orbs, and the settling
/// of the bids; and of the wind that the weather control sets.
/// </summary>
[OrderProcessor(typeof(OrderChangeSeason), "ChangeSeason")]
[OrderProcessor(typeof(OrderVoteForSeasonEffect), "VoteForSeasonEffect")]
[OrderProcessor(typeof(OrderWinterImmunityBid), "WinterImmunityBid")]
[OrderProcessor(typeof(OrderUpdateWinterImmunityBids), "UpdateWinterImmunityBids")]
[OrderProcessor(typeof(OrderSetWindPreferences), "SetWindPreferences")]
public partial class GameServer
{
	/// <summary>
	/// The season manager posts the change itself; it only needs a season to change to.
	/// </summary>
	private bool ChangeSeasonPreprocessor(OrderChangeSeason order)
	{
		return this.Game != null && this.Game.GetService<ISeasonService>() != null && !string.IsNullOrEmpty(order.NewSeasonName);
	}

	/// <summary>
	/// A vote goes to one of the next winter's candidate effects; it costs the empire's prayer
	/// cost (rounded up, as the altar shows it) for each vote, which the order gets.
	/// </summary>
	private bool VoteForSeasonEffectPreprocessor(OrderVoteForSeasonEffect order)
	{
		ISeasonService seasonService = (this.Game != null) ? this.Game.GetService<ISeasonService>() : null;
		global::Empire empire = this.GetOrderEmpire(order.EmpireIndex);
		if (seasonService == null || empire == null || order.VoteCount <= 0 || !seasonService.GetCandidateEffectsForSeasonType(Season.ReadOnlyWinter).Any((SeasonEffect seasonEffect) => seasonEffect.SeasonEffectDefinition.Name == order.SeasonEffectName))
		{
			Diagnostics.LogError("[Net] Order preprocessing failed because '{0}' is not a candidate effect of the next winter.", order.SeasonEffectName);
			return false;
		}
		order.VoteCost = (float)Math.Ceiling(seasonService.ComputePrayerOrbCost(empire)) * order.VoteCount;
		DepartmentOfTheTreasury departmentOfTheTreasury = empire.GetAgency<DepartmentOfTheTreasury>();
		if (departmentOfTheTreasury == null || !departmentOfTheTreasury.CanAfford(order.VoteCost, DepartmentOfTheTreasury.Resources.Orb))
		{
			Diagnostics.LogError("[Net] Order preprocessing failed because the empire cannot pay {0} orbs for its votes.", order.VoteCost);
			return false;
		}
		return true;
	}

	/// <summary>
	/// A bid must beat every other empire's; the empire pays what it adds to its own former bid.
	/// </summary>
	private bool WinterImmunityBidPreprocessor(OrderWinterImmunityBid order)
	{
		ISeasonService seasonService = (this.Game != null) ? this.Game.GetService<ISeasonService>() : null;
		global::Empire empire = this.GetOrderEmpire(order.EmpireIndex);
		if (seasonService == null || !(empire is MajorEmpire) || order.Value <= 0)
		{
			return false;
		}
		for (int index = 0; index < this.Game.Empires.Length; index++)
		{
			if (index != order.EmpireIndex && this.Game.Empires[index] is MajorEmpire && seasonService.GetImmunityBid(index) >= order.Value)
			{
				Diagnostics.LogError("[Net] Order preprocessing failed because the bid of empire #{0} is as high.", index);
				return false;
			}
		}
		DepartmentOfTheTreasury departmentOfTheTreasury = empire.GetAgency<DepartmentOfTheTreasury>();
		if (departmentOfTheTreasury == null || !departmentOfTheTreasury.CanAfford(order.Value - seasonService.GetImmunityBid(order.EmpireIndex), DepartmentOfTheTreasury.Resources.Orb))
		{
			Diagnostics.LogError("[Net] Order preprocessing failed because the empire cannot pay its bid of {0} orbs.", order.Value);
			return false;
		}
		return true;
	}

	private bool UpdateWinterImmunityBidsPreprocessor(OrderUpdateWinterImmunityBids order)
	{
		return this.Game != null && this.Game.GetService<ISeasonService>() is SeasonManager;
	}

	/// <summary>
	/// The wind blows towards one of the six directions of a tile, at a strength of no tile or
	/// more.
	/// </summary>
	private bool SetWindPreferencesPreprocessor(OrderSetWindPreferences order)
	{
		if (this.Game == null || this.Game.GetService<IWeatherService>() == null || order.WindDirection < 0 || order.WindDirection > 5 || order.WindStrength < 0)
		{
			Diagnostics.LogError("[Net] Order preprocessing failed because the wind ({0}, {1}) is not valid.", order.WindDirection, order.WindStrength);
			return false;
		}
		return true;
	}

	private global::Empire GetOrderEmpire(int empireIndex)
	{
		if (this.Game == null || this.Game.Empires == null || empireIndex < 0 || empireIndex >= this.Game.Empires.Length)
		{
			return null;
		}
		return this.Game.Empires[empireIndex];
	}
}
