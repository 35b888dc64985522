/*
 * A value struct that pairs a slot name with an item name, both StaticString.
 */
using Cyrotor;

public struct UnitEquipmentSlot
{
	public StaticString SlotName;

	public StaticString ItemName;
}
