/*
 * Prepare-hit step for a unit. It serializes only the base layout, and ToString prefixes the
 * indented action type to the base instruction lists.
 */
using System.IO;

public class UnitActionPrepareHitInstruction : UnitActionInstruction
{
	public UnitActionPrepareHitInstruction(GameEntityGUID unitGUID) : base(UnitActionInstruction.UnitActionType.PrepareHit, unitGUID)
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
