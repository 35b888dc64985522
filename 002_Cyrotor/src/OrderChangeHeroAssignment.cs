using System.IO;
using Cyrotor;

/// <summary>
/// Assigns a hero to a garrison (an army, a city, or a city to spy on). GameEntityGUID.Zero as the
/// assignment takes the hero back to the empire's pool.
/// </summary>
public class OrderChangeHeroAssignment : Order
{
	public static StaticString AuthenticationPath = new StaticString("DepartmentOfEducation/OrderChangeHeroAssignment");

	public OrderChangeHeroAssignment(int empireIndex, GameEntityGUID heroGuid, GameEntityGUID assignmentGuid)
		: base(empireIndex)
	{
		this.HeroGuid = heroGuid;
		this.AssignmentGUID = assignmentGuid;
	}

	[Flow(Order.Control.Write)]
	public GameEntityGUID HeroGuid { get; private set; }

	[Flow(Order.Control.Write)]
	public GameEntityGUID AssignmentGUID { get; private set; }

	public override StaticString Path
	{
		get
		{
			return OrderChangeHeroAssignment.AuthenticationPath;
		}
	}

	public override void Pack(BinaryWriter writer)
	{
		base.Pack(writer);
		writer.Write((ulong)this.HeroGuid);
		writer.Write((ulong)this.AssignmentGUID);
	}

	public override void Unpack(BinaryReader reader)
	{
		base.Unpack(reader);
		this.HeroGuid = (GameEntityGUID)reader.ReadUInt64();
		this.AssignmentGUID = (GameEntityGUID)reader.ReadUInt64();
	}

	public override string ToString()
	{
		return base.ToString() + string.Format(", hero guid: {0:X8}, assignment guid: {1:X8}", this.HeroGuid, this.AssignmentGUID);
	}
}
