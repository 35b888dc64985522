/*
 * Records where a unit means to aim: either a map position alone, or a specific unit together with
 * its position, optionally followed by another intention. The constructors set TargetingOnUnit
 * from the form they are given; for a simulation target it is true only when that target holds a
 * unit. Pack writes the whole chain recursively, and Unpack rebuilds it in the same order,
 * creating a new follow-up for each presence flag it reads.
 */
using System;
using System.IO;


public class UnitTargetingIntention
{
	public UnitTargetingIntention(GameEntityGUID unitGUID, WorldPosition targetPosition, UnitTargetingIntention secondaryIntention = null)
	{
		this.UnitGUID = unitGUID;
		this.TargetPosition = targetPosition;
		this.TargetingOnUnit = false;
		this.SecondaryIntention = secondaryIntention;
	}

	
	public UnitTargetingIntention(GameEntityGUID unitGUID, GameEntityGUID targetUnitGUID, WorldPosition targetPosition, UnitTargetingIntention secondaryIntention = null)
	{
		this.UnitGUID = unitGUID;
		this.TargetUnitGUID = targetUnitGUID;
		this.TargetPosition = targetPosition;
		this.TargetingOnUnit = true;
		this.SecondaryIntention = secondaryIntention;
	}

	
	public UnitTargetingIntention(GameEntityGUID unitGUID, BattleSimulationTarget target, UnitTargetingIntention secondaryIntention = null)
	{
		this.UnitGUID = unitGUID;
		this.TargetPosition = target.DynamicPosition;
		if (target.Unit != null)
		{
			this.TargetingOnUnit = true;
			this.TargetUnitGUID = target.Unit.UnitGUID;
		}
		else
		{
			this.TargetingOnUnit = false;
		}
		this.SecondaryIntention = secondaryIntention;
	}

	/// <summary>
	/// Unpack uses this form to create each follow-up before reading into it; TargetingOnUnit stays
	/// false until Unpack sets it.
	/// </summary>
	public UnitTargetingIntention()
	{
		this.UnitGUID = GameEntityGUID.Zero;
		this.TargetUnitGUID = GameEntityGUID.Zero;
		this.SecondaryIntention = null;
	}

	
	public GameEntityGUID UnitGUID { get; private set; }

	
	public WorldPosition TargetPosition { get; private set; }

	
	public GameEntityGUID TargetUnitGUID { get; private set; }

	
	public bool TargetingOnUnit { get; private set; }

	
	public UnitTargetingIntention SecondaryIntention { get; set; }

	
	/// <summary>
	/// Walks the chain and returns the first unit target it finds. For example, a position followed
	/// by a unit target yields the second link's unit GUID, and a chain with no unit targets yields
	/// Zero.
	/// </summary>
	public GameEntityGUID GetTargetUnitGUIDRecursive()
	{
		if (this.TargetingOnUnit)
		{
			return this.TargetUnitGUID;
		}
		if (this.SecondaryIntention != null)
		{
			return this.SecondaryIntention.GetTargetUnitGUIDRecursive();
		}
		return GameEntityGUID.Zero;
	}

	
	public void Pack(BinaryWriter writer)
	{
		if (writer == null)
		{
			throw new ArgumentNullException("writer");
		}
		writer.Write((ulong)this.UnitGUID);
		writer.Write(this.TargetingOnUnit);
		// The target unit GUID is written only for unit targets, so Unpack must read the flag
		// first to know whether those eight bytes follow.
		if (this.TargetingOnUnit)
		{
			writer.Write((ulong)this.TargetUnitGUID);
		}
		writer.Write(this.TargetPosition.Row);
		writer.Write(this.TargetPosition.Column);
		// A presence flag comes before each follow-up so the reader knows where the chain ends.
		writer.Write(this.SecondaryIntention != null);
		if (this.SecondaryIntention != null)
		{
			this.SecondaryIntention.Pack(writer);
		}
	}

	
	public override string ToString()
	{
		string text = string.Empty;
		if (this.TargetingOnUnit)
		{
			text = string.Format("Targeted unit : {0} at {1}", this.TargetUnitGUID, this.TargetPosition);
		}
		else
		{
			text = string.Format("Targeted position : {0}", this.TargetPosition);
		}
		if (this.SecondaryIntention != null)
		{
			text = text + " followed by " + this.SecondaryIntention.ToString();
		}
		return text;
	}

	
	public void Unpack(BinaryReader reader)
	{
		if (reader == null)
		{
			throw new ArgumentNullException("reader");
		}
		this.UnitGUID = (GameEntityGUID)reader.ReadUInt64();
		this.TargetingOnUnit = reader.ReadBoolean();
		if (this.TargetingOnUnit)
		{
			this.TargetUnitGUID = (GameEntityGUID)reader.ReadUInt64();
		}
		short row = reader.ReadInt16();
		short column = reader.ReadInt16();
		this.TargetPosition = new WorldPosition(row, column);
		if (reader.ReadBoolean())
		{
			this.SecondaryIntention = new UnitTargetingIntention();
			this.SecondaryIntention.Unpack(reader);
		}
	}
}
