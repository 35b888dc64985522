/*
 * Records a contender's switch to a named targeting strategy for a report; Pack writes the
 * contender GUID then the strategy name, Unpack reads them in that order, and ToString prints the
 * name.
 */
using System.IO;
using Cyrotor;

public class BattleTargetingStrategyChangeInstruction : IContenderReportInstruction, IReportInstruction
{
	public StaticString StrategyName { get; set; }

	public GameEntityGUID ContenderGUID { get; private set; }

	public BattleTargetingStrategyChangeInstruction(GameEntityGUID contenderGUID, StaticString strategyName)
	{
		this.ContenderGUID = contenderGUID;
		this.StrategyName = strategyName;
	}

	public void Pack(BinaryWriter writer)
	{
		Diagnostics.Assert(writer != null);
		// The strategy name must be set before packing, since its text is written as the second
		// field.
		Diagnostics.Assert(this.StrategyName != null);
		writer.Write((ulong)this.ContenderGUID);
		writer.Write(this.StrategyName.ToString());
	}

	public override string ToString()
	{
		return $"BattleTargetingStrategyChangeInstruction : Strategy={this.StrategyName.ToString()}";
	}

	public void Unpack(BinaryReader reader)
	{
		this.ContenderGUID = (GameEntityGUID)reader.ReadUInt64();
		this.StrategyName = reader.ReadString();
	}
}
