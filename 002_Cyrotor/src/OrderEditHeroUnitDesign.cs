using Cyrotor;

/// <summary>
/// Replaces the equipment set of a hero's own unit design. It carries the same fields as
/// OrderEditUnitDesign.
/// </summary>
public class OrderEditHeroUnitDesign : OrderEditUnitDesign
{
	public static new StaticString AuthenticationPath = new StaticString("DepartmentOfDefense/OrderEditHeroUnitDesign");

	public OrderEditHeroUnitDesign(int empireIndex, UnitDesign unitDesign)
		: base(empireIndex, unitDesign)
	{
	}

	public override StaticString Path
	{
		get
		{
			return OrderEditHeroUnitDesign.AuthenticationPath;
		}
	}
}
