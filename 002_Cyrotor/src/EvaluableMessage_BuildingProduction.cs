/*
 * Requests a building in a city at a given world position, carrying that position's score
 * alongside. Tick recomputes interest while the request is Reset, Pending or Obtaining and leaves
 * other states alone. Saving writes the city and element name as attributes before the base data
 * and the position as a trailing element; the position score is not saved, so after ReadXml it
 * stays null until UpdatePosition sets it.
 */
#region Using Directives

using Cyrotor;
using Cyrotor.Xml;
using AmiMath = Cyrotor.Mathematics;
using Cyrotor.Path;
using Cyrotor.Mathematics.Geometry;

#endregion // EvaluableMessage

public class EvaluableMessage_BuildingProduction : EvaluableMessage
{
	// Constructors
	public EvaluableMessage_BuildingProduction()
		: base(BlackboardLayerID.City)
	{
	}

	public EvaluableMessage_BuildingProduction(GameEntityGUID cityGuid, StaticString constructibleElementName, WorldPosition buildingPosition, WorldPositionScore buildingWorldPositionScore, int timeout, StaticString accountTag)
		: base(BlackboardLayerID.City, timeout, accountTag)
	{
		CityGuid = cityGuid;
		ConstructibleElementName = constructibleElementName;
		BuildingPosition = buildingPosition;
		BuildingWorldPositionScore = buildingWorldPositionScore;
	}

	// Properties
	public WorldPosition BuildingPosition { get; protected set; }
	public WorldPositionScore BuildingWorldPositionScore { get; protected set; }
	public GameEntityGUID CityGuid { get; protected set; }
	public StaticString ConstructibleElementName { get; protected set; }
	public bool IsLocalBooster { get; set; }

	public void UpdatePosition(WorldPositionScore worldPositionScore)
	{
		// A null score clears the score and sets the position to WorldPosition.Invalid; otherwise
		// the position is taken from the score, keeping the two in step.
		if (worldPositionScore == null)
		{
			this.BuildingWorldPositionScore = null;
			BuildingPosition = WorldPosition.Invalid;
		}
		else
		{
			this.BuildingWorldPositionScore = worldPositionScore;
			this.BuildingPosition = worldPositionScore.WorldPosition;
		}
	}

	// Methods
	public override void ReadXml(Cyrotor.Xml.XmlReader reader)
	{
		// Attributes are read before base.ReadXml and the BuildingPosition element after it, in
		// the same order WriteXml uses.
		this.CityGuid = reader.GetAttribute<ulong>("CityGuid");
		this.ConstructibleElementName = reader.GetAttribute<string>("ConstructibleElementName");

		base.ReadXml(reader);

		// Read specific attributes
		this.BuildingPosition = reader.ReadElementSerializable<WorldPosition>("BuildingPosition");
	}

	public override bool Release()
	{
		// Drops the score reference before the base release.
		this.BuildingWorldPositionScore = null;
		return base.Release();
	}

	public override string Summary(Empire empire, Blackboard blackboard)
	{
		// The format indexes place CityGuid, argument 2, before the element name, argument 1.
		return string.Format("{0,20} | City C{2,-7} | {1,-20} |  Position {3,-10} | PositionScore {4,-10}", "BuildingProduction", this.ConstructibleElementName, CityGuid, BuildingPosition, BuildingWorldPositionScore);
	}

	public void UpdateConstructibleElementName(StaticString constructibleElementName)
	{
		ConstructibleElementName = constructibleElementName;
	}

	public void Tick(float globalMotivation, float localOpportunity)
	{
		// Reset is folded back into Pending with fresh interest and a timeout of 1; Obtaining
		// refreshes interest and timeout but keeps its state; Validate, Obtained, Cancel and the
		// other states are left untouched.
		if ((this.EvaluationState == EvaluableMessageState.Reset) || (this.EvaluationState == EvaluableMessageState.Pending))
		{
			SetInterest(globalMotivation, localOpportunity);
			base.TimeOut = 1;
			this.EvaluationState = EvaluableMessageState.Pending;
		}
		else if (this.EvaluationState == EvaluableMessageState.Obtaining)
		{
			SetInterest(globalMotivation, localOpportunity);
			base.TimeOut = 1;
		}
	}

	public override void WriteXml(Cyrotor.Xml.XmlWriter writer)
	{
		writer.WriteAttributeString<ulong>("CityGuid", CityGuid);
		writer.WriteAttributeString<string>("ConstructibleElementName", ConstructibleElementName);

		base.WriteXml(writer);

		//  Write specific attributes
		Cyrotor.Xml.Serialization.IXmlSerializable buildingPosition = this.BuildingPosition;
		// The element is named explicitly so ReadXml can read it back under the same name.
		writer.WriteElementSerializable<Cyrotor.Xml.Serialization.IXmlSerializable>("BuildingPosition", ref buildingPosition);
	}
}
