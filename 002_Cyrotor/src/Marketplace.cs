using Cyrotor;

/// <summary>
/// The marketplace, where the empires trade units, heroes, resources and boosters.
/// </summary>
public class Marketplace
{
	/// <summary>
	/// The categories of tradables whose units the host sends to the clients when they are put on
	/// the market (units and heroes).
	/// </summary>
	public static readonly StaticString[] TradableUnitCategoriesToReplicate = new StaticString[]
	{
		TradableUnit.ReadOnlyCategory,
		TradableHero.ReadOnlyCategory
	};
}
