using System;
using System.IO;
using Cyrotor;

/// <summary>
/// Buys out boosters and activates them for the empire. The plain order declares one booster; the
/// orders derived from it (by infiltration, through an army) declare several and add their own
/// fields after these.
/// </summary>
public class OrderBuyoutAndActivateBooster : Order
{
	public static StaticString AuthenticationPath = new StaticString("DepartmentOfPlanificationAndDevelopment/OrderBuyoutAndActivateBooster");

	/// <summary>
	/// boosterGameEntityGUID is 0 when the booster has no GUID yet. ignoreCost activates the booster
	/// without buying it (a quest reward).
	/// </summary>
	public OrderBuyoutAndActivateBooster(int empireIndex, StaticString boosterDefinitionName, ulong boosterGameEntityGUID, bool ignoreCost)
		: this(empireIndex, new BoosterDeclaration[] { new BoosterDeclaration(boosterDefinitionName, 0) })
	{
		this.BoosterGameEntityGUID = boosterGameEntityGUID;
		this.IgnoreCost = ignoreCost;
	}

	/// <summary>
	/// A booster granted outright (by a facility, ...): it is activated at no cost.
	/// </summary>
	public OrderBuyoutAndActivateBooster(int empireIndex, StaticString boosterDefinitionName)
		: this(empireIndex, boosterDefinitionName, 0UL, true)
	{
	}

	protected OrderBuyoutAndActivateBooster(int empireIndex, BoosterDeclaration[] boosterDeclarations)
		: base(empireIndex)
	{
		if (boosterDeclarations == null)
		{
			throw new ArgumentNullException("boosterDeclarations");
		}

		this.BoosterDeclarations = boosterDeclarations;
		this.TargetGUID = 0UL;
	}

	[Flow(Order.Control.Write)]
	public BoosterDeclaration[] BoosterDeclarations { get; private set; }

	/// <summary>
	/// The name of the first booster declared (the only one of a plain order).
	/// </summary>
	public StaticString BoosterDefinitionName
	{
		get
		{
			return this.BoosterDeclarations.Length > 0 ? this.BoosterDeclarations[0].BoosterDefinitionName : StaticString.Empty;
		}
	}

	[Flow(Order.Control.ReadWrite)]
	public ulong BoosterGameEntityGUID { get; set; }

	[Flow(Order.Control.Write)]
	public bool IgnoreCost { get; set; }

	/// <summary>
	/// The entity the boosters apply to (a city, ...), or 0 for the empire itself.
	/// </summary>
	[Flow(Order.Control.Write)]
	public ulong TargetGUID { get; set; }

	public override StaticString Path
	{
		get
		{
			return OrderBuyoutAndActivateBooster.AuthenticationPath;
		}
	}

	/// <summary>
	/// Layout: the declaration count, each declaration's name and duration, the booster GUID, the
	/// cost flag and the target GUID.
	/// </summary>
	public override void Pack(BinaryWriter writer)
	{
		base.Pack(writer);
		writer.Write(this.BoosterDeclarations.Length);
		for (int index = 0; index < this.BoosterDeclarations.Length; index++)
		{
			writer.Write(this.BoosterDeclarations[index].BoosterDefinitionName.ToString());
			writer.Write(this.BoosterDeclarations[index].Duration);
		}
		writer.Write(this.BoosterGameEntityGUID);
		writer.Write(this.IgnoreCost);
		writer.Write(this.TargetGUID);
	}

	public override void Unpack(BinaryReader reader)
	{
		base.Unpack(reader);
		int count = reader.ReadInt32();
		if (count < 0)
		{
			throw new InvalidDataException("Negative element count.");
		}
		this.BoosterDeclarations = new BoosterDeclaration[count];
		for (int index = 0; index < count; index++)
		{
			StaticString boosterDefinitionName = new StaticString(reader.ReadString());
			int duration = reader.ReadInt32();
			this.BoosterDeclarations[index] = new BoosterDeclaration(boosterDefinitionName, duration);
		}
		this.BoosterGameEntityGUID = reader.ReadUInt64();
		this.IgnoreCost = reader.ReadBoolean();
		this.TargetGUID = reader.ReadUInt64();
	}

	public override string ToString()
	{
		return base.ToString() + string.Format(", booster: {0} ({1} declared), ignore cost: {2}, target guid: {3:X8}", this.BoosterDefinitionName, this.BoosterDeclarations.Length, this.IgnoreCost, this.TargetGUID);
	}

	/// <summary>
	/// A booster to activate, by its definition name, and its duration in turns (0 or less: the
	/// definition's own duration).
	/// </summary>
	public class BoosterDeclaration
	{
		public BoosterDeclaration(StaticString boosterDefinitionName, int duration)
		{
			if (StaticString.IsNullOrEmpty(boosterDefinitionName))
			{
				throw new ArgumentNullException("boosterDefinitionName");
			}

			this.BoosterDefinitionName = boosterDefinitionName;
			this.Duration = duration;
		}

		public StaticString BoosterDefinitionName { get; private set; }

		public int Duration { get; private set; }
	}
}
