/*
 * A game-entity auction item that carries a population count. The item stays in its auction until
 * that count reaches zero.
 */
using Cyrotor;
using Cyrotor.Unity.Simulation;

public class AuctionItem_Population : AuctionItem_GameEntity
{
	public AuctionItem_Population(IGameEntity gameEntity, float score, StaticString sourcePropertyName, int availablePopulation) : base(gameEntity, score)
	{
		this.SourcePropertyName = sourcePropertyName;
		this.AvailablePopulation = availablePopulation;
	}

	public int AvailablePopulation { get; set; }

	public override bool NeedToBeRemoved
	{
		get
		{
			// While population remains, Auction.SellNext keeps the item at the head of the list
			// and sells it again.
			return this.AvailablePopulation == 0;
		}
	}

	public StaticString SourcePropertyName { get; set; }
}
