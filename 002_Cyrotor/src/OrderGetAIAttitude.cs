/*
 * Carries a request for the attitude of one major empire towards another, both stored as empire
 * indices. The answer is an attitude state name and a list of named modifier values, both marked
 * as server-controlled. Pack writes the indices, the state name, a modifier count, then a name and
 * a float for each modifier. Unpack reads the same order and checks the count before allocating.
 * ToString lists the modifiers one per line for logging.
 */
using System;
using System.IO;
using Cyrotor;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Game.Orders;
using Cyrotor.Xml;
using Cyrotor.Xml.Serialization;

public class OrderGetAIAttitude : Order
{
	public OrderGetAIAttitude(MajorEmpire referenceEmpire, MajorEmpire targetedEmpire)
	{
		if (referenceEmpire == null)
		{
			throw new ArgumentNullException("referenceEmpire");
		}
		if (targetedEmpire == null)
		{
			throw new ArgumentNullException("targetedEmpire");
		}
		this.ReferenceEmpireIndex = referenceEmpire.Index;
		this.TargetedEmpireIndex = targetedEmpire.Index;
	}

    public static StaticString AuthenticationPath = new StaticString("GameServer/OrderGetAIAttitude");

	[Order.Flow(Order.Control.Server)]
	public OrderGetAIAttitude.AttitudeModifierData[] MainAttitudeCategoryModifiers { get; set; }

	[Order.Flow(Order.Control.Server)]
	public StaticString AttitudeStateReference { get; set; }

	public override StaticString Path
	{
		get
		{
			return OrderGetAIAttitude.AuthenticationPath;
		}
	}

	[Order.Flow(Order.Control.Client)]
	public int ReferenceEmpireIndex { get; set; }

	[Order.Flow(Order.Control.Client)]
	public int TargetedEmpireIndex { get; set; }

	public override void Pack(BinaryWriter writer)
	{
		base.Pack(writer);
		if (writer == null)
		{
			throw new ArgumentNullException("writer");
		}
		writer.Write(this.ReferenceEmpireIndex);
		writer.Write(this.TargetedEmpireIndex);
		// A null state name is written as the text of StaticString.Empty, so the string is always
		// in the stream and Unpack stays in step.
		writer.Write((!(this.AttitudeStateReference != null)) ? StaticString.Empty.ToString() : this.AttitudeStateReference.ToString());
		// The count must match the loop below: a null array counts as 0 and writes no entries, so
		// it comes back from Unpack as an empty array.
		int modifierCount = (this.MainAttitudeCategoryModifiers != null) ? this.MainAttitudeCategoryModifiers.Length : 0;
		writer.Write(modifierCount);
		if (this.MainAttitudeCategoryModifiers != null)
		{
			foreach (OrderGetAIAttitude.AttitudeModifierData attitudeModifierData in this.MainAttitudeCategoryModifiers)
			{
				writer.Write(attitudeModifierData.Name.ToString());
				writer.Write(attitudeModifierData.Value);
			}
		}
	}

	public override string ToString()
	{
		string text = string.Empty;
		if (this.MainAttitudeCategoryModifiers != null)
		{
			for (int i = 0; i < this.MainAttitudeCategoryModifiers.Length; i++)
			{
				OrderGetAIAttitude.AttitudeModifierData attitudeModifierData = this.MainAttitudeCategoryModifiers[i];
				// Entries are joined with newlines and the text has no trailing newline; modifiers
				// A=1 and B=2 give -A (1), a newline, then -B (2).
				text += string.Format("-{0} ({1})", attitudeModifierData.Name, attitudeModifierData.Value);
                if (i < this.MainAttitudeCategoryModifiers.Length - 1)
				{
					text += "\n";
				}
			}
		}
		return string.Format("{0}, ReferenceEmpireIndex {1}, TargetedEmpireIndex {2}, MainAttitudeCategory {3}.\n{4}", new object[]
        {
			base.ToString(),
			this.ReferenceEmpireIndex,
			this.TargetedEmpireIndex,
			this.AttitudeStateReference,
			text
		});
	}

	public override void Unpack(BinaryReader reader)
	{
		base.Unpack(reader);
		if (reader == null)
		{
			throw new ArgumentNullException("reader");
		}
		this.ReferenceEmpireIndex = reader.ReadInt32();
		this.TargetedEmpireIndex = reader.ReadInt32();
		this.AttitudeStateReference = reader.ReadString();
		// Each modifier is at least 5 bytes: a one-byte string length prefix plus a 4-byte float.
		// So 10 modifiers need at least 50 bytes left on a seekable stream.
		int modifierCount = OrderGetAIAttitude.CheckElementCount(reader, reader.ReadInt32(), 5L);
		this.MainAttitudeCategoryModifiers = new OrderGetAIAttitude.AttitudeModifierData[modifierCount];
		for (int i = 0; i < modifierCount; i++)
		{
			StaticString name = reader.ReadString();
			float value = reader.ReadSingle();
			this.MainAttitudeCategoryModifiers[i] = new OrderGetAIAttitude.AttitudeModifierData(name, value);
		}
	}

	/// <summary>
	/// Counts outside 0 to int.MaxValue throw InvalidDataException; a seekable stream with fewer
	/// than count times minElementSize bytes left throws EndOfStreamException.
	/// </summary>
	private static int CheckElementCount(BinaryReader reader, long count, long minElementSize)
	{
		if (count < 0L || count > int.MaxValue)
		{
			throw new InvalidDataException("The element count is not valid.");
		}
		Stream stream = reader.BaseStream;
		if (stream != null && stream.CanSeek && count * minElementSize > stream.Length - stream.Position)
		{
			throw new EndOfStreamException();
		}
		return (int)count;
	}

	/// <summary>
	/// A value type holding one modifier name and its value; the array stores copies of these
	/// values, not shared references.
	/// </summary>
	public struct AttitudeModifierData
	{
		public AttitudeModifierData(StaticString name, float value)
		{
			this.Name = name;
			this.Value = value;
		}

		public StaticString Name;

		public float Value;
	}
}
