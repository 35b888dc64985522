using Cyrotor;

/// <summary>
/// An army attacks a city next to it; the defender is the city. It carries the same fields as
/// OrderAttack.
/// </summary>
public class OrderAttackCity : OrderAttack
{
	public static new StaticString AuthenticationPath = new StaticString("DepartmentOfDefense/OrderAttackCity");

	public OrderAttackCity(int empireIndex, GameEntityGUID attackerGuid, GameEntityGUID cityGuid)
		: base(empireIndex, attackerGuid, cityGuid)
	{
	}

	public override StaticString Path
	{
		get
		{
			return OrderAttackCity.AuthenticationPath;
		}
	}
}
