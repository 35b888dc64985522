/*
 * Asks to capture a hero unit for an empire, naming the empire that becomes its jailer. The unit
 * id and the jailer index follow the base payload in that order.
 */
using Cyrotor;

public class OrderCaptureHero : Order
{
	public OrderCaptureHero(int empireIndex, GameEntityGUID unitGuid, int jailerEmpireIndex) : base(empireIndex)
	{
		this.UnitGuid = unitGuid;
		this.JailerEmpireIndex = jailerEmpireIndex;
	}

	public static StaticString AuthenticationPath = "DepartmentOfEducation/OrderCaptureHero";

	[Flow(Control.Write)]
	public GameEntityGUID UnitGuid { get; set; }
	public int JailerEmpireIndex { get; set; }

	public override StaticString Path
	{
		get { return AuthenticationPath; }
	}

	public override void Pack(System.IO.BinaryWriter writer)
	{
		base.Pack(writer);
		writer.Write((System.UInt64)this.UnitGuid);
		// Written as a 32-bit int, which matches ReadInt32 in Unpack.
		writer.Write(this.JailerEmpireIndex);
	}

	public override void Unpack(System.IO.BinaryReader reader)
	{
		base.Unpack(reader);
		this.UnitGuid = (GameEntityGUID)reader.ReadUInt64();
		this.JailerEmpireIndex = reader.ReadInt32();
	}
}
