/*
 * Picks an empire's items to sell or destroy, one at a time. A subclass fills the item list in
 * GatherAuctionItems. SortAuctionItems orders the list by score. Each SellNext call then turns the
 * head item into an order through the subclass's SellOne, and records what was done in the
 * caller's instruction list.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using Cyrotor;
using Cyrotor.Unity.Game.Orders;
using Cyrotor.Unity.Simulation;
using Cyrotor.Unity.Simulation.Advanced;

public abstract class Auction<T> : IAuction where T : IAuctionItem
{
	protected abstract Order SellOne(Empire empire, T auctionItem, ref List<AuctionInstruction> instructions);

	private List<T> items = new List<T>();

	[XmlIgnore]
	public List<T> AuctionItems
	{
		get
		{
			return this.items;
		}
	}

	[XmlAttribute]
	public bool DescendantSort { get; set; }

	[XmlAttribute]
	public float MaximumNumberOfSale { get; set; }

	[XmlAttribute]
	public float MaximumScoreToSale { get; set; }

	[XmlAttribute]
	public int Priority { get; set; }

	public int SalableItemCount
	{
		get
		{
			return this.items.Count;
		}
	}

	public virtual void GatherAuctionItems(Empire empire)
	{
		this.items.Clear();
	}

	public Order SellNext(Empire empire, ref List<AuctionInstruction> instructions)
	{
		Order result = null;
		// Returns null when the list is empty or when the threshold check below ends the auction.
		if (this.items.Count > 0)
		{
			T item = this.items[0];
			// The head item's score is compared to MaximumScoreToSale. On a sorted list, if the
			// head fails, every later item fails too, so the list is cleared. For example,
			// ascending scores 0.4 and 0.9 with a threshold of 0.5 sell 0.4, then clear.
			if (this.DescendantSort)
			{
				if (item.Score < this.MaximumScoreToSale)
				{
					this.items.Clear();
					return result;
				}
			}
			else if (item.Score > this.MaximumScoreToSale)
			{
				this.items.Clear();
				return result;
			}
			result = this.SellOne(empire, item, ref instructions);
			// An item whose NeedToBeRemoved is false stays at the head and is offered again on the
			// next call.
			if (item.NeedToBeRemoved)
			{
				this.items.RemoveAt(0);
			}
		}
		return result;
	}

	public virtual void SortAuctionItems()
	{
		if (this.DescendantSort)
		{
			// Negating the comparison sorts from highest score to lowest; for example, scores 0.2
			// and 0.8 become [0.8, 0.2].
			this.items.Sort(delegate(T left, T right)
			{
				return -1 * left.CompareTo(right);
			});
		}
		else
		{
			this.items.Sort((T left, T right) => left.CompareTo(right));
		}
	}
}
