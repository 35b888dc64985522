/*
 * Prepare-defense step for a unit. It has no extra data beyond the base layout, and ToString shows
 * the indented type followed by the base instruction lists.
 */
using System.IO;

public class UnitActionPrepareDefenseInstruction : UnitActionInstruction
{
	public UnitActionPrepareDefenseInstruction(GameEntityGUID unitGUID) : base(UnitActionInstruction.UnitActionType.PrepareDefense, unitGUID)
	{
	}

	public override void Pack(BinaryWriter writer)
	{
		base.Pack(writer);
	}

	public override void Unpack(BinaryReader reader)
	{
		base.Unpack(reader);
	}

	public override string ToString()
	{
		string text = string.Format("                {0}", this.Type);
		text += base.ToString();
		return text;
	}
}
