/*
 * Activation step for a unit. It adds no fields, so Pack and Unpack only defer to the base layout,
 * and ToString prefixes the indented action type.
 */
using System.IO;

public class UnitActionActivationInstruction : UnitActionInstruction
{
	public UnitActionActivationInstruction(GameEntityGUID unitGUID) : base(UnitActionInstruction.UnitActionType.Activation, unitGUID)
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
