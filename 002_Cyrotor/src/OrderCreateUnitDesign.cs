using Cyrotor;

/// <summary>
/// Adds a unit design to the empire, from the model and equipment set of a given design. It carries the same fields as
/// OrderEditUnitDesign.
/// </summary>
public class OrderCreateUnitDesign : OrderEditUnitDesign
{
	public static new StaticString AuthenticationPath = new StaticString("DepartmentOfDefense/OrderCreateUnitDesign");

	public OrderCreateUnitDesign(int empireIndex, UnitDesign unitDesign)
		: base(empireIndex, unitDesign)
	{
	}

	public override StaticString Path
	{
		get
		{
			return OrderCreateUnitDesign.AuthenticationPath;
		}
	}
}
