/*
 * Attack step for a unit that appends a target GUID and a target grid position after the base
 * layout. Unpack reads them back in the order Pack writes them.
 */
using System.IO;

public class UnitActionAttackInstruction : UnitActionInstruction
{
	/// <summary>
	/// Returns true as soon as any attached battle action that is a BattleActionUnit has Range
	/// above 1. For example, Range 2 gives true and Range 1 gives false. A null list, or no such
	/// action, gives false.
	/// </summary>
	public bool IsRanged
	{
		get
		{
			if (this.UnitActionsInstructions != null)
			{
				for (int i = 0; i < this.UnitActionsInstructions.Count; i++)
				{
					UnitActionInstruction.UnitActionInstructions unitActionInstructions = this.UnitActionsInstructions[i];
					if (unitActionInstructions.BattleAction != null)
					{
						BattleActionUnit battleActionUnit = this.UnitActionsInstructions[i].BattleAction as BattleActionUnit;
						if (battleActionUnit != null)
						{
							if (battleActionUnit.Range > 1)
							{
								return true;
							}
						}
					}
				}
			}
			return false;
		}
	}

	public GameEntityGUID TargetUnitGUID { get; set; }

	public WorldPosition TargetWorldPosition { get; set; }

	public UnitActionAttackInstruction(GameEntityGUID unitGUID) : base(UnitActionInstruction.UnitActionType.Attack, unitGUID)
	{
	}

	public override void Pack(BinaryWriter writer)
	{
		base.Pack(writer);
		writer.Write(this.TargetUnitGUID);
		writer.Write(this.TargetWorldPosition.Row);
		writer.Write(this.TargetWorldPosition.Column);
	}

	public override string ToString()
	{
		string text = string.Format("                {0}: Target {1:X8}", this.Type, this.TargetUnitGUID);
		text += base.ToString();
		return text;
	}

	public override void Unpack(BinaryReader reader)
	{
		base.Unpack(reader);
		this.TargetUnitGUID = reader.ReadUInt64();
		// Row is read before Column, matching the order Pack writes them.
		this.TargetWorldPosition = new WorldPosition(reader.ReadInt16(), reader.ReadInt16());
	}
}
