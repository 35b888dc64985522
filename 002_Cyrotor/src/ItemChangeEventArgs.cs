/*
 * Event data naming the item involved in a change, together with the name and type of the slot it
 * concerns.
 */
using Cyrotor;
using System;

public class ItemChangeEventArgs : EventArgs
{
	public ItemChangeEventArgs(StaticString itemName, StaticString slotName, StaticString slotType)
	{
		this.ItemName = itemName;
		this.SlotName = slotName;
		this.SlotType = slotType;
	}

	public StaticString SlotType { get; set; }
	public StaticString SlotName { get; set; }
	public StaticString ItemName { get; set; }
}
