/*
 * Order carrying an empire index and a weather preset name under a GameClient path. Pack writes
 * the index and then the name after the base fields, and Unpack reads them back in that order.
 * PresetName must not be null when packing, since BinaryWriter.Write(string) rejects null.
 */
using System.IO;
using Cyrotor;

public class OrderActivateWeatherControl : Cyrotor.Unity.Game.Orders.Order
{
	public static StaticString AuthenticationPath = (StaticString)"GameClient/OrderActivateWeatherControl";

	public OrderActivateWeatherControl(int empireIndex, string presetName)
	{
		this.EmpireIndex = empireIndex;
		this.PresetName = presetName;
	}

	public int EmpireIndex { get; private set; }

	public string PresetName { get; private set; }

	public override StaticString Path
	{
		get
		{
			return OrderActivateWeatherControl.AuthenticationPath;
		}
	}

	public override void Pack(BinaryWriter writer)
	{
		base.Pack(writer);
		writer.Write(this.EmpireIndex);
		writer.Write(this.PresetName);
	}

	public override void Unpack(BinaryReader reader)
	{
		base.Unpack(reader);
		this.EmpireIndex = reader.ReadInt32();
		this.PresetName = reader.ReadString();
	}
}
