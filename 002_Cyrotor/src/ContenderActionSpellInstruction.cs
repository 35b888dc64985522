/*
 * Extends the contender action entry with a spell name. Pack writes the name after every base
 * field, and Unpack reads it after the base has consumed its part, so the two methods must keep
 * that order.
 */
using System.IO;
using Cyrotor;
using Cyrotor.Graphics.Maps;

public class ContenderActionSpellInstruction : ContenderActionInstruction
{
	public StaticString SpellName { get; private set; }

	public ContenderActionSpellInstruction(GameEntityGUID contenderGUID, StaticString spellName, StaticString actionName, int actionID, GameEntityGUID referenceUnitGUID, WorldPosition effectAreaCenter)
		: base(contenderGUID, actionName, actionID, referenceUnitGUID, effectAreaCenter)
	{
		this.SpellName = spellName;
	}

	public override void Pack(BinaryWriter writer)
	{
		base.Pack(writer);
		// A null spell name goes out as an empty string and reads back as unset.
		if (this.SpellName != null)
		{
			writer.Write(this.SpellName.ToString());
		}
		else
		{
			writer.Write(string.Empty);
		}
	}

	public override void Unpack(BinaryReader reader)
	{
		base.Unpack(reader);
		string text = reader.ReadString();
		if (!string.IsNullOrEmpty(text))
		{
			this.SpellName = new StaticString(text);
		}
	}
}
