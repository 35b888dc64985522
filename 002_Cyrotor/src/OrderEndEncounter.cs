using System.IO;
using Cyrotor;

/// <summary>
/// Server order that closes a finished encounter.
/// </summary>
public class OrderEndEncounter : Order
{
	public static StaticString AuthenticationPath = new StaticString("GameServer/OrderEndEncounter");

	/// <summary>
	/// initiativeToDefender gives the defender the initiative once the encounter is over.
	/// </summary>
	public OrderEndEncounter(GameEntityGUID encounterGuid, bool initiativeToDefender)
	{
		this.EncounterGUID = encounterGuid;
		this.InitiativeToDefender = initiativeToDefender;
	}

	[Flow(Order.Control.Server)]
	public GameEntityGUID EncounterGUID { get; private set; }

	[Flow(Order.Control.Server)]
	public bool InitiativeToDefender { get; private set; }

	/// <summary>
	/// Set for a city assault whose city is ripe for the taking: the attackers keep their action
	/// points.
	/// </summary>
	[Flow(Order.Control.Server)]
	public bool DoNotSubtractActionPoints { get; set; }

	public override StaticString Path
	{
		get
		{
			return OrderEndEncounter.AuthenticationPath;
		}
	}

	public override void Pack(BinaryWriter writer)
	{
		base.Pack(writer);
		writer.Write((ulong)this.EncounterGUID);
		writer.Write(this.InitiativeToDefender);
		writer.Write(this.DoNotSubtractActionPoints);
	}

	public override void Unpack(BinaryReader reader)
	{
		base.Unpack(reader);
		this.EncounterGUID = (GameEntityGUID)reader.ReadUInt64();
		this.InitiativeToDefender = reader.ReadBoolean();
		this.DoNotSubtractActionPoints = reader.ReadBoolean();
	}

	public override string ToString()
	{
		return base.ToString() + string.Format(", encounter guid: {0:X8}, initiative to defender: {1}", this.EncounterGUID, this.InitiativeToDefender);
	}
}
