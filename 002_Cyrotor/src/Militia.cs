/*
 * A garrison with its own GUID and world position. The constructor names the simulation object
 * after the GUID. It attaches the "Militia" descriptor only when the descriptor database exists
 * and contains that entry.
 */
using Cyrotor;
using Cyrotor.Path;
using Cyrotor.Path.Generic;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Simulation;
using Cyrotor.Xml;

public class Militia : Garrison, IGarrison, IGarrisonWithPosition, IGameEntity, IGameEntityWithWorldPosition, IWorldPositionable
{
	public static readonly string ReadOnlyCategory = "Militia";

	private GameEntityGUID gameEntityGUID;

	public override GameEntityGUID GUID
	{
		get
		{
			return this.gameEntityGUID;
		}
	}

	public WorldPosition WorldPosition
	{
		get;
		set;
	}

	public Militia(GameEntityGUID gameEntityGUID) : base("Militia#" + gameEntityGUID)
	{
		// The GUID both names the object and is written to XML, so a zero value is flagged here.
		Diagnostics.Assert(gameEntityGUID != GameEntityGUID.Zero, "Game entity GUID is null.");
		this.gameEntityGUID = gameEntityGUID;
		IDatabase<SimulationDescriptor> database = Databases.GetDatabase<SimulationDescriptor>(false);
		SimulationDescriptor descriptor;
		if (database != null && database.TryGetValue("Militia", out descriptor))
		{
			base.AddDescriptor(descriptor, false);
		}
	}

	public override void ReadXml(XmlReader reader)
	{
		base.ReadXml(reader);
	}

	public override void WriteXml(XmlWriter writer)
	{
		// The GUID is written as an attribute, but ReadXml does not read it back; a loaded militia
		// keeps the GUID given to its constructor.
		writer.WriteAttributeString<GameEntityGUID>("GUID", this.GUID);
		base.WriteXml(writer);
	}
}
