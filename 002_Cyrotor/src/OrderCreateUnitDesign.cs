using System.IO;
using Cyrotor;

/// <summary>
/// Adds a unit design to the empire: a new design on a unit body, with the name the player gave
/// it and its equipment set (the fields of OrderEditUnitDesign; the model given is not used, the
/// new design takes the next free model).
/// </summary>
public class OrderCreateUnitDesign : OrderEditUnitDesign
{
	public static new StaticString AuthenticationPath = new StaticString("DepartmentOfDefense/OrderCreateUnitDesign");

	public OrderCreateUnitDesign(int empireIndex, UnitDesign unitDesign)
		: base(empireIndex, unitDesign)
	{
		this.UnitBodyDefinitionName = (unitDesign.UnitBodyDefinitionReference != null) ? unitDesign.UnitBodyDefinitionReference.Name : StaticString.Empty;
		this.UserDefinedName = unitDesign.UserDefinedName ?? string.Empty;
	}

	[Order.Flow(Order.Control.Enforce)]
	public StaticString UnitBodyDefinitionName { get; private set; }

	[Order.Flow(Order.Control.Enforce)]
	public string UserDefinedName { get; private set; }

	public override StaticString Path
	{
		get
		{
			return OrderCreateUnitDesign.AuthenticationPath;
		}
	}

	public override void Pack(BinaryWriter writer)
	{
		base.Pack(writer);
		writer.Write(StaticString.IsNullOrEmpty(this.UnitBodyDefinitionName) ? string.Empty : this.UnitBodyDefinitionName.ToString());
		writer.Write(this.UserDefinedName ?? string.Empty);
	}

	public override void Unpack(BinaryReader reader)
	{
		base.Unpack(reader);
		this.UnitBodyDefinitionName = new StaticString(reader.ReadString());
		this.UserDefinedName = reader.ReadString();
	}
}
