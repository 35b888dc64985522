/*
 * Prepare-attack step for a unit. It has no fields of its own, so Pack and Unpack only use the
 * base layout, and ToString prefixes the indented type.
 */
using System.IO;

public class UnitActionPrepareAttackInstruction : UnitActionInstruction
{
	public UnitActionPrepareAttackInstruction(GameEntityGUID unitGUID) : base(UnitActionInstruction.UnitActionType.PrepareAttack, unitGUID)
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
