/*
 * Carries a city GUID and the index of the empire that is to receive the city. The index passed to
 * the base constructor and the new owner index are separate values, and Pack and Unpack carry
 * both.
 */
using System.IO;
using Cyrotor;

/// <summary>
/// Hands a city over to another empire.
/// </summary>
public class OrderSwapCityOwner : Order
{
	public static StaticString AuthenticationPath = new StaticString("DepartmentOfTheInterior/OrderSwapCityOwner");

	public OrderSwapCityOwner(int empireIndex, GameEntityGUID cityGuid, int newOwnerEmpireIndex)
		: base(empireIndex)
	{
		this.CityGuid = cityGuid;
		this.NewOwnerEmpireIndex = newOwnerEmpireIndex;
	}

	[Flow(Order.Control.Write)]
	public GameEntityGUID CityGuid { get; private set; }

	[Flow(Order.Control.Write)]
	public int NewOwnerEmpireIndex { get; private set; }

	public override StaticString Path
	{
		get
		{
			return OrderSwapCityOwner.AuthenticationPath;
		}
	}

	public override void Pack(BinaryWriter writer)
	{
		base.Pack(writer);
		// After the base fields come 8 bytes of city GUID and then the owner index as a 4-byte
		// int; Unpack reads them back in that order.
		writer.Write((ulong)this.CityGuid);
		writer.Write(this.NewOwnerEmpireIndex);
	}

	public override void Unpack(BinaryReader reader)
	{
		base.Unpack(reader);
		this.CityGuid = (GameEntityGUID)reader.ReadUInt64();
		this.NewOwnerEmpireIndex = reader.ReadInt32();
	}

	public override string ToString()
	{
		return base.ToString() + string.Format(", city guid: {0:X8}, new owner: {1}", this.CityGuid, this.NewOwnerEmpireIndex);
	}
}
