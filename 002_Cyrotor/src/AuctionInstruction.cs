/*
 * Records one action an auction took, with its kind, action, item name, parent name and count. It
 * is filled by SellOne implementations and gathered by the caller of SellNext.
 */
using System;

public class AuctionInstruction
{
	/// <summary>
	/// The parameterless constructor leaves every property at its default value.
	/// </summary>
	public AuctionInstruction()
	{
	}

	/// <summary>
	/// The priority argument sets the AuctionType, not a numeric rank.
	/// </summary>
	public AuctionInstruction(AuctionInstruction.AuctionType priority, AuctionInstruction.AuctionAction action, string itemName, int quantity, string parentName)
	{
		this.Action = action;
		this.Priority = priority;
		this.ItemName = itemName;
		this.Parent = parentName;
		this.Quantity = quantity;
	}

	public AuctionInstruction.AuctionAction Action { get; set; }

	public string ItemName { get; set; }

	public string Parent { get; set; }

	public AuctionInstruction.AuctionType Priority { get; set; }

	public int Quantity { get; set; }

	public enum AuctionAction
	{
		Sell,
		Destroy,
		Move
	}

	public enum AuctionType
	{
		Unit,
		Hero,
		Improvement,
		Resource,
		Booster,
		Population,
		City,
		Army
	}
}
