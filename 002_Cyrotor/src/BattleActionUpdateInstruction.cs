/*
 * Carries one unit's battle action status for a report: the action name, its state, whether it is
 * starting, and the remaining and total round counts. Pack and Unpack write and read these in the
 * same fixed order with the unit GUID last, and ToString gives a one-line description.
 */
using System.IO;

public class BattleActionUpdateInstruction : IReportInstruction, IUnitReportInstruction
{
	public bool IsBeginning { get; set; }

	public Cyrotor.StaticString BattleActionName { get; set; }

	public BattleAction.State BattleActionState { get; set; }

	public int StateRemainingRound { get; set; }

	public int StateRoundDuration { get; set; }

	public GameEntityGUID UnitGUID { get; private set; }

	public BattleActionUpdateInstruction(GameEntityGUID unitGUID)
	{
		this.UnitGUID = unitGUID;
	}

	public void Pack(BinaryWriter writer)
	{
		writer.Write(this.BattleActionName.ToString());
		writer.Write((int)this.BattleActionState);
		writer.Write(this.IsBeginning);
		writer.Write(this.StateRemainingRound);
		writer.Write(this.StateRoundDuration);
		writer.Write((ulong)this.UnitGUID);
	}

	public override string ToString()
	{
		// IsBeginning selects the wording, so false prints "update" and true prints "is
		// beginning".
		return $"{base.GetType()}: {this.BattleActionName} {((!this.IsBeginning) ? "update" : "is beginning")} state=({this.BattleActionState}, remaining round={this.StateRemainingRound} duration={this.StateRoundDuration})";
	}

	public void Unpack(BinaryReader reader)
	{
		this.BattleActionName = reader.ReadString();
		this.BattleActionState = (BattleAction.State)reader.ReadInt32();
		this.IsBeginning = reader.ReadBoolean();
		this.StateRemainingRound = reader.ReadInt32();
		this.StateRoundDuration = reader.ReadInt32();
		this.UnitGUID = (GameEntityGUID)reader.ReadUInt64();
	}
}
