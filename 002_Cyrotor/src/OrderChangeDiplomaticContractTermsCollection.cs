/*
 * Order that applies a set of term changes to one diplomatic contract, which it identifies by
 * GUID. The constructor requires a contract and at least one term change. Pack writes the GUID and
 * a 32-bit count, then lets each DiplomaticTermChange pack itself in array order. Unpack reads the
 * count through ReadCount and creates one DiplomaticTermChange per entry, each unpacking its own
 * bytes.
 */
using System;
using System.IO;
using Cyrotor;

public class OrderChangeDiplomaticContractTermsCollection : Cyrotor.Unity.Game.Orders.Order
{
	public static StaticString AuthenticationPath = (StaticString)"GameServer/OrderChangeDiplomaticContractTermsCollection";

	public OrderChangeDiplomaticContractTermsCollection(DiplomaticContract contract, DiplomaticTermChange[] diplomaticTermChanges)
	{
		if (contract == null)
		{
			throw new ArgumentNullException("contract");
		}
		if (diplomaticTermChanges == null || diplomaticTermChanges.Length == 0)
		{
			throw new ArgumentNullException("diplomaticTermChanges");
		}
		this.ContractGUID = contract.GUID;
		this.DiplomaticTermChanges = diplomaticTermChanges;
	}

	[Cyrotor.Unity.Game.Orders.Order.Flow(Cyrotor.Unity.Game.Orders.Order.Control.SetByClient)]
	public GameEntityGUID ContractGUID { get; private set; }

	[Cyrotor.Unity.Game.Orders.Order.Flow(Cyrotor.Unity.Game.Orders.Order.Control.SetByClient)]
	public DiplomaticTermChange[] DiplomaticTermChanges { get; private set; }

	public override StaticString Path
	{
		get
		{
			return OrderChangeDiplomaticContractTermsCollection.AuthenticationPath;
		}
	}

	public override void Pack(BinaryWriter writer)
	{
		base.Pack(writer);
		if (writer == null)
		{
			throw new ArgumentNullException("writer");
		}
		writer.Write((ulong)this.ContractGUID);
		Diagnostics.Assert(this.DiplomaticTermChanges != null);
		writer.Write(this.DiplomaticTermChanges.Length);
		for (int index = 0; index < this.DiplomaticTermChanges.Length; index++)
		{
			DiplomaticTermChange diplomaticTermChange = this.DiplomaticTermChanges[index];
			Diagnostics.Assert(diplomaticTermChange != null);
			diplomaticTermChange.Pack(writer);
		}
	}

	public override string ToString()
	{
		return base.ToString() + string.Format(", ContractGUID {0:X8}.", this.ContractGUID);
	}

	public override void Unpack(BinaryReader reader)
	{
		base.Unpack(reader);
		if (reader == null)
		{
			throw new ArgumentNullException("reader");
		}
		this.ContractGUID = (GameEntityGUID)reader.ReadUInt64();
		// Each term change is assumed to take at least one byte, so a count of 1000 with 500 bytes
		// left is rejected before 1000 objects are allocated.
		int count = OrderChangeDiplomaticContractTermsCollection.ReadCount(reader, 1);
		this.DiplomaticTermChanges = new DiplomaticTermChange[count];
		// A count of zero read from the stream gives an empty array, even though the constructor
		// would not accept one.
		for (int index = 0; index < this.DiplomaticTermChanges.Length; index++)
		{
			this.DiplomaticTermChanges[index] = new DiplomaticTermChange();
			this.DiplomaticTermChanges[index].Unpack(reader);
		}
	}

	/// <summary>
	/// A negative count, or on a seekable stream a count whose minimum size exceeds the remaining
	/// bytes, throws InvalidDataException before any array is allocated.
	/// </summary>
	private static int ReadCount(BinaryReader reader, int elementSize)
	{
		int count = reader.ReadInt32();
		if (count < 0)
		{
			throw new InvalidDataException("Element count is negative.");
		}
		Stream stream = reader.BaseStream;
		if (stream.CanSeek && (long)count * elementSize > stream.Length - stream.Position)
		{
			throw new InvalidDataException("Element count exceeds the remaining data.");
		}
		return count;
	}
}
