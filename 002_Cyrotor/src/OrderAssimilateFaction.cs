using System;
using System.IO;
using Cyrotor;

/// <summary>
/// Assimilates minor factions into an empire or releases them. The instructions are carried out in
/// their order, so a swap is sent as a release followed by an assimilation.
/// </summary>
public class OrderAssimilateFaction : Order
{
	public static StaticString AuthenticationPath = new StaticString("DepartmentOfTheInterior/OrderAssimilateFaction");

	public OrderAssimilateFaction(int empireIndex, AssimilationInstruction[] instructions)
		: base(empireIndex)
	{
		if (instructions == null)
		{
			throw new ArgumentNullException("instructions");
		}

		this.Instructions = instructions;
	}

	/// <summary>
	/// One instruction: true assimilates the faction, false releases it.
	/// </summary>
	public OrderAssimilateFaction(int empireIndex, StaticString factionName, bool assimilationState)
		: this(empireIndex, new AssimilationInstruction[] { new AssimilationInstruction { FactionName = factionName, AssimilationState = assimilationState } })
	{
	}

	[Flow(Order.Control.Write)]
	public AssimilationInstruction[] Instructions { get; private set; }

	public override StaticString Path
	{
		get
		{
			return OrderAssimilateFaction.AuthenticationPath;
		}
	}

	public override void Pack(BinaryWriter writer)
	{
		base.Pack(writer);
		writer.Write(this.Instructions.Length);
		for (int index = 0; index < this.Instructions.Length; index++)
		{
			writer.Write(this.Instructions[index].FactionName.ToString());
			writer.Write(this.Instructions[index].AssimilationState);
		}
	}

	public override void Unpack(BinaryReader reader)
	{
		base.Unpack(reader);
		int count = reader.ReadInt32();
		if (count < 0)
		{
			throw new InvalidDataException("Negative element count.");
		}
		this.Instructions = new AssimilationInstruction[count];
		for (int index = 0; index < count; index++)
		{
			this.Instructions[index].FactionName = new StaticString(reader.ReadString());
			this.Instructions[index].AssimilationState = reader.ReadBoolean();
		}
	}

	public override string ToString()
	{
		return base.ToString() + string.Format(", instructions: {0}", this.Instructions.Length);
	}

	/// <summary>
	/// A faction and whether it is to be assimilated (true) or released (false).
	/// </summary>
	public struct AssimilationInstruction
	{
		public StaticString FactionName { get; set; }

		public bool AssimilationState { get; set; }
	}
}
