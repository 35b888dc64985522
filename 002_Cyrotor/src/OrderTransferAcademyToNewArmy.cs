using Cyrotor;

/// <summary>
/// Moves units out of an academy into a newly created army. It carries the same fields as
/// OrderTransferGarrisonToNewArmy, the academy standing as the garrison.
/// </summary>
public class OrderTransferAcademyToNewArmy : OrderTransferGarrisonToNewArmy
{
	public static new StaticString AuthenticationPath = "DepartmentOfDefense/OrderTransferAcademyToNewArmy";

	public OrderTransferAcademyToNewArmy(int empireIndex, GameEntityGUID academyGuid, GameEntityGUID[] transferedUnitGuids, WorldPosition armyPosition, StaticString tag)
		: base(empireIndex, academyGuid, transferedUnitGuids, armyPosition, tag)
	{
	}

	public override StaticString Path
	{
		get
		{
			return OrderTransferAcademyToNewArmy.AuthenticationPath;
		}
	}
}
