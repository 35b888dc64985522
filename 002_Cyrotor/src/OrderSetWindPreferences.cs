/*
 * Carries a wind direction and a wind strength as two integers, written after the base fields in
 * that order and read back the same way.
 */
using System.IO;
using Cyrotor;
using Cyrotor.Unity.Game.Orders;

public class OrderSetWindPreferences : Order
{
	#region Private fields

	public static StaticString AuthenticationPath = new StaticString("GameServer/OrderSetWindPreferences");

	#endregion

	#region Constructor

    public OrderSetWindPreferences(int windDirection, int windStrength)
	{
		WindDirection = windDirection;
        WindStrength = windStrength;
	}

	#endregion

	#region Properties

	[Flow(Order.Control.Empire)]
	public int WindDirection { get; private set; }

    [Flow(Order.Control.Empire)]
    public int WindStrength { get; private set; }


	public override StaticString Path
	{
		get
		{
			return OrderSetWindPreferences.AuthenticationPath;
		}
	}

	#endregion

	#region Methods

	public override void Pack(BinaryWriter writer)
	{
		base.Pack(writer);
		// The direction must stay first, because Unpack reads its first Int32 into WindDirection.
		writer.Write(WindDirection);
        writer.Write(WindStrength);
	}

	public override string ToString()
	{
		// Only the direction appears in the log text; the strength is left out.
		return base.ToString() + string.Format(", new wind = {0}", WindDirection);
	}

	public override void Unpack(BinaryReader reader)
	{
		base.Unpack(reader);
		WindDirection = reader.ReadInt32();
        WindStrength = reader.ReadInt32();
	}

	#endregion
}
