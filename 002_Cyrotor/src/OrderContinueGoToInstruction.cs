/*
 * Carries a request for an army, named by its GUID, to continue a go-to move, with an optional
 * world path and an estimated time of arrival. Both constructors set the GUID and start the
 * arrival time at Double.MinValue, and leave the path unset for later assignment. Pack writes the
 * GUID, a flag telling whether a path follows, the path itself when present, and then the arrival
 * time. Unpack reads the same sequence.
 */
using Cyrotor;
using Cyrotor.Extensions;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Game.Orders;
using System;
using System.IO;

public class OrderContinueGoToInstruction : Order
{
    public OrderContinueGoToInstruction(int empireIndex, ArmyGoToInstruction gotoInstruction)
       : base(empireIndex)
    {
        if (gotoInstruction == null)
            throw new ArgumentNullException("gotoInstruction");

        // Here validity is only asserted, while the other constructor throws on a zero GUID.
        Diagnostics.Assert(gotoInstruction.ArmyGUID.IsValid);
        this.GameEntityGUID = gotoInstruction.ArmyGUID;
        this.EstimatedTimeOfArrival = Double.MinValue;
    }

    public OrderContinueGoToInstruction(int empireIndex, GameEntityGUID armyGUID)
      : base(empireIndex)
    {
        if (armyGUID == GameEntityGUID.Zero)
            throw new ArgumentNullException("armyGUID");

        this.GameEntityGUID = armyGUID;
        this.EstimatedTimeOfArrival = Double.MinValue;
    }

    public static StaticString AuthenticationPath = (StaticString)"DepartmentOfTransportation/OrderContinueGoToInstruction";

    [Flow(Control.ReadWrite)]
    public double EstimatedTimeOfArrival { get; set; }

    [Flow(Control.ReadOnly)]
    public GameEntityGUID GameEntityGUID { get; set; }

    public override StaticString Path
    {
        get
        {
            return AuthenticationPath;
        }
    }

    [Flow(Control.ReadWrite)]
    public WorldPath WorldPath { get; set; }

    public override void Pack(BinaryWriter writer)
    {
        base.Pack(writer);
        writer.Write((ulong)this.GameEntityGUID);
        // The flag tells Unpack whether path data follows, since a null path writes nothing of its
        // own.
        writer.Write(this.WorldPath != null);
        if (this.WorldPath != null)
            this.WorldPath.Pack(writer);
        writer.Write(this.EstimatedTimeOfArrival);
    }

    public override string ToString()
    {
        // A missing path is shown as text instead of reading Destination from null.
        if (this.WorldPath == null)
            return base.ToString() + string.Format(", empire: {0}, guid: {1:X8}, destination: {2}", EmpireIndex, this.GameEntityGUID, "Null worldPath");
        return base.ToString() + string.Format(", empire: {0}, guid: {1:X8}, destination: {2}", EmpireIndex, this.GameEntityGUID, this.WorldPath.Destination);
    }

    public override void Unpack(BinaryReader reader)
    {
        base.Unpack(reader);
        this.GameEntityGUID = (GameEntityGUID)reader.ReadUInt64();
        bool hasWorldPath = reader.ReadBoolean();
        // When the flag is false, WorldPath is not assigned, so it keeps whatever value it already
        // had.
        if (hasWorldPath)
        {
            this.WorldPath = new WorldPath();
            this.WorldPath.Unpack(reader);
        }
        this.EstimatedTimeOfArrival = reader.ReadDouble();
    }
}
