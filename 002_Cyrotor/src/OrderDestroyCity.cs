/*
 * Carries a city-destruction request: the city GUID, whether ruins are left, whether an event is
 * raised, and the empire that destroyed the city. Pack writes these four values after the base
 * fields, and Unpack reads them back in the same order.
 */
using System.IO;
using Cyrotor;

/// <summary>
/// Destroys one of the empire's cities. DestroyerEmpireIndex is the empire that razed it, or -1 when
/// the owner gives it up itself.
/// </summary>
public class OrderDestroyCity : Order
{
	public static StaticString AuthenticationPath = new StaticString("DepartmentOfTheInterior/OrderDestroyCity");

	public OrderDestroyCity(int empireIndex, GameEntityGUID cityGuid, bool createRuins, bool raiseEvent, int destroyerEmpireIndex)
		: base(empireIndex)
	{
		this.CityGuid = cityGuid;
		this.CreateRuins = createRuins;
		this.RaiseEvent = raiseEvent;
		this.DestroyerEmpireIndex = destroyerEmpireIndex;
	}

	[Flow(Order.Control.Write)]
	public GameEntityGUID CityGuid { get; private set; }

	[Flow(Order.Control.Write)]
	public bool CreateRuins { get; private set; }

	[Flow(Order.Control.Write)]
	public bool RaiseEvent { get; private set; }

	[Flow(Order.Control.Write)]
	public int DestroyerEmpireIndex { get; private set; }

	public override StaticString Path
	{
		get
		{
			return OrderDestroyCity.AuthenticationPath;
		}
	}

	public override void Pack(BinaryWriter writer)
	{
		base.Pack(writer);
		writer.Write((ulong)this.CityGuid);
		writer.Write(this.CreateRuins);
		writer.Write(this.RaiseEvent);
		// The four fields take 8 + 1 + 1 + 4 = 14 bytes after the base fields: a 64-bit GUID, two
		// one-byte booleans and a 32-bit index. The value -1 travels as a plain Int32.
		writer.Write(this.DestroyerEmpireIndex);
	}

	public override void Unpack(BinaryReader reader)
	{
		base.Unpack(reader);
		this.CityGuid = (GameEntityGUID)reader.ReadUInt64();
		this.CreateRuins = reader.ReadBoolean();
		this.RaiseEvent = reader.ReadBoolean();
		this.DestroyerEmpireIndex = reader.ReadInt32();
	}

	public override string ToString()
	{
		// All four fields appear in the text, so a log line shows whether ruins and an event were
		// requested and which empire was the destroyer.
		return base.ToString() + string.Format(", city guid: {0:X8}, ruins: {1}, event: {2}, destroyer: {3}", this.CityGuid, this.CreateRuins, this.RaiseEvent, this.DestroyerEmpireIndex);
	}
}
