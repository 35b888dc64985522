using System.IO;
using Cyrotor;

/// <summary>
/// Starts or stops the round-up of the spies infiltrated in a city.
/// </summary>
public class OrderToggleRoundUp : Order
{
	public static StaticString AuthenticationPath = new StaticString("DepartmentOfTheInterior/OrderToggleRoundUp");

	public OrderToggleRoundUp(int empireIndex, GameEntityGUID cityGuid, ToggleType toggle)
		: base(empireIndex)
	{
		this.CityGuid = cityGuid;
		this.Toggle = toggle;
	}

	/// <summary>
	/// Toggle flips the city's current round-up state; ForceOn and ForceOff set it whatever it was.
	/// </summary>
	public enum ToggleType
	{
		Toggle,
		ForceOn,
		ForceOff
	}

	[Flow(Order.Control.Write)]
	public GameEntityGUID CityGuid { get; private set; }

	[Flow(Order.Control.Write)]
	public ToggleType Toggle { get; private set; }

	public override StaticString Path
	{
		get
		{
			return OrderToggleRoundUp.AuthenticationPath;
		}
	}

	public override void Pack(BinaryWriter writer)
	{
		base.Pack(writer);
		writer.Write((ulong)this.CityGuid);
		writer.Write((int)this.Toggle);
	}

	public override void Unpack(BinaryReader reader)
	{
		base.Unpack(reader);
		this.CityGuid = (GameEntityGUID)reader.ReadUInt64();
		this.Toggle = (ToggleType)reader.ReadInt32();
	}

	public override string ToString()
	{
		return base.ToString() + string.Format(", city guid: {0:X8}, toggle: {1}", this.CityGuid, this.Toggle);
	}
}
