/*
 * Records a contender's change of preferred reinforcement unit body for a report; it serializes
 * the contender GUID and then the reference name, and reads them back in that order.
 */
using System.IO;
using Cyrotor;

public class BattleReinforcementPriorityChangeInstruction : IContenderReportInstruction, IReportInstruction
{
	public StaticString PriorityUnitBodyDefinitionReference { get; set; }

	public GameEntityGUID ContenderGUID { get; private set; }

	public BattleReinforcementPriorityChangeInstruction(GameEntityGUID contenderGUID)
	{
		this.ContenderGUID = contenderGUID;
	}

	public void Pack(BinaryWriter writer)
	{
		Diagnostics.Assert(writer != null);
		// The reference must be set before packing, because its ToString result is written next.
		Diagnostics.Assert(this.PriorityUnitBodyDefinitionReference != null);
		writer.Write((ulong)this.ContenderGUID);
		writer.Write(this.PriorityUnitBodyDefinitionReference.ToString());
	}

	public override string ToString()
	{
		Diagnostics.Assert(this.PriorityUnitBodyDefinitionReference != null);
		return $"BattleReinforcementPriorityChangeInstruction : Strategy={this.PriorityUnitBodyDefinitionReference.ToString()}";
	}

	public void Unpack(BinaryReader reader)
	{
		this.ContenderGUID = (GameEntityGUID)reader.ReadUInt64();
		this.PriorityUnitBodyDefinitionReference = reader.ReadString();
	}
}
