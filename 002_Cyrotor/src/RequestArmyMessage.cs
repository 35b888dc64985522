/*
 * Army request built on the unit list request. It adds the army, the hero assigned to it, and
 * whether the army can take a hero. ReadXml applies per-version rules before handing over to the
 * base data.
 */
using Cyrotor;
using Cyrotor.Unity.AI;

public class RequestArmyMessage : RequestUnitListMessage
{
	public RequestArmyMessage()
	{
		// A zero GUID means no army is assigned yet.
		this.ArmyGUID = GameEntityGUID.Zero;
	}

	public RequestArmyMessage(int empireTarget, ArmyPattern pattern, float score, AICommanderMissionDefinition.AICommanderCategory commanderCategory)
		: base(empireTarget, pattern, score, commanderCategory)
	{
		this.ArmyGUID = GameEntityGUID.Zero;
	}

	public GameEntityGUID ArmyGUID { get; set; }

	public bool CanAcceptHero { get; set; }

	public GameEntityGUID HeroGUID { get; set; }

	public override void Canceled()
	{
		base.Canceled();
	}

	public override void ReadXml(Cyrotor.Xml.XmlReader reader)
	{
		int version = reader.ReadVersionAttribute();

		this.ArmyGUID = new GameEntityGUID(reader.GetAttribute<ulong>("ArmyGUID"));
		// Data before version 6 has no flag, so a hero is allowed by default.
		this.CanAcceptHero = true;
		if (version >= 6)
		{
			this.CanAcceptHero = reader.GetAttribute<bool>("CanAcceptHero");
		}
		if (version >= 3)
		{
			// The hero GUID is stored under the attribute name HeoreGUID, which WriteXml uses as
			// well.
			this.HeroGUID = new GameEntityGUID(reader.GetAttribute<ulong>("HeoreGUID"));
		}
		// Only version 4 data carries CommanderCategory here; other versions do not read it at
		// this point.
		if (version == 4)
		{
			this.CommanderCategory = (AICommanderMissionDefinition.AICommanderCategory)reader.GetAttribute<int>("CommanderCategory");
		}
		base.ReadXml(reader);
	}

	public override void WriteXml(Cyrotor.Xml.XmlWriter writer)
	{
		int empireVersion = writer.WriteVersionAttribute(6);

		writer.WriteAttributeString<ulong>("ArmyGUID", this.ArmyGUID);
		if (empireVersion >= 3)
		{
			writer.WriteAttributeString<ulong>("HeoreGUID", this.HeroGUID);
			writer.WriteAttributeString<bool>("CanAcceptHero", this.CanAcceptHero);
		}
		base.WriteXml(writer);
	}
}
