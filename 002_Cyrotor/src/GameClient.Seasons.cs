using System.Collections;
using System.Linq;
using Cyrotor;
using Cyrotor.Unity.Game.Orders;

/// <summary>
/// Each client's processing of the season orders: the new season and its effects, the votes, the
/// bids for immunity to the winter and their settling; and the wind that the weather control
/// sets.
/// </summary>
[OrderProcessor(typeof(OrderChangeSeason), "ChangeSeason")]
[OrderProcessor(typeof(OrderVoteForSeasonEffect), "VoteForSeasonEffect")]
[OrderProcessor(typeof(OrderWinterImmunityBid), "WinterImmunityBid")]
[OrderProcessor(typeof(OrderUpdateWinterImmunityBids), "UpdateWinterImmunityBids")]
[OrderProcessor(typeof(OrderSetWindPreferences), "SetWindPreferences")]
public partial class GameClient
{
	private IEnumerator ChangeSeasonProcessor(OrderChangeSeason order)
	{
		SeasonManager seasonManager = (this.Game != null) ? this.Game.GetService<ISeasonService>() as SeasonManager : null;
		if (seasonManager != null)
		{
			seasonManager.OverrideSeasonSettings(order.Seasons, order.NewSeasonName, order.OldSeasonName, order.FollowingSeasonName, order.PickedSeasonEffectName, order.PreselectedSeasonEffectNames, order.PreselectedSeasonEffectBaseVotes, order.CurrentSeasonIntensityName);
		}
		yield break;
	}

	/// <summary>
	/// The empire pays the votes; the effect counts them, and shows them at once to the empire that
	/// cast them.
	/// </summary>
	private IEnumerator VoteForSeasonEffectProcessor(OrderVoteForSeasonEffect order)
	{
		ISeasonService seasonService = (this.Game != null) ? this.Game.GetService<ISeasonService>() : null;
		SeasonEffect seasonEffect = (seasonService != null) ? seasonService.GetCandidateEffectsForSeasonType(Season.ReadOnlyWinter).FirstOrDefault((SeasonEffect candidate) => candidate.SeasonEffectDefinition.Name == order.SeasonEffectName) : null;
		if (seasonEffect == null || order.EmpireIndex < 0 || order.EmpireIndex >= this.Game.Empires.Length)
		{
			yield break;
		}
		global::Empire empire = this.Game.Empires[order.EmpireIndex];
		if (!empire.GetAgency<DepartmentOfTheTreasury>().TryTransferResources(empire.SimulationObject, DepartmentOfTheTreasury.Resources.Orb, -order.VoteCost))
		{
			Diagnostics.LogError("[Net] The votes of empire #{0} could not be paid.", order.EmpireIndex);
			yield break;
		}
		seasonEffect.VoteCount += order.VoteCount;
		if (seasonEffect.DisplayedVoteCountByEmpire != null && order.EmpireIndex < seasonEffect.DisplayedVoteCountByEmpire.Length)
		{
			seasonEffect.DisplayedVoteCountByEmpire[order.EmpireIndex] += order.VoteCount;
		}
	}

	/// <summary>
	/// The former bid goes back to the empire and the new one is taken; the season manager keeps
	/// it until the winter settles the bids.
	/// </summary>
	private IEnumerator WinterImmunityBidProcessor(OrderWinterImmunityBid order)
	{
		ISeasonService seasonService = (this.Game != null) ? this.Game.GetService<ISeasonService>() : null;
		if (seasonService == null || order.EmpireIndex < 0 || order.EmpireIndex >= this.Game.Empires.Length)
		{
			yield break;
		}
		global::Empire empire = this.Game.Empires[order.EmpireIndex];
		float added = order.Value - seasonService.GetImmunityBid(order.EmpireIndex);
		if (!empire.GetAgency<DepartmentOfTheTreasury>().TryTransferResources(empire.SimulationObject, DepartmentOfTheTreasury.Resources.Orb, -added))
		{
			Diagnostics.LogError("[Net] The bid of empire #{0} could not be paid.", order.EmpireIndex);
			yield break;
		}
		seasonService.WinterImmunityBid(order.EmpireIndex, order.Value);
	}

	/// <summary>
	/// The outbid get their orbs back; as the winter begins, the best bidder becomes immune to it.
	/// </summary>
	private IEnumerator UpdateWinterImmunityBidsProcessor(OrderUpdateWinterImmunityBids order)
	{
		SeasonManager seasonManager = this.Game.GetService<ISeasonService>() as SeasonManager;
		if (seasonManager != null)
		{
			seasonManager.UpdateWinterImmunityBids(order.StartWinter);
		}
		yield break;
	}

	/// <summary>
	/// The weather's wind is the one set, which carries the weathers it moves at the turn's end.
	/// </summary>
	private IEnumerator SetWindPreferencesProcessor(OrderSetWindPreferences order)
	{
		IWeatherService weatherService = this.Game.GetService<IWeatherService>();
		if (weatherService != null)
		{
			weatherService.ControlledWind = new Wind(order.WindDirection, order.WindStrength);
			weatherService.OnWindChange();
		}
		yield break;
	}
}
