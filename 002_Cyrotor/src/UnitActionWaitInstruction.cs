/*
 * Wait step for a unit. It has no fields of its own, so Pack and Unpack are the base layout, and
 * ToString prefixes the indented type.
 */
using System.IO;

public class UnitActionWaitInstruction : UnitActionInstruction
{
	public UnitActionWaitInstruction(GameEntityGUID unitGUID) : base(UnitActionInstruction.UnitActionType.Wait, unitGUID)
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
