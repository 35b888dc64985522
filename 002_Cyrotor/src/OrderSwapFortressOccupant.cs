/*
 * Carries a fortress GUID and the index of the empire that is to occupy the fortress, kept apart
 * from the empire index handed to the base constructor. Pack and Unpack move both after the base
 * fields.
 */
using System.IO;
using Cyrotor;

/// <summary>
/// Hands a fortress over to another occupying empire.
/// </summary>
public class OrderSwapFortressOccupant : Order
{
	public static StaticString AuthenticationPath = new StaticString("DepartmentOfTheInterior/OrderSwapFortressOccupant");

	public OrderSwapFortressOccupant(int empireIndex, GameEntityGUID fortressGuid, int occupantEmpireIndex)
		: base(empireIndex)
	{
		this.FortressGuid = fortressGuid;
		this.OccupantEmpireIndex = occupantEmpireIndex;
	}

	[Flow(Order.Control.Write)]
	public GameEntityGUID FortressGuid { get; private set; }

	[Flow(Order.Control.Write)]
	public int OccupantEmpireIndex { get; private set; }

	public override StaticString Path
	{
		get
		{
			return OrderSwapFortressOccupant.AuthenticationPath;
		}
	}

	public override void Pack(BinaryWriter writer)
	{
		base.Pack(writer);
		// Unpack reads the GUID with ReadUInt64 and the index with ReadInt32, so the values
		// written here must stay 64-bit and 32-bit.
		writer.Write((ulong)this.FortressGuid);
		writer.Write(this.OccupantEmpireIndex);
	}

	public override void Unpack(BinaryReader reader)
	{
		base.Unpack(reader);
		this.FortressGuid = (GameEntityGUID)reader.ReadUInt64();
		this.OccupantEmpireIndex = reader.ReadInt32();
	}

	public override string ToString()
	{
		return base.ToString() + string.Format(", fortress guid: {0:X8}, new occupant: {1}", this.FortressGuid, this.OccupantEmpireIndex);
	}
}
