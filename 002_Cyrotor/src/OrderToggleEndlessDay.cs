/*
 * Turns the endless day setting on or off with one boolean, set in the constructor and written as
 * a single byte after the base fields.
 */
using System.IO;
using Cyrotor;
using Cyrotor.Unity.Game.Orders;

public class OrderToggleEndlessDay : Order
{
	#region Private fields

	public static StaticString AuthenticationPath = new StaticString("GameServer/OrderToggleEndlessDay");

	#endregion

	#region Constructor

	public OrderToggleEndlessDay(bool endlessDay)
	{
	    this.EndlessDay = endlessDay;
	}

	#endregion

	#region Properties

	[Flow(Order.Control.Empire)]
	public bool EndlessDay { get; private set; }


	public override StaticString Path
	{
		get
		{
			return OrderToggleEndlessDay.AuthenticationPath;
		}
	}

	#endregion

	#region Methods

	public override void Pack(BinaryWriter writer)
	{
		base.Pack(writer);
	    writer.Write(this.EndlessDay);
	}

	public override string ToString()
	{
		// Shows the flag as True or False after the base text.
		return base.ToString() + string.Format(", endless day = {0}", EndlessDay);
	}

	public override void Unpack(BinaryReader reader)
	{
		base.Unpack(reader);
		this.EndlessDay = reader.ReadBoolean();
	}

	#endregion
}
