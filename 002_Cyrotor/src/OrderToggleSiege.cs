/*
 * Carries a city, an army and a start-or-lift flag. Pack writes the city, the army and the flag
 * after the base fields, and Unpack reads them back in that order.
 */
using System.IO;
using Cyrotor;

/// <summary>
/// An army lays siege to a city, or lifts its siege.
/// </summary>
public class OrderToggleSiege : Order
{
	public static StaticString AuthenticationPath = new StaticString("DepartmentOfDefense/OrderToggleSiege");

	/// <summary>
	/// True starts the siege, false lifts it.
	/// </summary>
	public OrderToggleSiege(int empireIndex, GameEntityGUID cityGuid, GameEntityGUID armyGuid, bool toggleState)
		: base(empireIndex)
	{
		// The field layout matches the naval siege order and only the Path string differs, so a
		// change to one layout does not carry over to the other.
		this.CityGuid = cityGuid;
		this.ArmyGuid = armyGuid;
		this.ToggleState = toggleState;
	}

	[Flow(Order.Control.Write)]
	public GameEntityGUID CityGuid { get; private set; }

	[Flow(Order.Control.Write)]
	public GameEntityGUID ArmyGuid { get; private set; }

	[Flow(Order.Control.Write)]
	public bool ToggleState { get; private set; }

	public override StaticString Path
	{
		get
		{
			return OrderToggleSiege.AuthenticationPath;
		}
	}

	public override void Pack(BinaryWriter writer)
	{
		base.Pack(writer);
		writer.Write((ulong)this.CityGuid);
		writer.Write((ulong)this.ArmyGuid);
		// The flag comes last as a single byte, after two 8-byte GUIDs.
		writer.Write(this.ToggleState);
	}

	public override void Unpack(BinaryReader reader)
	{
		base.Unpack(reader);
		this.CityGuid = (GameEntityGUID)reader.ReadUInt64();
		this.ArmyGuid = (GameEntityGUID)reader.ReadUInt64();
		this.ToggleState = reader.ReadBoolean();
	}

	public override string ToString()
	{
		// Every field appears in the text, with the city before the army as on the stream.
		return base.ToString() + string.Format(", city guid: {0:X8}, army guid: {1:X8}, state: {2}", this.CityGuid, this.ArmyGuid, this.ToggleState);
	}
}
