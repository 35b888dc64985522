using Cyrotor;

/// <summary>
/// Disbands units just produced that found no room to be placed. It carries the same fields as
/// OrderDisbandUnits.
/// </summary>
public class OrderDisbandProducedUnits : OrderDisbandUnits
{
	public static new StaticString AuthenticationPath = new StaticString("DepartmentOfDefense/OrderDisbandProducedUnits");

	public OrderDisbandProducedUnits(int empireIndex, GameEntityGUID[] unitGuids)
		: base(empireIndex, unitGuids)
	{
	}

	public override StaticString Path
	{
		get
		{
			return OrderDisbandProducedUnits.AuthenticationPath;
		}
	}
}
