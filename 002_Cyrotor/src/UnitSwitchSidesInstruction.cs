/*
 * Records a unit moving to another contender, with a silent flag. The layout is unit GUID, new
 * contender GUID, then the flag, and Unpack must read in that order.
 */
using System.IO;

public class UnitSwitchSidesInstruction : IReportInstruction, IReportSimulationInstruction, IUnitReportInstruction
{
	public GameEntityGUID NewContenderGUID { get; private set; }

	public bool SilentInstruction { get; set; }

	public GameEntityGUID UnitGUID { get; private set; }

	public UnitSwitchSidesInstruction(GameEntityGUID unitGUID, GameEntityGUID newContenderGUID)
	{
		this.UnitGUID = unitGUID;
		this.NewContenderGUID = newContenderGUID;
		// Instructions start non-silent. SilentInstruction has a public setter for changing this
		// before packing.
		this.SilentInstruction = false;
	}

	public void Pack(BinaryWriter writer)
	{
		writer.Write(this.UnitGUID);
		writer.Write(this.NewContenderGUID);
		writer.Write(this.SilentInstruction);
	}

	public override string ToString()
	{
		return base.ToString();
	}

	public void Unpack(BinaryReader reader)
	{
		this.UnitGUID = reader.ReadUInt64();
		this.NewContenderGUID = reader.ReadUInt64();
		this.SilentInstruction = reader.ReadBoolean();
	}
}
