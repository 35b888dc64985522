/*
 * Asks to lock or unlock a named interaction for an empire over a set of target GUIDs. The body
 * after the base data is the empire index, the target count, each target as a ulong, the lock
 * flag, and the interaction name as a length-prefixed string. Unpack mirrors that order.
 */
using System.IO;
using Cyrotor;
using Cyrotor.Unity.Game.Orders;

public class OrderLockInteraction : Order
{
	[Flow(Control.Client)]
	public int EmpireIndex { get; private set; }

	[Flow(Control.Client)]
	public ulong[] TargetsGUID { get; private set; }

	[Flow(Control.Client)]
	public bool ShouldLock { get; private set; }

	[Flow(Control.Client)]
	public string InteractionName { get; private set; }

	public static StaticString AuthenticationPath = "GameServer/OrderLockInteraction";

	public override StaticString Path => AuthenticationPath;

	public OrderLockInteraction(int empireIndex, ulong[] targetsGUID, bool shouldLock, string interactionName)
	{
		EmpireIndex = empireIndex;
		TargetsGUID = targetsGUID;
		ShouldLock = shouldLock;
		InteractionName = interactionName;
	}

	public override void Pack(BinaryWriter writer)
	{
		base.Pack(writer);

		writer.Write(EmpireIndex);

		// The length prefix lets Unpack size the array. TargetsGUID and InteractionName must both
		// be non-null for Pack to succeed.
		writer.Write(TargetsGUID.Length);
		for (int i = 0; i < TargetsGUID.Length; i++)
		{
			writer.Write(TargetsGUID[i]);
		}

		writer.Write(ShouldLock);
		writer.Write(InteractionName);
	}

	public override string ToString() => base.ToString() + string.Format(", empire index: {0}, lock: {1}", EmpireIndex, ShouldLock);

	public override void Unpack(BinaryReader reader)
	{
		base.Unpack(reader);

		EmpireIndex = reader.ReadInt32();

		int count = reader.ReadInt32();
		// The bound uses the remaining bytes divided by eight, so 40 bytes left allows at most 5
		// targets. Negative counts also throw InvalidDataException.
		if (count < 0 || (reader.BaseStream.CanSeek && count > (reader.BaseStream.Length - reader.BaseStream.Position) / sizeof(ulong)))
		{
			throw new InvalidDataException("Invalid targets count: " + count);
		}

		TargetsGUID = new ulong[count];
		for (int i = 0; i < TargetsGUID.Length; i++)
		{
			TargetsGUID[i] = reader.ReadUInt64();
		}

		ShouldLock = reader.ReadBoolean();
		InteractionName = reader.ReadString();
	}
}
