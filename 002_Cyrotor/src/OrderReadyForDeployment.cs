/*
 * Carries a contender's readiness to deploy in an encounter, with the chosen encounter option, a
 * retreat flag and a Deployment object. The constructor creates an empty Deployment so that Pack
 * always has one to pack. On the wire the order is encounter guid, contender guid, option choice
 * as a 16-bit value, retreat flag, then the deployment's own data. Unpack reads the same order and
 * replaces Deployment with a fresh instance before filling it.
 */
using System.IO;
using Cyrotor;
using Cyrotor.Unity.Game.Orders;

public class OrderReadyForDeployment : Cyrotor.Unity.Game.Orders.Order
{
	public static StaticString AuthenticationPath = (StaticString)"GameServer/OrderReadyForDeployment";

	[Flow(Control.Client)]
	public GameEntityGUID ContenderGUID
	{
		get;
		set;
	}

	[Flow(Control.Client)]
	public GameEntityGUID EncounterGUID
	{
		get;
		set;
	}

	[Flow(Control.Client)]
	public EncounterOptionChoice ContenderEncounterOptionChoice
	{
		get;
		set;
	}

	/// <summary>
	/// Unlike the other properties this one has no Flow attribute, yet Pack and Unpack still carry
	/// it.
	/// </summary>
	public bool IsRetreating
	{
		get;
		set;
	}

	[Flow(Control.Server)]
	public Deployment Deployment
	{
		get;
		set;
	}

	public override StaticString Path => OrderReadyForDeployment.AuthenticationPath;

	public OrderReadyForDeployment(GameEntityGUID encounterGuid, GameEntityGUID contenderGuid, EncounterOptionChoice contenderEncounterOptionChoice, bool retreat = false)
	{
		this.EncounterGUID = encounterGuid;
		this.ContenderGUID = contenderGuid;
		this.ContenderEncounterOptionChoice = contenderEncounterOptionChoice;
		this.IsRetreating = retreat;
		this.Deployment = new Deployment();
	}

	public override string ToString()
	{
		return $"{base.ToString()}: Contender: {this.ContenderGUID:X8} Encounter: {this.EncounterGUID:X8} ContenderEncounterOptionChoice: {this.ContenderEncounterOptionChoice}";
	}

	public override void Pack(BinaryWriter writer)
	{
		base.Pack(writer);
		writer.Write((ulong)this.EncounterGUID);
		writer.Write((ulong)this.ContenderGUID);
		// The option enum is sent as a short, so its values must fit in 16 bits to come back
		// unchanged.
		writer.Write((short)this.ContenderEncounterOptionChoice);
		writer.Write(this.IsRetreating);
		this.Deployment.Pack(writer);
	}

	public override void Unpack(BinaryReader reader)
	{
		base.Unpack(reader);
		this.EncounterGUID = (GameEntityGUID)reader.ReadUInt64();
		this.ContenderGUID = (GameEntityGUID)reader.ReadUInt64();
		this.ContenderEncounterOptionChoice = (EncounterOptionChoice)reader.ReadInt16();
		this.IsRetreating = reader.ReadBoolean();
		// A new Deployment is created so that the read does not merge into any earlier deployment
		// data.
		this.Deployment = new Deployment();
		this.Deployment.Unpack(reader);
	}
}
