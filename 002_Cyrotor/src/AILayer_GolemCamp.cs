/*
 * Per-city AI layer that, while the empire can place golem camps, keeps one empire-level
 * blackboard request for the district definition named "DistrictImprovementFlames14" and refreshes
 * its priorities on each CreateLocalNeeds pass. Initialize looks up the definition and registers
 * both passes, and ExecuteNeeds only defers to the base.
 */
using Cyrotor;
using Cyrotor.Unity.Simulation;
using Cyrotor.Xml;
using System.Collections;
using Cyrotor.Unity.Framework;

public class AILayer_GolemCamp : AILayer
{
	public AILayer_GolemCamp()
	{
	}

	public override IEnumerator Initialize(AIEntity aiEntity)
	{
		yield return base.Initialize(aiEntity);

		this.aiEntityCity = this.AIEntity as AIEntity_City;

		IDatabase<ConstructibleElement> constructibleElementDatabase = Databases.GetDatabase<ConstructibleElement>(false);
		// If several elements match, the last one wins; if none matches, the definition stays
		// null.
		foreach (ConstructibleElement constructibleElement in constructibleElementDatabase)
		{
			ConstructibleDistrictDefinition districtDefinition = constructibleElement as ConstructibleDistrictDefinition;
			if (districtDefinition != null && districtDefinition.Name == "DistrictImprovementFlames14")
			{
				this.golemCampDefinition = districtDefinition;
			}
		}

		this.AIEntity.RegisterPass(AIEntity.Passes.CreateLocalNeeds.ToString(), "LayerGolemCamp_CreateLocalNeedsPass", this.CreateLocalNeeds, this);
		this.AIEntity.RegisterPass(AIEntity.Passes.ExecuteNeeds.ToString(), "LayerGolemCamp_ExecuteNeedsPass", this.ExecuteNeeds, this);
	}

	public override bool IsActive()
	{
		return this.AIEntity.AIPlayer.AIState == AIPlayer.PlayerState.EmpireControlledByAI
			&& DepartmentOfTheInterior.CanPlaceGolemCamps(this.AIEntity.Empire);
	}

	public override void Release()
	{
		base.Release();
		this.departmentOfScience = null;
	}

	protected override void CreateLocalNeeds(StaticString context, StaticString pass)
	{
		base.CreateLocalNeeds(context, pass);

		if (this.departmentOfScience == null)
		{
			this.departmentOfScience = this.AIEntity.Empire.GetAgency<DepartmentOfScience>();
		}

		// Nothing is requested while the prerequisites fail under the AI economic ratio flag.
		if (!DepartmentOfTheTreasury.CheckConstructiblePrerequisites(this.AIEntity.Empire, this.golemCampDefinition, ConstructionFlags.AIEconomicRatio))
		{
			return;
		}

		// The message is searched on the Empire layer by element name, so every city running this
		// layer ticks the same shared message instead of adding its own.
		EvaluableMessage_GolemCamp message = this.AIEntity.AIPlayer.Blackboard.FindFirst<EvaluableMessage_GolemCamp>(BlackboardLayerID.Empire, match => match.ConstructibleElementName == this.golemCampDefinition.Name);
		if (message == null)
		{
			message = new EvaluableMessage_GolemCamp(this.golemCampDefinition.Name, 1, AILayer_AccountManager.EconomyAccountName);
			this.AIEntity.AIPlayer.Blackboard.AddMessage(message);
		}
		// Each pass re-ticks the message with the fixed priorities of 0.9.
		message.Tick(this.globalPriority, this.localPriority);
	}

	protected override void ExecuteNeeds(StaticString context, StaticString pass)
	{
		base.ExecuteNeeds(context, pass);
	}

	private AIEntity_City aiEntityCity;

	private DepartmentOfScience departmentOfScience;

	private float globalPriority = 0.9f;

	private float localPriority = 0.9f;

	private ConstructibleDistrictDefinition golemCampDefinition;
}
