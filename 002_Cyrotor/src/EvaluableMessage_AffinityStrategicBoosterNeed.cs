/*
 * Asks for a booster definition, with interest set from a global motivation and a local
 * opportunity on each Refresh. The definition is saved by name and looked up again in the booster
 * database on load, and the loaded message is cancelled if it cannot be found.
 */
#region Using Directives

using Cyrotor;
using AmiMath = Cyrotor.Mathematics;
using Cyrotor.Path;
using Cyrotor.Mathematics.Geometry;

#endregion

public class EvaluableMessage_AffinityStrategicBoosterNeed : EvaluableMessage
{
	// Constructors
	public EvaluableMessage_AffinityStrategicBoosterNeed()
		: base(BlackboardLayerID.City)
	{
	}

	public EvaluableMessage_AffinityStrategicBoosterNeed(float globalMotivation, float localOpportunity, BoosterDefinition boosterDefinition, StaticString accountTag)
		: base(BlackboardLayerID.Empire, 1, accountTag)
	{
		Refresh(globalMotivation, localOpportunity, boosterDefinition);
	}

	// Properties
	public BoosterDefinition BoosterDefinition { get; set; }

	public override void ReadXml(Cyrotor.Xml.XmlReader reader)
	{
		// The name is read before base.ReadXml, matching WriteXml, which writes it ahead of the
		// base data.
		string boosterDefinitionName = reader.GetAttribute<string>("BoosterDefinitionName");

		base.ReadXml(reader);

		var boosterDefinitionDatabase = Cyrotor.Unity.Framework.Databases.GetDatabase<BoosterDefinition>(false);
		BoosterDefinition booster;
		// A missing database, an unknown name or a null entry calls Cancel and leaves
		// BoosterDefinition unset.
		if ((boosterDefinitionDatabase == null) || (boosterDefinitionDatabase.TryGetValue(boosterDefinitionName, out booster) == false) || (booster == null))
		{
			Cancel();
			Diagnostics.LogWarning("Could not find BoosterDefinition named {0}", boosterDefinitionName);
		}
		else
		{
			this.BoosterDefinition = booster;
		}
	}

	// Methods
	public void Refresh(float globalMotivation, float localOpportunity, BoosterDefinition boosterDefinition)
	{
		SetInterest(globalMotivation, localOpportunity);
		this.BoosterDefinition = boosterDefinition;
		// Each refresh replaces interest and definition and sets the timeout to 1.
		base.TimeOut = 1;
	}

	public override string Summary(Empire empire, Blackboard blackboard)
	{
		return string.Format("{0,20} | Type {1,10}", "AffinityStrategicBoosterNeed", this.BoosterDefinition != null ? this.BoosterDefinition.Name : StaticString.Empty);
	}

	public override void WriteXml(Cyrotor.Xml.XmlWriter writer)
	{
		// Needs a non-null BoosterDefinition, since its Name is read directly.
		writer.WriteAttributeString<string>("BoosterDefinitionName", this.BoosterDefinition.Name);

		base.WriteXml(writer);
	}
}
