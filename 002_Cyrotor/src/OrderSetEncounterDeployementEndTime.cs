/*
 * Sets an encounter's deployment end time and duration, both stored as doubles. Pack writes the
 * GUID as a UInt64, then the end time, then the duration, and Unpack reads them back in that
 * order.
 */
using System;
using System.IO;
using Cyrotor;
using Cyrotor.Unity.Game.Orders;

public class OrderSetEncounterDeployementEndTime : Order
{
	#region Private fields

	public static StaticString AuthenticationPath = new StaticString("GameServer/OrderSetEncounterStateTimer");

	#endregion

	#region Constructor

    public OrderSetEncounterDeployementEndTime(GameEntityGUID encounterGuid, double endTime, double duration)
	{
		EncounterGUID = encounterGuid;
        EndTime = endTime;
		Duration = duration;
	}

	#endregion

	#region Properties

	[Flow(Order.Control.Empire)]
	public GameEntityGUID EncounterGUID { get; private set; }

	[Flow(Order.Control.Empire)]
    public double EndTime { get; private set; }

    [Flow(Order.Control.Empire)]
    public double Duration { get; private set; }

	public override StaticString Path
	{
		get
		{
			return OrderSetEncounterDeployementEndTime.AuthenticationPath;
		}
	}

	#endregion

	#region Methods

	public override void Pack(BinaryWriter writer)
	{
		base.Pack(writer);
		writer.Write((UInt64)EncounterGUID);
        // The end time comes before the duration in the stream, so swapping the writes without the
        // reads would swap the two values.
        writer.Write(EndTime);
		writer.Write(Duration);
	}

	public override string ToString()
	{
		// The end time is formatted with three decimals, so 12.5 shows as 12.500; the duration is
		// not printed.
		return base.ToString() + string.Format(", encounter guid: {0}, end time: {1:0.000}", EncounterGUID, EndTime);
	}

	public override void Unpack(BinaryReader reader)
	{
		base.Unpack(reader);
		EncounterGUID = (GameEntityGUID) reader.ReadUInt64();
        EndTime = reader.ReadDouble();
		Duration = reader.ReadDouble();
	}

	#endregion
}
