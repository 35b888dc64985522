/*
 * Asks to set or clear the administration speciality of a city. A non-empty speciality turns AI
 * administration on, while an empty one leaves the flag false, which both Pack and ToString treat
 * as the disabled case.
 */
using System;
using Cyrotor;

public class OrderChangeAdministrationSpeciality : Cyrotor.Unity.Game.Orders.Order
{
	public OrderChangeAdministrationSpeciality(GameEntityGUID cityGuid, StaticString administrationSpeciality)
	{
		CityGuid = cityGuid;

		// The constructor can only set the flag to true and never clears it; after construction,
		// the public setter or Unpack can still change it.
		if (administrationSpeciality != StaticString.Empty)
		{
			EnableAdministrationByAI = true;
		}

		AdministrationSpeciality = administrationSpeciality;
	}

	public static StaticString AuthenticationPath = "GameServer/OrderChangeAdministrationSpeciality";

	public static StaticString AdministrationByAIActivated = "EnableAIOnPlayerCity";

	[Flow(Control.Write)]
	public GameEntityGUID CityGuid { get; set; }
	[Flow(Control.Write)]
	public StaticString AdministrationSpeciality { get; set; }
	[Flow(Control.Write)]
	public bool EnableAdministrationByAI { get; set; }


	public override StaticString Path
	{
		get { return OrderChangeAdministrationSpeciality.AuthenticationPath; }
	}

	public override void Pack(System.IO.BinaryWriter writer)
	{
		base.Pack(writer);

		writer.Write((UInt64)CityGuid);
		writer.Write(AdministrationSpeciality.ToString());
		writer.Write(this.EnableAdministrationByAI);
	}

	public override void Unpack(System.IO.BinaryReader reader)
	{
		base.Unpack(reader);

		CityGuid = (GameEntityGUID)reader.ReadUInt64();
		AdministrationSpeciality = (StaticString)reader.ReadString();
		this.EnableAdministrationByAI = reader.ReadBoolean();
	}

	public override string ToString()
	{
		// When the flag is false, the speciality is left out of the text.
		if (EnableAdministrationByAI)
		{
			return base.ToString() + string.Format(", city guid: {0:X8}, Administration Speciality enabled: {1}.", CityGuid, AdministrationSpeciality);
		}
		else
		{
			return base.ToString() + string.Format(", city guid: {0:X8}, Administration Speciality disabled.", CityGuid);
		}
	}
}
