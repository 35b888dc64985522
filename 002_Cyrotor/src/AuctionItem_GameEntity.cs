/*
 * Wraps a game entity and a score as an auction item. Items are ordered by score, with the entity
 * GUID as a tie-breaker.
 */
using System;
using Cyrotor;
using Cyrotor.Unity.Simulation;

public class AuctionItem_GameEntity : IAuctionItem
{
	public AuctionItem_GameEntity(IGameEntity gameEntity, float score)
	{
		this.GameEntity = gameEntity;
		this.Score = score;
	}

	public IGameEntity GameEntity { get; set; }

	public GameEntityGUID ItemGuid
	{
		get
		{
			return this.GameEntity.GUID;
		}
	}

	public virtual bool NeedToBeRemoved
	{
		get
		{
			// Always true, so each sale removes the item from its auction.
			return true;
		}
	}

	public float Score { get; set; }

	public int CompareTo(IAuctionItem item)
	{
		int comparison = this.Score.CompareTo(item.Score);
		// The GUID tie-break applies only when both items wrap game entities; otherwise equal
		// scores compare as 0.
		if (comparison == 0 && item is AuctionItem_GameEntity)
		{
			comparison = this.ItemGuid.CompareTo((item as AuctionItem_GameEntity).ItemGuid);
		}
		return comparison;
	}
}
