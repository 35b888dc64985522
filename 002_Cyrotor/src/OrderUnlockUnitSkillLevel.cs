/*
 * Carries a request to raise a named skill of a unit to a given level. It is packed as unit GUID,
 * skill name string and 32-bit level after the base fields.
 */
using Cyrotor;
using Cyrotor.Unity.Game.Orders;
using System.IO;
using System.Runtime.CompilerServices;
using System.Xml.XPath;

public class OrderUnlockUnitSkillLevel : Order
{
	public static StaticString AuthenticationPath = "DepartmentOfEducation/OrderUnlockUnitSkillLevel";

	[Order.Flow(Order.Control.Changeable)]
	public GameEntityGUID UnitGuid { get; set; }

	[Order.Flow(Order.Control.Changeable)]
	public StaticString UnitSkillName { get; set; }

	[Order.Flow(Order.Control.Changeable)]
	public int UnitSkillLevel { get; set; }

	public override StaticString Path
	{
		get
		{
			return OrderUnlockUnitSkillLevel.AuthenticationPath;
		}
	}

	public OrderUnlockUnitSkillLevel(int empireIndex, GameEntityGUID unitGuid, StaticString unitSkillName, int unitSkillLevel) : base(empireIndex)
	{
		this.UnitGuid = unitGuid;
		this.UnitSkillName = unitSkillName;
		this.UnitSkillLevel = unitSkillLevel;
	}

	public override void Pack(BinaryWriter writer)
	{
		base.Pack(writer);
		writer.Write((ulong)this.UnitGuid);
		// The name is written as a plain string; Unpack reads it back and converts it to
		// StaticString on assignment.
		writer.Write(this.UnitSkillName.ToString());
		writer.Write(this.UnitSkillLevel);
	}

	public override void Unpack(BinaryReader reader)
	{
		base.Unpack(reader);
		this.UnitGuid = (GameEntityGUID)reader.ReadUInt64();
		this.UnitSkillName = reader.ReadString();
		this.UnitSkillLevel = reader.ReadInt32();
	}
}
