/*
 * Single-unit variant of the garrison-to-new-army order with its own authentication path. It wraps
 * one unit GUID in an array, requests no army leader, and gets WorldPosition.Invalid as its
 * destination through the base overload.
 */
using Cyrotor;
using System.Xml.XPath;

public class OrderTransferSolitaryUnitToNewArmy : OrderTransferGarrisonToNewArmy
{
	public static new StaticString AuthenticationPath = "DepartmentOfDefense/OrderTransferSolitaryUnitToNewArmy";

	public override StaticString Path
	{
		get
		{
			return OrderTransferSolitaryUnitToNewArmy.AuthenticationPath;
		}
	}

	public OrderTransferSolitaryUnitToNewArmy(int empireIndex, GameEntityGUID cityGuid, GameEntityGUID transferedUnitGuid, WorldPosition armyPosition, StaticString tag) : base(empireIndex, cityGuid, new GameEntityGUID[]
	{
		transferedUnitGuid
	}, armyPosition, tag, false)
	{
	}
}
