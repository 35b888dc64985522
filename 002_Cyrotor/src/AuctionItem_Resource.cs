/*
 * A resource offered at auction, with its definition, score and salable amount. Its ordering
 * prefers strategic resources when scores tie.
 */
using System;
using Cyrotor;
using Cyrotor.Unity.Simulation;

public class AuctionItem_Resource : IAuctionItem
{
	public AuctionItem_Resource(ResourceDefinition resourceDefinition, float score, float salableAmount)
	{
		this.Score = score;
		this.ResourceDefinition = resourceDefinition;
		this.SalableAmount = salableAmount;
	}

	public virtual bool NeedToBeRemoved
	{
		get
		{
			return true;
		}
	}

	public ResourceDefinition ResourceDefinition { get; set; }

	public float SalableAmount { get; set; }

	public float Score { get; set; }

	public int CompareTo(IAuctionItem auctionItem)
	{
		int comparison = this.Score.CompareTo(auctionItem.Score);
		// Ties on score fall back to comparing salable amount. If the resource types differ and
		// one of them is Strategic, that one ranks higher whatever the amounts. For example, with
		// equal scores a strategic item compares as 1 against a non-strategic one. It therefore
		// sorts last in ascending order and first in descending order.
		if (comparison == 0)
		{
			AuctionItem_Resource auctionItem_Resource = auctionItem as AuctionItem_Resource;
			if (auctionItem_Resource != null)
			{
				comparison = this.SalableAmount.CompareTo(auctionItem_Resource.SalableAmount);
				if (this.ResourceDefinition.ResourceType != auctionItem_Resource.ResourceDefinition.ResourceType)
				{
					if (this.ResourceDefinition.ResourceType == ResourceDefinition.Type.Strategic)
					{
						comparison = 1;
					}
					else if (auctionItem_Resource.ResourceDefinition.ResourceType == ResourceDefinition.Type.Strategic)
					{
						comparison = -1;
					}
				}
			}
		}
		return comparison;
	}
}
