/*
 * Turns ruin dust deposits on or off with one boolean, set in the constructor and sent as a single
 * byte after the base fields.
 */
using System.IO;
using Cyrotor;
using Cyrotor.Unity.Game.Orders;

public class OrderToggleRuinDustDeposits : Order
{
	#region Private fields

	public static StaticString AuthenticationPath = new StaticString("GameServer/OrderToggleRuinDustDeposits");

	#endregion

	#region Constructor

	public OrderToggleRuinDustDeposits(bool RuinDustDeposits)
	{
	    // The parameter has the same name as the property, so the this. prefix is what makes the
	    // assignment reach the property rather than the parameter.
	    this.RuinDustDeposits = RuinDustDeposits;
	}

	#endregion

	#region Properties

	[Flow(Order.Control.Empire)]
	public bool RuinDustDeposits { get; private set; }


	public override StaticString Path
	{
		get
		{
			return OrderToggleRuinDustDeposits.AuthenticationPath;
		}
	}

	#endregion

	#region Methods

	public override void Pack(BinaryWriter writer)
	{
		base.Pack(writer);
	    writer.Write(this.RuinDustDeposits);
	}

	public override string ToString()
	{
		return base.ToString() + string.Format(", endless day = {0}", RuinDustDeposits);
	}

	public override void Unpack(BinaryReader reader)
	{
		base.Unpack(reader);
		this.RuinDustDeposits = reader.ReadBoolean();
	}

	#endregion
}
