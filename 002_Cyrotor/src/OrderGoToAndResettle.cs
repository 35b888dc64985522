/*
 * Reuses the colonize order's fields and packing unchanged and differs only in the path it
 * reports, so its wire format matches the colonize order's.
 */
using Cyrotor;

public class OrderGoToAndResettle : OrderGoToAndColonize
{
	public static StaticString AuthenticationPath = new StaticString("DepartmentOfTransportation/OrderGoToAndResettle");

	public OrderGoToAndResettle(int empireIndex, GameEntityGUID armyGuid, StaticString armyActionName, WorldPath worldPath) : base(empireIndex, armyGuid, armyActionName, worldPath)
	{
	}

	public override StaticString Path
	{
		get
		{
			return OrderGoToAndResettle.AuthenticationPath;
		}
	}
}
