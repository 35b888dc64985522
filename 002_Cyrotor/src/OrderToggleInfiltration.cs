using System.IO;
using Cyrotor;

/// <summary>
/// Sends a hero to infiltrate a city as a spy, or calls the spy back. A ground infiltration is
/// made by the hero's army on the spot; otherwise the hero is sent from the espionage screen.
/// </summary>
public class OrderToggleInfiltration : Order
{
	public static StaticString AuthenticationPath = new StaticString("DepartmentOfIntelligence/OrderToggleInfiltration");

	public OrderToggleInfiltration(int empireIndex, GameEntityGUID heroGuid, GameEntityGUID cityGuid, bool isAGroundInfiltration, bool toggleState)
		: base(empireIndex)
	{
		this.HeroGuid = heroGuid;
		this.CityGuid = cityGuid;
		this.IsAGroundInfiltration = isAGroundInfiltration;
		this.ToggleState = toggleState;
	}

	[Flow(Order.Control.Write)]
	public GameEntityGUID HeroGuid { get; private set; }

	[Flow(Order.Control.Write)]
	public GameEntityGUID CityGuid { get; private set; }

	[Flow(Order.Control.Write)]
	public bool IsAGroundInfiltration { get; private set; }

	/// <summary>
	/// True starts the infiltration, false ends it.
	/// </summary>
	[Flow(Order.Control.Write)]
	public bool ToggleState { get; private set; }

	public override StaticString Path
	{
		get
		{
			return OrderToggleInfiltration.AuthenticationPath;
		}
	}

	public override void Pack(BinaryWriter writer)
	{
		base.Pack(writer);
		writer.Write((ulong)this.HeroGuid);
		writer.Write((ulong)this.CityGuid);
		writer.Write(this.IsAGroundInfiltration);
		writer.Write(this.ToggleState);
	}

	public override void Unpack(BinaryReader reader)
	{
		base.Unpack(reader);
		this.HeroGuid = (GameEntityGUID)reader.ReadUInt64();
		this.CityGuid = (GameEntityGUID)reader.ReadUInt64();
		this.IsAGroundInfiltration = reader.ReadBoolean();
		this.ToggleState = reader.ReadBoolean();
	}

	public override string ToString()
	{
		return base.ToString() + string.Format(", hero guid: {0:X8}, city guid: {1:X8}, ground: {2}, state: {3}", this.HeroGuid, this.CityGuid, this.IsAGroundInfiltration, this.ToggleState);
	}
}
